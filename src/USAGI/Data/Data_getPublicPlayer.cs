using System.Linq;
using System.Collections.Generic;
 

/// <summary>
/// プロフィールデータ
/// </summary>
public class Data_getPublicPlayer : Data_base
{
	/// <summary>
	/// リンク情報
	/// </summary>
	public class Links : Data_base
	{
		/// <summary>
		/// Read from one element of the links list; link_type is kept as the raw int code.
		/// </summary>
		public Links(object obj) : base(obj)
		{
			link_type = Data.GetInt(this, "link_type");
			link_url = Data.GetString(this, "link_url");
		}

		/// <summary>
		/// リンクタイプ
		/// 0;twitter
		/// 1;blog
		/// </summary>
		public int link_type { get; set; }

		/// <summary>
		/// URL
		/// </summary>
		public string link_url { get; set; }
	}

	/// <summary>
	/// 戦績情報
	/// </summary>
	public class BattleResult : Data_base
	{
		/// <summary>
		/// Read from one element of the battle_result list; result_cd stays the raw int code.
		/// </summary>
		public BattleResult(object obj) : base(obj)
		{
			week_no = Data.GetInt(this, "week_no");
			result_cd = Data.GetInt(this, "result_cd");
		}

		/// <summary>
		/// 週数
		/// </summary>
		public int week_no { get; set; }

		/// <summary>
		/// 結果コード
		/// </summary>
		public int result_cd { get; set; }
	}


	/// <summary>
	/// Profile data. Each list falls back to an empty array, so links and battle_result are not
	/// null after construction.
	/// </summary>
	public Data_getPublicPlayer(object obj)
		: base(obj)
	{
		user_id = Data.GetInt(this, "user_id");
		user_name = Data.GetString(this, "user_name");
		face_tex_path = Data.GetString(this, "face_tex_path");
		comment = Data.GetString(this, "comment");
		profile = Data.GetString(this, "profile");

		// The as-cast turns a missing key, a null or a non-list value into null, which selects the
		// empty array below.
		var links_data = getData("links") as List<object>;
		if (links_data != null)
		{
			links = links_data.Select(o => new Links(o)).ToArray();
		}
		else
		{
			links = new Links[0];
		}

		var battle_result_data = getData("battle_result") as List<object>;
		if (battle_result_data != null)
		{
			battle_result = battle_result_data.Select(o => new BattleResult(o)).ToArray();
		}
		else
		{
			battle_result = new BattleResult[0];
		}
	}

	/// <summary>
	/// プレイヤーのユーザーID
	/// </summary>
	public int user_id { get; set; }

	/// <summary>
	/// プレイヤー名
	/// </summary>
	public string user_name { get; set; }

	/// <summary>
	/// プレイヤー顔画像のパス
	/// </summary>
	public string face_tex_path { get; set; }

	/// <summary>
	/// プレイヤーのひとこと
	/// </summary>
	public string comment { get; set; }

	/// <summary>
	/// プロフ
	/// </summary>
	public string profile { get; set; }

	/// <summary>
	/// リンク情報
	/// </summary>
	public Links[] links { get; set; }

	/// <summary>
	/// 戦績情報
	/// </summary>
	public BattleResult[] battle_result { get; set; }
}
