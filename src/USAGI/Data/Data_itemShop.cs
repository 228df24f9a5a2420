/*
 * Holds one item shop product read from the wrapped dictionary; its contents and bonus contents
 * are lists of entries turned into Data_add_item arrays.
 */
using System.Collections.Generic;

using System.Linq;

public class Data_itemShop : Data_base
{
	public int	mst_item_shop_id {get;private set;}
	public string	product_name {get;private set;}
	public string	description {get;private set;}
	public string	image_path {get;private set;}
	public Data_add_item[]	add_item {get;private set;}
	public Data_add_item[]	bonus_item {get;private set;}
	public int	price {get;private set;}
	public string	bonus_start_date {get;private set;}
	public string	bonus_end_date {get;private set;}
	
	public Data_itemShop( object obj ) : base( obj )
	{
		mst_item_shop_id = Data.GetInt( this, "mst_item_shop_id" );
		product_name = Data.GetString( this, "product_name" );
		description = Data.GetString( this, "description" );
		image_path = Data.GetString( this, "image_path" );
		// Both add_item and bonus_item must hold lists: a missing key or non-list value leaves
		// null here and Select throws.
		add_item = (getData("add_item") as List<object>).Select( o => new Data_add_item(o) ).ToArray();
		bonus_item = (getData("bonus_item") as List<object>).Select( o => new Data_add_item(o) ).ToArray();
		price = Data.GetInt( this, "price" );
		bonus_start_date = Data.GetString( this, "bonus_start_date" );
		bonus_end_date = Data.GetString( this, "bonus_end_date" );
	}
	
	/// <summary>
	/// Returns null and does not override object.ToString.
	/// </summary>
	public string toString()
	{
		return null;
	}

}
