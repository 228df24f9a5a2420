/*
 * Shows the stage details popup before play and starts the game from it. Init fills the labels and
 * sprites from a StageInfoStatus and an AreaStatus and stores the button callbacks. Open and Close
 * play the window animations, with touchGard blocking input while they run, and start or stop the
 * coroutine that cycles through the chosen item icons. Pressing play sends a start request to the
 * server. On success the response is copied into Global and Status, an animal selection may run,
 * and a life is spent before the start callback fires. StageInfoStatus holds the stage and area
 * values built from server records.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

public class StageInfo : MonoBehaviour
{
	[SerializeField]
	ItemCheckWindow itemCheckWindow;
	/// <summary>
	/// ステージ番号表示
	/// </summary>
	[SerializeField]
	UILabel stageNumLabel;

	/// <summary>
	/// クリア条件情報表示
	/// </summary>
	[SerializeField]
	UILabel[] clearTargetListLabel;
	[SerializeField]
	UISprite[] clearTargetIcons;
	[SerializeField]
	Transform clearTargetOffset;

	/// <summary>
	/// 獲得点数表示
	/// </summary>
	[SerializeField]
	UILabel[] numCompleteScore;
	[SerializeField]
	UISprite[] completeIcons;
	[SerializeField]
	UILabel highScore;

	/// <summary>
	/// アイテム未装着時のアイコン
	/// </summary>
	[SerializeField]
	UISprite itemIconNull;
	[SerializeField]
	UISprite itemIcon;

	/// <summary>
	/// 制限数字
	/// </summary>
	[SerializeField]
	UILabel numTurnOrTime;

	/// <summary>
	/// 制限情報
	/// </summary>
	[SerializeField]
	UISprite restrictIcon;
	[SerializeField]
	UISprite restrictTextSprite;

	/// <summary>
	/// 特殊ブロック使用時設定画像
	/// </summary>
	[SerializeField]
	UISprite isContinueSprite;
	[SerializeField]
	UISprite isFerverSprite;
	[SerializeField]
	UISprite isSwitchBoardSprite;
	[SerializeField]
	UISprite isSparkSprite;


	[SerializeField]
	BoxCollider touchGard;

	StageInfoStatus stageInfoStatus;
	AreaStatus areaStatus;

	// 達成条件を元に文字列を決める
	delegate void SetComplete(int line, int paramA, int paramB);

	/// <summary>
	/// Indexed by the animal condition's first parameter divided by ten, minus one, so it covers
	/// parameters 10 through 50.
	/// </summary>
	readonly string[] animalNames = { "角犬", "角猫", "角鳥", "角兎", "角ハム" };

	/// <summary>
	/// Maps a CompleteId value to the routine that writes that condition's text and icon into a
	/// given row.
	/// </summary>
	Dictionary<int, SetComplete> completeTextList;

	[SerializeField]
	Animation windowAnime;
	[SerializeField]
	GameObject window;
	/// <summary>
	/// アイテム空のスプライト
	/// </summary>
	[SerializeField]
	UISprite emptyItemIcon;
	/// <summary>
	/// 選択しているアイテム番号
	/// </summary>
	[SerializeField]
	UILabel selectItemNumLabel;

	List<mst_item> mstItem;

	[SerializeField]
	AnimalSelectWindow animalSelectWindow;

	System.Action moveShopCallBack;
	System.Action buttonItemSelectCallBack;
	System.Action buttonGameStartCallBack;
	System.Action buttonBackCallBack;

	/// <summary>
	/// クリアターゲットを設定する
	/// </summary>
	/// <param name="line"></param>
	/// <param name="spriteName"></param>
	private void SetCompleteIcon(int line, string spriteName)
	{
		// The scale is reset to the sprite's default size so icons with different source sizes are
		// drawn at their own proportions.
		clearTargetIcons[line].enabled = true;
		clearTargetIcons[line].spriteName = spriteName;
		clearTargetIcons[line].transform.localScale = Global.GetSpriteDefaultScale(clearTargetIcons[line]);
	}

	/// <summary>
	/// Must run before Open or the play button, because RequestGameStart and the success handler
	/// read the areaStatus and stageInfoStatus stored here. Rows are blanked and icons hidden
	/// first, so rows beyond the stage's condition count stay empty.
	/// </summary>
	public void Init(AreaStatus areaStatus, StageInfoStatus stageInfoStatus, int index, List<mst_item> mstItem, UIAtlas iconAtlas, System.Action moveShopCallBack, System.Action buttonItemSelectCallBack, System.Action buttonGameStartCallBack, System.Action buttonBackCallBack)
	{
		this.moveShopCallBack = moveShopCallBack;
		this.buttonItemSelectCallBack = buttonItemSelectCallBack;
		this.buttonGameStartCallBack = buttonGameStartCallBack;
		this.buttonBackCallBack = buttonBackCallBack;
		this.mstItem = mstItem;

		foreach (var icon in clearTargetIcons)
		{
			icon.enabled = false;
		}

		// クリア条件表記
		completeTextList = new Dictionary<int, SetComplete>();
		completeTextList.Add((int)StageInfoStatus.CompleteId.AllDelete, delegate(int line, int a, int b)
		{
			clearTargetListLabel[line].text = "パネルを全部消そう";
			SetCompleteIcon(line, "spanel502_0001");
		});
		completeTextList.Add((int)StageInfoStatus.CompleteId.XLengthYCount, delegate(int line, int a, int b)
		{
			clearTargetListLabel[line].text = string.Format("{0}枚以上のラインを{1}回引こう", a, b);
			SetCompleteIcon(line, "spanel505_0003");
		});
		completeTextList.Add((int)StageInfoStatus.CompleteId.XScore, delegate(int line, int a, int b)
		{
			clearTargetListLabel[line].text = string.Format("{0}点以上取ろう", a);
			SetCompleteIcon(line, "spanel506_0002");
		});
		completeTextList.Add((int)StageInfoStatus.CompleteId.XAnimalYCount, delegate(int line, int a, int b)
		{
			// For example, a = 30 gives s = 2, which selects animalNames[2] and the sprite
			// "spanel103_0001".
			int s = a / 10 - 1;
			clearTargetListLabel[line].text = string.Format("{0}を{1}匹消そう", animalNames[s], b);
			SetCompleteIcon(line, string.Format("spanel10{0}_0001", s + 1));

		});
		completeTextList.Add((int)StageInfoStatus.CompleteId.XEatYCount, delegate(int line, int a, int b)
		{
			// Sprite number is a plus one, so a = 2 picks "spanel903_0001"; the label text relies
			// on the icon shown beside it.
			clearTargetListLabel[line].text = string.Format("を{0}つ食べきろう", b);
			SetCompleteIcon(line, string.Format("spanel90{0}_0001", a + 1));

		});
		completeTextList.Add((int)StageInfoStatus.CompleteId.XColorYCount, delegate(int line, int a, int b)
		{
			clearTargetListLabel[line].text = string.Format("を{0}枚消そう", b);
			// The parameter is offset by 1000 to form the color id, so a = 3 looks for ColorId
			// 1003. If no entry in Global.colors matches, the icon for this row stays hidden.
			Global.ColorId colorId = (Global.ColorId)(1000 + a);
			foreach (var c in Global.colors)
			{
				if (c == null)
				{
					continue;
				}
				if (c.id == colorId)
				{
					SetCompleteIcon(line, "s" + c.sprite);
					break;
				}
			}
		});
		completeTextList.Add((int)StageInfoStatus.CompleteId.AnyEatXCount, delegate(int line, int a, int b)
		{
			clearTargetListLabel[line].text = string.Format("食べ物を合計{0}皿食べよう", a);
			SetCompleteIcon(line, "spanel900_0001");
		});
		completeTextList.Add((int)StageInfoStatus.CompleteId.AnyPanelXCount, delegate(int line, int a, int b)
		{
			clearTargetListLabel[line].text = string.Format("パネルを{0}枚消そう", a);
			SetCompleteIcon(line, "spanel000_0010");
		});

		for (int i = 0; i < clearTargetListLabel.Length; i++)
		{
			clearTargetListLabel[i].text = string.Empty;
		}

		// index is zero-based, so index 0 shows "ステージ 1".
		this.stageNumLabel.text = "ステージ " + (index + 1);

		this.stageInfoStatus = stageInfoStatus;
		this.areaStatus = areaStatus;

		//制限
		if (stageInfoStatus.stageRestrict == 0)
		{
			// A stageRestrict of 0 picks one icon and text pair; any other value picks the other
			// pair. The same count label is used in both cases.
			restrictIcon.spriteName = "stageselect001_0106";
			restrictTextSprite.spriteName = "stageselect001_0104";
		}
		else
		{
			restrictIcon.spriteName = "stageselect001_0107";
			restrictTextSprite.spriteName = "stageselect001_0105";
		}

		restrictIcon.transform.localScale = Global.GetSpriteDefaultScale(restrictIcon);
		restrictTextSprite.transform.localScale = Global.GetSpriteDefaultScale(restrictTextSprite);

		// "#,0" adds thousands separators: 12345 becomes "12,345" and 0 shows as "0".
		numTurnOrTime.text = string.Format("{0:#,0}", stageInfoStatus.stageRestrictCount);

		// 達成条件
		for (int i = 0; i < stageInfoStatus.completeStatus.Length; i++)
		{
			// Condition i is written to row i. An id with no entry in completeTextList throws
			// here, and more conditions than label rows run past the arrays.
			var id = stageInfoStatus.completeStatus[i].completeID;
			var argA = stageInfoStatus.completeStatus[i].completeParam1;
			var argB = stageInfoStatus.completeStatus[i].completeParam2;
			completeTextList[id](i, argA, argB);
		}

		highScore.text = string.Format("{0:#,0}", stageInfoStatus.highScore);

		// Three rows match the three entries StageInfoStatus puts in starScore. An icon is shown
		// only for stars already earned, so stageStar = 2 lights the first two. Area types other
		// than the three listed leave the sprite name empty.
		for (int i = 0; i < 3; i++)
		{
			int score = stageInfoStatus.starScore[i];
			numCompleteScore[i].text = string.Format("{0:#,0}", score);
			string countIcon = string.Empty;
			switch (areaStatus.areaType)
			{
			case AreaStatus.AreaType.Story:
				countIcon = "result003_0001";
				break;
			case AreaStatus.AreaType.EX:
				countIcon = "result003_0011";
				break;
			case AreaStatus.AreaType.Event:
				countIcon = "result003_0021";
				break;
			}
			completeIcons[i].spriteName = countIcon;
			completeIcons[i].enabled = i < stageInfoStatus.stageStar;
		}

		// Centers the condition block vertically. Rows are 36 apart, and each extra row raises the
		// offset by 18: one row gives -54, three rows give -18, four rows give 0.
		float separate = 36.0f;
		float center = -(separate * 1.5f);
		float ofs = center + (stageInfoStatus.completeStatus.Length * (separate) / 2.0f) - separate / 2;

		clearTargetOffset.localPosition = Vector3.up * ofs;

		//使用制限アイテム
		isContinueSprite.spriteName = stageInfoStatus.canContinue ? "stageselect001_0501" : "stageselect001_0601";
		isFerverSprite.spriteName = stageInfoStatus.isEnableFever ? "stageselect001_0502" : "stageselect001_0602";
		isSwitchBoardSprite.spriteName = stageInfoStatus.isBoardExchange ? "stageselect001_0503" : "stageselect001_0603";
		isSparkSprite.spriteName = stageInfoStatus.isEnableSpark ? "stageselect001_0504" : "stageselect001_0604";

		//アイテムアイコンのアトラスを設定する
		itemIcon.atlas = iconAtlas;
	}

	/// <summary>
	/// Brings the window back without the open animation and without touching touchGard.
	/// </summary>
	public void OnBackFromShop()
	{
		window.SetActive(true);
	}

	/// <summary>
	/// Overwrites the dialog's OK callback, then polls each frame until the dialog reference
	/// compares equal to null. The callback runs only if OK was pressed before that.
	/// </summary>
	IEnumerator WaitClosePopup(Popup dialog, System.Action callback)
	{
		bool isOk = false;
		dialog.callbackOK = () => { isOk = true; };
		while (dialog != null)
		{
			yield return 0;
		}
		if (isOk)
		{
			callback();
		}
	}

	/// <summary>
	/// 戻るボタン
	/// </summary>
	void OnClickBack()
	{
		// The sound plays even when no back callback was given.
		SoundManager.PlaySE(SoundManager.eSeResource.Back);
		if (buttonBackCallBack != null)
		{
			buttonBackCallBack();
		}
	}

	/// <summary>
	/// アイテムのアイコンを切り替えていくコルーチン
	/// </summary>
	/// <returns></returns>
	IEnumerator ItemIconSwitchingCoroutine()
	{


		//残り個数を表示
		selectItemNumLabel.text = ItemManager.itemCount.ToString();
		// Exactly one of the item icon and the empty icon is shown, depending on whether any item
		// is selected.
		itemIcon.gameObject.SetActive(ItemManager.itemCount > 0);
		emptyItemIcon.gameObject.SetActive(ItemManager.itemCount == 0);

		if (ItemManager.itemCount <= 0)
		{
			yield break;
		}


		// Cycles through the selected items every half second, wrapping to 0; with three items it
		// shows 0, 1, 2, 0 and so on. With one item it sets the icon once and ends.
		int dispIndex = 0;
		while (true)
		{
			ItemManager.ItemType nowType = ItemManager.GetItem(dispIndex);
			// Master rows are matched by casting the item type to ulong. When no row matches, the
			// icon keeps its previous sprite.
			mst_item mst = mstItem.FirstOrDefault(i => i.mst_item_id == (ulong)nowType);
			if (mst != null)
			{
				//アイコン表示
				itemIcon.spriteName = mst.image_name + "_0005";
			}
			dispIndex++;
			if (dispIndex >= ItemManager.itemCount) dispIndex = 0;

			//アイテムがひとつしかないなら抜ける
			if (ItemManager.itemCount == 1)
			{
				yield break;
			}

			yield return new WaitForSeconds(0.5f);
		}
	}

	/// <summary>
	/// 始めるボタン
	/// </summary>
	void ButtonPlay(GameObject btn)
	{
		// The guard stays on through the server round trip and is lifted only after the life is
		// spent or the shortage window is dismissed or sends the player to the shop.
		touchGard.enabled = true;
		SoundManager.PlaySE(SoundManager.eSeResource.Decide);
		RequestGameStart();
	}

	/// <summary>
	/// サーバーに対してゲームスタートの送信
	/// </summary>
	void RequestGameStart()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["user_id"] = Status.instance.userId;
		data["area_id"] = areaStatus.id;
		data["stage_id"] = stageInfoStatus.stageID;
		// A fresh token is stored in Global on every request, but it is sent only for Story areas.
		Global.spendLifeToken = DateTime.Now.ToString();
		if (areaStatus.areaType == AreaStatus.AreaType.Story)
		{
			data["token"] = Global.spendLifeToken;
		}
		// Every id ends with a comma, so items 3 and 5 give "3,5,". With no items the field is an
		// empty string.
		string itemList = string.Empty;
		for (int i = 0; i < ItemManager.itemCount; i++)
		{
			itemList += ((int)ItemManager.GetItem(i)).ToString() + ",";
		}
		data["item_id"] = itemList;

		//ライフ消費を送る
		ServerAccess.Request("game/story_start", data, SuccessGameStartRequest);
	}

	/// <summary>
	/// サーバーへのゲームスタート要求成功時
	/// </summary>
	/// <param name="obj"></param>
	void SuccessGameStartRequest(object obj)
	{
		// Only SUCCESS and FAILED_USE_LIFE are handled; other result codes take neither branch.
		Data.ScoreAttackStart data = new Data.ScoreAttackStart(obj);
		if (data.result == Data.ScoreAttackStart.SUCCESS)
		{
			//成功 -> ライフを減らし、ゲーム開始

			//オブジェクトに格納
			Global.stageInfoStatus = stageInfoStatus;
			Global.stageTypeData = data.stage_data;
			Global.gameImage = data.game_image;
			Status.instance.SetLife(data.life_data.stored_life);
			Status.instance.SetLifeRegainTime(data.life_data.regain_time);
			Status.instance.itemList = data.item_list;
			// Writes each returned animal's attack and level into the shared data from
			// Global.GetAnimalData, before ApplyParameter.
			foreach (var animal in data.animal_list)
			{
				Data_animal a = Global.GetAnimalData((Global.AnimalType)animal.mst_animal_id);
				a.atk = animal.user_animal_atk;
				a.level = animal.user_animal_lv;
			}
			Status.instance.ApplyParameter();

			//コールバック
			SoundManager.PlaySE(SoundManager.eSeResource.Dog);
			SoundManager.StopBGM(0.0f);
			StartCoroutine(GameStartCoroutine());
		}
		else if (data.result == Data.ScoreAttackStart.FAILED_USE_LIFE)
		{
			//ライフ不足じゃった
			itemCheckWindow.Open(
				() =>
				{
					// Retry resends the whole request while touchGard stays enabled.
					RequestGameStart();
				},
				() =>
				{
					touchGard.enabled = false;
					GoShop();
				},
				() =>
				{
					touchGard.enabled = false;
				});
		}
	}

	/// <summary>
	/// ゲーム開始コルーチン
	/// </summary>
	IEnumerator GameStartCoroutine()
	{
		// Reads Global.stageTypeData, so it depends on the success handler having stored it first.
		Global.AnimalType[] containedAnimals = Global.ExtractContainedAnimals(Global.stageTypeData).ToArray();
		if (ItemManager.CheckItem(ItemManager.ItemType.EliteForce))
		{
			//エリートフォース
			yield return StartCoroutine(AnimalSelectCoroutine(containedAnimals));
		}

		// The start callback runs only after UseLife completes, and touchGard is released only
		// after that callback returns.
		StatusBar.Access(
			bar =>
			{
				bar.UseLife(
					() =>
					{
						if (buttonGameStartCallBack != null)
						{
							buttonGameStartCallBack();
						}
						touchGard.enabled = false;
					});
			});
	}

	/// <summary>
	/// 動物の選択コルーチン
	/// </summary>
	IEnumerator AnimalSelectCoroutine(Global.AnimalType[] animals)
	{
		// The flag clears only after an animal is picked and the close animation has finished. The
		// pick is stored in ItemManager.restAnimalType.
		bool waitFlag = true;
		animalSelectWindow.Open(animals, a =>
		{
			ItemManager.restAnimalType = a;
			animalSelectWindow.Close(() =>
			{
				waitFlag = false;
			});
		});
		while (waitFlag)
		{
			yield return null;
		}
	}

	/// <summary>
	/// ショップへ飛ぶ
	/// </summary>
	void GoShop()
	{
		// Uses the shop callback stored by Init; OnBackFromShop reactivates the window on return.
		moveShopCallBack();
	}

	/// <summary>
	/// アイテム選択用
	/// </summary>
	void ButtonItem()
	{
		//クリック音
		SoundManager.PlaySE(SoundManager.eSeResource.Decide);
		//アイテムウィンドうを開く
		if (buttonItemSelectCallBack != null)
		{
			//バックで戻れるようにしておく
			buttonItemSelectCallBack();
		}
	}

	/// <summary>
	/// 外から呼ばれるオープンメソッド
	/// </summary>
	public YieldInstruction Open(System.Action callBack = null)
	{
		//残り個数を表示
		selectItemNumLabel.text = ItemManager.itemCount.ToString();
		// The count and icons are refreshed here before the animation. ItemIconSwitchingCoroutine
		// repeats this step when it starts.
		itemIcon.gameObject.SetActive(ItemManager.itemCount > 0);
		emptyItemIcon.gameObject.SetActive(ItemManager.itemCount == 0);

		return StartCoroutine(OpenWindowAnime(callBack));
	}

	/// <summary>
	/// インする
	/// </summary>
	IEnumerator OpenWindowAnime(System.Action callBack = null)
	{
		window.SetActive(true);
		touchGard.enabled = true;
		// Started by name so that CloseWindowAnime can stop it with StopCoroutine using the same
		// string; Unity stops string-started coroutines only that way.
		StartCoroutine("ItemIconSwitchingCoroutine");
		windowAnime.Play("Popup_In");
		// The animation is polled once per frame, and touchGard blocks taps until it ends.
		while (windowAnime.isPlaying)
		{
			yield return null;
		}
		touchGard.enabled = false;
		if (callBack != null)
		{
			callBack();
		}
	}

	/// <summary>
	/// 外から呼ばれるクローズメソッド
	/// </summary>
	public YieldInstruction Close(System.Action callBack = null)
	{
		return StartCoroutine(CloseWindowAnime(callBack));
	}

	IEnumerator CloseWindowAnime(System.Action callBack = null)
	{
		touchGard.enabled = true;
		StopCoroutine("ItemIconSwitchingCoroutine");
		windowAnime.Play("Popup_Out");
		while (windowAnime.isPlaying)
		{
			yield return null;
		}
		touchGard.enabled = false;
		if (callBack != null)
		{
			callBack();
		}
		// The window is deactivated after the callback, so the callback still runs while the
		// window is active.
		window.SetActive(false);
	}
}

/// <summary>
/// Copies the stage and area records received from the server into properties that StageInfo and
/// Global read, turning integer flags into booleans.
/// </summary>
public class StageInfoStatus
{
	public struct CompleteStatus
	{
		public int completeID;
		public int completeParam1;
		public int completeParam2;
		public int completeSecret;
	}

	/// <summary>
	/// The values must match the complete_id numbers from the server and the keys registered in
	/// StageInfo.Init. Ids not listed here, such as 5 or 13, have no display routine.
	/// </summary>
	public enum CompleteId
	{
		AllDelete = 0,
		XLengthYCount = 1,
		XScore = 2,
		XAnimalYCount = 3,
		XEatYCount = 4,
		XColorYCount = 6,
		AnyEatXCount = 12,
		AnyPanelXCount = 14,
	}

	public StageInfoStatus(Data.Data_stageInfo stageInfo, Data.Data_getAreaInfo areaInfo, string mainImagePath)
	{
		stageID = stageInfo.stage_id;
		stageRestrict = stageInfo.stage_restrict;
		stageRestrictCount = stageInfo.stage_restrict_count;
		// The order is star 1 to star 3, and StageInfo reads the scores by index 0 to 2.
		starScore = new int[]{stageInfo.star_1_score,stageInfo.star_2_score,stageInfo.star_3_score};
		clearStatus = areaInfo.clear_cd;
		highScore = areaInfo.highscore;
		chipRatio = stageInfo.chip_ratio;
		// Any nonzero value counts as true, not only 1.
		isBoardExchange = stageInfo.board_exchange == 0 ? false : true;
		isEnableFever = stageInfo.fever_flag == 0 ? false : true;
		isEnableSpark = stageInfo.spark_flag == 0 ? false : true;
		canContinue = stageInfo.continue_possible.continue_flag == 0 ? false : true;
		bgmNo = stageInfo.bgm_no;
		continueCubeNum = areaInfo.continue_cube;
		isExistStory = areaInfo.story_exist == 0 ? false : true;
		continueParam = stageInfo.continue_possible.continue_param;
		possibleItemList = stageInfo.possible_item_list;
		checkMateType = stageInfo.check_mate_type;
		stageStar = areaInfo.stageStar;
		possibleItemList = stageInfo.possible_item_list;
		this.mainImagePath = mainImagePath;

		// One entry per server condition. StageInfo draws one row for each entry and uses the
		// count for vertical centering.
		completeStatus = new CompleteStatus[stageInfo.complete_list.Length];
		for (int i = 0; i < stageInfo.complete_list.Length; ++i)
		{
			completeStatus[i] = new CompleteStatus()
			{
				completeID = stageInfo.complete_list[i].complete_id,
				completeParam1 = stageInfo.complete_list[i].complete_param1,
				completeParam2 = stageInfo.complete_list[i].complete_param2,
				completeSecret = stageInfo.complete_list[i].complete_secret
			};
		}
	}

	/// <summary>
	/// ステージ番号
	/// </summary>
	public int stageID { get; set; }
	/// <summary>
	/// 制限情報
	/// </summary>
	public int stageRestrict { get; set; }
	/// <summary>
	/// 制限値
	/// </summary>
	public int stageRestrictCount { get; set; }
	/// <summary>
	/// 達成条件
	/// </summary>
	public CompleteStatus[] completeStatus { get; private set; }
	/// <summary>
	/// スコア配列
	/// </summary>
	public int[] starScore { get; set; }
	/// <summary>
	/// どこまでストーリーが進んでいるか
	/// </summary>
	public int clearStatus { get; set; }
	/// <summary>
	/// ハイスコア
	/// </summary>
	public int highScore { get; set; }
	/// <summary>
	/// チップの出現確率倍率
	/// </summary>
	public float chipRatio { get; set; }
	/// <summary>
	/// 盤面交換できるかどうか
	/// </summary>
	public bool isBoardExchange { get; set; }
	/// <summary>
	/// ボムアイテム設置可能かどうか
	/// </summary>
	public bool isEnableFever { get; set; }
	/// <summary>
	/// スパーク設置可能かどうか
	/// </summary>
	public bool isEnableSpark { get; set; }
	/// <summary>
	/// コンティニューが設定できるかどうか
	/// </summary>
	public bool canContinue { get; set; }
	/// <summary>
	/// 出現小判数
	/// </summary>
	public int continueCubeNum { get; set; }
	/// <summary>
	/// ストーリー表示
	/// </summary>
	public bool isExistStory { get; set; }
	/// <summary>
	/// 特訓の値 masterで決まっている
	/// </summary>
	public int continueParam { get; set; }
	/// <summary>
	/// 使用可能アイテム
	/// </summary>
	public int[] possibleItemList { get; set; }

	/// <summary>
	/// 詰みチェックタイプ
	/// </summary>
	public int checkMateType { get; set; }
	/// <summary>
	/// ステージのメイン画像パス
	/// </summary>
	public string mainImagePath { get; set; }
	/// <summary>
	/// ステージで獲得した星の数
	/// </summary>
	public int stageStar { get; set; }

	/// <summary>
	/// ステージのbgmno
	/// </summary>
	public int bgmNo { get; set; }
}
