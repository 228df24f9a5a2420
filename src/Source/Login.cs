/*
 * Runs the login sequence as three coroutines awaited in order: login, replay of saved backup API
 * calls, then the item list. Each step returns at once if an earlier step failed. After all three,
 * the parameters are applied and onResult receives true only if no step failed. The login response
 * fills Status, global event lists and player prefs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MiniJSON;
using UnityEngine;

public class Login : MonoBehaviour
{
	private Action<bool> onResult;

	private bool isFailed;

	public string errorMessage { get; private set; }

	private void Awake()
	{
		errorMessage = string.Empty;
	}

	/// <summary>
	/// Returns the coroutine so the caller can yield on it. errorMessage keeps the login failure
	/// text.
	/// </summary>
	public YieldInstruction Request(Action<bool> onResult)
	{
		this.onResult = onResult;
		isFailed = false;
		return StartCoroutine(RequestFuncsCoroutine());
	}

	private IEnumerator RequestFuncsCoroutine()
	{
		yield return StartCoroutine(RequestLogin());
		yield return StartCoroutine(RequestApiBackup());
		yield return StartCoroutine(RequestGetItemList());
		Status.instance.ApplyParameter();
		if (onResult != null)
		{
			onResult(!isFailed);
		}
	}

	private IEnumerator RequestLogin()
	{
		if (isFailed)
		{
			yield break;
		}
		// The server callbacks clear this flag, and the loop below yields every frame until one of
		// them runs.
		bool isWait = true;
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary["usr_user_id"] = Status.instance.userId;
		dictionary["user_login_hash"] = Status.instance.loginHash;
		dictionary["app_version"] = 45;
		ServerAccess.Request("user/login", dictionary, delegate(object o)
		{
			SuccessLogin(o);
			isWait = false;
			errorMessage = string.Empty;
		}, delegate(string s)
		{
			isFailed = true;
			isWait = false;
			errorMessage = s;
		});
		while (isWait)
		{
			yield return null;
		}
	}

	private void SuccessLogin(object obj)
	{
		Data_login data_login = new Data_login(obj);
		// When the response has a market URL, it is opened and the rest of the login data is still
		// applied.
		if (Data.GetString(data_login, "market_url", null) != null)
		{
			Application.OpenURL(Data.GetString(data_login, "market_url", null));
		}
		Status.instance.userId = data_login.usr_user_id;
		Status.instance.loginHash = data_login.user_login_hash;
		// User data is saved right after the id and hash are set, before the remaining fields are
		// copied.
		Status.instance.SaveUserData();
		Status.instance.playerName = data_login.user_name;
		Status.instance.chip = data_login.user_chip;
		Status.instance.cube = data_login.user_cube;
		Status.instance.regainTimeSchedule = data_login.regain_time_schedule;
		Status.instance.healItem = data_login.life_item_num;
		Status.instance.weekScore = data_login.week_hi_score;
		Status.instance.highScore = data_login.total_hi_score;
		Status.instance.userUniqueId = data_login.unique_id;
		Status.instance.lifeMax = data_login.life_max;
		Status.instance.SetLife(data_login.stored_life);
		// Turns seconds left until life regain into an absolute local time. For example, 300 gives
		// now plus five minutes.
		Status.instance.lifeRegainTime = DateTime.Now + new TimeSpan(0, 0, data_login.regain_time);
		AppConfig.healLifeSpendCube = data_login.restorelife_cube_num;
		Global.scoreattackEventList = data_login.scoreattack_event_list;
		Global.shopEventList = data_login.shop_event_list;
		Opening.alreadyPlayed = PlayerPrefs.GetInt(Global.PlayerPrefsKey.openingSkip) == 1;
		PlayerPrefs.SetInt(Global.PlayerPrefsKey.scoreAttackOpen, data_login.scoreattack_release_flag);
		PlayerPrefs.Save();
	}

	private IEnumerator RequestApiBackup()
	{
		if (isFailed)
		{
			yield break;
		}
		// One entry is added for each temp file present. Each pairs the file path and API name
		// with a handler that applies the response to Status.
		List<DralaVanPaz.BackupApiData> datas = new List<DralaVanPaz.BackupApiData>();
		yield return DralaVanFile.Start(delegate(DralaVanFile file)
		{
			if (DralaVanFile.Exists(Global.TEMP_GAME_SCOREATTACK_END_PARAM_PATH))
			{
				datas.Add(new DralaVanPaz.BackupApiData(Global.TEMP_GAME_SCOREATTACK_END_PARAM_PATH, "game/scoreattack_end", null, delegate(object o)
				{
					Data.SetData(Status.instance, new Data.ScoreAttackEnd(o));
				}));
			}
			if (DralaVanFile.Exists(Global.TEMP_GAME_STORY_END_PARAM_PATH))
			{
				datas.Add(new DralaVanPaz.BackupApiData(Global.TEMP_GAME_STORY_END_PARAM_PATH, "game/story_end", null, delegate(object o)
				{
					Data.SetData(Status.instance, new Data.StoryEnd(o));
				}));
			}
			foreach (DralaVanPaz.BackupApiData item in datas)
			{
				// Parameters are loaded from each saved file after the list is built, inside the
				// same file session.
				item.param = Json.Deserialize(file.LoadText(1, item.path)) as Dictionary<string, object>;
			}
		});
		yield return StartCoroutine(DralaVanPaz.ExecBackupApiCoroutine(datas));
	}

	private IEnumerator RequestGetItemList()
	{
		if (isFailed)
		{
			yield break;
		}
		bool isWait = true;
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary["user_id"] = Status.instance.userId;
		ServerAccess.Request("user/getItemList", dictionary, delegate(object obj)
		{
			// The response is expected to be a list, and each element becomes a Data_user_item.
			Status.instance.itemList = (obj as List<object>).Select((object o) => new Data_user_item(o)).ToList();
			isWait = false;
		}, delegate
		{
			isFailed = true;
			isWait = false;
		});
		while (isWait)
		{
			yield return null;
		}
	}
}
