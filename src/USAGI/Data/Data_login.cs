/*
 * Parses the login response: user identity, currency, scores and life state are read into public
 * fields, and two optional lists are turned into arrays of the nested event types. Both arrays end
 * up empty, not null, when their key is missing or null.
 */
using System.Linq;
using System.Collections.Generic;
 
public class Data_login : Data_base
{
	/// <summary>
	/// Event info
	/// </summary>
	public class ScoreattackEvent : Data_base
	{
		public string	event_image_path;
		/// <summary>
		/// Each scoreattack_event_list entry yields one of these, carrying only its image path.
		/// </summary>
		public ScoreattackEvent(object obj) : base(obj)
		{
			event_image_path = Data.GetString(this, "event_image_path");
		}
	}

	/// <summary>
	/// Wraps one shop_event_list entry and keeps only its shop_cd.
	/// </summary>
	public class ShopEvent : Data_base
	{
		public int shop_cd;
		public ShopEvent(object obj) : base(obj)
		{
			shop_cd = Data.GetInt(this, "shop_cd");
		}
	}

	public int	usr_user_id;
	public string	user_name;
	public int	user_cube;
	public int	user_chip;
	public string	user_login_hash;
	public int	regain_time_schedule;
	public int	life_item_num;
	public int	week_hi_score;
	public int	total_hi_score;
	public int	unique_id;
	public int	restorelife_cube_num;
	public int	life_max;
	public int	stored_life;
	public int	regain_time;
	public string	market_url;
	public int		scoreattack_release_flag;					///<スコアアタック解放フラグ	0：未解放、1：解放済み
	public ScoreattackEvent[] scoreattack_event_list;			///<スコアアタック期間リスト
	public ShopEvent[] shop_event_list;							///<ショップ期間リスト

	public Data_login( object obj ) : base( obj )
	{
		usr_user_id = Data.GetInt( this, "usr_user_id" );
		user_name = Data.GetString( this, "user_name" );
		user_cube = Data.GetInt( this, "user_cube" );
		user_chip = Data.GetInt( this, "user_chip" );
		user_login_hash = Data.GetString( this, "user_login_hash" );
		regain_time_schedule = Data.GetInt( this, "regain_time_schedule" );
		life_item_num = Data.GetInt( this, "life_item_num" );
		week_hi_score = Data.GetInt( this, "week_hi_score" );
		total_hi_score = Data.GetInt( this, "total_hi_score" );
		unique_id = Data.GetInt( this, "unique_id" );
		restorelife_cube_num = Data.GetInt( this, "restorelife_cube_num" );
		life_max = Data.GetInt( this, "life_max" );
		stored_life = Data.GetInt( this, "stored_life" );
		regain_time = Data.GetInt( this, "regain_time" );
		market_url = Data.GetString( this, "market_url" );
		scoreattack_release_flag = Data.GetInt(this, "scoreattack_release_flag");
		
		// One out variable serves both lookups; tryGetData resets it to null before each try.
		object _obj;
		if (tryGetData("scoreattack_event_list", out _obj))
		{
			// A present value that is not a List<object> makes the cast null and Select throw.
			scoreattack_event_list = (_obj as List<object>).Select(o => new ScoreattackEvent(o)).ToArray();
		}
		else
		{
			scoreattack_event_list = new ScoreattackEvent[0];
		}

		// Runs regardless of the first lookup, so either list can be present without the other.
		if (tryGetData("shop_event_list", out _obj))
		{
			shop_event_list = (_obj as List<object>).Select(o => new ShopEvent(o)).ToArray();
		}
		else
		{
			shop_event_list = new ShopEvent[0];
		}
	}
}
