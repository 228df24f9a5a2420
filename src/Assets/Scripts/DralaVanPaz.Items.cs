/*
 * Runs the board-changing items and the game-rule helpers around them. Each item coroutine sets
 * useItemSelectPanelDelegate to receive the panel the player picks and polls every frame until a
 * valid pick arrives, with canCancelUseItem true while waiting. It then animates the change,
 * shrinking panels over 0.25 s, editing them and growing them back, and calls ExecEndUseItem. The
 * deleting items mark panels in usePanels with a selectNo, pull in adjoining water panels, then
 * run delete, score, refill and fall coroutines under a touch lock. The same partial class also
 * builds the win and end checks from stage completion data, answers favorite-food queries, and
 * queues panel-delete sound effects.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class DralaVanPaz : MonoBehaviour
{
	/// <summary>
	/// Swaps two panels the player picks. Neither pick may be a FixPanel; a rejected pick plays the
	/// buzzer and waiting continues.
	/// </summary>
	private IEnumerator UseItemCoroutine21(DralaVanUseItemButton itemButton)
	{
		this.canCancelUseItem = true;
		DralaVanPanel firstSelectPanel = null;
		this.useItemSelectPanelDelegate = panel =>
		{
			if (panel.specialType != Global.SpecialPanel.FixPanel)
				firstSelectPanel = panel;
			else
				this.seBuzzerData.Play();
		};
		while (firstSelectPanel == null)
			yield return null;
		// If the item is cancelled after the first pick, this clears the blink so the first panel
		// is not left highlighted.
		this.useItemCancelDelegate = () => firstSelectPanel.spriteWhite.alpha = 0.0f;
		DralaVanPanel secondSelectPanel = null;
		this.useItemSelectPanelDelegate = panel =>
		{
			// The second pick also refuses the first panel itself, so Swap always gets two
			// distinct panels.
			if (panel.specialType == Global.SpecialPanel.FixPanel || firstSelectPanel == panel)
				this.seBuzzerData.Play();
			else
				secondSelectPanel = panel;
		};
		float time = 0.0f;
		while (secondSelectPanel == null)
		{
			yield return null;
			time += Time.deltaTime;
			// PingPong runs alpha from 0 up to 0.5 and back, so the first panel blinks; at time
			// 0.7, for example, the alpha is 0.3.
			firstSelectPanel.spriteWhite.alpha = Mathf.PingPong(time, 0.5f);
		}
		this.canCancelUseItem = false;
		this.useItemCancelDelegate = null;
		firstSelectPanel.spriteWhite.alpha = 0.0f;
		this.useItemSelectPanelDelegate = null;
		this.seUseItemData.Play();
		// Shrink phase: size is time/0.25, so 0.1 s left gives 0.4. The timer only runs while not
		// paused, and Max keeps the last frame from going below 0.
		time = 0.25f;
		while (time > 0.0f)
		{
			yield return null;
			if (!this.isPause)
			{
				time -= Time.deltaTime;
				float size = Mathf.Max(0.0f, time / 0.25f);
				firstSelectPanel.SetSize(size);
				secondSelectPanel.SetSize(size);
			}
		}
		// The swap happens while both panels are at size 0, so the player never sees them jump.
		DralaVanPanel.Swap(this, firstSelectPanel, secondSelectPanel);
		time = 0.0f;
		// Grow phase mirrors the shrink; Min stops an overshooting frame from scaling past 1.
		while (time < 0.25f)
		{
			yield return null;
			if (!this.isPause)
			{
				time += Time.deltaTime;
				float size = Mathf.Min(1f, time / 0.25f);
				firstSelectPanel.SetSize(size);
				secondSelectPanel.SetSize(size);
			}
		}
		this.UpdatePanelBackLights();
		this.ExecEndUseItem();
	}

	/// <summary>
	/// Turns one plain panel (specialType None) into a MightyPanel with Special color and no
	/// animal.
	/// </summary>
	private IEnumerator UseItemCoroutine22(DralaVanUseItemButton itemButton)
	{
		this.canCancelUseItem = true;
		DralaVanPanel selectPanel = null;
		this.useItemSelectPanelDelegate = panel =>
		{
			if (panel.specialType == Global.SpecialPanel.None)
				selectPanel = panel;
			else
				this.seBuzzerData.Play();
		};
		while (selectPanel == null)
			yield return null;
		this.canCancelUseItem = false;
		this.useItemSelectPanelDelegate = null;
		this.seUseItemData.Play();
		float time = 0.25f;
		while (time > 0.0f)
		{
			yield return null;
			if (!this.isPause)
			{
				time -= Time.deltaTime;
				float size = Mathf.Max(0.0f, time / 0.25f);
				selectPanel.SetSize(size);
			}
		}
		// The status changes at size 0, and StopAllEffect clears effects that belonged to the old
		// panel type.
		selectPanel.SetPanelStatus(Global.SpecialPanel.MightyPanel, Global.ColorId.Special, Global.AnimalId.None, Global.ColorId.None);
		selectPanel.StopAllEffect();
		time = 0.0f;
		while (time < 0.25f)
		{
			yield return null;
			if (!this.isPause)
			{
				time += Time.deltaTime;
				float size = Mathf.Min(1f, time / 0.25f);
				selectPanel.SetSize(size);
			}
		}
		this.UpdatePanelBackLights();
		this.ExecEndUseItem();
	}

	/// <summary>
	/// Deletes one deletable panel the player picks, then runs the same delete, score, refill and
	/// fall sequence as a normal clear.
	/// </summary>
	private IEnumerator UseItemCoroutine23(DralaVanUseItemButton itemButton)
	{
		this.canCancelUseItem = true;
		DralaVanPanel selectPanel = null;
		this.useItemSelectPanelDelegate = panel =>
		{
			if (panel.canDelete)
				selectPanel = panel;
			else
				this.seBuzzerData.Play();
		};
		while (selectPanel == null)
			yield return null;
		this.canCancelUseItem = false;
		this.useItemSelectPanelDelegate = null;
		// The item is ended before the deletion runs; isRunningDeletePanel and the touch lock
		// cover the rest of this coroutine.
		this.ExecEndUseItem();
		this.isRunningDeletePanel = true;
		this.PanelTouchLock(true);
		this.SetEnablePanelBackLights(false);
		// Every cage layer comes off at once: CageDamage repeats until isCage reads false.
		if (selectPanel.isCage)
		{
			while (selectPanel.isCage)
				this.CageDamage(selectPanel);
		}
		// An HP panel is reset to a plain panel of the same color and animal, so this one deletion
		// removes it.
		if (selectPanel.isHpPanel)
			selectPanel.SetPanelStatus(Global.SpecialPanel.None, selectPanel.color, selectPanel.animal, Global.ColorId.None);
		this.usePanels.Add(selectPanel);
		// selectNo 0 puts the panel first in delete order (wait 0 × panelDelTime). It also gives
		// it a non-negative selectNo, which AddUsePanelsWater needs in order to treat it as
		// selected.
		selectPanel.selectNo = 0.0f;
		this.AddUsePanelsWater();
		this.BeginDeletePanelColor();
		yield return this.StartCoroutine(this.DeleteUsePanels(true, false, false));
		// The total is the work score, which holds points from water panels pulled in, plus one
		// panel's points. No all-delete bonus is checked, so 0 is logged.
		int tempAdd = this.GetWorkScore() + this.GetAddPoint(0);
		this.StartCoroutine(this.ShowGetScoreText(tempAdd, selectPanel.transform.localPosition, 0.0f));
		this.AddScore(tempAdd, 1, false);
		this.aLogAllDeleteBonus.Add(0);
		// The work score is reset only after MakeEmptyPanels has run.
		yield return this.StartCoroutine(this.MakeEmptyPanels());
		this.ResetWorkScore();
		yield return this.StartCoroutine(this.DeleteFallPanels());
		if (Global.gameMode == Global.GameMode.Story)
		{
			this.isCheckmate = this.IsCheckmate();
			if (this.isCheckmate)
				yield return this.StartCoroutine(this.CheckMateBranch(this.checkMateType));
		}
		// Puts every remaining panel back into press mode before touch is unlocked.
		DralaVanPanel[,] dralaVanPanelArray = this.panels;
		int length1 = dralaVanPanelArray.GetLength(0);
		int length2 = dralaVanPanelArray.GetLength(1);
		for (int index1 = 0; index1 < length1; ++index1)
		{
			for (int index2 = 0; index2 < length2; ++index2)
			{
				DralaVanPanel dralaVanPanel = dralaVanPanelArray[index1, index2];
				if (dralaVanPanel != null)
					dralaVanPanel.SetPressMode();
			}
		}
		// Teardown runs in the reverse order of the setup above; isRunningDeletePanel is cleared
		// last.
		this.UpdatePanelBackLights();
		this.EndDeletePanelColor();
		this.PanelTouchLock(false);
		this.UpdatePanelBackLights();
		this.SetEnablePanelBackLights(true);
		this.isRunningDeletePanel = false;
	}

	/// <summary>
	/// Turns up to 6 randomly chosen plain panels into MightyPanels. Any tap starts it, and no
	/// panel has to be valid.
	/// </summary>
	private IEnumerator UseItemCoroutine26(DralaVanUseItemButton itemButton)
	{
		this.canCancelUseItem = true;
		List<DralaVanPanel> targetPanels;
		while (true)
		{
			bool isWait = true;
			// Any panel tap ends the wait; the panel itself is ignored.
			this.useItemSelectPanelDelegate = panel => isWait = false;
			while (isWait)
				yield return null;
			// The candidate lists are rebuilt after each tap, so they reflect the board as it is
			// at that moment.
			targetPanels = new List<DralaVanPanel>();
			List<DralaVanPanel> clearTargetPanels = new List<DralaVanPanel>(42);
			List<DralaVanPanel> favoriteAnimalPanels = new List<DralaVanPanel>(42);
			List<DralaVanPanel> otherPanels = new List<DralaVanPanel>(42);
			DralaVanPanel[,] dralaVanPanelArray = this.panels;
			int length1 = dralaVanPanelArray.GetLength(0);
			int length2 = dralaVanPanelArray.GetLength(1);
			for (int index1 = 0; index1 < length1; ++index1)
			{
				for (int index2 = 0; index2 < length2; ++index2)
				{
					DralaVanPanel dralaVanPanel = dralaVanPanelArray[index1, index2];
					if (dralaVanPanel != null && dralaVanPanel.specialType == Global.SpecialPanel.None)
						otherPanels.Add(dralaVanPanel);
				}
			}
			// For each completion entry with ID 6 where deleteColorNums[param1 - 1] <= param2,
			// color (param1 + 1000) is set aside. For example, param1 2 reads index 1 and excludes
			// ColorId value 1002.
			List<Global.ColorId> excludeColors = new List<Global.ColorId>();
			foreach (StageInfoStatus.CompleteStatus completeState in Global.stageInfoStatus.completeStatus)
			{
				int completeParam1 = completeState.completeParam1;
				int completeParam2 = completeState.completeParam2;
				if (completeState.completeID == 6 && this.deleteColorNums[completeParam1 - 1] <= completeParam2)
					excludeColors.Add((Global.ColorId)(completeParam1 + 1000));
			}
			// Panels of excluded colors move into clearTargetPanels and are used only as a last
			// resort.
			otherPanels.RemoveAll(p =>
			{
				bool isExcluded = excludeColors.Contains(p.color);
				if (isExcluded)
					clearTargetPanels.Add(p);
				return isExcluded;
			});
			// Panels whose animal likes the current food are moved aside next, so they rank just
			// above the excluded colors.
			otherPanels.RemoveAll(p =>
			{
				bool isFavorite = this.IsFavoriteFood(p.animal, this.currentFood.foodId);
				if (isFavorite)
					favoriteAnimalPanels.Add(p);
				return isFavorite;
			});
			// Priority order: other panels with no animal, then other panels with an animal, then
			// favorites, then excluded colors, taking random ones until there are 6. For example,
			// 4 no-animal, 1 animal and 3 favorites gives 4 + 1 + 1.
			targetPanels.AddRange(otherPanels.Where(p => p.animal == Global.AnimalId.None).OrderBy(p => UnityEngine.Random.value).Take(6));
			if (targetPanels.Count < 6)
				targetPanels.AddRange(otherPanels.Where(p => p.animal != Global.AnimalId.None).OrderBy(p => UnityEngine.Random.value).Take(6 - targetPanels.Count));
			if (targetPanels.Count < 6)
				targetPanels.AddRange(favoriteAnimalPanels.OrderBy(p => UnityEngine.Random.value).Take(6 - targetPanels.Count));
			if (targetPanels.Count < 6)
				targetPanels.AddRange(clearTargetPanels.OrderBy(p => UnityEngine.Random.value).Take(6 - targetPanels.Count));
			// With no candidates at all, the buzzer plays and the loop waits for another tap;
			// cancel stays possible.
			if (targetPanels.Count > 0)
				break;
			this.seBuzzerData.Play();
		}
		this.canCancelUseItem = false;
		this.useItemSelectPanelDelegate = null;
		this.seUseItemData.Play();
		float time = 0.25f;
		while (time > 0.0f)
		{
			yield return null;
			if (!this.isPause)
			{
				time -= Time.deltaTime;
				float size = Mathf.Max(0.0f, time / 0.25f);
				foreach (DralaVanPanel panel in targetPanels)
					panel.SetSize(size);
			}
		}
		foreach (DralaVanPanel panel in targetPanels)
		{
			panel.SetPanelStatus(Global.SpecialPanel.MightyPanel, Global.ColorId.Special, Global.AnimalId.None, Global.ColorId.None);
			panel.StopAllEffect();
		}
		time = 0.0f;
		while (time < 0.25f)
		{
			yield return null;
			if (!this.isPause)
			{
				time += Time.deltaTime;
				float size = Mathf.Min(1f, time / 0.25f);
				foreach (DralaVanPanel panel in targetPanels)
					panel.SetSize(size);
			}
		}
		// The effect is spawned at the origin, and ParticleAutoDestroy handles its removal.
		this.StartCoroutine(this.ParticleAutoDestroy(UnityEngine.Object.Instantiate(this.item26EffectPrefab, Vector3.zero, Quaternion.identity) as GameObject));
		this.UpdatePanelBackLights();
		this.ExecEndUseItem();
	}

	/// <summary>
	/// A timed item. After any tap it sets isAllFavorite for a 15 s recast, and the recast only
	/// counts down while IsActiveTimeCount is true.
	/// </summary>
	private IEnumerator UseItemCoroutine27(DralaVanUseItemButton itemButton)
	{
		this.canCancelUseItem = true;
		bool isWait = true;
		this.useItemSelectPanelDelegate = panel => isWait = false;
		while (isWait)
			yield return null;
		this.canCancelUseItem = false;
		this.useItemSelectPanelDelegate = null;
		this.seUseItemData.Play();
		this.isAllFavorite = true;
		itemButton.StartRecast(15f);
		this.item27Anim.Play();
		Array.ForEach(this.item27ParticleList, p => p.Play());
		Array.ForEach(this.item27UFOParticleList, p => p.Play());
		// The mini coroutine keeps running while it returns true, so it stops the UFO particles as
		// soon as the animation stops playing.
		this.StartMiniCoroutine(() =>
		{
			if (this.item27Anim.isPlaying)
				return true;
			Array.ForEach(this.item27UFOParticleList, p => p.Stop());
			return false;
		});
		// The item is ended right away; the rest of this coroutine runs in the background until
		// the effect expires.
		this.ExecEndUseItem();
		while (itemButton.IsRecastWait())
		{
			yield return null;
			// While time counting is inactive the recast is frozen. Only the delta of the frame
			// after it resumes is applied.
			while (!this.IsActiveTimeCount())
				yield return null;
			itemButton.UpdateRecast(Time.deltaTime);
		}
		// Once the recast ends, the effect state is undone and the button is set inactive and
		// redrawn.
		Array.ForEach(this.item27ParticleList, p => p.Stop());
		this.isAllFavorite = false;
		itemButton.SetUseActive(false);
		itemButton.UpdateView();
	}

	/// <summary>
	/// Deletes the cross of panels that CrossSelectPanels returns for a touchable or draggable
	/// pick, each with its own selectNo order.
	/// </summary>
	private IEnumerator UseItemCoroutine33(DralaVanUseItemButton itemButton)
	{
		this.canCancelUseItem = true;
		DralaVanPanel selectPanel = null;
		this.useItemSelectPanelDelegate = panel =>
		{
			if (panel.canTouch || panel.canDrag)
				selectPanel = panel;
			else
				this.seBuzzerData.Play();
		};
		while (selectPanel == null)
			yield return null;
		this.canCancelUseItem = false;
		this.useItemSelectPanelDelegate = null;
		int addScore = 0;
		int onePanelScore = this.GetAddPoint(0);
		this.firstPanel = selectPanel;
		// Cage panels are not deleted. They get a cage action delayed by the time their selectNo
		// gives.
		List<PanelActionData> cageActions = new List<PanelActionData>();
		foreach (PanelSelectData panelData in this.CrossSelectPanels(selectPanel))
		{
			DralaVanPanel panel = panelData.panel;
			if (panel.canDelete)
			{
				if (panel.isCage)
					cageActions.Add(new PanelActionData(panel, this.CalcPanelDeleteWaitTime(panelData.selectNo)));
				else
				{
					this.usePanels.Add(panel);
					panel.selectNo = panelData.selectNo;
					// HP panels join the deletion but add no score.
					if (!panel.isHpPanel)
						addScore += onePanelScore;
				}
			}
		}
		if (cageActions.Count > 0)
			this.StartCoroutine(this.CageActionCoroutine(cageActions));
		this.ExecEndUseItem();
		this.isRunningDeletePanel = true;
		this.PanelTouchLock(true);
		this.SetEnablePanelBackLights(false);
		this.AddUsePanelsWater();
		this.BeginDeletePanelColor();
		yield return this.StartCoroutine(this.DeleteUsePanels(true, false, false));
		// Clearing every deletable panel adds add_min_score + add_multi_score to the work score,
		// logs it, and plays the sound for the mode and the full-clear animation before scoring.
		if (this.IsAllDelete())
		{
			int allDeleteBonus = this.allDeleteBonusData.add_min_score + this.allDeleteBonusData.add_multi_score;
			this.AddWorkScore(allDeleteBonus);
			this.aLogAllDeleteBonus.Add(allDeleteBonus);
			++this.allDeleteNum;
			if (Global.gameMode == Global.GameMode.Story)
				this.sePanelDeleteAllData.Play();
			else
				this.sePanelEasyDeleteAllData.Play();
			this.allEraceAnim.gameObject.SetActive(true);
			this.allEraceAnim.Play();
			while (this.allEraceAnim.isPlaying)
				yield return null;
			this.allEraceAnim.gameObject.SetActive(false);
		}
		else
			this.aLogAllDeleteBonus.Add(0);
		// Score is the work score (water and all-delete bonus) plus one panel's points for each
		// non-HP, non-cage deletable panel in the cross.
		int tempAdd = this.GetWorkScore() + addScore;
		this.StartCoroutine(this.ShowGetScoreText(tempAdd, selectPanel.transform.localPosition, 0.0f));
		this.AddScore(tempAdd, 1, false);
		yield return this.StartCoroutine(this.MakeEmptyPanels());
		this.ResetWorkScore();
		yield return this.StartCoroutine(this.DeleteFallPanels());
		if (Global.gameMode == Global.GameMode.Story)
		{
			this.isCheckmate = this.IsCheckmate();
			if (this.isCheckmate)
				yield return this.StartCoroutine(this.CheckMateBranch(this.checkMateType));
		}
		DralaVanPanel[,] dralaVanPanelArray = this.panels;
		int length1 = dralaVanPanelArray.GetLength(0);
		int length2 = dralaVanPanelArray.GetLength(1);
		for (int index1 = 0; index1 < length1; ++index1)
		{
			for (int index2 = 0; index2 < length2; ++index2)
			{
				DralaVanPanel dralaVanPanel = dralaVanPanelArray[index1, index2];
				if (dralaVanPanel != null)
					dralaVanPanel.SetPressMode();
			}
		}
		this.UpdatePanelBackLights();
		this.EndDeletePanelColor();
		this.PanelTouchLock(false);
		this.UpdatePanelBackLights();
		this.SetEnablePanelBackLights(true);
		this.isRunningDeletePanel = false;
	}

	/// <summary>
	/// Counts how many leading starScore thresholds the score reaches. With {100, 200, 300}, 250
	/// gives 2 and 300 gives 3. An uncleared stage always gives 0.
	/// </summary>
	public int ScoreToStar(int score, bool isClear)
	{
		if (!isClear)
			return 0;
		int[] starScore = Global.stageInfoStatus.starScore;
		for (int index = 0; index < starScore.Length; ++index)
		{
			if (score < starScore[index])
				return index;
		}
		return starScore.Length;
	}

	public void SetEffectCamera(bool isActive)
	{
		if (null != this.useCamEf)
			this.useCamEf.gameObject.SetActive(isActive);
	}

	private IEnumerator CheckMateCoroutine()
	{
		this.checkMateObject.Play();
		while (this.checkMateObject.isPlaying)
			yield return null;
	}

	/// <summary>
	/// Builds an AND check from the stage's completion entries; Story mode also needs 1 star. IDs
	/// with no case here add no check. For ID 3, param1/10 is the AnimalType, so 23 gives 2.
	/// </summary>
	private void MakeSuccessCheck(StageInfoStatus.CompleteStatus[] completeStatusList)
	{
		GameCheckAnd gameCheckAnd = new GameCheckAnd();
		if (Global.gameMode == Global.GameMode.Story)
			gameCheckAnd.AddCheck(new TargetStar(this, 1));
		foreach (StageInfoStatus.CompleteStatus completeStatus in completeStatusList)
		{
			switch (completeStatus.completeID)
			{
				case 0:
					gameCheckAnd.AddCheck(new AllDeleteCount(this));
					break;
				case 1:
					gameCheckAnd.AddCheck(new DeleteLengthCount(this, completeStatus.completeParam1, completeStatus.completeParam2));
					break;
				case 2:
					gameCheckAnd.AddCheck(new TargetScore(this, completeStatus.completeParam1));
					break;
				case 3:
					gameCheckAnd.AddCheck(new DeleteAnimalNums(this, (Global.AnimalType)(completeStatus.completeParam1 / 10), completeStatus.completeParam2));
					break;
				case 4:
					gameCheckAnd.AddCheck(new EatEndTypeCount(this, completeStatus.completeParam1, completeStatus.completeParam2));
					break;
				case 6:
					gameCheckAnd.AddCheck(new DeleteColorNums(this, completeStatus.completeParam1, completeStatus.completeParam2));
					break;
				case 12:
					gameCheckAnd.AddCheck(new EatEndAnyCount(this, completeStatus.completeParam1));
					break;
				case 14:
					gameCheckAnd.AddCheck(new DeleteAnyNum(this, completeStatus.completeParam1));
					break;
			}
		}
		this.successCheck = gameCheckAnd;
	}

	/// <summary>
	/// Builds an OR check: the time or turn limit, the success check unless an ID 2 target-score
	/// entry exists, and checkmate in Story mode. It reads successCheck, so MakeSuccessCheck must
	/// run first.
	/// </summary>
	private void MakeEndCheck(Global.RestrictType restrictType, StageInfoStatus.CompleteStatus[] completeStatusList)
	{
		GameCheckOr gameCheckOr = new GameCheckOr();
		switch (restrictType)
		{
			case Global.RestrictType.Time:
				gameCheckOr.AddCheck(new TimeLimit(this, Global.timelimit));
				break;
			case Global.RestrictType.Turn:
				gameCheckOr.AddCheck(new TurnLimit(this, Global.turnlimit));
				break;
		}
		if (Array.FindIndex(completeStatusList, d => d.completeID == 2) < 0)
			gameCheckOr.AddCheck(this.successCheck);
		if (Global.gameMode == Global.GameMode.Story)
			gameCheckOr.AddCheck(new DralaVanPaz.CheckmateCheck(this));
		this.endCheck = gameCheckOr;
	}

	/// <summary>
	/// Returns the row for this animal and food pair, or null when there is none.
	/// </summary>
	private AppConfig.FavoriteRate GetFavoriteData(Global.AnimalId animal_id, int food_id)
	{
		return Array.Find(this.appConfigData.favorite_rate_tbl, d => d.animal_id == (int)animal_id && d.food_id == food_id);
	}

	public float GetFavoriteRate(Global.AnimalId animal_id, int food_id)
	{
		return this.GetFavoriteData(animal_id, food_id).rate;
	}

	/// <summary>
	/// The dictionary works as a set, so this counts distinct food_id values in the table.
	/// </summary>
	public int GetFoodNum()
	{
		Dictionary<int, bool> dictionary = new Dictionary<int, bool>();
		foreach (AppConfig.FavoriteRate favoriteRate in this.appConfigData.favorite_rate_tbl)
			dictionary[favoriteRate.food_id] = true;
		return dictionary.Count;
	}

	/// <summary>
	/// A missing row counts as not favorite, and a rate of exactly 1 also does not count; only a
	/// rate above 1 does.
	/// </summary>
	public bool IsFavoriteFood(Global.AnimalId animal_id, int food_id)
	{
		AppConfig.FavoriteRate favoriteData = this.GetFavoriteData(animal_id, food_id);
		if (favoriteData == null)
			return false;
		return favoriteData.rate > 1f;
	}

	public int deleteAnyNum { get; private set; }

	public int allDeleteNum { get; private set; }

	/// <summary>
	/// True only when no panel on the board can be deleted; a board that does not exist gives
	/// false.
	/// </summary>
	private bool IsAllDelete()
	{
		if (this.panels == null)
			return false;
		DralaVanPanel[,] dralaVanPanelArray = this.panels;
		int length1 = dralaVanPanelArray.GetLength(0);
		int length2 = dralaVanPanelArray.GetLength(1);
		for (int index1 = 0; index1 < length1; ++index1)
		{
			for (int index2 = 0; index2 < length2; ++index2)
			{
				DralaVanPanel dralaVanPanel = dralaVanPanelArray[index1, index2];
				if (dralaVanPanel != null && dralaVanPanel.canDelete)
					return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Plays the hurry-up sound every 0.5 s while isHurryUp holds. The timer starts at 0.5, so the
	/// first sound plays at once. Subtracting instead of resetting carries leftover time into the
	/// next interval.
	/// </summary>
	private IEnumerator HurryupCoroutine()
	{
		float playSeTimer = 0.5f;
		while (this.isHurryUp)
		{
			if (playSeTimer >= 0.5f)
			{
				this.seHurryUpData.Play();
				playSeTimer -= 0.5f;
			}
			yield return 0;
			playSeTimer += Time.deltaTime;
		}
	}

	public IEnumerator EatAllCoroutine()
	{
		this.objEatAll.SetActive(true);
		this.objEatAll.animation.Play("EatAll");
		while (this.objEatAll.animation.isPlaying)
			yield return 0;
		this.objEatAll.SetActive(false);
	}

	/// <summary>
	/// Queues a delete sound with a delay. The runner coroutine starts only when the list goes from
	/// empty to one entry, so only one runner is active at a time.
	/// </summary>
	private void AddRequestPlayPanelDeleteSE(DralaVanPanel panel, int comboNum, float wait)
	{
		PlayPanelDeleteSERequestData deleteSeRequestData = new PlayPanelDeleteSERequestData();
		deleteSeRequestData.specialType = panel.specialType;
		deleteSeRequestData.color = panel.color;
		deleteSeRequestData.comboNum = comboNum;
		deleteSeRequestData.wait = wait;
		if (this.playPanelDeleteSERequestList == null)
			this.playPanelDeleteSERequestList = new List<PlayPanelDeleteSERequestData>();
		this.playPanelDeleteSERequestList.Add(deleteSeRequestData);
		if (this.playPanelDeleteSERequestList.Count != 1)
			return;
		this.StartCoroutine(this.ExecRequestPanelDeleteSECoroutine());
	}

	/// <summary>
	/// Each frame, every wait drops by deltaTime and due requests are removed. At most one sound
	/// plays per frame for each group (water, cage, other); the rest are dropped. The runner exits
	/// when the list is empty.
	/// </summary>
	private IEnumerator ExecRequestPanelDeleteSECoroutine()
	{
		while (this.playPanelDeleteSERequestList.Count > 0)
		{
			yield return null;
			bool isPlay = false;
			bool isCage = false;
			bool isWater = false;
			float deltaTime = Time.deltaTime;
			this.playPanelDeleteSERequestList.RemoveAll(d =>
			{
				d.wait -= deltaTime;
				if (d.wait > 0.0f)
					return false;
				if (d.specialType == Global.SpecialPanel.Water)
				{
					if (!isWater)
					{
						this.PlayPanelDeleteSE(d.specialType, d.color, d.comboNum);
						isWater = true;
					}
				}
				else if (Global.SpecialPanel.CageBegin <= d.specialType && d.specialType <= Global.SpecialPanel.CageEnd)
				{
					if (!isCage)
					{
						this.PlayPanelDeleteSE(d.specialType, d.color, d.comboNum);
						isCage = true;
					}
				}
				else if (!isPlay)
				{
					this.PlayPanelDeleteSE(d.specialType, d.color, d.comboNum);
					isPlay = true;
				}
				return true;
			});
		}
	}

	/// <summary>
	/// The combo index is clamped to the delete-sound array: combo 1 uses index 0, and a large
	/// combo uses the last entry. Cage and water panels add their own sound before the color sound,
	/// and Obstacle plays the dark-matter sound in place of the combo sound.
	/// </summary>
	private void PlayPanelDeleteSE(Global.SpecialPanel specialType, Global.ColorId color, int comboNum)
	{
		int index = Mathf.Min(comboNum - 1, this.sePanelDeleteData.Length - 1);
		if (specialType == Global.SpecialPanel.HpPanelBegin)
		{
			this.seHardPanelDeleteData[index].Play();
		}
		else
		{
			if (Global.SpecialPanel.CageBegin <= specialType && specialType <= Global.SpecialPanel.CageEnd)
				this.seCagePanelData.Play();
			if (specialType == Global.SpecialPanel.Water)
				this.seWaterPanelData.Play();
			switch (color)
			{
				case Global.ColorId.Obstacle:
					this.seDarkMatterData.Play();
					break;
				default:
					this.sePanelDeleteData[index].Play();
					break;
			}
		}
	}

	public float lastBonusRatio { get; set; }

	private Global.ColorId[] feverDisableColors { get; set; }

	/// <summary>
	/// Releases every panel and drops the board, so a second call returns at once.
	/// </summary>
	private void DeleteAllPanels()
	{
		if (this.panels == null)
			return;
		DralaVanPanel[,] dralaVanPanelArray = this.panels;
		int length1 = dralaVanPanelArray.GetLength(0);
		int length2 = dralaVanPanelArray.GetLength(1);
		for (int index1 = 0; index1 < length1; ++index1)
		{
			for (int index2 = 0; index2 < length2; ++index2)
			{
				DralaVanPanel dralaVanPanel = dralaVanPanelArray[index1, index2];
				if (dralaVanPanel != null)
					this.ReleasePanel(dralaVanPanel);
			}
		}
		this.panels = null;
	}

	/// <summary>
	/// Visits the 3×3 block around the panel, skipping cells off the board, empty cells and the
	/// panel itself; IsNeighbor filters further. func returning false stops the scan.
	/// </summary>
	private void CheckNeighborPanels(DralaVanPanel panel, Func<DralaVanPanel, bool> func)
	{
		if (panel == null)
			return;
		if (func == null)
			return;
		int x = panel._x;
		int y = panel._y;
		for (int index1 = x - 1; index1 <= x + 1; ++index1)
		{
			for (int index2 = y - 1; index2 <= y + 1; ++index2)
			{
				if (index1 < 0 || index1 >= this.panels.GetLength(0) || index2 < 0 || index2 >= this.panels.GetLength(1))
					continue;
				DralaVanPanel p = this.panels[index1, index2];
				if (p == null || panel == p)
					continue;
				if (this.IsNeighbor(panel, p) && !func(p))
					return;
			}
		}
	}

	/// <summary>
	/// Water panels join the deletion when a selected neighbor (selectNo &gt;= 0) is deletable, not
	/// HP, not water, and has specialType outside 30–33. The water list is gathered first, and
	/// water neighbors are skipped, so water does not chain into water.
	/// </summary>
	private void AddUsePanelsWater()
	{
		List<DralaVanPanel> dralaVanPanelList = new List<DralaVanPanel>();
		DralaVanPanel[,] dralaVanPanelArray = this.panels;
		int length1 = dralaVanPanelArray.GetLength(0);
		int length2 = dralaVanPanelArray.GetLength(1);
		for (int index1 = 0; index1 < length1; ++index1)
		{
			for (int index2 = 0; index2 < length2; ++index2)
			{
				DralaVanPanel dralaVanPanel = dralaVanPanelArray[index1, index2];
				if (dralaVanPanel != null && dralaVanPanel.specialType == Global.SpecialPanel.Water)
					dralaVanPanelList.Add(dralaVanPanel);
			}
		}
		foreach (DralaVanPanel dralaVanPanel in dralaVanPanelList)
		{
			DralaVanPanel panel = dralaVanPanel;
			this.CheckNeighborPanels(panel, neighborPanel =>
			{
				if (neighborPanel.specialType != Global.SpecialPanel.Water && neighborPanel.selectNo >= 0.0f && neighborPanel.canDelete && !neighborPanel.isHpPanel && ((int)neighborPanel.specialType < 30 || (int)neighborPanel.specialType > 33))
				{
					// On first joining, a water panel is added to usePanels, adds one panel's
					// points to the work score and takes the neighbor's order. Later neighbors can
					// only lower it: neighbors at 3 and then 1 leave 1.
					if (panel.selectNo < 0.0f)
					{
						this.usePanels.Add(panel);
						this.AddWorkScore(this.GetAddPoint(0));
						panel.selectNo = neighborPanel.selectNo;
					}
					else
						panel.selectNo = Mathf.Min(panel.selectNo, neighborPanel.selectNo);
				}
				return true;
			});
		}
	}

	private float CalcPanelDeleteWaitTime(DralaVanPanel panel)
	{
		return this.CalcPanelDeleteWaitTime(panel.selectNo);
	}

	/// <summary>
	/// Delete delay grows with selection order: selectNo 2 with a panelDelTime of 0.05 waits 0.1 s.
	/// </summary>
	private float CalcPanelDeleteWaitTime(float selectNo)
	{
		return selectNo * this.panelDelTime;
	}
}
