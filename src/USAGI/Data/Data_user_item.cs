/// <summary>
/// User item id and count; only the count is writable from outside.
/// </summary>
public class Data_user_item : Data_base
{
	public ulong mst_item_id { get; private set; }
	public uint item_num { get; set; }
	
	public Data_user_item(object obj) : base(obj)
	{
		mst_item_id = Data.GetULong(this, "mst_item_id");
		item_num = Data.GetUInt(this, "item_num");
	}
	
	/// <summary>
	/// The copy skips Init, so it wraps no data and getData returns null.
	/// </summary>
	public Data_user_item(Data_user_item itemData)
	{
		mst_item_id = itemData.mst_item_id;
		item_num = itemData.item_num;
	}
}
