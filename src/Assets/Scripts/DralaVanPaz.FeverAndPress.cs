/*
 * Handles the panel-board side of play: hide effects for cleared panels, the fever gauge and fever
 * mode, sliding the board up during a drag, time-stop move counting, spark panel levels, and the
 * start of a drag in Press. Press is the entry for a touch. It filters by game state, item mode,
 * tutorial step and any panel already pressed, then adds the panel to usePanels and switches every
 * panel into drag mode. SetFeverCoroutine raises the gauge one animated step at a time and calls
 * StartFever once feverCount reaches CONST_START_FEVER_COUNT. EndFever tears that down and resets
 * the count. Shared state includes usePanels, feverCount, feverColorFrom/To, movePossibleCount and
 * panelRootMoveTime.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Piyo;

public partial class DralaVanPaz : MonoBehaviour
{
	/// <summary>
	/// Checks in a fixed order: cage type, then HP panel colour, then plain colour. Each match
	/// returns, so only one effect plays. A cage whose specialType is not listed, or an HP panel of
	/// an unlisted colour, falls through to the plain-colour switch.
	/// </summary>
	void PlayPanelHideEffect(DralaVanPanel panel, Vector3 pos, float wait) {
		if (panel.isCage) {
			switch (panel.specialType) {
			case Global.SpecialPanel.CageBegin: panelHideEffects[(int)Global.EffectType.CageBegin].Play(pos, wait); return;
			case Global.SpecialPanel.Cage2:
			case Global.SpecialPanel.Cage3: panelHideEffects[(int)Global.EffectType.Cage2].Play(pos, wait); return;
			case Global.SpecialPanel.Cage4:
			case Global.SpecialPanel.Cage5:
			case Global.SpecialPanel.Cage6: panelHideEffects[(int)Global.EffectType.Cage4].Play(pos, wait); return;
			}
		}

		if (panel.isHpPanel) {
			switch (panel.color) {
			case Global.ColorId.Pink: panelHideEffects[(int)Global.EffectType.HpPink].Play(pos, wait); return;
			case Global.ColorId.Blue: panelHideEffects[(int)Global.EffectType.HpBlue].Play(pos, wait); return;
			case Global.ColorId.Green: panelHideEffects[(int)Global.EffectType.HpGreen].Play(pos, wait); return;
			case Global.ColorId.Yellow: panelHideEffects[(int)Global.EffectType.HpYellow].Play(pos, wait); return;
			case Global.ColorId.Emerald: panelHideEffects[(int)Global.EffectType.HpEmerald].Play(pos, wait); return;
			case Global.ColorId.Orange: panelHideEffects[(int)Global.EffectType.HpOrange].Play(pos, wait); return;
			case Global.ColorId.Purple: panelHideEffects[(int)Global.EffectType.HpPurple].Play(pos, wait); return;
			}
		}

		switch (panel.color) {
		case Global.ColorId.Pink: panelHideEffects[(int)Global.EffectType.Pink].Play(pos, wait); break;
		case Global.ColorId.Blue: panelHideEffects[(int)Global.EffectType.Blue].Play(pos, wait); break;
		case Global.ColorId.Green: panelHideEffects[(int)Global.EffectType.Green].Play(pos, wait); break;
		case Global.ColorId.Yellow: panelHideEffects[(int)Global.EffectType.Yellow].Play(pos, wait); break;
		case Global.ColorId.Emerald: panelHideEffects[(int)Global.EffectType.Emerald].Play(pos, wait); break;
		case Global.ColorId.Orange: panelHideEffects[(int)Global.EffectType.Orange].Play(pos, wait); break;
		case Global.ColorId.Purple: panelHideEffects[(int)Global.EffectType.Purple].Play(pos, wait); break;
		case Global.ColorId.Water: panelHideEffects[(int)Global.EffectType.Soda].Play(pos, wait); break;
		case Global.ColorId.Obstacle: panelHideEffects[(int)Global.EffectType.Stone].Play(pos, wait); break;
		// Any colour not listed above uses the Blue effect.
		default: panelHideEffects[(int)Global.EffectType.Blue].Play(pos, wait); break;
		}
	}

	/// <summary>
	/// Acts only while the game runs with time left. checkDeleteSpecialPanel is set first, then
	/// cleared by the colour switch unless the colour is SandGlass. After the call it is therefore
	/// true only for a sandglass panel, which also starts a time stop allowing one move. A
	/// TimePanel adds 3 seconds under TYPE_PLAY and 1 second otherwise, and shows the gain at pos.
	/// </summary>
	void SpecialPanelEffect(DralaVanPanel panel, Vector3 pos, float wait) {
		if (isGameStart && gameTime > 0.0f) {
			checkDeleteSpecialPanel = true;
			if (panel.specialType == Global.SpecialPanel.TimePanel) {
				if (restricType == Global.RestrictType.TYPE_PLAY) {
					SetGameTime(gameTime + 3.0f);
					StartCoroutine(GetTimeCountShow(3, pos, wait));
				} else {
					SetGameTime(gameTime + 1.0f);
					StartCoroutine(GetTimeCountShow(1, pos, wait));
				}
			} else if (panel.specialType == Global.SpecialPanel.OkawariPanel) {
				countOkawariPanelDelete++;
			}

			switch (panel.color) {
			case Global.ColorId.SandGlass: TimeStop(1); break;
			default: checkDeleteSpecialPanel = false; break;
			}
		}
	}

	/// <summary>
	/// Caps the count at CONST_START_FEVER_COUNT, with no lower clamp, and shows the first
	/// feverCount left/right sprite pairs. For example, a count of 2 shows indices 0 and 1 and
	/// hides the rest. sprFeverRightText needs at least as many entries as sprFeverLeftText.
	/// </summary>
	void SetFeverCount(int count)
	{
		feverCount = Mathf.Min(count, CONST_START_FEVER_COUNT);

		for (int i = 0; i < sprFeverLeftText.Length; ++i)
		{
			if (i < feverCount)
			{
				sprFeverLeftText[i].gameObject.SetActive(true);
				sprFeverRightText[i].gameObject.SetActive(true);
			}
			else
			{
				sprFeverLeftText[i].gameObject.SetActive(false);
				sprFeverRightText[i].gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Each loop moves the gauge one step toward newCount, which is clamped to
	/// 0..CONST_START_FEVER_COUNT. A step waits until layer 0 of feverCountDogs plays only the
	/// "Dogs0" clip, fades feverWhite in over 0.25 s, changes the count by one, then fades out over
	/// 0.25 s. Each step therefore takes at least 0.5 s, and the loop keeps waiting for as long as
	/// that clip is not playing.
	/// </summary>
	IEnumerator SetFeverCountCoroutine(int newCount)
	{
		newCount = Mathf.Clamp(newCount, 0, CONST_START_FEVER_COUNT);

		while (feverCount != newCount)
		{
			var clipStateList = feverCountDogs.GetCurrentAnimationClipState(0);
			if (clipStateList.Length != 1 || clipStateList[0].clip.name != "Dogs0")
			{
				yield return null;
				continue;
			}

			// The flash sound is chosen by the count before this step changes it.
			seFeverGaugeFlashList[feverCount].Play();
			yield return StartCoroutine(Piyo.Coroutine.RateTime(0, 0.25f, (rate) =>
			{
				feverWhite.alpha = rate;
			}));

			SetFeverCount(feverCount + (feverCount < newCount ? 1 : -1));

			yield return StartCoroutine(Piyo.Coroutine.RateTime(0, 0.25f, (rate) =>
			{
				feverWhite.alpha = 1f - rate;
			}));
		}
	}

	/// <summary>
	/// Collects a stage's normal colours, meaning those whose PanelIdToColor value is 1 to 8. They
	/// come from appear_rate entries with a positive rate, or from appear_list only when
	/// appear_rate is null, and are joined with the colours of the fixed stage_panels. Union drops
	/// duplicates and keeps first-seen order.
	/// </summary>
	public static Global.ColorId[] CalcEnableNormalColors(Data.GetStageType stageData) {
		Func<int, bool> isNormalColor = (panel_id) => {
			return 1 <= PanelIdToColor(panel_id) && PanelIdToColor(panel_id) < 9;
		};

		Global.ColorId[] appearColors;
		if (stageData.appear_rate != null) {
			appearColors = stageData.appear_rate
				.Where(p => p.panel_rate > 0 && isNormalColor(p.panel_id))
				.Select(p => PanelIdToColorId(p.panel_id))
				.ToArray();
		} else if (stageData.appear_list != null) {
			appearColors = stageData.appear_list
				.Where(id => isNormalColor(id))
				.Select(id => PanelIdToColorId(id))
				.ToArray();
		} else {
			appearColors = new Global.ColorId[]{};
		}

		var stagePanelsColors = stageData.stage_panels
			.Where(p => isNormalColor(p.panel_id))
			.Select(p => PanelIdToColorId(p.panel_id))
			.ToArray();

		return appearColors
			.Union(stagePanelsColors)
			.ToArray();
	}

	/// <summary>
	/// Picks the fever recolour pair and returns true only when both colours are set and differ. In
	/// Story mode with a completion condition of ID 6, "from" is the largest colour and "to" is
	/// chosen from those conditions. Otherwise, or if that yields None, "from" is the largest and
	/// "to" the smallest of the distinct enabled colours, provided there are at least two.
	/// </summary>
	bool CalcFeverChangeColor() {
		feverColorFrom = Global.ColorId.None;
		feverColorTo = Global.ColorId.None;

		var enableColors = enableNormalColors;
		if (Global.gameMode == Global.GameMode.Story) {
			int completeID = Array.FindIndex(Global.stageInfoStatus.completeStatus, s => s.completeID == 6);
			if (completeID >= 0) {
				feverColorFrom = GetLargestColor(enableColors);

				// Despite its name, maxIndex ends as the smallest deleteColorNums value among the
				// matching conditions. For example, params 2 and 3 with deleteColorNums[1]=5 and
				// [2]=3 give 3, so only param 3 qualifies and becomes (ColorId)1003.
				// completeParam1 must be at least 1 for this index.
				int maxIndex = Int32.MaxValue;
				foreach (var s in Global.stageInfoStatus.completeStatus) {
					if (s.completeID == 6 && s.completeParam1 < 8) {
						maxIndex = Mathf.Min(maxIndex, deleteColorNums[s.completeParam1 - 1]);
					}
				}

				var clearIndexList = new List<Global.ColorId>();
				foreach (var s in Global.stageInfoStatus.completeStatus) {
					if (s.completeID == 6 && s.completeParam1 < 8 && maxIndex == deleteColorNums[s.completeParam1 - 1]) {
						clearIndexList.Add((Global.ColorId)(s.completeParam1 + 1000));
					}
				}

				if (clearIndexList.Count > 0) {
					// Shuffling and taking the first entry picks at random among tied colours.
					clearIndexList = ShuffleArray(clearIndexList);
					feverColorTo = clearIndexList[0];
				}
			}
		}

		if (feverColorFrom == Global.ColorId.None || feverColorTo == Global.ColorId.None) {
			var colorList = new List<Global.ColorId>();
			foreach (var i in enableColors) {
				if (!colorList.Contains(i)) {
					colorList.Add(i);
				}
			}

			if (colorList.Count > 1) {
				// ゲームに出現しているペッカーたちの色
				Global.ColorId littleID = Global.ColorId.None;
				Global.ColorId largestID = Global.ColorId.None;

				GetLittleAndLargestColor(colorList.ToArray(), ref littleID, ref largestID);

				feverColorFrom = largestID;
				feverColorTo = littleID;
			}
		}

		// If either side is unset, both are reset to None. The None == None comparison below then
		// returns false.
		if (feverColorFrom == Global.ColorId.None || feverColorTo == Global.ColorId.None) {
			feverColorFrom = Global.ColorId.None;
			feverColorTo = Global.ColorId.None;
		}

		return feverColorFrom != feverColorTo;
	}

	/// <summary>
	/// The number of gauge steps comes from the selection size. Steps run one after another, each
	/// waiting for its animation. When the gauge fills, fever starts and any remaining steps are
	/// dropped.
	/// </summary>
	IEnumerator SetFeverCoroutine(int selectPanelNum) {
		int increaseCount = CalcFeverGaugeUpCount(selectPanelNum);
		while (increaseCount > 0) {
			increaseCount--;

			yield return StartCoroutine(SetFeverCountCoroutine(feverCount + 1));

			if (feverCount >= CONST_START_FEVER_COUNT) {
				StartFever();
				break;
			}
		}
	}

	/// <summary>
	/// Applies the image, scale, position and rotation from the layout data to a background
	/// character.
	/// </summary>
	void SetupChara(DralaVanCharacter chara, string imageName, Data.ScoreAttackStart.GameImage.ImageInfo posData) {
		chara.SetImage(m_BGCharaAtlas, imageName, posData.xReverse, posData.depth);
		var transform = chara.transform;
		transform.localScale = Vector3.one * posData.scale;
		transform.localPosition = new Vector3(posData.x, posData.y);
		chara.SetRotZ(posData.rot);
	}

	/// <summary>
	/// Parents the fever object to the camera at z = 50. When the colours differ, it recolours the
	/// board and stores the "from" colour in feverDisableColors. Animations and particles under the
	/// fever object are added to pauseObjectList so pausing can stop them. The gauge dogs are
	/// hidden and the fever dogs are triggered.
	/// </summary>
	void StartFever() {
		fever = Instantiate(feverPrefab) as GameObject;
		fever.transform.parent = useCam.transform;
		fever.transform.localPosition = new Vector3(0, 0, 50);
		fever.transform.localScale = Vector3.one;

		if (CalcFeverChangeColor()) {
			ChangeColor(feverColorFrom, feverColorTo);
			feverDisableColors = new Global.ColorId[]{ feverColorFrom };
		}

		var feverIndexList = new int[Global.gameImage.fever.Length];
		for (int i = 0; i < feverIndexList.Length; i++) {
			feverIndexList[i] = i;
		}

		int leftIndex = UnityEngine.Random.Range(0, feverIndexList.Length);
		var left = Global.gameImage.fever[leftIndex];
		// Makes left and right use different entries. The chosen left slot is overwritten with the
		// last index, so the first Length-1 slots hold every other index. For example, with Length
		// 4 and left 1, the list becomes [0,3,2,3] and right draws from slots 0 to 2.
		feverIndexList[leftIndex] = feverIndexList[feverIndexList.Length - 1];
		SetupChara(feverCharaLeft, left.image, left.left);

		int rightIndex = UnityEngine.Random.Range(0, feverIndexList.Length - 1);
		var right = Global.gameImage.fever[feverIndexList[rightIndex]];
		SetupChara(feverCharaRight, right.image, right.right);

		feverCharaLeft.gameObject.SetActive(true);
		feverCharaRight.gameObject.SetActive(true);

		feverCharaLeft.PlayAnim();
		feverCharaRight.PlayAnim();

		foreach (var chara in noFeverCharaList) {
			chara.gameObject.SetActive(false);
		}

		bgmFeverData.Play();
		seStartFeverData.Play();

		var feverAnims = fever.GetComponentsInChildren<Animation>(true);
		foreach (var anim in feverAnims) {
			pauseObjectList.Add(new PauseableAnimation(anim));
		}

		var particles = fever.GetComponentsInChildren<ParticleSystem>(true);
		foreach (var particle in particles) {
			pauseObjectList.Add(new PauseableEffect(particle));
		}

		feverCountDogs.gameObject.SetActive(false);
		feverExecDogs.SetTrigger(animatorStartFeverID);

		continueFeverCount = 1;
	}

	void ExecFever() {
	}

	/// <summary>
	/// The scene teardown and BGM switch run only while a fever object exists. The gauge and fever
	/// colours are reset in every case.
	/// </summary>
	void EndFever() {
		if ((null != fever)) {
			EndFeverWave();
			FlashEndFeverBack();
			GameObject.Destroy(fever);
			fever = null;

			feverCharaLeft.gameObject.SetActive(false);
			feverCharaRight.gameObject.SetActive(false);

			foreach (var chara in noFeverCharaList) {
				chara.gameObject.SetActive(true);
				chara.PlayAnim();
			}

			bgmData.Play();
		}
		SetFeverCount(0);
		feverColorFrom = Global.ColorId.None;
		feverColorTo = Global.ColorId.None;
	}

	/// <summary>
	/// The presence of the fever object is the only fever flag.
	/// </summary>
	bool IsFever() {
		return null != fever;
	}

	/// <summary>
	/// Waits on each particle system in turn until it is no longer alive, so the root is destroyed
	/// only once all have finished. The null checks cover objects destroyed elsewhere in the
	/// meantime.
	/// </summary>
	IEnumerator ParticleAutoDestroy(GameObject particleRoot) {
		var particleList = new List<ParticleSystem>(particleRoot.GetComponentsInChildren<ParticleSystem>());
		if (particleList.Count > 0) {
			foreach (var particle in particleList) {
				while (particle != null && particle.IsAlive()) {
					yield return null;
				}
			}
		}

		if (particleRoot != null) {
			Destroy(particleRoot);
		}
	}

	/// <summary>
	/// Eases the board up to 180 units over 0.1 s with easeOutExpo. panelRootMoveTime is shared
	/// with MoveDown, so a reversal starts from the current position rather than jumping.
	/// </summary>
	IEnumerator MoveUp(Vector2 touchPos) {
		if (!IsPanelSlideEnable()) {
			yield break;
		}

		// 画面全体覆いエフェクト
		StartCoroutine(ParticleAutoDestroy(Instantiate(stickScreenEffect, Vector3.zero, Quaternion.identity) as GameObject));

		// ドラッグ矢印表示
		moveArrow.enabled = true;
		moveLine.enabled = true;

		UpdateMoveArrowPos(true, touchPos);

		// ドラッグ矢印座標エフェクト
		StartCoroutine(ParticleAutoDestroy(Instantiate(stickPositionEffect, moveArrow.transform.position, Quaternion.identity) as GameObject));

		Easing.Function easingFunc = Easing.GetFunction(Easing.Type.easeOutExpo);
		float max_time = 0.1f;
		do {
			panelRootMoveTime += Time.deltaTime;
			if (panelRootMoveTime > max_time) {
				panelRootMoveTime = max_time;
			}
			float pos_y = 180f * easingFunc(panelRootMoveTime / max_time);
			panelRoot.localPosition = new Vector3(0f, pos_y, 0f);
			yield return null;
		} while (panelRootMoveTime < max_time);
	}

	IEnumerator MoveDown() {
		// In Unity, stopping by name only stops a coroutine that was started by the string
		// "MoveUp".
		StopCoroutine("MoveUp");

		if (!IsPanelSlideEnable()) {
			yield break;
		}

		Easing.Function easingFunc = Easing.GetFunction(Easing.Type.easeOutExpo);
		float max_time = 0.1f;
		do {
			panelRootMoveTime -= Time.deltaTime;
			if (panelRootMoveTime < 0f) {
				panelRootMoveTime = 0f;
			}
			float pos_y = 180f * easingFunc(panelRootMoveTime / max_time);
			panelRoot.localPosition = new Vector3(0f, pos_y, 0f);
			yield return null;
		} while (panelRootMoveTime > 0f);
		moveArrow.enabled = false;
	}

	/// <summary>
	/// The first selected panel becomes firstPanel and resets oldTouchPos. selectNo is the panel's
	/// index in usePanels. The label pads counts below 10 with a zero, for example 7 becomes "07"
	/// while 12 stays "12".
	/// </summary>
	void SetSelectPanel(DralaVanPanel newSelectPanel)
	{
		newSelectPanel.SetColor(new Color(1f, 1f, 1f, 1f));

		if (firstPanel == null)
		{
			firstPanel = newSelectPanel;
			oldTouchPos = Vector2.zero;
		}

		lastPanel = newSelectPanel;
		newSelectPanel.selectNo = usePanels.Count;
		usePanels.Add(newSelectPanel);

		newSelectPanel.PlayScaleAnime(1.2f, 0.5f);

		int selectCount = usePanels.Count;
		m_SelectPanelNumLabel.text = (selectCount >= 10 ? string.Empty : "0") + selectCount;
		m_SelectPanelNumLabel.color = GetComboNumColor(selectCount);
	}

	/// <summary>
	/// Prefixes non-negative values with "+", so 0 becomes "+0" and -3 stays "-3".
	/// </summary>
	static string IntToStr(int value) {
		return (value >= 0 ? "+" : string.Empty) + value;
	}

	static string FloatToStr(float value) {
		return (value >= 0f ? "+" : string.Empty) + value;
	}


	/// <summary>
	/// Stops the name-started hurry-up coroutine so it stays quiet during the stop. CheckTimeStart
	/// restarts it when the allowed moves run out.
	/// </summary>
	public void TimeStop(int moveCount)
	{
		movePossibleCount = moveCount;
		bgmTimeStopData.Play();
		StopCoroutine("HurryupCoroutine");
		timeStopFade.SetActive(true);
		isTimeStop = true;
	}

	/// <summary>
	/// Ends the stop only once the move allowance is used up. It restores the fever or normal BGM
	/// to match the current mode, and resumes hurry-up if it is active and the game is not paused.
	/// </summary>
	void CheckTimeStart()
	{
		if (movePossibleCount <= 0)
		{
			if (IsFever())
			{
				bgmFeverData.Play();
			}
			else
			{
				bgmData.Play();
			}

			timeStopFade.SetActive(false);
			isTimeStop = false;

			if (isHurryUp && !isTimeStop && !isPause)
			{
				StartCoroutine("HurryupCoroutine");
			}
		}
	}
	/// <summary>
	/// Extra moves are granted only while a time stop is active.
	/// </summary>
	void AddTimeStopMovePossibleCount(int addCount)
	{
		if (isTimeStop)
		{
			movePossibleCount += addCount;
		}
	}

	/// <summary>
	/// Turns the panel into a plain panel of its changeColor id with a random animal. The animal id
	/// is the contained animal value times 100. containedAnimals must not be empty, since
	/// Random.Range uses an exclusive upper bound.
	/// </summary>
	void ApplyColorChangePanel(DralaVanPanel panel) {
		var beforeColor = panel.color;
		var afterColor = panel.changeColor.id;

		var animalId = (Global.AnimalId)((int)containedAnimals[UnityEngine.Random.Range(0, containedAnimals.Count())] * 100);
		
		panel.SetPanelStatus(Global.SpecialPanel.None, afterColor, animalId, Global.ColorId.None);

		panel.PlayColorAnime();
		panel.ChangeColorCall();

		if (IsFavoriteFood(panel.animal, currentFood.foodId)) {
			panel.PlayGoodAnimalEffect();
		}

		ChangeColor(beforeColor, afterColor);
		UpdatePanelBackLights();
		sePaintData.Play();
	}

	/// <summary>
	/// Returns 0 for Spark and 1 to 3 for SparkWait1 to SparkWait3, as the enum subtraction
	/// implies, and -1 for anything else.
	/// </summary>
	int GetSparkLevel(DralaVanPanel panel) {
		if (Global.SpecialPanel.Spark <= panel.specialType && panel.specialType <= Global.SpecialPanel.SparkWait3) {
			return panel.specialType - Global.SpecialPanel.Spark;
		}
		return -1;
	}

	/// <summary>
	/// The sound index is the number of wait panels already selected, capped at the last entry. The
	/// level of the first selected wait panel plus one, capped at 3, becomes the shared level. For
	/// example, an existing SparkWait1 lifts every wait panel and this one to SparkWait2. With none
	/// selected, only this panel becomes SparkWait1.
	/// </summary>
	void DragSparkToSparkWait(DralaVanPanel panel) {
		var sparkWaitCount = usePanels.Where(p => Global.SpecialPanel.SparkWait1 <= p.specialType && p.specialType <= Global.SpecialPanel.SparkWait3).Count();
		seSparkToWaitDataList[Mathf.Min(sparkWaitCount, seSparkToWaitDataList.Length - 1)].Play();

		int sparkLevel = 0;
		foreach (var p in usePanels) {
			// Max turns -1 into 0, so when no panel has a level the loop ends with 0.
			sparkLevel = Mathf.Max(0, GetSparkLevel(p));
			if (sparkLevel > 0) {
				break;
			}
		}

		int nextLevel = Mathf.Min(sparkLevel + 1, 3);
		var sparkSpecial = Global.SpecialPanel.SparkWait1 + nextLevel - 1;

		if (sparkLevel > 0 && sparkLevel != nextLevel) {
			foreach (var p in usePanels) {
				if (GetSparkLevel(p) > 0) {
					p.SetPanelStatus(sparkSpecial, p.color, p.animal, Global.ColorId.None);
				}
			}
		}
		panel.SetPanelStatus(sparkSpecial, panel.color, panel.animal, Global.ColorId.None);
	}

	/// <summary>
	/// Reverses one step when the drag backs off a wait panel. The panel reverts to Spark, then the
	/// remaining wait panels are counted up to 3 and relevelled if that count differs from its old
	/// level. For example, a former SparkWait3 with two left makes them SparkWait2.
	/// </summary>
	void DragSparkWaitToSpark(DralaVanPanel panel) {
		var sparkLevel = panel.specialType - Global.SpecialPanel.Spark;

		panel.SetPanelStatus(Global.SpecialPanel.Spark, panel.color, panel.animal, Global.ColorId.None);

		int sparkCount = 0;
		foreach (var p in usePanels) {
			if (GetSparkLevel(p) > 0) {
				++sparkCount;
				if (sparkCount >= 3) {
					break;
				}
			}
		}

		if (sparkCount > 0 && sparkCount != sparkLevel) {
			var sparkSpecial = Global.SpecialPanel.SparkWait1 + sparkCount - 1;
			foreach (var p in usePanels) {
				if (GetSparkLevel(p) > 0) {
					p.SetPanelStatus(sparkSpecial, p.color, p.animal, Global.ColorId.None);
				}
			}
		}
	}

	/// <summary>
	/// Counts only deletable animal panels that have no special type.
	/// </summary>
	bool IsSparkAnimalAdd(DralaVanPanel panel) {
		return panel.animal != Global.AnimalId.None && panel.specialType == Global.SpecialPanel.None && panel.canDelete;
	}

	TutorialStep GetCurrentTutorialStep() {
		TutorialStep currentStep = null;
		if (tutorial != null) {
			currentStep = tutorial.currentStep;
		}
		return currentStep;
	}

	/// <summary>
	/// With no tutorial, every panel is allowed. During a tutorial, the second-to-last selected
	/// panel is always allowed, so the player can back off the line. Any other panel is decided by
	/// the current step from the selection count and grid coordinates.
	/// </summary>
	bool CanTutorialSelectPanel(DralaVanPanel panel) {
		var currentStep = GetCurrentTutorialStep();
		if (currentStep != null) {
			if (usePanels.Count >= 2 && usePanels[usePanels.Count-2] == panel) {
				return true;
			}
			if (!currentStep.CanSelectPanel(usePanels.Count, panel._x, panel._y)) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Order matters here. Item mode consumes the press before any selection, UpdateOverPanel runs
	/// before the touch checks, and pressPanel lets only one press start a drag. A colour-change
	/// panel is converted before selection, so the line starts with its new colour, and checkmate
	/// is then recomputed.
	/// </summary>
	public void Press(DralaVanPanel target) {
		if (!isGameStart) {
			return;
		}

		// アイテム使用判定
		if (isUseItem) {
			if (useItemSelectPanelDelegate != null) {
				useItemSelectPanelDelegate(target);
			}
			return;
		}

		UpdateOverPanel(target);

		if (!target.canTouch) {
			return;
		}

		if (IsEndTurn())
		{
			return;
		}

		if (pressPanel != null) {
			return;
		}

		if (!CanTutorialSelectPanel(target)) {
			return;
		}

		//コンボ数をリセット
		InitSparkAnimalCounts();

		if (target.specialType == Global.SpecialPanel.ChangeColor) {
			ApplyColorChangePanel(target);
			isCheckmate = IsCheckmate();
		}

		pressPanel = target;

		if (IsAddScoreDrag(target)) {
			// The first panel scores with a combo index of 0.
			AddWorkScore(CalcPanelScore(0));
		}

		if (Global.stageInfoStatus.isEnableSpark) {
			if (target.specialType == Global.SpecialPanel.Spark) {
				DragSparkToSparkWait(target);
			}
			if (IsSparkAnimalAdd(target)) {
				var animal = Global.ToAnimalType(target.animal);
				// sparkAnimalCounts is indexed by animal type and was cleared by
				// InitSparkAnimalCounts above.
				sparkAnimalCounts[(int)animal]++;
			}
		}

		SetSelectPanel(target);

		foreach (DralaVanPanel p in panels) {
			if (p != null) {
				p.SetDragMode();
			}
		}

		if (Global.SpecialPanel.HpPanelBegin <= target.specialType && target.specialType <= Global.SpecialPanel.HpPanelEnd) {
			seHardPanelSelectData.Play();
		} else {
			sePanelSelectData.Play();
		}

		if (feverCountDogs.gameObject.activeInHierarchy) {
			feverCountDogs.SetInteger(animatorLineLengthID, usePanels.Count);
		}

		if (feverExecDogs.gameObject.activeInHierarchy) {
			feverExecDogs.SetInteger(animatorLineLengthID, usePanels.Count);
		}

		SetSelectNumActive(true);
	}

	/// <summary>
	/// Panels count as neighbours when their centres are at most 108 units apart. The tiny extra
	/// margin absorbs float error.
	/// </summary>
	bool IsNeighbor(DralaVanPanel st, DralaVanPanel ed) {
		var panelDist = Vector3.Distance(st.myTransform.localPosition, ed.myTransform.localPosition);
		return panelDist <= 108.00001f;
	}

	bool CheckNextPanel(DralaVanPanel before, DralaVanPanel next, int mode) {
		if (!IsNeighbor(before, next)) {
			return false;
		}

		return CanConnectPanel(before, next, mode);
	}

	/// <summary>
	/// Both panels must be draggable. A mighty panel joins anything. Otherwise, the panels join on
	/// the same non-None colour when mode has the Color bit, or on the same non-None animal when it
	/// has the Animal bit.
	/// </summary>
	bool CanConnectPanel(DralaVanPanel before, DralaVanPanel next, int mode) {
		//　つなげないコードならスルー
		if (!before.canDrag) {
			return false;
		}

		//　つなげないコードならスルー
		if (!next.canDrag) {
			return false;
		}

		if (before.isMighty || next.isMighty) {
			return true;
		}

		if (before.color != Global.ColorId.None && next.color != Global.ColorId.None && before.color == next.color && (mode & (int)Global.LineMode.Color) != 0) {
			return true;
		}

		if (before.animal != Global.AnimalId.None && next.animal != Global.AnimalId.None && before.animal == next.animal && (mode & (int)Global.LineMode.Animal) != 0) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// Floors the point value times (1 + addLineScoreUp × dragCount). For example, 100 points with
	/// a rate of 0.1 and dragCount 3 gives 130.
	/// </summary>
	int CalcPanelScore(int comboNum) {
		float scoreUpRate = 1f + addLineScoreUp * dragCount;
		return Mathf.FloorToInt(GetAddPoint(comboNum) * scoreUpRate);
	}

	/// <summary>
	/// Spark, spark-wait and HP panels add no score when dragged.
	/// </summary>
	bool IsAddScoreDrag(DralaVanPanel panel) {
		return panel.canDelete
			&& panel.specialType != Global.SpecialPanel.Spark
			&& panel.specialType != Global.SpecialPanel.SparkWait1
			&& panel.specialType != Global.SpecialPanel.SparkWait2
			&& panel.specialType != Global.SpecialPanel.SparkWait3
			&& !panel.isHpPanel;
	}
}
