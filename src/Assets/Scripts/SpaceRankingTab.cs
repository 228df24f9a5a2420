/*
 * Weekly score ranking tab. Init writes the week's dates into the date label and starts the base
 * init. InitCoroutine turns on the touch guard and requests up to 100 entries from
 * ranking/getRanking, then waits frame by frame for either reply. On success it stores the weekly
 * and total high scores in Status and sets the list and the user's rank. It then builds the rows,
 * runs the callback and turns the guard off. Subclasses can override weekOffset to ask for another
 * week.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SpaceRankingTab : RankingTabBase {

	public override YieldInstruction Init(System.Action<RankingItemOfficial> clickProfileCallBack, Data_getWeekNo weekData, System.Action callBack = null) {
		SetRankingDate(weekData.week_start_date, weekData.week_end_date);
		return Init(clickProfileCallBack, callBack);
	}

	private readonly int ITEM_LIST_NUM = 100;
	protected virtual int weekOffset { get { return 0; } }

	protected override IEnumerator InitCoroutine(System.Action callBack = null) {
		SetTouchGuardEnable(true);

		bool waitFlag = true;
		Dictionary<string, object> hash = new Dictionary<string, object>();
		hash["user_id"] = Status.instance.userId;
		hash["play_cd"] = 1;
		hash["week_offset"] = weekOffset; // 0==今週
		hash["offset"] = 1; // 1位以降
		hash["limit"] = ITEM_LIST_NUM;
		hash["myrank"] = 1;

		string url = "ranking/getRanking";
		ServerAccess.Request(url, hash, (object o) => {
			Success(o);
			waitFlag = false;
		}, (string s) => {
			waitFlag = false;
		});

		// Checked once per frame. The error callback only clears the flag, so Success is not
		// called on failure.
		while(waitFlag) {
			yield return null;
		}

		yield return StartCoroutine(CreateItemsCoroutine());

		if(callBack != null) callBack();

		SetTouchGuardEnable(false);
	}

	private void Success(object obj) {
		Data_base result = new Data_base(obj);
		bool updateSettingFlag = false;

		// A missing field reads as 0, and Status is written only when the value differs.
		int week_hi_score = Data.GetInt(result, "week_hi_score", 0);
		if(Status.instance.weekScore != week_hi_score) {
			Status.instance.weekScore = week_hi_score;
		}

		int total_hi_score = Data.GetInt(result, "total_hi_score", 0);
		if(Status.instance.highScore != total_hi_score) {
			Status.instance.highScore = total_hi_score;
		}

		if(updateSettingFlag) Status.instance.ApplyParameter();

		SetRankingData(result.getData("ranking"));
		int myrank = Data.GetInt(result, "myrank", 0);
		// CreateItemsCoroutine, which runs next, recomputes rankNo from the list and overwrites
		// the rank label.
		SetRankingNo(myrank);
	}
}
