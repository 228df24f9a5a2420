/// <summary>
/// Holds one item master record, copying each field out of the wrapped dictionary in the
/// constructor through Data's typed getters, with each key spelled the same as its property.
/// </summary>
public class mst_item : Data_base
{
	public ulong	mst_item_id {get;private set;}
	public uint	item_type {get;private set;}
	public string	item_name {get;private set;}
	public string	item_description {get;private set;}
	public string	image_name {get;private set;}
	public uint	chip_cost {get;private set;}
	public uint	cube_cost {get;private set;}
	public uint	item_sort { get; private set; }
	/// <summary>
	/// Read with GetInt, so unlike the unsigned fields above it stays signed.
	/// </summary>
	public int	on_game_flag {get;private set;}
	
	public mst_item( object obj ) : base( obj )
	{
		mst_item_id = Data.GetULong( this, "mst_item_id" );
		item_type = Data.GetUInt( this, "item_type" );
		item_name = Data.GetString( this, "item_name" );
		item_description = Data.GetString( this, "item_description" );
		image_name = Data.GetString( this, "image_name" );
		chip_cost = Data.GetUInt( this, "chip_cost" );
		cube_cost = Data.GetUInt( this, "cube_cost" );
		item_sort = Data.GetUInt( this, "item_sort" );
		on_game_flag = Data.GetInt( this, "on_game_flag" );
	}

}
