/*
 * One notice row that shows a date, title, message, category icon and new mark, and reports clicks
 * to the callback given to Init.
 */
using UnityEngine;

public class NoticePanel : MonoBehaviour
{
    private const string ICON_SPRITE_NAME_FORMAT = "info004_020{0}";

	[SerializeField]
	private UILabel dateLabel;
	[SerializeField]
	private UILabel titleLabel;
	[SerializeField]
	private UILabel messageLabel;
	[SerializeField]
	private UISprite newMarkSprite;
    [SerializeField]
    private UISprite iconSprite;

    public bool readFlg { get; private set; }
    public Data_getInfo infoData { get; private set; }
    private System.Action<NoticePanel> clickCallBack;

    public enum Category
    {
        EVENT = 0,
        OFFICIAL_NOTICE = 1,
        FRIEND = 2,
        PRESENT = 3,
        CAMPAIGN = 4
    }

    public void Init(Data_getInfo infoData, System.Action<NoticePanel> clickCallBack)
    {
        this.clickCallBack = clickCallBack;
        this.infoData = infoData;

        int cd = infoData.cd; // カテゴリ
        // The icon is chosen by category plus one, so cd 3 (PRESENT) gives the sprite
        // "info004_0204".
        iconSprite.spriteName = string.Format(ICON_SPRITE_NAME_FORMAT, cd + 1);

        dateLabel.text = infoData.date;
        titleLabel.text = infoData.title;
        messageLabel.text = infoData.msg;
        // Only a read_flag of exactly 1 counts as read; any other value shows the new mark.
        readFlg = (infoData.read_flag == 1);

        newMarkSprite.gameObject.SetActive(!readFlg);
	}

    void OnClickItem()
    {
        if (null != clickCallBack)
        {
            // The callback runs before readFlg is set, so the listener still sees whether the
            // panel was unread.
            clickCallBack(this);
        }
        readFlg = true;
        newMarkSprite.gameObject.SetActive(false);
    }
}
