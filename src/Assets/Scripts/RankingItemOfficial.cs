/*
 * One row of an official ranking list, with a rank badge, name, score, optional icon and a
 * scrolling comment. Init fills these from the ranking data and moves the comment label under a
 * shared comment zone transform. LateUpdate then slides the label left every frame and wraps it
 * back to the zone's right edge once its tail passes the zone's left edge. Profile clicks go to
 * the callback given to Init.
 */
using UnityEngine;

public class RankingItemOfficial : MonoBehaviour {

	[SerializeField] private UISprite rankSprite;
	[SerializeField] private UILabel waitEntryLabel;
	[SerializeField] private UILabel nameLabel;
	[SerializeField] private UILabel scoreLabel;
	[SerializeField] private UILabel commentLabel;
	[SerializeField] private Transform commentZoneRange;
	[SerializeField] private UITexture playerIcon;
	[SerializeField] private UILabel rankLabel;
	private System.Action<RankingItemOfficial> clickProfileCallBack;
	/// <summary>
	/// Width of the comment label in local units, computed once in Init and used to find the
	/// label's tail while scrolling.
	/// </summary>
	private float commentWidth;

	/// <summary>
	/// Scroll speed in local units per second.
	/// </summary>
	private readonly float COMMENT_SCROLL_SPEED = 120F;

	public Data_ranking_list rankingData { get; private set; }

	public Texture playerIconTexture {
		get {
			return playerIcon.mainTexture;
		}
		// The setter discards the value; the icon texture is set only through Init.
		private set {
		}
	}

	public void Init(int rankNumber, Data_ranking_list rankingData, Transform commentZoneTransform, Texture playerIcon, System.Action<RankingItemOfficial> clickProfileCallBack) {

		this.rankingData = rankingData;
		this.clickProfileCallBack = clickProfileCallBack;

		// Ranks 1 to 3 get a numbered badge sprite and no text; for example, rank 2 gives
		// "ranking001_0202". Higher ranks use the empty-rank sprite and show the number as text.
		if(rankNumber > 3) {
			rankSprite.spriteName = RankingItem.NULL_RANK_SPRITE_NAME;	
			rankLabel.text = rankNumber.ToString();
		} else {
			rankSprite.spriteName =  "ranking001_02" + rankNumber.ToString("00");
			rankLabel.text = string.Empty;
		}
		this.rankSprite.transform.localScale = Global.GetSpriteDefaultScale(this.rankSprite);


		nameLabel.text = rankingData.user_name;

		if(playerIcon != null) {
			this.playerIcon.gameObject.SetActive(true);
			this.playerIcon.mainTexture = playerIcon;
		} else {
			this.playerIcon.gameObject.SetActive(false);
		}

		if(!string.IsNullOrEmpty(rankingData.comment)) {
			// Line breaks are removed so the comment scrolls as one line. A null or empty comment
			// leaves the label's existing text.
			string comment = rankingData.comment.Replace("\n", string.Empty);
			comment = comment.Replace("\r", string.Empty);
			commentLabel.text = comment;
		}

		// A score of 0 means no entry yet. The score is hidden, the wait-entry label is shown, and
		// the rank badge and number are cleared.
		if(rankingData.score != 0) {
			scoreLabel.text = string.Format(RankingItem.SCORE_FORMAT, rankingData.score);
		} else {
			scoreLabel.gameObject.SetActive(false);
			this.waitEntryLabel.gameObject.SetActive(true);
			this.rankSprite.enabled = false;
			this.rankLabel.text = string.Empty;
		}

		// After reparenting, the label's local position is in the comment zone's space, and
		// LateUpdate compares it with commentZoneRange there.
		commentLabel.transform.parent = commentZoneTransform;
		commentLabel.transform.localPosition = Vector3.zero;
		commentWidth = this.commentLabel.transform.localScale.x * this.commentLabel.relativeSize.x;
	}

	private void LateUpdate() {
		// コメントの流れるような動きを作る
		float move = (UnityEngine.Time.deltaTime * COMMENT_SCROLL_SPEED);
		this.commentLabel.transform.localPosition += (Vector3.left * move);
		// Example: with a width of 200 and the label at x = -250, the tail is at -50. If the zone
		// is at x = 0, the tail is past it, so the label jumps to the zone x plus the zone's x
		// scale.
		float commentTailZoneX = this.commentLabel.transform.localPosition.x + commentWidth;
		float commentZoneX = this.commentZoneRange.transform.localPosition.x;
		if(commentTailZoneX < commentZoneX) {
			float commentHeadPositionMax = this.commentZoneRange.transform.localPosition.x + this.commentZoneRange.transform.localScale.x;
			this.commentLabel.transform.localPosition = new Vector3(commentHeadPositionMax, 
			                                                        this.commentLabel.transform.localPosition.y,
			                                                        this.commentLabel.transform.localPosition.z);
		}
		// The height is pinned in world space to the zone's y, so the label stays on the zone's
		// line whatever its parent.
		this.commentLabel.transform.position = new Vector3(this.commentLabel.transform.position.x,
		                                                   this.commentZoneRange.transform.position.y,
		                                                   this.commentLabel.transform.position.z);
	}

	/// <summary>
	/// Does nothing when Init was given no callback.
	/// </summary>
	private void OnClickProfile() {
		if(this.clickProfileCallBack != null) {
			this.clickProfileCallBack(this);
		}
	}
}
