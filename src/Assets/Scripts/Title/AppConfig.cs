/*
 * Loads the app settings, item icon atlas and item master, and parses the settings object into
 * typed tables. The loaders work through DralaVanFile or AssetBundleManager and pass their result
 * to a callback. AppConfigData reads each key with a default, and GetArray turns each JSON list
 * into an array of rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MiniJSON;

/// <summary>
/// アプリ設定
/// </summary>
public static class AppConfig
{
	/// <summary>
	/// ライフ回復に使うキューブ数（ログイン時に設定）
	/// </summary>
	public static int healLifeSpendCube;

	/// <summary>
	/// ダウンロード済みのアプリ設定（JSON文字列）を読む
	/// </summary>
	public static YieldInstruction LoadAppConfigData(Action<string> callback)
	{
		// Passes the settings text to the callback as read, without parsing.
		return DralaVanFile.Start(file => callback(file.LoadText(1, "Assets/master/app_config")));
	}

	/// <summary>
	/// アイテムアイコンのアトラスを読む
	/// </summary>
	public static YieldInstruction LoadIconAtlas(Action<AssetBundle, UIAtlas> callback)
	{
		return AssetBundleManager.GetAssetBundle("icon/item_icon_atlas.unity3d", bundle =>
		{
			// A missing bundle gives a null atlas. The callback runs in both cases, so it must
			// handle nulls.
			UIAtlas atlas = (bundle == null) ? null : (bundle.mainAsset as GameObject).GetComponent<UIAtlas>();
			callback(bundle, atlas);
		});
	}

	/// <summary>
	/// アイテムマスタを読む
	/// </summary>
	public static YieldInstruction LoadMasterItem(Action<List<mst_item>> callback)
	{
		return DralaVanFile.Start(file =>
		{
			List<object> list = Json.Deserialize(file.LoadText(1, "Assets/master/mst_item")) as List<object>;
			// Each list element becomes one mst_item, in the JSON order.
			callback(list.Select(o => new mst_item(o)).ToList());
		});
	}

	static T[] GetArray<T>(Data_base data, string name, Func<object, T> make)
	{
		// The as cast gives null for a missing key or a value that is not a list. Both give an
		// empty array, so callers can loop without null checks.
		List<object> list = data.getData(name) as List<object>;
		// Each element passes through make. For example, add_point_list [10,20] becomes ints 10
		// and 20 via ToString; a non-numeric element makes int.Parse throw.
		return (list == null) ? new T[0] : list.Select(make).ToArray();
	}

	/// <summary>
	/// アプリ設定の中身
	/// </summary>
	public class AppConfigData : Data_base
	{
		public string contact_url { get; private set; }
		public int[] add_point_list { get; private set; }				// コンボ数ごとの加算ポイント
		public float add_score_multi_color { get; private set; }		// 色が変わる毎のスコア倍率増加
		public float add_line_score_up { get; private set; }			// ラインが増える毎のスコア増加量
		public AllDeleteBonusScoreData all_delete_bonus_score { get; private set; }
		/// <summary>
		/// CalcEatRate scans this table for rows matching the current food.
		/// </summary>
		public FavoriteRate[] favorite_rate_tbl { get; private set; }
		public GetComboBonusPanelData[] get_combo_bonus_14panel { get; private set; }
		public GetComboBonusPanelData[] get_combo_bonus_21panel { get; private set; }
		public SpecialPanelLimitData[] special_panel_limit_data { get; private set; }

		public AppConfigData(object obj) : base(obj)
		{
			// A missing scalar key falls back to the default given here: an empty URL or zero
			// factors.
			contact_url = Data.GetString(this, "contact_url", string.Empty);
			add_point_list = GetArray(this, "add_point_list", o => int.Parse(o.ToString()));
			add_score_multi_color = Data.GetFloat(this, "add_score_multi_color", 0);
			add_line_score_up = Data.GetFloat(this, "add_line_score_up", 0);
			// Unlike the lists, this object is built whatever getData returns for the key.
			all_delete_bonus_score = new AllDeleteBonusScoreData(getData("all_delete_bonus_score"));
			favorite_rate_tbl = GetArray(this, "favorite_rate_tbl", o => new FavoriteRate(o));
			get_combo_bonus_14panel = GetArray(this, "get_combo_bonus_14panel", o => new GetComboBonusPanelData(o));
			get_combo_bonus_21panel = GetArray(this, "get_combo_bonus_21panel", o => new GetComboBonusPanelData(o));
			special_panel_limit_data = GetArray(this, "special_panel_limit_data", o => new SpecialPanelLimitData(o));
		}
	}

	/// <summary>
	/// 全消しボーナス（最低点＋消した数×倍率）
	/// </summary>
	public class AllDeleteBonusScoreData : Data_base
	{
		public int add_min_score { get; private set; }
		public int add_multi_score { get; private set; }

		public AllDeleteBonusScoreData(object obj) : base(obj)
		{
			add_min_score = Data.GetInt(this, "add_min_score", 0);
			add_multi_score = Data.GetInt(this, "add_multi_score", 0);
		}
	}

	/// <summary>
	/// 動物ごとの食べ物の好み（1より大きければ好物）
	/// </summary>
	public class FavoriteRate : Data_base
	{
		public int animal_id { get; private set; }
		public int food_id { get; private set; }
		public float rate { get; private set; }

		public FavoriteRate(object obj) : base(obj)
		{
			animal_id = Data.GetInt(this, "animal_id", 0);
			food_id = Data.GetInt(this, "food_id", 0);
			// rate defaults to 1, the neutral value CalcEatRate starts from, so a row without it
			// changes nothing.
			rate = Data.GetFloat(this, "rate", 1f);
		}
	}

	/// <summary>
	/// 長いラインで出るスペシャルパネルの出現率（パーセント）
	/// </summary>
	public class GetComboBonusPanelData : Data_base
	{
		public int sp_panel { get; private set; }
		public float rate { get; private set; }

		public GetComboBonusPanelData(object obj) : base(obj)
		{
			sp_panel = Data.GetInt(this, "sp_panel", 0);
			// A row without rate gets 0.
			rate = Data.GetFloat(this, "rate", 0);
		}
	}

	/// <summary>
	/// スペシャルパネルの出現上限（0なら無制限）
	/// </summary>
	public class SpecialPanelLimitData : Data_base
	{
		public int sp_panel { get; private set; }
		public int limit { get; private set; }

		public SpecialPanelLimitData(object obj) : base(obj)
		{
			sp_panel = Data.GetInt(this, "sp_panel", 0);
			limit = Data.GetInt(this, "limit", 0);
		}
	}
}
