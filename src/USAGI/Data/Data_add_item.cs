/// <summary>
/// Wraps one item id and count; Data_itemShop builds its add_item and bonus_item arrays from these.
/// </summary>
public class Data_add_item : Data_base
{
	public int mst_item_id { get; private set; }
	public int item_num { get; private set; }
	

	public Data_add_item(object obj) : base(obj)
	{
		mst_item_id = Data.GetInt(this, "mst_item_id");
		item_num = Data.GetInt(this, "item_num");
	}
}
