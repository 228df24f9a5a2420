/*
 * A ranking tab for the previous week. weekOffset is 1, and Init sets the shown dates to the
 * previous week's start and end, then runs the base initialisation.
 */
using UnityEngine;

/// <summary>
/// 先週のランキングタブ
/// </summary>
public class LastRankingTab : SpaceRankingTab {

	protected override int weekOffset { get { return 1; } }

	public override YieldInstruction Init(System.Action<RankingItemOfficial> clickProfileCallBack, Data_getWeekNo weekData, System.Action callBack = null) {
		SetRankingDate(weekData.pre_week_start_date, weekData.pre_week_end_date);
		return Init(clickProfileCallBack, callBack);
	}
}
