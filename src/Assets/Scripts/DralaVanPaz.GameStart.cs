/*
 * Handles the drag gesture over the board's panels, score bookkeeping and display, the time bar,
 * and the start-of-game sequence. MouseOver runs as the cursor crosses panels during a drag. It
 * either adds a panel to usePanels or undoes the last step when the cursor goes back to the
 * previous panel, and it keeps m_Combo, the work score, the color-cross multiplier and the
 * per-animal spark counters in step with the chain. GameReset clears state and then starts the
 * GameStart coroutine. GameStart applies items, sets time, food and panels, and waits for
 * StartCountDown before it sets isGameStart, the flag MouseOver checks first.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;

/// <summary>
/// ミニセロリの処理はここで行います。
/// </summary>
public partial class DralaVanPaz : MonoBehaviour
{
	#region 入力処理
	/// <summary>
	/// パネルを操作中にカーソルが対象のパネルに触れた時に呼ばれる処理であり、
	/// 例外処理をしていくことで結果的にミニセロリのルールを表現しています。
	/// </summary>
	public bool MouseOver(DralaVanPanel target)
	{
		// ゲームがスタートしていなかったら終了
		if(!isGameStart) return false;


		// While an item is in use, the touched panel goes to the item's selection delegate and no
		// drag step is taken. This exit comes before UpdateOverPanel, so the hover wait time is
		// left alone.
		if(isUseItem){
			if(useItemSelectPanelDelegate != null)
				useItemSelectPanelDelegate(target);
			return false;
		}

		// Runs before the drag checks below, so the hover wait timer resets whenever the cursor
		// moves to another panel, even one the drag then ignores. A null target also counts as a
		// change here.
		UpdateOverPanel(target);

		// 操作同定が終わっている場合は終了
		if(IsEndTurn()) return false;

		// ドラッグ開始場所に触れていない場合終了
		if(pressPanel == null) return false;

		// 前回のパネルと同一の場合終了
		if(lastPanel == target) return false;

		// A null target is turned away only after it has cleared the hover panel and been compared
		// with lastPanel.
		if(target == null) return false;

		// ドラッグができないパネルだったら終了（時間停止パネルやみんなでタベルゾーパイパネル）
		if(!target.canDrag) return false;

		// チュートリアルによってパネルを選択可能かをチェック
		if(!CanTutorialSelectPanel(target)) return false;

		// すでにドラッグ中だった場合（隣り合ったパネルでなければならない）
		if(!CheckNextPanel(lastPanel, target, 3)) return false;

		// The color-change panel is applied before the backtrack-or-extend decision, and
		// isCheckmate is recomputed from the new colors.
		if(target.specialType == Global.SpecialPanel.ChangeColor)
		{
			ApplyColorChangePanel(target);
			isCheckmate = IsCheckmate();
		}


		// 移動元に戻る動作が行われた場合
		if(usePanels.Count >= 2 && usePanels[usePanels.Count-2] == target) {
			// Backtracking case: the cursor returned to the second-to-last chain panel. If
			// backtracking is not allowed, true is returned and the chain is left unchanged.
			if(!IsCanBackUseLine()) return true;

			// 前にドラッグを戻す動作を行っている
			sePanelReturnData.Play();

			// Removes the multiplier step that was added when this segment crossed colors. The
			// condition matches the one used when extending, so scoreMultiColorCross goes back to
			// its earlier value.
			if(usePanels[usePanels.Count-1].color != usePanels[usePanels.Count-2].color
			   && !usePanels[usePanels.Count-1].isMighty && !usePanels[usePanels.Count-2].isMighty)
			{	scoreMultiColorCross -= addScoreMultiColor;	}

			// The current end of the chain is the panel being dropped. It shrinks back to scale 1
			// and loses its selection number.
			DralaVanPanel removeTarget = usePanels[usePanels.Count-1];
			removeTarget.PlayScaleAnime(1.0f, 0.3f);
			removeTarget.selectNo = -1f;
			target.selectNo = -1f;

			// パネルを使用リストから削除
			usePanels.Remove(removeTarget);
			// The target is removed as well, then passed to SetSelectPanel below, the same call
			// the extend branch uses to make a panel the end of the chain.
			usePanels.Remove(target);

			// Each backtrack calls BackUseLine once, to match the one AddLine call made for every
			// panel appended after the first.
			BackUseLine();
			// The score is subtracted with m_Combo before it is decremented, so it matches what
			// was added on append. For example, appending the third panel raised m_Combo from 2 to
			// 3 and added CalcPanelScore(3); undoing it subtracts CalcPanelScore(3) and then
			// lowers m_Combo to 2.
			if(IsAddScoreDrag(removeTarget))
			{
				// ドラッグでスコアが入る場合に戻したらパネルの得点を引く
				int addScore = -CalcPanelScore(m_Combo);
				AddWorkScore(addScore);
			}

			m_Combo--;

			// Undoes the spark counter for the removed panel's animal.
			if(Global.stageInfoStatus.isEnableSpark)
			{
				if(removeTarget.animal != Global.AnimalId.None && (removeTarget.specialType == Global.SpecialPanel.None || removeTarget.specialType == Global.SpecialPanel.Spark))
				{
					if(removeTarget.canDelete)
					{
						int animalIdx = (int)Global.ToAnimalType(removeTarget.animal);
						sparkAnimalCounts[animalIdx]--;
						// A negative count means this panel was the one that reached the
						// threshold, because creation reset the count to 0. The count wraps to
						// CONST_CHANGE_SPARK_NUM - 1 and the panel loses its Spark status.
						if(sparkAnimalCounts[animalIdx] < 0)
						{
							sparkAnimalCounts[animalIdx] += CONST_CHANGE_SPARK_NUM;
							removeTarget.SetPanelStatus(Global.SpecialPanel.None, removeTarget.color, removeTarget.animal, Global.ColorId.None);
						}
					}
				}

				// A removed panel that is still a Spark is made plain here, whatever the counter
				// says.
				if(removeTarget.specialType == Global.SpecialPanel.Spark)
				{
					removeTarget.SetPanelStatus(Global.SpecialPanel.None, removeTarget.color, removeTarget.animal, Global.ColorId.None);
				}
			}

			SetSelectPanel(target);

			// The counterpart of DragSparkToSparkWait in the extend branch, called when the
			// removed panel still reports a spark level.
			if(GetSparkLevel(removeTarget) > 0)
			{
				DragSparkWaitToSpark(removeTarget);
			}

		}
		// 移動する動作が行われた場合（使用リストに新規格納）
		else {
			// 新しく使用されるパネルが既に使用リストに登録されている場合（同じ経路を通る技）
			if(usePanels.Contains(target)) return true;

			// The range test assumes the HP panel types are contiguous between HpPanelBegin and
			// HpPanelEnd. Those panels play their own select sound.
			if((int)Global.SpecialPanel.HpPanelBegin <= (int)target.specialType && (int)target.specialType <= (int)Global.SpecialPanel.HpPanelEnd)
			{
				seHardPanelSelectData.Play();
			}
			else
			{
				sePanelSelectData.Play();
			}

			// Plays a preview sound when this panel brings the count exactly to a fever threshold;
			// selectPanelNum + 1 is the count after this panel. For example, with a first
			// threshold of 5, selecting the fifth panel while selectPanelNum is 4 plays entry 0.
			if(Global.stageInfoStatus.isEnableFever && !isLastBonus)
			{
				if(IsFever())
				{
					// During fever, only the first threshold is previewed, and only while more
					// fever continuations remain.
					if(continueFeverCount < maxFeverCount && feverJudgePanelCountList[0] == (selectPanelNum + 1))
						seFeverGaugeUpPreviewList[0].Play();

				}
				else
				{
					for(int i = 0; i < feverJudgePanelCountList.Length; i ++)
					{
						if(feverJudgePanelCountList[i] == (selectPanelNum + 1))
						{
							seFeverGaugeUpPreviewList[i].Play ();
						}
					}
				}
			}

			// 前にドラッグしていたのならグレーに戻す
			if(lastPanel)
			{
				// The old end of the chain turns gray and shrinks back; the new end is set by
				// SetSelectPanel at the end of this branch.
				lastPanel.SetColor(Color.gray);

				lastPanel.PlayScaleAnime(1.0f, 0.3f);
			}

			bool isSparkAdd = false;
			// Each counted panel raises its animal's counter. On reaching CONST_CHANGE_SPARK_NUM,
			// the counter resets to 0 and this panel becomes a Spark.
			if(Global.stageInfoStatus.isEnableSpark && IsSparkAnimalAdd(target))
			{
				int animalIdx = (int)Global.ToAnimalType(target.animal);
				sparkAnimalCounts[animalIdx]++;
				if(sparkAnimalCounts[animalIdx] >= CONST_CHANGE_SPARK_NUM)
				{
					sparkAnimalCounts[animalIdx] = 0;
					target.SetPanelStatus (Global.SpecialPanel.Spark, target.color, target.animal, Global.ColorId.None);
					createSparkPanelEffect.Play(target.myTransform.position, 0f);
					seSparkCreateData.Play();
					// Keeps a Spark created just now from also being moved into spark-wait below.
					isSparkAdd = true;
				}
			}

			// Incremented before scoring, so the first panel of a drag scores CalcPanelScore(1).
			m_Combo++;
			if(IsAddScoreDrag(target))
			{
				int addScore = CalcPanelScore(m_Combo);
				AddWorkScore(addScore);
			}


			// Each step between different colors, where neither panel is mighty, raises the
			// multiplier. GameReset starts it at 1.
			if(usePanels.Count >= 1 && target.color != usePanels[usePanels.Count - 1].color && !target.isMighty && !usePanels[usePanels.Count - 1].isMighty)
			{	scoreMultiColorCross += addScoreMultiColor;	}


			// Draws a segment from the previous end to the new panel. The first panel of a drag
			// gets no segment.
			if(usePanels.Count >= 1)
			{
				int prevUsePanelIndex = usePanels.Count - 1;
				DralaVanLine newLine = AddLine();
				newLine.Initialize(target.myTransform.localPosition, usePanels[prevUsePanelIndex].myTransform.localPosition);
			}

			if(!isSparkAdd && target.specialType == Global.SpecialPanel.Spark)
			{
				DragSparkToSparkWait(target);
			}

			SetSelectPanel(target);
		}

		// Both branches end here, so the animators always receive the chain length after the
		// change.
		if(feverCountDogs.gameObject.activeInHierarchy)
		{	feverCountDogs.SetInteger(animatorLineLengthID, usePanels.Count);	}
		if(feverExecDogs.gameObject.activeInHierarchy)
		{	feverExecDogs.SetInteger(animatorLineLengthID, usePanels.Count);	}

		return true;
	}
	#endregion // 入力処理



	#region スコア
	/// <summary>
	/// Polls score every frame and rewrites the label only when it changes; "{0:#,0}" adds group
	/// separators, as in 12345 becoming "12,345". It is started and stopped by name, which
	/// StopCoroutine(string) needs.
	/// </summary>
	IEnumerator ScoreMoveCoroutine()
	{
		// 最初のフレームは必ずスコアの表示を行うため
		int showScore = -10000;
		while(true)
		{
			if(showScore != score)
			{
				showScore = score;
				lbScoreNum.text = string.Format("{0:#,0}", showScore);
			}

			yield return null;
		}
	}

	/// <summary>
	/// スコアの表記をゼロにします。
	/// </summary>
	private void InitScoreNum()
	{
		lbScoreNum.text = "0";
	}

	/// <summary>
	/// スコアの値を設定します。
	/// </summary>
	private void SetScore(int newScore)
	{
		// Caps score only at the top; values below zero pass through. Story mode mirrors the score
		// on the turn bar, ScoreAttack hides the bar, and other modes leave it as it is.
		score = Mathf.Min(newScore, CONST_DISP_SCORE_MAX);
		
		switch(Global.gameMode)
		{
		case Global.GameMode.Story:
			uiTurnBar.gameObject.SetActive(true);
			uiTurnBar.SetGauge(score);
			break;
		case Global.GameMode.ScoreAttack:
			uiTurnBar.gameObject.SetActive(false);
			break;
		}
	}
	
	/// <summary>
	/// スコアを追加します。
	/// </summary>
	/// <param name="addScore">追加する値</param>
	/// <param name="deletePanelNum">使われたパネルの枚数</param>
	/// <param name="isLastBonus">ここで使ったパネル数でラストボーナスが発生するか</param>
	private void AddScore(int addScore, int deletePanelNum, bool isLastBonus)
	{
		// Each call appends one entry to each of the four log lists, so entries at the same index
		// describe the same scoring event. The last-bonus flag is stored as 1 or 0.
		SetScore(score + addScore);
		
		// ミニセロリのログを出力するために、
		// 獲得スコア、使われたパネル数が必要
		aLogGetScore.Add(addScore);
		aLogPanelDeleteNum.Add(deletePanelNum);

		if(isLastBonus)
		{	aLogLastBonusFlag.Add(1);	}
		else
		{	aLogLastBonusFlag.Add(0);	}

		// ドラッグ中の色の状態
		aLogMatagiMulti.Add(scoreMultiColorCross);
	}
	
	/// <summary>
	/// 現在のスコアを返します。
	/// </summary>
	public int GetScore()
	{
		return score;
	}

	/// <summary>
	/// Eat bonuses go to their own list, which is not index-aligned with the lists AddScore fills.
	/// </summary>
	public void AddLogEatEnd(int getScore)
	{
		aLogEatBonus.Add(getScore);
	}

	#endregion // スコア

	#region アタック終了後のリザルト表記
	/// <summary>
	/// リザルト画面に表示するスコアを更新します。
	/// </summary>
	/// <param name="score">スコアの値</param>
	private void ShowResultScore(int score)
	{
		// Caps only the displayed value; the caller's number is not changed.
		score = Mathf.Min(score, CONST_DISP_SCORE_MAX);
		lbResultScoreNum.text = string.Format("{0:#,0}", score);
	}
	#endregion // アタック終了後のリザルト表記

	#region 引くスコア
	/// <summary>
	/// 現在アタック中の作業スコアを取得します。
	/// </summary>
	private int GetWorkScore()
	{
		// The work score is separate from score. MouseOver changes it during drags and GameStart
		// resets it.
		return m_WorkScore;
	}
	
	/// <summary>
	/// 作業スコアの値を０にします。
	/// </summary>
	private void ResetWorkScore()
	{
		m_WorkScore = 0;
	}
	
	/// <summary>
	/// 作業スコアの値を追加の値分変化させます。
	/// </summary>
	/// <param name="addScore">変化させる値(追加もしくは減算)</param>
	public void AddWorkScore(int addScore)
	{
		// Takes negative values too; backtracking uses this to remove a panel's points.
		m_WorkScore += addScore;
	}

	#endregion // 引くスコア

	/// <summary>
	/// カーソルが触れているパネルを更新し、
	/// 変わった場合は待ち時間をクリアします。
	/// </summary>
	private void UpdateOverPanel(DralaVanPanel newOverPanel)
	{
		// もし新しく決定するパネルが、以前に決定したパネルと異なっていたら
		if(overPanel != newOverPanel)
		{
			// 待ち時間をクリアする
			panelSlideWaitTime = 0f;
		}

		// The comparison above must come before this assignment, or the timer would never reset.
		overPanel = newOverPanel;
	}

	#region ゲーム中の時間表示
	/// <summary>
	/// ゲーム中の残り時間をセットし、ソレに連動して時間表示を行います。
	/// </summary>
	/// <param name="newTime">新しくセットする時間</param>
	private void SetGameTime(float newTime)
	{
		// Negative times are clamped to 0, so the display and the bar never go below empty.
		newTime = Mathf.Max(newTime, 0f);

		// The label shows the rounded-up whole second as three digits, e.g. 12.3 becomes "013". It
		// is rewritten only when that whole number changes.
		int dispTime = Mathf.CeilToInt(newTime);
		if(oldDispTime != dispTime)
		{
			lbTimeNum.text = dispTime.ToString("000");
			oldDispTime = dispTime;
		}
		
		gameTime = newTime;

		// The mask's x scale is 1 minus the fraction of time left: a full timer gives 0 and an
		// empty one gives 1.
		float newScaleX = Mathf.Clamp(gameTime/gameTimeMax, 0f, 1f);

		Vector3 scale = timeBarMask.localScale;
		scale.x = 1-newScaleX;
		timeBarMask.localScale = scale;
	}
	#endregion // ゲーム中の時間表示

	#region 初期化関連
	/// <summary>
	/// ゲームの状態を初期化し、ゲームを開始します。
	/// </summary>
	private void GameReset()
	{
		// Clears all per-game state first; GameStart is started only on the last line, after
		// everything else is reset.
		Application.targetFrameRate = 60;
		isGameStart = false;
		isGameEnd = false;
		isPause = false;
		SetScore(0);
		InitScoreNum();
		SetGameTime(0f);
		DeleteAllPanels();
		sparkDeleteCount = 0;
		deletingPanels.Clear();
		moveArrow.enabled = false;
		moveLine.enabled = false;
		tempPressPos = Vector3.zero;
		timeOverSprite.gameObject.SetActive(false);
		foreach(var sprite in sprFeverBack)
		{
			sprite.gameObject.SetActive(false);
			sprite.alpha = 0f;
		}
		endFlag = false;
		scoreMultiColorCross = 1f;
		pauseLockCollider.gameObject.SetActive(false);
		m_WorkGetChip = 0;
		InitPause();
		InitTimeDanger();
		isLastBonus = false;
		resultNewRecord.SetActive(false);
		foreach(var chara in noFeverCharaList)
		{	chara.PlayAnim();	}
		// The score coroutine is stopped here and restarted by name in GameStart, so only one
		// runs.
		StopCoroutine("ScoreMoveCoroutine");
		aLogGetScore.Clear();
		aLogLastBonusFlag.Clear();
		aLogPanelDeleteNum.Clear();
		aLogMatagiMulti.Clear();
		aLogAllDeleteBonus.Clear();
		aLogEatBonus.Clear();
		EatEndObject.SetActive(false);
		checkDeleteSpecialPanel = false;
		countDownReady.gameObject.SetActive(false);
		countDownReadyTime.gameObject.SetActive(false);
		countDownGo.gameObject.SetActive(false);
		countDownBack.SetActive(false);

		// アタック時に削除したパネルの色と動物の数をクリア
		for(int i = 0; i < 6; i ++)
		{	deleteAnimalNums[i] = 0;	}
		// These fixed loop counts assume deleteAnimalNums and deleteColorNums are at least that
		// long.
		for(int i = 0; i < 17; i ++)
		{	deleteColorNums[i] = 0;	}
		deleteAnyNum = 0;
		playGameTime = 0f;
		restorePanelCount = insertAppearIndex = insertReplaceIndex = 0;
		countOkawariPanelDelete = 0;
		dragCount = 0;
		isTimeStop = false;
		movePossibleCount = 0;
		timeStopFade.SetActive(false);
		resultClear.SetActive(false);
		resultGameOver.SetActive(false);
		// A new DralaVanRandomPanelSetting is built from each original at every reset.
		comboBonusPanelSetting1 = new DralaVanRandomPanelSetting<Global.SpecialPanel>(comboBonusPanelSettingOriginal1);
		comboBonusPanelSetting2 = new DralaVanRandomPanelSetting<Global.SpecialPanel>(comboBonusPanelSettingOriginal2);
		SoundManager.StopBGM(0f);
		StartCoroutine(GameStart());
	}

	/// <summary>
	/// パネルをランダムな順番で拡大表示します。
	/// </summary>
	IEnumerator ShowPanel()
	{
		{
			// Shrinks every existing panel to size 0 before they pop in.
			DralaVanPanel[,] workPanels = panels;
			int setNum = workPanels.GetLength(0);
			int turnNum = workPanels.GetLength(1);
			for(int i = 0; i < setNum; i ++)
			{
				for(int j = 0; j < turnNum; j ++)
				{
					DralaVanPanel workPanel = workPanels[i, j];
					if(workPanel != null)
					{	workPanel.SetSize(0f);	}
				}
			}
		}

		yield return new WaitForSeconds(0.3f);

		int num = 42;
		int[] idxs = new int[num];
		for(int i = 0; i < num; i ++)
		{	idxs[i] = i;	}

		// 表示順をシャッフル
		for(int i = 0; i < idxs.Length; i ++)
		{
			// Each position is swapped with a random position across the whole array.
			int randomIndex = UnityEngine.Random.Range(0, idxs.Length);
			int temp = idxs[i];
			idxs[i] = idxs[randomIndex];
			idxs[randomIndex] = temp;
		}

		for(int i = 0; i < num; i ++)
		{
			// A shuffled index maps to column idx % CONST_NUM_X and row idx / CONST_NUM_X. Missing
			// panels are skipped, and the 0.02 s wait still happens for them.
			int x = idxs[i] % CONST_NUM_X;
			int y = idxs[i] / CONST_NUM_X;
			if(panels[x, y] != null) panels[x, y].PlayScaleAnime(1f, 0.8f);
			yield return new WaitForSeconds(0.02f);
		}

		yield return null;
	}

	/// <summary>
	/// ゲーム開始時のカウントダウンを行います。
	/// </summary>
	IEnumerator StartCountDown()
	{
		// 背景黒くする 
		countDownBack.transform.parent.gameObject.SetActive(true);
		countDownBack.SetActive(true);

		// Ready appears 0.7 s after the dark background; time-limited story stages also show the
		// time variant.
		yield return new WaitForSeconds(0.7f);
		countDownReady.gameObject.SetActive(true);
		countDownReady.Play();
		if(Global.gameMode == Global.GameMode.Story && restricType == Global.RestrictType.Time)
		{
			countDownReadyTime.gameObject.SetActive(true);
			countDownReadyTime.Play();
		}

		// Hides Ready once its animation has finished playing.
		StartMiniCoroutine(()=>{
			if(countDownReady.isPlaying) return true;

			countDownReady.gameObject.SetActive(false);
			return false;
		});
		seReadyData.Play();

		// The Ready sound plays again after at least one second of frames. The rest of the 1.5 s
		// is then waited out, so Go appears about 1.5 s after Ready.
		float passTime = 0f;
		do
		{
			yield return null;
			passTime += Time.deltaTime;
		} while(passTime < 1f);
		seReadyData.Play();

		yield return new WaitForSeconds(1.5f - passTime);
		countDownGo.gameObject.SetActive(true);
		countDownGo.Play();

		UpdatePanelBackLights();

		// Go, and its parent with it, stays visible until its animation ends and the game is not
		// paused.
		StartMiniCoroutine(()=>{
			if(countDownGo.isPlaying || isPause) return true;

			countDownGo.gameObject.SetActive(false);
			countDownGo.transform.parent.gameObject.SetActive(false);
			return false;
		});
		seStartData.Play();
		bgmData.Play();

		StartCoroutine(FadeOutStartCountDown());

		// Only the dark background goes away now; the countdown parent stays until the Go
		// animation finishes.
		countDownBack.SetActive(false);
	}

	/// <summary>
	/// func is polled once per frame and returns true to keep waiting. A null func finishes at
	/// once.
	/// </summary>
	private YieldInstruction StartMiniCoroutine(Func<bool> func)
	{	return StartCoroutine(MiniCoroutine(func));	}
	private IEnumerator MiniCoroutine(Func<bool> func)
	{
		if(func != null)
		{
			while(func()) yield return null;
		}
	}
	/// <summary>
	/// delay is yielded as given, so it can be null for one frame, a WaitForSeconds or another
	/// coroutine.
	/// </summary>
	private YieldInstruction MiniInvoke(Action func, object delay)
	{	return StartCoroutine(MiniInvokeCoroutine(func, delay));	}
	/// <summary>
	/// delayを待った後にfuncを呼び出します。
	/// </summary>
	private IEnumerator MiniInvokeCoroutine(Action func, object delay)
	{
		if(func != null)
		{
			yield return delay;
			func();
		}
	}

	/// <summary>
	/// スタートカウントダウンの後に待ち時間を置いてフェードします。
	/// </summary>
	IEnumerator FadeOutStartCountDown()
	{
		// Waits 0.5 s, then counts fColor down from 1 to 0 at two units per second, about half a
		// second of frames.
		yield return new WaitForSeconds(0.5f);
		float fColor = 1f;
		while(fColor > 0f)
		{
			fColor -= Time.deltaTime*2f;
			yield return null;
		}
	}

	/// <summary>
	/// 使用アイテムを適用します。
	/// </summary>
	void ApplyItem(ItemManager.ItemType item)
	{
		// Runs at each GameStart, once for every held item.
		switch(item)
		{
		case ItemManager.ItemType.FeverBooster:
			// Used later in GameStart to start fever right away.
			isFirstFever = true;
			break;
		case ItemManager.ItemType.FeverExtend:
			if(feverExecDogs.gameObject.activeInHierarchy)
			{	feverExecDogs.SetBool("FeverExtend", true);	}
			// Adds two fever continuations, the limit MouseOver checks during fever.
			maxFeverCount += 2;
			break;
		case ItemManager.ItemType.FeverShort:
			
			// Lowers each fever threshold by one, e.g. 5 becomes 4, which moves both the preview
			// sounds and the gauge step counts.
			for(int i = 0; i < feverJudgePanelCountList.Length; i ++)
			{
				feverJudgePanelCountList[i] --;
			}
			
			if(feverCountDogs.gameObject.activeInHierarchy)
			{	feverCountDogs.SetBool("FeverShort", true);	}
			
			if(feverExecDogs.gameObject.activeInHierarchy)
			{	feverExecDogs.SetBool("FeverShort", true);	}
			
			foreach(var feverShortSwitch in feverShortSwitchList)
			{	feverShortSwitch.shortObj.SetActive(true);
				feverShortSwitch.normalObj.SetActive(false);	}
			break;
		case ItemManager.ItemType.EliteForce:
			containedAnimals.Remove(ItemManager.restAnimalType);
			RemoveAnimalPanelData(Global.stageTypeData, ItemManager.restAnimalType, containedAnimals);
			break;
		}
	}
	/// <summary>
	/// Panel ids hold the animal in the thousands digit, read as id/1000%10, so 3205 gives 3.
	/// Changes the given stage data in place.
	/// </summary>
	void RemoveAnimalPanelData(Data.GetStageType stageData, Global.AnimalType targetAnimal, List<Global.AnimalType> changeAnimals)
	{
		// 出現割合
		for(int i = 0; i < stageData.appear_rate.Count; i ++)
		{
			int panelId = stageData.appear_rate[i].panel_id;
			int animalId = panelId/1000%10;
			if(animalId == (int)targetAnimal)
			{	stageData.appear_rate[i].panel_rate = 0;	}
		}

		// One replacement animal is chosen and used for every entry. changeAnimals must not be
		// empty, since Random.Range(0, 0) returns 0 and indexing an empty list throws.
		int randomAnimal = (int)changeAnimals[UnityEngine.Random.Range(0, changeAnimals.Count())];

		// 出現リスト
		for(int i = 0; i < stageData.appear_list.Count; i ++)
		{
			var panelId = stageData.appear_list[i];
			int animalId = (panelId/1000)%10;

			// ぬきとったアイテムの動物と一致
			if(animalId == (int)targetAnimal)
			{
				// どの動物に置き換えるか
				stageData.appear_list[i] += ((randomAnimal - animalId)*1000);
			}
		}

		// 動物パネルの位置決定データ
		for(int i = 0; i < stageData.stage_panels.Count; i ++)
		{
			int tempId = stageData.stage_panels[i].panel_id;
			int animalId = tempId/1000%10;
			if(animalId == (int)targetAnimal)
			{	stageData.stage_panels[i].panel_id += ((randomAnimal - animalId)*1000);	}
		}
	}

	/// <summary>
	/// 献立を指定して扱う食べ物をセットし、ゲームを開始します。
	/// </summary>
	IEnumerator GameStart()
	{
		// スタート時にやるアイテムの処理
		for(int i = 0; i < ItemManager.itemCount; i ++)
		{	ApplyItem(ItemManager.GetItem(i));	}
		
		button.SetActive(false);
		buttonRetry.SetActive(false);
		resultPanel.SetActive(false);
		
		#region 初期化
		SetScore(0);

		restricType = Global.restrictType;
		
		// SpearCounter adds 10 in time-limited play and 3 in other modes.
		gameTimeMax = Global.restrictCount;
		if(ItemManager.CheckItem(ItemManager.ItemType.SpearCounter))
		{
			gameTimeMax += (restricType==Global.RestrictType.Time?10:3);
		}
		SetGameTime(gameTimeMax);

		restoreLimit = Global.stageTypeData.restore_limit;

		switch(restricType)
		{
		case Global.RestrictType.Turn:
			sprTurnMark.spriteName = "main100_0008";
			
			break;
		case Global.RestrictType.Time:
			sprTurnMark.spriteName = "main100_0007";
			break;
		}
		
		fever = null;
		SetFeverCount(0);
		panelSlideWaitTime = 0f;
		
		ResetWorkScore();

		// A rate table takes precedence over a fixed list. Every food shares one selector, so the
		// foods draw from a single sequence. With neither table, the delegates stay as they were.
		if(Global.stageTypeData.meal_rate != null && Global.stageTypeData.meal_rate.Count > 0)
		{
			var randomFood = new RandomSelect<DralaVanFood.FoodParam>();
			foreach(var rateData in Global.stageTypeData.meal_rate)
			{
				var mealData = new DralaVanFood.FoodParam(rateData.meal_id, rateData.meal_hp, rateData.meal_scale, rateData.meal_eat_bonus);
				randomFood.Add(mealData, rateData.meal_rate);
			}
			foreach(var food in foods) { food.nextFoodKindDelegate = ()=>randomFood.NextValue(); }
		}
		else if(Global.stageTypeData.meal_list != null && Global.stageTypeData.meal_list.Count > 0)
		{
			var listFood = new ListSelect<DralaVanFood.FoodParam>();
			foreach(var listData in Global.stageTypeData.meal_list)
			{
				listFood.Add(new DralaVanFood.FoodParam(listData.meal_id, listData.meal_hp, listData.meal_scale, listData.meal_eat_bonus));
			}
			foreach(var food in foods) { food.nextFoodKindDelegate = ()=>listFood.NextValue(); }
		}

		// 食べ物データを決める
		currentFoodIndex = 0;
		currentFood.Initialize();
		// パネルの設定
		TurnEnd();
		lastPanel = null;
		firstPanel = null;
		pressPanel = null;
		pressTime = 0f;
		m_Combo = 0;
		// The board is built while input is still off; isGameStart becomes true only after the
		// countdown.
		MakeAllPanels();
		allDeleteNum = 0;
		
		// Runs alongside the countdown, not before it.
		StartCoroutine(ShowPanel());
		#endregion
		
		yield return StartCoroutine(StartCountDown());
		
		isGameStart = true;
		
		// チュートリアル
		int stepPref = PlayerPrefs.GetInt(Global.PlayerPrefsKey.tutorialStep+Global.selectStageId, 0);
		// Story tutorials run when the stage's saved step is 0 or the every-time flag is set. For
		// a few stages, panelSlideTargetTime is set before the prefab is loaded.
		if(Global.gameMode == Global.GameMode.Story)
		{
			if(stepPref == 0 || Tutorial.s_EverytimeFlag)
			{
				if(Global.selectAreaId == 0)
				{
					if(1 <= Global.selectStageId && Global.selectStageId <= 4)
					{	panelSlideTargetTime = 0f;	}
					else if(Global.selectStageId == 5)
					{	panelSlideTargetTime = 2f;	}
				}
				if(Global.selectAreaId == 100)
				{	panelSlideTargetTime = 0f;	}
				
				var tres = Resources.Load("Tutorial/Tutorial" + Global.selectAreaId + "_" + Global.selectStageId
				                          , typeof(GameObject)) as GameObject;
				// The prefab is loaded from a path built from area and stage ids and placed under
				// bottom. If none is found, no tutorial object is created.
				if(tres != null)
				{
					var tempTutorialObj = (GameObject)Instantiate(tres);
					tempTutorialObj.transform.parent = bottom;
					tempTutorialObj.transform.localPosition = new Vector3(0f, 0f, -20f);
					tempTutorialObj.transform.localRotation = Quaternion.identity;
					tempTutorialObj.transform.localScale = Vector3.one;

					tutorial = tempTutorialObj.GetComponent<Tutorial>();
				}
				
				if(tutorial != null)
				{	tutorial.StepBegin();	}
			}
		}

		TurnStart();

		StartCoroutine("ScoreMoveCoroutine");

		// The FeverBooster flag is consumed here, so fever starts at CONST_START_FEVER_COUNT once
		// per start.
		if(isFirstFever)
		{
			isFirstFever = false;

			SetFeverCount(CONST_START_FEVER_COUNT);
			StartFever();
		}

		// ここにパネルが所属している親の登録とかのゲーム処理の開始
		{
			DralaVanPanel[,] workPanels = panels;
			int setNum = workPanels.GetLength(0);
			int turnNum = workPanels.GetLength(1);
			for(int i = 0; i < setNum; i ++)
			{
				for(int j = 0; j < turnNum; j ++)
				{
		   			DralaVanPanel workPanel = workPanels[i, j];
					// Unlike ShowPanel, this loop has no null check, so every cell is expected to
					// hold a panel by now.
					workPanel.GameStartCall(this);
				}
			}
		}
	}
	#endregion // 初期化関連

	/// <summary>
	/// パネルに触れさせないようにするロックオブジェクトの
	/// 有効フラグを設定します。
	/// </summary>
	void PanelTouchLock(bool isLock)
	{
		// An enabled lockCollider blocks touches on the panels.
		lockCollider.enabled = isLock;
	}

	/// <summary>
	/// ドラッグ中に利きに関する判定を記録する参照です。
	/// </summary>
	public bool isCheckmate { get; private set; }

	#region 全パネルに対しての処理
	/// <summary>
	/// Order matters: everything turns gray, chain panels then turn white, and fever chain panels
	/// turn orange last, so later loops override earlier ones.
	/// </summary>
	private void BeginDeletePanelColor()
	{
		// 触れている間の色を通常色に
		DralaVanPanel workPanel;
		DralaVanPanel[,] workPanels = panels;
		int setNum = workPanels.GetLength(0);
		int turnNum = workPanels.GetLength(1);
		for(int i = 0; i < setNum; i ++)
		{
			for(int j = 0; j < turnNum; j ++)
			{
	   			workPanel = workPanels[i, j];
				if(workPanel == null) continue; 	// 存在しないパネルは処理しない

				workPanel.SetColor(Color.gray);
			}
		}
		
		foreach(DralaVanPanel panel in usePanels)
		{
			panel.SetColor(Color.white);
		}
		
		foreach(DralaVanPanel panel in feverUsePanels)
		{
			panel.SetColor(new Color(1f, 0.6f, 0f, 1f));
		}
		
		// New panels then take gray while deletion is shown; EndDeletePanelColor puts white back.
		defaultPanelColor = Color.gray;
	}

	private void EndDeletePanelColor()
	{
		defaultPanelColor = Color.white;
		// 他のブロックを元に戻す
		DralaVanPanel workPanel;
		DralaVanPanel[,] workPanels = panels;
		int setNum = workPanels.GetLength(0);
		int turnNum = workPanels.GetLength(1);
		for(int i = 0; i < setNum; i ++)
		{
			for(int j = 0; j < turnNum; j ++)
			{
	   			workPanel = workPanels[i, j];
				if(workPanel == null) {	continue;	} 	// 存在しないパネルは処理しない
				workPanel.SetColor(Color.white);
			}
		}
	}
#endregion // 全パネルに対しての処理

	#region フィーバー関連
	/// <summary>
	/// 選択したパネル数から、上がるフィーバーゲージの段階数を求めます。
	/// </summary>
	private int CalcFeverGaugeUpCount(int selectPanelNum)
	{
		// Scanning from the end returns index+1 of the last threshold not above the count. With
		// ascending thresholds {5,8,12}, a count of 9 gives 2 and a count of 4 gives 0.
		for(int i = feverJudgePanelCountList.Length - 1; 0 <= i; i --)
		{
			if(feverJudgePanelCountList[i] <= selectPanelNum)
			{	return i + 1;	}
		}
		return 0;
	}
	#endregion // フィーバー関連
}
