
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using AnimationOrTween;
#if UNITY_IOS || UNITY_ANDROID
using Tapjoy;
#endif


public partial class DralaVanPaz : MonoBehaviour
{

	void Update ()
	{
		{
			// 危険演出
			if (!dangerFrameAnim.isPlaying && !isPause) {
				dangerFrameObject.SetActive (false);
			}
			if (isGameStart && endCheck.Check()) {
				StartCoroutine (GameEndCoroutine ());
			}

			if (isPause) {
				return;
			}
			if (isTimeStop) {
				CheckTimeStart ();
			}
			if (restricType == Global.RestrictType.Time) {

				if (isGameStart && (gameTime > 0)) {
					if(IsActiveTimeCount()){
						SetGameTime (gameTime - Time.deltaTime);
						playGameTime += Time.deltaTime;
					}
					if (gameTime < Global.timeSuperDanger) {
						dangerFrameObject.SetActive (true);
						dangerFrameAnim.wrapMode = WrapMode.Loop;
						dangerFrameAnim.CrossFade ("DangerFrame3");
						TimeDanger (eDangerType.TooDanger);
					} else if (gameTime < Global.timeTooDanger) {
						dangerFrameObject.SetActive (true);
						dangerFrameAnim.wrapMode = WrapMode.Loop;
						dangerFrameAnim.CrossFade ("DangerFrame2");
						TimeDanger (eDangerType.Danger);
					} else if (gameTime < Global.timeDanger) {
						dangerFrameObject.SetActive (true);
						dangerFrameAnim.wrapMode = WrapMode.Loop;
						dangerFrameAnim.CrossFade ("DangerFrame1");
						TimeDanger (eDangerType.Danger);
					} else {
						if (isHurryUp) {
							InitTimeDanger ();
						}
					}
				}
			} else if (restricType == Global.RestrictType.Turn) {

			}

			// フィーバー時の背景を進ませる
			if (CONST_START_FEVER_COUNT <= feverCount) {
				FeverWave ();
				FlashFeverBack ();
			}

			// ウサギにフラッグを渡されてジャンプした時の移動先にエフェクト
			if (animal != null && animal.IsJumping ()) {
				animalFlyEffect.Play (animal.transform.position, 0f);
			}

			// 入力対応
			if (isGameStart) {

				bool isEnableTouch = false;
				Vector2 touchPos = Vector2.zero;
				if (Input.touchCount > 0) {
					Touch touch = Input.GetTouch (0);
					if(touch.phase == TouchPhase.Stationary || touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Began){
						isEnableTouch = true;
						touchPos = touch.position;
					}
				}
				if (pressPanel != null) {
					int executeInstruction = 0;
					if (isEnableTouch) {
						pressTime = 0.0f;
					} else {
						pressTime += Time.deltaTime;
						if (pressTime >= 0.08f) {
							executeInstruction = 1;
						}
					}
					if (executeInstruction == 1) {
						panelSlideWaitTime = 0.0f;
						TurnEnd ();
					}
					if(isEnableTouch){
						if(oldTouchPos == Vector2.zero){
							oldTouchPos = touchPos;
						}
						DralaVanPanel[] halfwayPanels = GetHalfwayPanels(oldTouchPos, touchPos);
						foreach(DralaVanPanel panel in halfwayPanels){
							MouseOver(panel);
						}
						if(halfwayPanels.Length <= 0){
							MouseOver(null);
						}else{
							// スライド上昇のチェック
							if(IsPanelSlideEnable()){
								// 矢印の表示チェック
								if(!moveArrow.enabled){
									if(lastPanel == halfwayPanels[halfwayPanels.Length - 1]){
										panelSlideWaitTime += Time.deltaTime;
										if(panelSlideTargetTime <= panelSlideWaitTime){
											panelSlideWaitTime = panelSlideTargetTime;
											StartCoroutine("MoveUp", touchPos);
										}
									}
								}
							}
						}
						oldTouchPos = touchPos;
						UpdateSelectPanelNum(touchPos);
					}
					if(moveArrow.enabled){
						UpdateMoveArrowPos(isEnableTouch, touchPos);
					}
				}


				if (IsEndTurn () && gameTime > 0 && pressPanel != null) {
					if(CheckCallNextPanels()){
						// 消去演出開始
						if(feverCountDogs.gameObject.activeInHierarchy)
							feverCountDogs.SetTrigger(animatorReleaseTriggerID);
						if(feverExecDogs.gameObject.activeInHierarchy)
							feverExecDogs.SetTrigger(animatorReleaseTriggerID);
						StartCoroutine(NextPanels());
					}else{
						CancelPressPanels();
					}
				}
			}
		}
	}

	//Coroutine ゲーム終了処理
	IEnumerator GameEndCoroutine ()
	{
		// ゲーム終了のSE再生
		seTimeupData.Play ();

		isGameStart = false;

		// タッチ不能にする
		PanelTouchLock (true);
		// パネルとライトを消す
		SetEnablePanelBackLights (false);

		// 選択中の図形があれば消す
		if (!isRunningDeletePanel) {
			TurnEnd ();
			if (CheckCallNextPanels ()) {
				yield return StartCoroutine(NextPanels());
			} else {
				SetSelectNumActive(false);
				foreach (DralaVanPanel panel in usePanels) {
					panel.SetColor (new Color (1, 1, 1, 1));
					panel.selectNo = -1;
					panel.isFever = false;
					panel.PlayScaleAnime (1, 1);
				}
				ClearUseLine ();
			}
		}

		StartCoroutine ("MoveDown");

		// お手伝いの終了処理系
		// フィーバーしていたら終了させる
		if (IsFever ()) {
			EndFever ();
			feverExecDogs.CrossFade (Animator.StringToHash ("Wait"), 0.1f);
		}
		foreach (DralaVanCharacter chara in noFeverCharaList) {
			chara.EndAnim ();
		}
		InitTimeDanger ();		// ゲームが終わったらタイムアップ演出は消す
		isGameEnd = true;
		panelSlideWaitTime = 0.0f;			// パネル上昇を２度操作制限しないように残っている時間をクリア。

		while (isExecItem) {
			yield return null;
		}

		while (isRunningDeletePanel) {
			yield return null;
		}

		while(animal != null){
			yield return null;
		}

		if (Global.stageInfoStatus.isEnableSpark) {
			// 光るパネルは、最後に向こうから手前にに消す演出
			bool isExecSpark;
			do {
				usePanels.Clear();
				isExecSpark = false;
				foreach (DralaVanPanel panel in panels) {
					if (panel != null && panel.specialType == Global.SpecialPanel.Spark) {
						panel.SetPanelStatus (Global.SpecialPanel.SparkWait1, panel.color, panel.animal, Global.ColorId.None);
						isExecSpark = true;
					}
				}
				if(isExecSpark)
					yield return StartCoroutine(DeleteSparkPanels());
			} while(isExecSpark);

			// ゲーム終了時のパネル特殊色解除
			EndDeletePanelColor();

			while (isRunningDeletePanel) {
				yield return null;
			}
			while(animal != null) {
				yield return null;
			}
		}

		foreach (DralaVanPanel panel in panels) {
			if (panel != null) panel.StopAllEffect ();
		}

		TurnEnd ();
		lastPanel = null;
		firstPanel = null;
		pressPanel = null;
		m_Combo = 0;

		// ゲーム終了後は使用パネルを初期化しておく。（次にゲーム開始した時に残っていると面倒なのと、最後の表示演出とかが面倒なので。）
		usePanels.Clear();
		scoreMultiColorCross = 1.0f;

		if (isLastBonus) {
			ItemManager.ClearItem ();
			StartCoroutine (StopLastBonus ());
		} else {
			switch (Global.gameMode) {
			case Global.GameMode.ScoreAttack:
				{
					timeOverSprite.gameObject.SetActive (true);
					timeOverSprite.Play ();

					// ゲームクリアアニメが終了するまで待機
					while (timeOverSprite.isPlaying) {
						yield return null;
					}
					StartCoroutine (EndScoreAttackCoroutine ());
				}
				break;
			case Global.GameMode.Story:
				{
					if (successCheck.Check()) {
						ItemManager.ClearItem ();
						StartCoroutine (EndStorySuccessCoroutine ());
					} else {
						StartCoroutine (EndStoryFailedCoroutine ());
					}
				}
				break;
			default:
				{
					break;
				}
			}
		}
	}

	//タッチした座標にあるパネル番号の更新
	private void UpdateSelectPanelNum(Vector3 touchPos){
		Vector3 pos = useCam.ScreenToWorldPoint (touchPos);
		pos.z = m_SelectPanelNumTrans.position.z;
		m_SelectPanelNumTrans.position = pos;
		pos = m_SelectPanelNumTrans.localPosition;
		pos.x += panelRoot.localPosition.x - panelRootDmy.localPosition.x;
		pos.y += panelRoot.localPosition.y - panelRootDmy.localPosition.y + 135;
		pos.z = 0.0f;
		m_SelectPanelNumTrans.localPosition = pos;

		int upCnt = CalcFeverGaugeUpCount (selectPanelNum);
		float flashScale = 0.0f;
		if(0 < upCnt){
			if(IsFever()){
				flashScale = 1.2f;
			}else{
				flashScale = 0.6f + upCnt * 0.2f;
			}
		}
		float angle = (Time.deltaTime * 90);
		if(IsFever()){
			angle *= 3.0f;
		}else{
			angle *= (float)upCnt;
		}
		m_SelectPanelNumFlashTrans.localScale = new Vector3(flashScale, flashScale, 1.0f);
		m_SelectPanelNumFlashTrans.Rotate(0.0f, 0.0f, angle);
	}

	// 矢印の位置更新用関数
	private void UpdateMoveArrowPos(bool isEnableTouch, Vector3 touchPos){
		Vector3 dmyPos = panelRoot.localPosition - panelRootDmy.localPosition;
		if (isEnableTouch) {
			Vector3 mousePos = useCam.ScreenToWorldPoint (touchPos);
			moveArrow.transform.position = mousePos;
			moveArrow.transform.localPosition = new Vector3 (moveArrow.transform.localPosition.x + dmyPos.x, moveArrow.transform.localPosition.y + dmyPos.y, -20);
			moveLine.transform.position = mousePos;
			moveLine.transform.localPosition = new Vector3 (moveLine.transform.localPosition.x, moveLine.transform.localPosition.y, -19);
		} else {
			moveArrow.transform.localPosition = new Vector3 (moveLine.transform.localPosition.x + dmyPos.x, moveLine.transform.localPosition.y + dmyPos.y, -20);
		}

		float length = Mathf.Abs (dmyPos.y - moveArrow.transform.localScale.y);
		moveLine.transform.localScale = new Vector3 (10, Mathf.Clamp (length, 0, length), 1);
	}

	// ゲームクリア描画演出
	private IEnumerator PlayGameClearAnimationCoroutine ()
	{
		gameClearAnimation.gameObject.SetActive (true);
		gameClearAnimation.Play ();

		// ゲームクリアアニメが終了するまで待機
		while (gameClearAnimation.isPlaying) {
			yield return null;
		}

		gameClearAnimation.gameObject.SetActive (false);
	}

	// ゲームオーバー描画演出
	private IEnumerator PlayGameOverAnimationCoroutine ()
	{
		gameOverSprite.gameObject.SetActive (true);
		gameOverSprite.Play ();

		// ゲームオーバーアニメが終了するまで待機
		while (gameOverSprite.isPlaying) {
			yield return null;
		}

		gameOverSprite.gameObject.SetActive (false);
	}

	// 二点から取れる点の座標list
	// 補間もかける
	private Vector2[] GetHalfwayPoints(Vector2 from, Vector2 to){
		float calcScreenRatio = screenRatio * 90.0f * 0.7f;
		
		Vector2 dist = to - from;
		int num = (int)(Mathf.Max(Mathf.Abs(dist.x), Mathf.Abs(dist.y)) / calcScreenRatio) + 1;
		Vector2 each = dist / num;
		List<Vector2> list = new List<Vector2>();
		for(int i = 0; i < num + 1; ++i){
			list.Add(from + each * i);
		}
		return list.ToArray();
	}
	
	private DralaVanPanel[] GetHalfwayPanels(Vector2 from, Vector2 to){
		List<DralaVanPanel> list = new List<DralaVanPanel>();
		foreach(Vector2 pos in GetHalfwayPoints(from, to)){
			DralaVanPanel panel = ScreenToPanel(pos);
			if(panel == null) continue;
			
			list.Add(panel);
		}
		return list.ToArray();
	}

	private DralaVanPanel ScreenToPanel(Vector2 pos){
		Ray ray = useCam.ScreenPointToRay(pos);
		RaycastHit hit;
		if (Physics.Raycast(ray, out hit))
		{
			if (hit.collider == null) return null;
			DralaVanPanelColl collObj = hit.collider.GetComponent<DralaVanPanelColl>();
			if(null != collObj && null != collObj.panel){
				return collObj.panel;
			}
		}
		return null;
	}

	// 残り時間が０になった時の後処理部分
	private void GameEndClear ()
	{
		seTimeupData.Play ();

		// 残っている曲を消す
		SoundManager.StopBGM (0.0f);

		// タッチ不能にする
		PanelTouchLock (true);
		// パネルとライトを消す
		SetEnablePanelBackLights (false);
		StatusBar.Access (delegate(StatusBar bar) {
			bar.PlayIn ();
		});

		// お手伝いの終了処理系

		// フィーバーしていたら終了させる
		EndFever ();

		// 選択中の図形があれば消す
		foreach (DralaVanPanel panel in usePanels) {
			panel.SetColor (new Color (1, 1, 1, 1));
			panel.selectNo = -1;
			panel.isFever = false;
			panel.PlayScaleAnime (1, 1);
		}
		ClearUseLine ();

		isGameStart = false;

		foreach (DralaVanCharacter chara in noFeverCharaList) {
			chara.EndAnim ();
		}
	}

	// 残り時間が０でさらにゲームオーバーで終了した時の後処理部分
	private void GameEndGameOver ()
	{
		seTimeupData.Play ();

		// 残っている曲を消す
		SoundManager.StopBGM (0.0f);

		// タッチ不能にする
		PanelTouchLock (true);
		// パネルとライトを消す
		SetEnablePanelBackLights (false);
		StatusBar.Access (delegate(StatusBar bar) {
			bar.PlayIn ();
		});

		// フィーバーしていたら終了させる
		EndFever ();

		foreach (DralaVanPanel panel in usePanels) {
			panel.SetColor (new Color (1, 1, 1, 1));
			panel.selectNo = -1;
			panel.isFever = false;
			panel.PlayScaleAnime (1, 1);
		}
		ClearUseLine ();

		isGameStart = false;

		foreach (DralaVanCharacter chara in noFeverCharaList) {
			chara.EndAnim ();
		}
	}

	//ターンを終了にする
	private void TurnEnd ()
	{
		if (isTurnEnd)
			return;
		// タッチ不能にする
		PanelTouchLock (true);
		// パネルのライトを消す
		SetEnablePanelBackLights (false);

		isTurnEnd = true;
	}
	
	//ターンを開始する
	private void TurnStart ()
	{
		if (!isTurnEnd)
			return;
		// タッチ可能にする
		PanelTouchLock (false);

		isTurnEnd = false;

		// パネルライトを点ける
		UpdatePanelBackLights ();
		SetEnablePanelBackLights (true);
		checkDeleteSpecialPanel = false;
	}

	//ターン終了かどうかを返す
	private bool IsEndTurn ()
	{
		return isTurnEnd;
	}

	private int[] addPointList {
		get {
			return appConfigData.add_point_list;
		}
	}

	//コンボ数に対してのポイントを返す
	private int GetAddPoint (int comboNum)
	{
		if (0 <= comboNum) {
			comboNum = Mathf.Clamp (comboNum, 0, addPointList.Length - 1);
			return addPointList [comboNum];
		}
		return 0;
	}

	// フィーバーで消した場合の点数計算
	private int GetFeverScore (int count)
	{
		int score = 0;

		for (int i = 0; i < count; ++i) {
			score += GetAddPoint (i);
		}
		return score;
	}

	// 指定色を異なる色に変更する
	public void ChangeColor (Global.ColorId targetColor, Global.ColorId afterColor)
	{
		foreach (DralaVanPanel panel in panels) {
			if (panel == null) {
				continue;
			}
			if(panel.color != targetColor){
				continue;
			}
			Global.ColorId afterChangeColor = Global.ColorId.None;
			if(panel.changeColor != null){
				afterChangeColor = panel.changeColor.id;
			}
			panel.SetPanelStatus (panel.specialType, afterColor, panel.animal, afterChangeColor);
			panel.PlayColorAnime();
			panel.ChangeColorCall();
		}
	}
	
	public IEnumerator ChangeFoodEnd ()
	{
		while (isRunningDeletePanel) {
			yield return null;
		}
		foreach (DralaVanPanel panel in panels) {
			if (panel == null) {
				continue;
			}
			panel.ChangeFoodCall (this);
		}
		yield return null;
	}
	
	// 食べられる演出が終了した
	// panel個別のコールバックも追加する
	public void EatEndFood (int eatEndScore)
	{
		SetScore(score + eatEndScore);
		foreach (DralaVanPanel panel in panels) {
			if (panel == null) {
				continue;
			}
			panel.EatEndCall (this);
		}
		currentFood.MoveStart (null);
		++currentFoodIndex;
		currentFoodIndex %= foods.Length;
		currentFood.Initialize ();
		currentFood.SetupNewFoodPosition ();


		// 移動開始
		currentFood.MoveStart(
			delegate{
				seEatEndData.Play ();
				currentFood.animation.Play ();
				StartCoroutine (ChangeFoodEnd ());
			}
		);
		stageBackGround.StartMove ();
	}
	
	// スライドしてくるかどうか
	private bool IsPanelSlideEnable ()
	{
		return (0.0f < panelSlideTargetTime);
	}
	
	// フィーバーで現在最少の色と最大の色を見つける
	private void GetLittleAndLargestColor (Global.ColorId[] colors, ref Global.ColorId little, ref Global.ColorId largest)
	{
		int len = colors.Length;
		
		// フィーバー対象のパネル色の中で最少のもの
		int[] colorCnts = new int[len];
		
		int little_cnt = 42;
		int large_cnt = 0;
		for (int i = 0; i < len; ++i) {
			colorCnts [i] = 0;
			foreach (DralaVanPanel panel in panels) {
				if (panel != null && panel.color == colors [i]) {
					colorCnts [i]++;
				}
			}
			little_cnt = Mathf.Min (little_cnt, colorCnts [i]);
			large_cnt = Mathf.Max (large_cnt, colorCnts [i]);
		}
		
		List<Global.ColorId> little_list = new List<Global.ColorId> ();
		List<Global.ColorId> large_list = new List<Global.ColorId> ();
		for (int i = 0; i < len; ++i) {
			if (colorCnts [i] == little_cnt) {
				little_list.Add (colors [i]);
			}
			if (colorCnts [i] == large_cnt) {
				large_list.Add (colors [i]);
			}
		}
		
		little_list = ShuffleArray (little_list);
		little = little_list [0];
		large_list = ShuffleArray (large_list);
		largest = large_list [0];
	}

	// フィーバーで現在最少の色を見つける
	private Global.ColorId GetLittleColor (Global.ColorId[] colors)
	{
		
		// フィーバー対象のパネル色の中で最少のもの
		int[] colorCnts = new int[colors.Length];
		
		int little_cnt = 42;
		for (int i = 0; i < colors.Length; ++i) {
			colorCnts [i] = 0;
			foreach (DralaVanPanel panel in panels) {
				if (panel != null && panel.color == colors [i]) {
					colorCnts [i]++;
				}
			}
			little_cnt = Mathf.Min (little_cnt, colorCnts [i]);
		}
		
		List<Global.ColorId> little_list = new List<Global.ColorId> ();
		
		for (int i = 0; i < colorCnts.Length; ++i) {
			if (colorCnts [i] == little_cnt) {
				little_list.Add (colors [i]);
			}
		}
		
		little_list = ShuffleArray (little_list);
		return little_list [0];
	}

	// フィーバーで現在最大の色を見つける
	private Global.ColorId GetLargestColor (Global.ColorId[] colors)
	{
		// フィーバー対象のパネル色の中で最大のもの
		int[] colorCnts = new int[colors.Length];
		
		int large_cnt = 0;
		for (int i = 0; i < colors.Length; ++i) {
			colorCnts [i] = 0;
			foreach (DralaVanPanel panel in panels) {
				if (panel != null && panel.color == colors [i]) {
					colorCnts [i]++;
				}
			}
			large_cnt = Mathf.Max (large_cnt, colorCnts [i]);
		}
		
		List<Global.ColorId> large_list = new List<Global.ColorId> ();

		for (int i = 0; i < colorCnts.Length; ++i) {
			if (colorCnts [i] == large_cnt) {
				large_list.Add (colors [i]);
			}
		}
		
		large_list = ShuffleArray (large_list);
		return large_list [0];
	}

	// フィーバーの継続ができるかのチェック
	// Flagだとnullの時に困るので、int値を見て削除判定
	private bool DoContinueFever (int selectPanelNum)
	{
		if (continueFeverCount >= maxFeverCount)
			return false;

		return selectPanelNum >= feverJudgePanelCountList [0];
	}
	//////////////////////////////////////////////
	IEnumerator ShowGetScoreText(int score, Vector3 pos, float wait)
	{
		if (getScoreBuffer == null) {
			getScoreBuffer = new Stack<Animation>();
		}

		yield return new WaitForSeconds (wait);

		if (pos.x <= CONST_POS_X_LEFT_LIMIT_COUNT_TEXT) {
			pos = new Vector3 (pos.x + CONST_BLOCK_WIDTH_HALF, pos.y, pos.z);
		} else if (pos.x >= CONST_POS_X_RIGHT_LIMIT_COUNT_TEXT) {
			pos = new Vector3 (pos.x - CONST_BLOCK_WIDTH_HALF, pos.y, pos.z);
		}

		pos = new Vector3 (pos.x, pos.y + 0.1f, pos.z);

		Animation getScore = null;
		if (0 < this.getScoreBuffer.Count) {
			getScore = getScoreBuffer.Pop();
		} else {
			getScore = Instantiate(this.getScorePrefab) as Animation;
			pauseObjectList.Add(new PauseableAnimation(getScore));
		}
		getScore.gameObject.SetActive (true);

		GetScoreNum scoreNum = getScore.GetComponentInChildren<GetScoreNum>();

		Transform trans = getScore.transform;
		trans.parent = panelRoot;
		trans.localScale = Vector3.one;

		scoreNum.Show (score, pos);

		getScore.Play ();

		StartMiniCoroutine (delegate {
			if(getScore.isPlaying || isPause) {
				return true;
			}
			getScoreBuffer.Push(getScore);
			getScore.gameObject.SetActive (false);
			return false;
		});

		yield return null;
	}

	public void ShowGetEatEndScoreText(int score)
	{
		getScoreEatEndBase.gameObject.SetActive(true);
		getEatEndScoreNum.Show (score, new Vector3 (200.0f, 230.0f, 0));
		getScoreEatEndBase.Play ();

		StartMiniCoroutine (delegate {
			if(getScoreEatEndBase.isPlaying || isPause) {
				return true;
			}
			getScoreEatEndBase.gameObject.SetActive(false);
			return false;
		});
	}

	private DralaVanNumCount GetNumCount()
	{
		if (numCountBuffer == null) {
			numCountBuffer = new Stack<DralaVanNumCount>(32);
		}

		DralaVanNumCount obj;
		if (0 < this.numCountBuffer.Count) {
			obj = numCountBuffer.Pop();
		} else {
			obj = Instantiate(this.numCount) as DralaVanNumCount;
			pauseObjectList.Add(obj);
		}
		obj.gameObject.SetActive(true);
		
		return obj;
	}

	private void ReleaseNumCount(DralaVanNumCount obj)
	{
		numCountBuffer.Push(obj);
		obj.gameObject.SetActive(false);
	}

	private Color GetComboNumColor(int selectPanelNum)
	{
		int gauge = CalcFeverGaugeUpCount (selectPanelNum);
		return comboNumColors[gauge];
	}

	// 時間増加の表示
	IEnumerator GetTimeCountShow(float getTimeNum, Vector3 pos, float wait)
	{
		yield return new WaitForSeconds (wait);
		
		DralaVanNumCount getTime = GetNumCount();
		getTime.Show ((int)getTimeNum, pos, panelRoot, DralaVanNumCount.TypeNumCount.GET_TIME, new Color32(128, 207, 255, 255));

		while (getTime.isEnable) {
			yield return null;
		}
		ReleaseNumCount(getTime);
	}


	// チップ取得の表示
	private void ShowChipGet (Vector3 pos, ChipGet.ePlayMode mode)
	{
		ChipGet chipGet = Instantiate (chipGetPrefab) as ChipGet;
		chipGet.Show (new Vector3 (pos.x, pos.y, -1), panelRoot, mode);
	}

	private void ShowChipGet (Vector3 pos, ChipGet.ePlayMode mode, float wait)
	{
		MiniInvoke (
			delegate {
				ShowChipGet (pos, mode);
			},
			new WaitForSeconds (wait)
		);
	}

	private void ResultAppear ()
	{
		if (!resultPanel.activeInHierarchy) {

			jingleResultData.Play ();

			// リザルト表示
			resultPanel.SetActive (true);
			resultPanelAnimation.Play ();

		} else if (!resultPanelAnimation.isPlaying) {
			ProductViewScore ();
		}
		button.SetActive (true);
		button.GetComponentInChildren<UILabel> ().text = "End";
		// リトライ選択肢
		buttonRetry.SetActive (true);

		// チップ取得数表示
		resultChipScoreLabel.text = m_GetChipNum.ToString ();
		
		// スコア表示
		ShowResultScore (score);
	}

	
	// 中間スコアを演出する
	private void ProductViewScore ()
	{
	}
	IEnumerator ProductViewScoreCoroutine (int score)
	{
		Piyo.Easing.Function rateFunc = Piyo.Easing.GetFunction (Piyo.Easing.Type.easeOutCubic);
		// Coroutineを呼び出し
		yield return StartCoroutine (Piyo.Coroutine.RateTime (0, 0.5f, delegate(float rate) {
			ShowResultScore(Mathf.FloorToInt(rateFunc.Invoke(rate) * score));
			seScoreMotionData.Play();
		}));

		ShowResultScore (score);
	}
	//////////////////////////////////////////
	
	private void TimeDanger(eDangerType type)
	{
		float animeSpeed = 0.0f;
		if (!isPause)
		{
			TimeDangerHurryUp ();
		}
		switch (type) {
		case eDangerType.Danger:
			animeSpeed = 0.03f;				// 左記の小数分時間が減ると１コマ操作が速くなる
			break;
		case eDangerType.TooDanger:
			animeSpeed = 0.01f;				// 左記の小数分時間が減ると１コマ操作が速くなる
			break;
		default:
			break;
		}
		dangerAnimeTime += Time.deltaTime;
		if (dangerAnimeTime >= animeSpeed) {
			dangerAnimeTime -= animeSpeed;
		}
	}

	private void InitTimeDanger()
	{
		isHurryUp = false;
		
		hurryUpAnim.gameObject.SetActive (false);
		dangerFrameAnim.wrapMode = WrapMode.Once;
		
		StopCoroutine ("HurryupCoroutine");
	}

	private void TimeDangerHurryUp()
	{
		if (!isHurryUp) {
			hurryUpAnim.gameObject.SetActive(true);
			hurryUpAnim.Play ();
			
			StartMiniCoroutine (delegate {
				if(hurryUpAnim.isPlaying || isPause) {
					return true;
				}
				hurryUpAnim.gameObject.SetActive (false);
				return false;
			});
			
			isHurryUp = true;
			StartCoroutine ("HurryupCoroutine");
		}
	}

	private void OnMousePauseButton()
	{
		this.focusPauseSprite.SetActive (true);
	}

	private void OnMouseOutMousePauseButton()
	{
		this.focusPauseSprite.SetActive (false);
	}

	private void OnClickedPauseButton()
	{
		/*ゲームスタート前とゲームエンド時とタイムアップ時は何もしない*/
		if (!isGameStart || isGameEnd || gameTime <= 0)
		{
			return;
		}
		else if (isPause)
		{
			return;
		}

		// ポーズSEを再生
		seDecideData.Play ();

		// ポーズを開始する
		StartPause(true);
	}
}
