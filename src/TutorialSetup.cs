/*
 * Runs the tutorial hub scene. Start fetches the tutorial stage list and finds the first uncleared
 * stage. It then skips the tutorial, shows the completion flow when every stage is cleared, or
 * asks whether to skip before entering the next stage. Before any dialog it loads this scene's
 * sounds, the icon atlas, the item master and the player's progress, then fades in and shows
 * pending rewards. The skip and stage-entry paths stop the BGM, fade out and release the handles
 * kept in m_SoundList before loading another scene. The static flags survive scene loads, so
 * returning after a stage sends that stage's tracking event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// チュートリアルセットアップ
/// </summary>
public class TutorialSetup : MonoBehaviour
{
	#region const variable

	#endregion

	#region serialize variable

	/// <summary>
	/// スキップダイアログ
	/// </summary>
	[SerializeField]
	private DialogBase skipDialog;

	/// <summary>
	/// 残りステージラベル
	/// </summary>
	[SerializeField]
	private UILabel remainderStageLabel;

	/// <summary>
	/// 完了ダイアログ
	/// </summary>
	[SerializeField]
	private DialogBase completeDialog;

	/// <summary>
	/// 報酬ウインドウ
	/// </summary>
	[SerializeField]
	private RewardWindow rewardWindowPrefab;

	#endregion

	#region private/protected variable

	/// <summary>
	/// アイテムアトラス
	/// </summary>
	private UIAtlas m_IconAtlas;

	/// <summary>
	/// アイテムアトラスバンドル
	/// </summary>
	private AssetBundle m_IconAtlasBundle;

	/// <summary>
	/// アイテムマスター
	/// </summary>
	private List<mst_item> m_MstItem;

	/// <summary>
	/// パーティトラックイベント配列
	/// </summary>
	private PartytrackBypass.eEvent[] m_PartytrackEvents = new PartytrackBypass.eEvent[]
	{
		PartytrackBypass.eEvent.T02_1,
		PartytrackBypass.eEvent.T02_2,
		PartytrackBypass.eEvent.T02_3,
	};

	/// <summary>
	/// 読み込むSE
	/// </summary>
	private SoundManager.eSeResource[] m_SeList = new SoundManager.eSeResource[]
	{
		SoundManager.eSeResource.Dog,
	};

	/// <summary>
	/// 読み込むジングル
	/// </summary>
	private SoundManager.eJingleResource[] m_JingleList = new SoundManager.eJingleResource[]
	{
		SoundManager.eJingleResource.ItemGet,
	};

	/// <summary>
	/// 読み込むBGM
	/// </summary>
	private SoundManager.eBgmResource[] m_BgmList = new SoundManager.eBgmResource[]
	{
		SoundManager.eBgmResource.RankAndStage,
	};

	/// <summary>
	/// サウンドリクエスト
	/// </summary>
	private List<SoundManager.ISoundHandle> m_SoundList = new List<SoundManager.ISoundHandle>();

	// ステージをプレイしたか
	private static bool s_IsPlayedStage = false;

	// すべてのステージをスキップ
	public static bool s_IsSkipAll = false;

	#endregion

	#region MonoBehaviour function

	/// <summary>
	/// 開始処理
	/// </summary>
	private IEnumerator Start()
	{
		// These stay null or empty unless the area info request succeeds with a stage list.
		Data.Data_getAreaInfo[] areaInfoList = null;
		string stageImageName = string.Empty;
		string areaBackGround = string.Empty;

		// ステージ情報取得リクエスト
		yield return StartCoroutine(RequestGetAreaInfoCoroutine((al, si, ab) =>
			{
				areaInfoList = al;
				stageImageName = si;
				areaBackGround = ab;
			}));

		// ステージ情報が取得できなければスタート画面に戻る
		if (areaInfoList == null)
		{
			LoadingManager.LoadLevel(Scene.StartScreen);
			yield break;
		}

		// 遊ぶステージ番号を抽出
		var stageIndex = areaInfoList.Length;
		// stageIndex starts at the list length, meaning every stage is cleared; the first entry
		// with clear_cd 0 replaces it. With three stages and the first two cleared, i is 2 and the
		// label shows 1 remaining.
		for (var i = 0; i < areaInfoList.Length; ++i)
		{
			var areaInfo = areaInfoList[i];
			if (areaInfo.clear_cd == 0)
			{
				stageIndex = i;
				remainderStageLabel.text = string.Format("残り{0}ステージ", areaInfoList.Length - i);
				break;
			}
		}

		// A static skip-all request bypasses loading and dialogs. If every stage is cleared it
		// passes stage id 0, which also suppresses the skip tracking event.
		if (s_IsSkipAll)
		{
			// チュートリアルスキップ
			yield return StartCoroutine(SkipCoroutine(stageIndex < areaInfoList.Length ? areaInfoList[stageIndex].stage_id : 0));
			yield break;
		}

		// パーティトラック送信
		if (s_IsPlayedStage)
		{
			// The previous index is the stage just played. stageIndex 1 sends T02_1, and a fully
			// cleared list of three sends T02_3; stageIndex 0 or above 3 logs an error instead.
			var arrayIndex = stageIndex - 1;
			if (arrayIndex >= 0 && arrayIndex < m_PartytrackEvents.Length)
			{
				PartytrackBypass.sendEvent(m_PartytrackEvents[arrayIndex]);
			}
			else
			{
				UnityEngine.Debug.LogError("cannot send partytrack event");
			}
		}

		// 使用するサウンドの読み込み
		yield return StartCoroutine(LoadSoundCoroutine());

		// アトラス読み込み
		yield return AppConfig.LoadIconAtlas((b, a) =>
		{
			// The bundle is kept so OnDestroy can unload it.
			m_IconAtlasBundle = b;
			m_IconAtlas = a;
		});

		// アイテムマスタ読み込み
		yield return AppConfig.LoadMasterItem(list =>
			{
				m_MstItem = list;
			});

		// getMyProgress リクエスト
		Data_getMyProgress dataMyProgress = null;
		// On a failed request the callback never runs and dataMyProgress stays null, so reward
		// windows are skipped.
		yield return StartCoroutine(RequestGetMyProgressCoroutine(d =>
			{
				dataMyProgress = d;
			}));

		// 再生
		SoundManager.PlayBGM(SoundManager.eBgmResource.RankAndStage);

		// フェードイン
		yield return LoadingManager.StartFadeIn();

		// 報酬ポップアップ表示
		if (dataMyProgress != null)
		{
			if (dataMyProgress.rewards.Length > 0 || dataMyProgress.area_rewards.Length > 0)
			{
				// Shown only when either reward list is non-empty, and before the completion
				// dialog or the skip question.
				yield return StartCoroutine(ShowRewardWindows(dataMyProgress));
			}
		}

		// 最終ステージかどうか
		if (stageIndex == areaInfoList.Length)
		{
			// パーティトラック送信
			PartytrackBypass.sendEvent(PartytrackBypass.eEvent.T02_4);
			// PlayerPrefs保存
			PlayerPrefs.SetInt(Global.PlayerPrefsKey.scoreAttackOpen, 1);
			// サウンド
			SoundManager.PlayJINGLE(SoundManager.eJingleResource.ItemGet);
			// 完了ダイアログ表示
			yield return StartCoroutine(ShowCompleteDialog());
			// チュートリアルスキップの挙動
			yield return StartCoroutine(SkipCoroutine(0));
		}
		// 最終ステージでない場合はチュートリアルのスキップ確認
		else
		{
			// スキップダイアログ表示
			var skip = false;
			// The callback's true is a yes, which skips using the current stage's id and so sends
			// the skip tracking event; otherwise the stage is entered.
			yield return StartCoroutine(ShowSkipTutorialDialog(r =>
				{
					skip = r;
				}));

			if (skip)
			{
				// チュートリアルスキップの挙動
				yield return StartCoroutine(SkipCoroutine(areaInfoList[stageIndex].stage_id));
				yield break;
			}

			// ステージ突入リクエスト
			yield return StartCoroutine(MoveStageCoroutine(areaInfoList[stageIndex], stageImageName, areaBackGround));
		}
	}

	/// <summary>
	/// 破棄処理
	/// </summary>
	private void OnDestroy()
	{
		// Only runs when the atlas load produced a bundle.
		if (null != m_IconAtlasBundle)
		{
			AssetBundleManager.Unload(m_IconAtlasBundle, true);
			m_IconAtlasBundle = null;
		}
	}

	#endregion

	#region private/protected function

	/// <summary>
	/// スキップコルーチン
	/// </summary>
	/// <param name="skipStageID">チュートリアル最終ステージID</param>
	private IEnumerator SkipCoroutine(int skipStageID)
	{
		// Id 0, used when every stage is cleared, sends no skip tracking event.
		if (skipStageID != 0)
		{
			PartytrackBypass.sendEvent(PartytrackBypass.eEvent.T02_5);
		}

		// tutorialSkip リクエスト
		var waitFlag = true;
		var skipReq = new Dictionary<string, object>();
		skipReq["usr_user_id"] = Status.instance.userId;
		skipReq["user_login_hash"] = Status.instance.loginHash;
		skipReq["stage_id"] = skipStageID;
		// Both callbacks end the wait, so the scene moves on to the title whether or not the
		// server accepted the skip.
		ServerAccess.Request("user/tutorialSkip", skipReq, o => { waitFlag = false; }, s => { waitFlag = false; });
		while (waitFlag)
		{
			yield return null;
		}

		// PlayerPrefs保存
		PlayerPrefs.SetInt(Global.PlayerPrefsKey.scoreAttackOpen, 1);

		// BGM停止
		SoundManager.StopBGM(DralaVanFade.GetFadeSpeed());

		// フェードアウト
		yield return DralaVanFade.StartFadeOut(null, 0.25f);

		// サウンド解放
		UnloadSound();

		// 遷移
		LoadingManager.LoadLevel(Scene.Title);
	}

	/// <summary>
	/// ステージ移動コルーチン
	/// </summary>
	/// <param name="areaInfo">areaInfo</param>
	/// <param name="stageImageName">ステージ画像名</param>
	/// <param name="areaBackGroundPath">BG画像名</param>
	private IEnumerator MoveStageCoroutine(Data.Data_getAreaInfo areaInfo, string stageImageName, string areaBackGroundPath)
	{
		// game/story_start リクエスト
		Data.ScoreAttackStart scoreAttackStartData = null;
		var waitFlag = true;
		var gameStartReq = new Dictionary<string, object>();
		gameStartReq["user_id"] = Status.instance.userId;
		gameStartReq["area_id"] = areaInfo.area_id;
		gameStartReq["stage_id"] = areaInfo.stage_id;
		// The current time string is stored in Global.spendLifeToken and also sent as the request
		// token.
		Global.spendLifeToken = DateTime.Now.ToString();
		gameStartReq["token"] = Global.spendLifeToken;
		ServerAccess.Request("game/story_start", gameStartReq,
			o =>
			{
				scoreAttackStartData = new Data.ScoreAttackStart(o);
				waitFlag = false;
			}, null);
		while (waitFlag)
		{
			yield return null;
		}

		// game/story_start リクエストの結果が正常だったらゲームシーンに遷移
		if (scoreAttackStartData.result == Data.ScoreAttackStart.SUCCESS)
		{
			// ステージ詳細情報読み込み
			Data.Data_stageInfo stageInfo = null;
			// StageInfoStatus below is built from this result, the area entry and the stage image
			// name.
			yield return StartCoroutine(StageSelect.LoadStageInfoCoroutine(areaInfo.area_id, areaInfo.stage_id, r =>
				{
					stageInfo = r;
				}));

			// Global更新(ゲーム画面へ渡すデータ)
			Global.stageInfoStatus = new StageInfoStatus(stageInfo, areaInfo, stageImageName);
			Global.stageTypeData = scoreAttackStartData.stage_data;
			Global.selectAreaId = areaInfo.area_id;
			Global.selectStageId = areaInfo.stage_id;
			Global.gameMode = Global.GameMode.Story;
			Global.selectAreaType = AreaStatus.AreaType.Story;
			// A background name such as forest becomes stageselect/forest.unity3d.
			Global.areaBackGroundImagePath = string.Format("stageselect/{0}.unity3d", areaBackGroundPath);
			Global.gameImage = scoreAttackStartData.game_image;
			
			// game/story_start に含まれる動物情報適用
			foreach (var data in scoreAttackStartData.animal_list)
			{
				// Overwrites atk and level on the shared animal data with the values the server
				// returned for each listed animal.
				var animalData = Global.GetAnimalData((Global.AnimalType)data.mst_animal_id);
				animalData.atk = data.user_animal_atk;
				animalData.level = data.user_animal_lv;
			}

			// 再生
			SoundManager.PlaySE(SoundManager.eSeResource.Dog);

			// BGM停止
			SoundManager.StopBGM(DralaVanFade.GetFadeSpeed());

			// フェードアウト
			yield return DralaVanFade.StartFadeOut(null, 0.25f);

			// サウンド解放
			UnloadSound();

			// ステージ突入フラグをON
			s_IsPlayedStage = true;

			// s_IsPlayedStage was set just above, so the next Start of this scene sends this
			// stage's tracking event. A stage with a story loads the Story scene first and sets
			// storyBeforeTheStartGame.
			if (Global.stageInfoStatus.isExistStory)
			{
				// ストーリー読み込みあり
				Global.storyBeforeTheStartGame = true;
				LoadingManager.LoadLevel(Scene.Story);
			}
			else
			{
				// ストーリー読み込みなし
				Global.storyBeforeTheStartGame = false;
				LoadingManager.LoadLevel(Scene.Game);
			}
		}
	}

	/// <summary>
	/// areaInfo 取得リクエスト
	/// </summary>
	/// <param name="callBack">成功時に呼ばれるコールバック</param>
	private IEnumerator RequestGetAreaInfoCoroutine(Action<Data.Data_getAreaInfo[], string, string> callBack)
	{
		var waitFlag = true;
		var status = Status.instance;
		object stageObj = null;
		var stageImageName = string.Empty;
		var areaBackGround = string.Empty;
		var url = "user/getTutorialStageInfo";
		var areaReq = new Dictionary<string, object>();
		areaReq["usr_user_id"] = status.userId; // 適当なユーザー情報渡しとく
		ServerAccess.Request(url, areaReq,
			o =>
			{
				var res = new Data_base(o);
				// stage_list is cast to List<object> below, and each element becomes a
				// Data_getAreaInfo.
				stageObj = res.getData("stage_list");

				stageImageName = Data.GetString(res, "main_image_path", null);
				areaBackGround = Data.GetString(res, "image_path", null);
				waitFlag = false;
			}, s => { waitFlag = false; });
		while (waitFlag)
		{
			yield return null;
		}

		// Without a stage_list the callback is skipped, leaving Start's list null so it returns to
		// the start screen.
		if (callBack != null && stageObj != null)
		{
			callBack((stageObj as List<object>).Select(o => new Data.Data_getAreaInfo(o)).ToArray(), stageImageName, areaBackGround);
		}
	}

	/// <summary>
	/// getMyProgress 取得リクエスト
	/// </summary>
	/// <param name="callBack">成功時に呼ばれるコールバック</param>
	private IEnumerator RequestGetMyProgressCoroutine(Action<Data_getMyProgress> callBack)
	{
		var waitFlag = true;
		var userID = Status.instance.userId;
		var url = "star/getMyProgress";
		var progressReq = new Dictionary<string, object>();
		progressReq["user_id"] = userID;
		ServerAccess.Request(url, progressReq,
			o =>
			{
				var res = new Data_getMyProgress(o);
				if (callBack != null)
				{
					callBack(res);
				}
				waitFlag = false;
			}, s => { waitFlag = false; });
		while (waitFlag)
		{
			yield return null;
		}
	}

	/// <summary>
	/// スキップ確認ダイアログ表示コルーチン
	/// </summary>
	/// <param name="callBack">仕様者の選択したボタンがyesならtrue、以外でfalse</param>
	private IEnumerator ShowSkipTutorialDialog(Action<bool> callBack)
	{
		var waitFlag = true;
		var result = 0;
		// The dialog passes the chosen button index. The wait ends on that choice, not when Open
		// returns.
		yield return skipDialog.Open(n =>
			{
				SoundManager.PlaySE(SoundManager.eSeResource.Decide);
				result = n;
				waitFlag = false;
			});

		while (waitFlag)
		{
			yield return null;
		}

		yield return skipDialog.Close();

		if (callBack != null)
		{
			// Button index 0 is reported as true, and any other index as false.
			callBack(result == 0);
		}
	}

	/// <summary>
	/// 完了ダイアログ表示コルーチン
	/// </summary>
	private IEnumerator ShowCompleteDialog()
	{
		var waitFlag = true;
		// The button index is ignored; any press closes the dialog.
		yield return completeDialog.Open(_ =>
			{
				SoundManager.PlaySE(SoundManager.eSeResource.Decide);
				waitFlag = false;
			});

		while (waitFlag)
		{
			yield return null;
		}

		yield return completeDialog.Close();
	}

	/// <summary>
	/// 報酬ウインドウ表示コルーチン
	/// </summary>
	private IEnumerator ShowRewardWindows(Data_getMyProgress dataMyProgress)
	{
		var presentWindow = (RewardWindow)Instantiate(rewardWindowPrefab);
		// Placed under this object's parent at the world origin with unit scale.
		presentWindow.transform.parent = transform.parent;
		presentWindow.transform.localScale = Vector3.one;
		presentWindow.transform.position = Vector3.zero;

		// Statusにアイテム情報書き込みしとく
		Status.instance.itemList = dataMyProgress.item_list;
		Status.instance.ApplyParameter();

		// General rewards are shown to the end before area rewards start.
		yield return presentWindow.ShowRewardWindows(dataMyProgress.rewards, m_IconAtlas, m_MstItem);
		yield return presentWindow.ShowRewardWindows(dataMyProgress.area_rewards, m_IconAtlas, m_MstItem);
	}

	/// <summary>
	/// 音声ロードコルーチン
	/// </summary>
	private IEnumerator LoadSoundCoroutine()
	{
		// Each load request's handle is kept in m_SoundList so UnloadSound can release it.
		// ApplyRequest is awaited after all requests are queued.
		Array.ForEach(m_SeList, se =>
		{
			m_SoundList.Add(SoundManager.RequestLoadSE(se));
		});

		Array.ForEach(m_JingleList, jingle =>
		{
			m_SoundList.Add(SoundManager.RequestLoadJINGLE(jingle));
		});

		Array.ForEach(m_BgmList, bgm =>
		{
			m_SoundList.Add(SoundManager.RequestLoadBGM(bgm));
		});

		yield return SoundManager.ApplyRequest();
	}

	/// <summary>
	/// 音声アンロード
	/// </summary>
	private void UnloadSound()
	{
		foreach (var soundHandle in m_SoundList)
		{
			soundHandle.RequestUnload();
		}
		// Cleared after release, so a repeated call finds no handles.
		m_SoundList.Clear();
	}
	#endregion
}
