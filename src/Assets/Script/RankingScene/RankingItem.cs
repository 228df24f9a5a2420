/*
 * Fills one ranking row from a ranking entry: the top three ranks get a rank sprite and higher
 * ranks a plain sprite with a number label, entries with a zero score show a waiting-for-entry
 * label instead of score and rank, and the player's own row shows a marker and gets a taller
 * background.
 */
using UnityEngine;

public class RankingItem : MonoBehaviour
{
    [SerializeField] private UISprite rankSprite;
    [SerializeField] private UILabel waitEntryLabel;
    [SerializeField] private UILabel nameLabel;
    [SerializeField] private UISprite mySprite;
    [SerializeField] private UILabel scoreLabel;

    [SerializeField] private UISprite backGroundSprite;
    [SerializeField] private UISprite backBoardSprite;
    /// <summary>
    /// Y scale applied to both background sprites on the player's own row.
    /// </summary>
    private  static readonly int myBackGroundHeight = 136;

    [SerializeField] private UILabel rankLabel;

    /// <summary>
    /// Adds group separators, so a score of 12345 shows as "12,345".
    /// </summary>
    public static readonly string SCORE_FORMAT = "{0:#,0}";
    public static readonly string NULL_RANK_SPRITE_NAME = "ranking001_0000";

    /// <summary>
    /// 既存機能から呼び出しているためthis以外から使わない
    /// </summary>
    public void Init(int rankNumber, Data_ranking_list rankingData)
    {
        if (rankNumber > 3)
        {
            rankSprite.spriteName = NULL_RANK_SPRITE_NAME;
            rankLabel.text = rankNumber.ToString();
        }
        else
        {
            // Builds a two-digit suffix for ranks up to 3, so rank 2 gives "ranking001_0202" and
            // no number label.
            rankSprite.spriteName = "ranking001_02" + (rankNumber).ToString("00");
            rankLabel.text = string.Empty;
        }
        // Rescales the sprite after its name changes.
        rankSprite.transform.localScale = Global.GetSpriteDefaultScale(rankSprite);
        nameLabel.text = rankingData.user_name;           // ユーザー名の入力
        // Score and rank are hidden for a zero score, overriding the rank set above.
        if (rankingData.score != 0)
        {
            scoreLabel.text = string.Format(SCORE_FORMAT, rankingData.score); // スコアの入力
        }
        else
        {
            scoreLabel.gameObject.SetActive(false);
            waitEntryLabel.gameObject.SetActive(true);  // 「エントリー待ち」とする
            this.rankSprite.enabled = false;            // 普通のエントリーはサーバー側でそのユーザーを取得したことがないので
            rankLabel.text = string.Empty;              // そこを取っ払って表示（0スコアのユーザーがいた時に表示がバグらないように）
        }

        int userId = Status.instance.userId;

        // On the player's own row the y scale of both background sprites is set to 136, keeping
        // their x and z.
        if (rankingData.user_id == userId)                  // user_id が自分の場合は mySprite を表示させる
        {
            mySprite.gameObject.SetActive(true);

            Vector3 backGroundScale = backGroundSprite.transform.localScale;
            backGroundScale.y = myBackGroundHeight;
            this.backGroundSprite.transform.localScale = backGroundScale;

            Vector3 backBoardScale = backBoardSprite.transform.localScale; ;
            backBoardScale.y = myBackGroundHeight;
            this.backBoardSprite.transform.localScale = backBoardScale;
        }
        else
        {
            mySprite.gameObject.SetActive(false);
        }
    }
}
