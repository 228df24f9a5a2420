/*
 * Removes panels from the board in two flows that both end in DeletePanels: the player's connected
 * line through DeleteUsePanels, and a lit spark through DeleteSparkPanel. DeletePanels sorts each
 * panel into shrink and remove, HP loss or cage breaking. It tallies colours and animals, and
 * sends one animal to the food. It then waits for every shrink and for the HP and cage coroutines
 * before clearing board cells. deletingPanels and sparkDeleteCount coordinate overlapping sparks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// パネルを消す処理
/// </summary>
public partial class DralaVanPaz : MonoBehaviour
{
	/// <summary>
	/// 消している途中のスパークの数（全部消し終えてから盤を埋める）
	/// </summary>
	int sparkDeleteCount;

	/// <summary>
	/// 消している途中のパネル（重なったスパークが同じパネルを二度消さない）
	/// </summary>
	HashSet<DralaVanPanel> deletingPanels = new HashSet<DralaVanPanel>();

	/// <summary>
	/// つないだパネル（usePanels）を消す
	/// </summary>
	/// <param name="isCount">消した数を数え、特殊パネルの効果を出し、動物を食べ物へ跳ばす</param>
	/// <param name="isForce">消せないパネルも含めて全部消す（ラストボーナス前の片付け）</param>
	/// <param name="isSpark">スパークで消す（スパークパネルも消し、消す音はスパークの音にまかせる）</param>
	IEnumerator DeleteUsePanels(bool isCount, bool isForce, bool isSpark)
	{
		// Copies the selection before usePanels is cleared, so the deletion works on a snapshot.
		List<DralaVanPanel> list = new List<DralaVanPanel>(usePanels);
		// 長くつないだ線は、つなぎ終えた場所に特殊パネルを残す（空いた場所を埋める時に作る）
		if (isCount && !isSpark && list.Count > 0 && CheckCreateSpecialPanel(list.Count))
		{
			panelChange = true;
			panelChangeX = list[list.Count - 1]._x;
			panelChangeY = list[list.Count - 1]._y;
		}
		usePanels.Clear();
		ClearUseLine();
		yield return StartCoroutine(DeletePanels(list, isCount, isForce, isSpark));
	}

	/// <summary>
	/// 消えるパネルか（HPパネルは減るだけ、カゴは壊れるだけ、スパークパネルは後で光る）
	/// </summary>
	bool IsDeleteTarget(DralaVanPanel panel, bool isForce, bool isSpark)
	{
		// With isForce every panel counts, including fixed, HP, cage and unlit spark panels.
		if (isForce)
		{
			return true;
		}
		// Outside a spark, any panel whose spark level is 0 or more is held back. During a spark
		// it is removed like the rest.
		return panel.canDelete && !panel.isHpPanel && !panel.isCage && (isSpark || GetSparkLevel(panel) < 0);
	}

	IEnumerator DeletePanels(List<DralaVanPanel> list, bool isCount, bool isForce, bool isSpark)
	{
		List<PanelActionData> hideList = new List<PanelActionData>();
		List<PanelActionData> hpList = new List<PanelActionData>();
		List<PanelActionData> cageList = new List<PanelActionData>();
		DralaVanPanel jumpPanel = null;
		float attack = 0f;
		float endTime = 0f;

		foreach (DralaVanPanel panel in list)
		{
			if (panels[panel._x, panel._y] != panel || (!panel.canDelete && !isForce) || deletingPanels.Contains(panel))
			{
				continue;	// 消し済み、固定パネル、または別のスパークが消している
			}
			// A negative selectNo is treated as 0, so such a panel starts at the first delay.
			float wait = CalcPanelDeleteWaitTime(Mathf.Max(0f, panel.selectNo));
			// endTime is the latest delay plus the hide time. For example, delays 0 and 0.2 with a
			// 0.3 hide time give 0.5.
			endTime = Mathf.Max(endTime, wait + panelHideTime);
			bool isDelete = IsDeleteTarget(panel, isForce, isSpark);
			// Held-back panels that are not HP panels get no sound or effect, and of those only
			// cages are queued.
			if (!isDelete && !panel.isHpPanel)
			{
				if (panel.isCage)
				{
					cageList.Add(new PanelActionData(panel, wait));	// 音と演出はカゴが壊れる時
				}
				continue;	// スパークパネルは後で光る
			}
			if (!isSpark)
			{
				// The sound gets the whole part of selectNo plus one, at least 1. For example,
				// selectNo 2.0 passes 3.
				AddRequestPlayPanelDeleteSE(panel, Mathf.Max(1, (int)panel.selectNo + 1), wait);
			}
			PlayPanelHideEffect(panel, panel.myTransform.position, wait);
			// HP panels get here with the effect played but stay on the board.
			if (!isDelete)
			{
				hpList.Add(new PanelActionData(panel, wait));	// HPが減る
				continue;
			}
			panel.StopScaleAnime();
			// Marked before the shrink starts, so a spark begun meanwhile skips this panel.
			deletingPanels.Add(panel);
			hideList.Add(new PanelActionData(panel, wait));
			// Uncounted deletes, such as the forced clear, stop here: no tallies, special effects
			// or animals.
			if (!isCount)
			{
				continue;
			}

			// 条件の数
			++deleteAnyNum;
			// The colour index is an offset from Red, and colours outside the array's range are
			// not tallied.
			int colorIndex = (int)panel.color - (int)Global.ColorId.Red;
			if (0 <= colorIndex && colorIndex < deleteColorNums.Length)
			{
				++deleteColorNums[colorIndex];
			}
			if (panel.animal != Global.AnimalId.None)
			{
				++deleteAnimalNums[(int)panel.animal.ToAnimalType()];
				attack += CalcEatRate(panel.animal);
				// Only the last animal panel in the list jumps, but it carries the summed eat
				// rates of every animal deleted. For example, rates 1 and 1.5 give 2.5, which
				// RoundToInt makes 2 by rounding half to even.
				jumpPanel = panel;
			}
			SpecialPanelEffect(panel, panel.myTransform.localPosition, wait);
		}

		if (jumpPanel != null)
		{
			JumpOutAnimal(jumpPanel.myTransform.position, jumpPanel.animal, CalcPanelDeleteWaitTime(jumpPanel), Mathf.RoundToInt(attack), CalcEatRate(jumpPanel.animal) > 1f);
		}
		if (hpList.Count > 0)
		{
			// The HP and cage coroutines are started without waiting; the loop below watches their
			// lists instead.
			StartCoroutine(HpActionCoroutine(hpList));
		}
		if (cageList.Count > 0)
		{
			StartCoroutine(CageActionCoroutine(cageList));
		}

		// 順番に縮んで消える
		float time = 0f;
		// The loop ends only when time has passed endTime and the HP and cage coroutines have
		// emptied hpList and cageList.
		while (time < endTime || hpList.Count > 0 || cageList.Count > 0)
		{
			yield return null;
			// Pause stops the clock, so shrinking freezes and later resumes where it left off.
			if (isPause)
			{
				continue;
			}
			time += Time.deltaTime;
			foreach (PanelActionData data in hideList)
			{
				// Each panel's progress is measured from its own delay and clamped to 0..1. Its
				// size is 1 minus the eased progress, never below 0.
				data.panel.SetSize(Mathf.Max(0f, 1f - PanelHideEasing(Mathf.Clamp01((time - data.time) / panelHideTime))));
			}
		}

		foreach (PanelActionData data in hideList)
		{
			// Cells are cleared only after the animation, and each panel is unmarked before it is
			// released.
			panels[data.panel._x, data.panel._y] = null;
			deletingPanels.Remove(data.panel);
			data.panel.PanelBreakCall();
			ReleasePanel(data.panel);
		}
	}

	/// <summary>
	/// 動物がいまの食べ物を食べる量（好物なら多い。アイテム27の間はみんな好物）
	/// </summary>
	float CalcEatRate(Global.AnimalId animal)
	{
		// Starts at 1, so an animal with no matching row eats one unit. The largest matching rate
		// for the current food wins, and isAllFavorite makes every row for that food match.
		float rate = 1f;
		foreach (AppConfig.FavoriteRate favorite in appConfigData.favorite_rate_tbl)
		{
			if (favorite.food_id == currentFood.foodId && (favorite.animal_id == (int)animal || isAllFavorite))
			{
				rate = Mathf.Max(rate, favorite.rate);
			}
		}
		return rate;
	}

	/// <summary>
	/// 光っているスパークパネル（sparkLevel 1～3）がまわりを消す。-1と0（光る前）は何もしない
	/// </summary>
	IEnumerator DeleteSparkPanel(DralaVanPanel panel, int sparkLevel)
	{
		// Level 0 or below, or a panel no longer in its cell, ends here without touching
		// sparkDeleteCount.
		if (sparkLevel <= 0 || panels[panel._x, panel._y] != panel)
		{
			yield break;
		}
		// Counted before any yield, so sparks that overlap in time all see each other in flight.
		++sparkDeleteCount;

		Vector3 localPos = panel.myTransform.localPosition;
		ParticlePool[] effects = new ParticlePool[] { spark1Effect, spark2Effect, spark3Effect };
		// The level picks the effect, capped at the third; for example, level 3 uses spark3Effect.
		// The sound index is capped the same way by its array length.
		effects[Mathf.Min(sparkLevel, effects.Length) - 1].Play(panel.myTransform.position, 0f);
		seSparkDataList[Mathf.Min(sparkLevel - 1, seSparkDataList.Length - 1)].Play();

		List<DralaVanPanel> list = new List<DralaVanPanel>();
		// The spark panel goes first with order 0. Each target takes the order SparkSelectPanels
		// gives it, which also delays its marker effect.
		panel.selectNo = 0f;
		list.Add(panel);
		foreach (PanelSelectData data in SparkSelectPanels(panel, sparkLevel))
		{
			if (list.Contains(data.panel))
			{
				continue;
			}
			data.panel.selectNo = data.selectNo;
			sparkTargetPanelEffect.Play(data.panel.myTransform.position, CalcPanelDeleteWaitTime(data.selectNo));
			list.Add(data.panel);
		}
		// Counted before deleting, and excludes panels another spark is already removing, so the
		// score covers only what this spark takes.
		int deleteNum = list.FindAll(p => IsDeleteTarget(p, false, true) && !deletingPanels.Contains(p)).Count;

		yield return StartCoroutine(DeletePanels(list, true, false, true));

		// Points are GetAddPoint(0) per counted panel; for example, 5 panels at 10 points give 50.
		int point = GetAddPoint(0) * deleteNum;
		StartCoroutine(ShowGetScoreText(point, localPos, 0f));
		AddScore(point, deleteNum, false);

		// 最後に消し終えたスパークが盤を埋める
		if (--sparkDeleteCount == 0)
		{
			yield return StartCoroutine(MakeEmptyPanels());
		}
	}
}
