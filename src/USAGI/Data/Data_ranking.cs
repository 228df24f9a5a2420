/*
 * Turns a ranking response, a list of per-player dictionaries, into Data_ranking_list entries kept
 * in order; each entry reads its own fields by key.
 */
using System.Collections.Generic;

public class Data_ranking : Data_base
{
	public List<Data_ranking_list> ranking_list{get;set;}
	
	public Data_ranking(object obj) : base(obj)
	{
		// The input must be a List<object>; base sees a non-dictionary and sets no table, and a
		// null or non-list input makes the foreach throw.
		List<object> list = obj as List<object>;
		ranking_list = new List<Data_ranking_list>();
		foreach(object _obj in list)
		{
			Data_ranking_list data = new Data_ranking_list(_obj);
			ranking_list.Add (data);
		}
	}
}

public class Data_ranking_list : Data_base
{
	public string user_name { get; private set; }
	public ulong score { get; private set; }
	public uint play_cd { get; private set; }
	public int user_id { get; private set; }
	public int week_no { get; private set; }
	public int public_flag { get; private set; }
	public string comment { get; private set; }
	public string face_tex_path { get; private set; }
	
	public Data_ranking_list(object obj) : base(obj)
	{
		user_name = Data.GetString(this, "user_name");
		score = Data.GetULong(this, "score");
		play_cd = Data.GetUInt(this, "play_cd");
		// The user id comes from the usr_user_id key, not user_id.
		user_id = Data.GetInt(this, "usr_user_id");
		week_no = Data.GetInt(this, "week_no");
		public_flag = Data.GetInt(this, "public_flag");
		comment = Data.GetString(this, "comment");
		face_tex_path = Data.GetString(this, "face_tex_path");
	}
}
