 

/// <summary>
/// Holds one reward entry read from the wrapped dictionary, with the star count needed, the item
/// and amount given, and a reason code and message; Data_getMyProgress builds its reward arrays
/// from these.
/// </summary>
public class Data_rewards : Data_base
{
	public int mst_reward_id { get; set; }
	public int require_star { get; set; }
	public int reward_category { get; set; }
	public int mst_item_id { get; set; }
	public int item_num { get; set; }
	public int reason_cd { get; set; }
	public string msg { get; set; }
	public string item_name { get; set; }

	
	public Data_rewards(object obj) : base(obj)
	{
		mst_reward_id = Data.GetInt(this, "mst_reward_id");
		require_star = Data.GetInt(this, "require_star");
		reward_category = Data.GetInt(this, "reward_category");
		mst_item_id = Data.GetInt(this, "mst_item_id");
		item_num = Data.GetInt(this, "item_num");
		reason_cd = Data.GetInt(this, "reason_cd");
		msg = Data.GetString(this, "msg");
		item_name = Data.GetString(this, "item_name");
	}

}
