/*
 * Builds the player's progress from one response dictionary; three reward lists become
 * Data_rewards arrays and the item list becomes Data_user_item objects, each falling back to an
 * empty collection when absent.
 */
using System.Linq;
using System.Collections.Generic;

public class Data_getMyProgress : Data_base
{
	public int	total_star {get;private set;}
	public int	next_reward {get;private set;}
	public int	next_but_two_reward {get;private set;}
	public Data_rewards[] rewards {get;private set;}
	public Data_rewards[] failed_rewards {get;private set;}
	public Data_rewards[]	area_rewards {get;private set;}
	public List<Data_user_item>	item_list { get; private set; }
	public int	user_cube {get;private set;}
	public int	user_chip {get;private set;}
	public string	next_reward_item_name {get;private set;}
	public int	next_reward_item_num {get;private set;}
	
	public Data_getMyProgress( object obj ) : base( obj )
	{
		// With null input the constructor stops here, so every array and item_list stay null
		// instead of empty.
		if (obj == null) return;

		total_star = Data.GetInt(this, "total_star");
		next_reward = Data.GetInt(this, "next_reward");
		next_but_two_reward = Data.GetInt(this, "next_but_two_reward");
		object _list;
		if (tryGetData("rewards", out _list))
		{
			// tryGetData has already excluded null, but a value that is not a List<object> makes
			// the cast null and Select throw.
			rewards = (_list as List<object>).Select(o => new Data_rewards(o)).ToArray();
		}
		else
		{
			rewards = new Data_rewards[0];
		}

		object _list2;
		if (tryGetData("failed_rewards", out _list2))
		{
			failed_rewards = (_list2 as List<object>).Select(o => new Data_rewards(o)).ToArray();
		}
		else
		{
			failed_rewards = new Data_rewards[0];
		}

		object _list3;
		if (tryGetData("area_rewards", out _list3))
		{
			area_rewards = (_list3 as List<object>).Select(o => new Data_rewards(o)).ToArray();
		}
		else
		{
			area_rewards = new Data_rewards[0];
		}

		// The ?? covers both a missing key and a non-list value, so item_list is never null past
		// this point.
		item_list = (getData("item_list") as List<object> ?? new List<object>()).Select(o => new Data_user_item(o)).ToList();
		user_cube = Data.GetInt(this, "user_cube");
		user_chip = Data.GetInt(this, "user_chip");
		next_reward_item_name = Data.GetString(this, "next_reward_item_name");
		next_reward_item_num = Data.GetInt(this, "next_reward_item_num");
	}
}
