/// <summary>
/// Holds one chip shop product read from the wrapped dictionary, including its base and bonus chip
/// amounts and the bonus window.
/// </summary>
public class Data_chipShop : Data_base
{
	public int	mst_chip_shop_id {get;private set;}
	public string	product_name {get;private set;}
	public string	description {get;private set;}
	public string	image_path {get;private set;}
	public int	add_chip {get;private set;}
	public int	bonus_chip {get;private set;}
	public int	price {get;private set;}
	/// <summary>
	/// The bonus window stays as raw strings; no date parsing happens here.
	/// </summary>
	public string	bonus_start_date {get;private set;}
	public string	bonus_end_date {get;private set;}
	
	public Data_chipShop( object obj ) : base( obj )
	{
		mst_chip_shop_id = Data.GetInt( this, "mst_chip_shop_id" );
		product_name = Data.GetString( this, "product_name" );
		description = Data.GetString( this, "description" );
		image_path = Data.GetString( this, "image_path" );
		add_chip = Data.GetInt( this, "add_chip" );
		bonus_chip = Data.GetInt( this, "bonus_chip" );
		price = Data.GetInt( this, "price" );
		bonus_start_date = Data.GetString( this, "bonus_start_date" );
		bonus_end_date = Data.GetString( this, "bonus_end_date" );
	}

	
	/// <summary>
	/// Lowercase toString is a separate method, not an override of object.ToString, and it returns
	/// null.
	/// </summary>
	public string toString()
	{
		return null;
	}
}
