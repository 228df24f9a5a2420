/// <summary>
/// Holds one cube shop product read from the wrapped dictionary; products are keyed by a string
/// code rather than a numeric id.
/// </summary>
public class Data_cubeShop : Data_base
{
	public string	product_code {get;private set;}
	public int	product_add_cube {get;private set;}
	public int	product_bonus_cube {get;private set;}
	public int	product_price {get;private set;}
	public string	bonus_start_date {get;private set;}
	public string	bonus_end_date {get;private set;}
	
	public Data_cubeShop( object obj ) : base( obj )
	{
		product_code = Data.GetString( this, "product_code" );
		product_add_cube = Data.GetInt( this, "product_add_cube" );
		product_bonus_cube = Data.GetInt( this, "product_bonus_cube" );
		product_price = Data.GetInt( this, "product_price" );
		// Bonus dates are kept as unparsed strings.
		bonus_start_date = Data.GetString( this, "bonus_start_date" );
		bonus_end_date = Data.GetString( this, "bonus_end_date" );
	}

	
	/// <summary>
	/// Returns null; it does not override object.ToString.
	/// </summary>
	public string toString()
	{
		return null;
	}
}
