/*
 * Shared base for ranking tabs that builds a vertical list of ranking rows from server data. A
 * subclass's public Init calls the protected Init, which runs the overridable InitCoroutine and
 * afterwards calls the callback and sets isInit. Subclasses pass the server result to
 * SetRankingData and SetRankingNo, then run CreateItemsCoroutine. That coroutine makes one row per
 * entry from top to bottom, totals their heights in itemsBottom, downloads icons for official
 * rows, and sizes the drag collider to the total height.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public abstract class RankingTabBase : MonoBehaviour {

	[SerializeField] private RankingItem rankingItemPrefab;
	[SerializeField] private RankingItemOfficial rankingItemOfficialPrefab;
	[SerializeField] private UILabel dateLabel;
	[SerializeField] private UIDraggablePanel dragPanel;
	[SerializeField] private Transform itemsTopTransform;
	[SerializeField] private BoxCollider dragCollider;
	[SerializeField] private Transform itemsParentTransform;
	[SerializeField] private Transform commentZoneTransform;
	[SerializeField] private UILabel rankLabel;
	[SerializeField] private UISprite rankBackSprite;
	[SerializeField] private UILabel youLabel;
	[SerializeField] private BoxCollider touchGardCollider;

	private Data_ranking ranking_data;
	private System.Action<RankingItemOfficial> clickProfileCallBack;
	/// <summary>
	/// How far below itemsTopTransform the rows reach so far; each new row's height is added to it.
	/// </summary>
	private float itemsBottom;

	public bool isInit { get; private set; }

	/// <summary>
	/// Sentinel rank meaning the user has no rank; it is shown as EMPTY_RANK_TEXT.
	/// </summary>
	protected readonly int EMPTY_RANK = -1;
	protected readonly string EMPTY_RANK_TEXT = "--";
	protected int rankNo { get; private set; }

	/// <summary>
	/// These heights set each row's spacing in the stacked list.
	/// </summary>
	protected readonly float NORMAL_RANKING_ITEM_HEIGHT = 90F;
	protected readonly float MY_RANKING_ITEM_HEIGHT = 132F;
	protected readonly float OFFICIAL_RANKING_ITEM_HEIGHT = 160F;

	public abstract YieldInstruction Init(System.Action<RankingItemOfficial> clickProfileCallBack, Data_getWeekNo weekData, System.Action callBack = null);

	protected YieldInstruction Init(System.Action<RankingItemOfficial> clickProfileCallBack, System.Action callBack = null) {
		this.clickProfileCallBack = clickProfileCallBack;
		// The caller's callback runs before isInit is set, so isInit still reads false inside that
		// callback.
		return base.StartCoroutine(InitCoroutine(() => {
			if(callBack != null) {
				callBack();
			}
			isInit = true;
		}));
	}

	/// <summary>
	/// The default yields nothing, so isInit is set as soon as the coroutine starts, unless a
	/// subclass overrides this.
	/// </summary>
	protected virtual IEnumerator InitCoroutine(System.Action callBack = null) {
		yield break;
	}

	protected void SetTouchGuardEnable(bool enable) {
		this.touchGardCollider.enabled = enable;
	}

	protected void SetRankingData(object obj) {
		this.ranking_data = new Data_ranking(obj);

		// The comparer puts higher scores first. For example, scores 500 and 300 give 300 - 500 =
		// -200, so 500 sorts ahead. The difference is cast to int.
		if(this.ranking_data != null) this.ranking_data.ranking_list.Sort((ms1, ms2) => { return (int)(ms2.score - ms1.score); });
	}

	protected IEnumerator CreateItemsCoroutine() {
		int nowWeekNo = UnityEngine.PlayerPrefs.GetInt(Global.PlayerPrefsKey.weekID);
		rankNo = EMPTY_RANK;
		itemsBottom = itemsTopTransform.localPosition.y;
		// Rows are created one after another, each waiting for its own coroutine. Icon downloads
		// therefore run in sequence and rows appear in list order.
		for(int i = 0; i < ranking_data.ranking_list.Count; ++i) {
			yield return StartCoroutine(CreateRankingItem(i, nowWeekNo));
		}

		rankLabel.text = rankNo == EMPTY_RANK ? EMPTY_RANK_TEXT : rankNo.ToString();
		// The rank back sprite widens, and the you label moves left, by the width of the rank
		// text. Both changes are added to the current values, so they accumulate each time this
		// runs.
		float move = rankLabel.relativeSize.x * rankLabel.transform.localScale.x;
		this.rankBackSprite.transform.localScale += Vector3.right * move;
		this.youLabel.transform.localPosition += Vector3.left * move;

		dragPanel.ResetPosition();
		dragPanel.disableDragIfFits = true;
		// The collider height is the total row height, and its center sits at minus half that
		// height so it extends downward. For example, rows of 90, 132 and 90 give a height of 312
		// and a center of -156.
		dragCollider.size = new Vector3(dragCollider.size.x, itemsBottom - itemsTopTransform.localPosition.y, dragCollider.size.z);
		dragCollider.center = new Vector3(dragCollider.center.x, -dragCollider.size.y / 2F, dragCollider.center.z);
	}

	private IEnumerator CreateRankingItem(int index, int nowWeekNo) {
		Data_ranking_list rankingData = ranking_data.ranking_list[index];
		// The rank comes from list position, with index 0 as rank 1, and only for the user's own
		// row with a non-zero score.
		if(ranking_data.ranking_list[index].user_id == Status.instance.userId && rankingData.score != 0) {
			rankNo = index + 1;
		}

		// public_flag 1 selects the official row with icon and comment; any other value gets a
		// plain row.
		bool isOfficial = rankingData.public_flag == 1;

		if(!isOfficial) {
			RankingItem rankingItem = Instantiate(rankingItemPrefab) as RankingItem;

			Transform itemTransform = rankingItem.transform;
			itemTransform.parent = itemsParentTransform;
			itemTransform.localScale = Vector3.one;

			// The user's own plain row uses the taller height, 132 instead of 90.
			float itemHeight = (rankingData.user_id == Status.instance.userId ? MY_RANKING_ITEM_HEIGHT : NORMAL_RANKING_ITEM_HEIGHT);
			itemTransform.localPosition = itemsTopTransform.localPosition + Vector3.down * (itemsBottom + itemHeight / 2F);

			rankingItem.Init(index + 1, rankingData);
			itemsBottom += itemHeight;
		} else {
			Texture playerIcon = null;
			// Waits for the download. If it fails, playerIcon stays null and the row hides its
			// icon.
			yield return StartCoroutine(DownloadPlayerIcon(rankingData.face_tex_path, (Texture t) => { playerIcon = t; }));

			RankingItemOfficial rankingItem = Instantiate(rankingItemOfficialPrefab) as RankingItemOfficial;

			Transform itemTransform = rankingItem.transform;
			itemTransform.parent = itemsParentTransform;
			itemTransform.localScale = Vector3.one;
			itemTransform.localPosition = itemsTopTransform.localPosition + Vector3.down * (itemsBottom + OFFICIAL_RANKING_ITEM_HEIGHT / 2F);

			rankingItem.Init(index + 1, rankingData, commentZoneTransform, playerIcon, OnClickProfile);
			itemsBottom += OFFICIAL_RANKING_ITEM_HEIGHT;
		}
	}

	private IEnumerator DownloadPlayerIcon(string url, System.Action<Texture> callBack) {
		WWW www = new WWW(url);
		yield return www;
		Texture tex = null;
		// On error the texture stays null. The callback is called in both cases, with null or with
		// the texture.
		if(www.error != null) {
		} else {
			tex = www.texture;
		}
		www.Dispose();
		if(callBack != null) callBack(tex);
	}

	private void OnClickProfile(RankingItemOfficial item) {
		if(this.clickProfileCallBack != null) {
			this.clickProfileCallBack(item);
		}
	}

	/// <summary>
	/// CreateItemsCoroutine, if run afterwards, resets rankNo and rewrites this label from the list
	/// position.
	/// </summary>
	protected void SetRankingNo(int no) {
		this.rankNo = no;
		rankLabel.text = rankNo == EMPTY_RANK ? EMPTY_RANK_TEXT : rankNo.ToString();
	}

	/// <summary>
	/// Expects year-month-day strings split by '-', and uses parts 1 and 2 as month and day, parsed
	/// to int so leading zeros drop. It replaces the sm, sd, em and ed placeholders in the label's
	/// current text, so a second call finds none left.
	/// </summary>
	protected void SetRankingDate(string start, string end) {
		string[] sa = start.Split('-');
		int sMM = int.Parse(sa[1]);
		int sdd = int.Parse(sa[2]);

		string[] ea = end.Split('-');
		int eMM = int.Parse(ea[1]);
		int edd = int.Parse(ea[2]);

		dateLabel.text = dateLabel.text.Replace("sm", sMM.ToString());
		dateLabel.text = dateLabel.text.Replace("sd", sdd.ToString());
		dateLabel.text = dateLabel.text.Replace("em", eMM.ToString());
		dateLabel.text = dateLabel.text.Replace("ed", edd.ToString());
	}
}
