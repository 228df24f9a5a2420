/// <summary>
/// Holds one level-up offer for a user's animal read from the wrapped dictionary, pairing the
/// current level, attack and spark level with their values after the purchase and its price.
/// </summary>
public class Data_levelShop : Data_base
{
	public int	mst_animal_id {get;private set;}
	public int	usr_animal_id {get;private set;}
	public int	animal_max_lv {get;private set;}
	public int	user_animal_lv {get;private set;}
	public int	user_animal_atk {get;private set;}
	/// <summary>
	/// The after_ fields mirror the current ones; the class only reads both sides and computes no
	/// difference.
	/// </summary>
	public int	after_user_animal_lv {get;private set;}
	public int	after_user_animal_atk {get;private set;}
	public int	price {get;private set;}
	public int	spark_lv {get;private set;}
	public int	after_spark_lv {get;private set;}
	/// <summary>
	/// Read as given; nothing here checks it against animal_max_lv.
	/// </summary>
	public int	next_spark_animal_lv {get;private set;}
	
	public Data_levelShop( object obj ) : base( obj )
	{
		mst_animal_id = Data.GetInt( this, "mst_animal_id" );
		usr_animal_id = Data.GetInt( this, "usr_animal_id" );
		animal_max_lv = Data.GetInt( this, "animal_max_lv" );
		user_animal_lv = Data.GetInt( this, "user_animal_lv" );
		user_animal_atk = Data.GetInt( this, "user_animal_atk" );
		after_user_animal_lv = Data.GetInt( this, "after_user_animal_lv" );
		after_user_animal_atk = Data.GetInt( this, "after_user_animal_atk" );
		price = Data.GetInt( this, "price" );
		spark_lv = Data.GetInt( this, "spark_lv" );
		after_spark_lv = Data.GetInt( this, "after_spark_lv" );
		next_spark_animal_lv = Data.GetInt( this, "next_spark_animal_lv" );
	}

}
