/*
 * One row of the item shop. Init fills the name, price, description, owned count and icon from the
 * shop entry. It also appends a count to the name, taken from the bonus items while a sale is
 * active and from the granted items otherwise. UpdateData re-reads the player's items from Status
 * to refresh the owned count, and the buy button hands the row itself to the callback.
 */
using UnityEngine;
using System;

/// <summary>
/// アイテムタブのアイテム.
/// </summary>
public class ShopItemTabItem : MonoBehaviour
{
    /// <summary>
    /// haveNum value for rows that show no owned count.
    /// </summary>
    public static readonly int EMPTY_HAVE_NUM = -1;

    [SerializeField]
    private UILabel nameLabel;

    [SerializeField]
    private UILabel priceLabel;

    [SerializeField]
    private UILabel haveLabel;

    [SerializeField]
    private UILabel aboutLabel;

    [SerializeField]
    private GameObject saleTimeObject;

    [SerializeField]
    private UILabel saleScheduleLabel;

    [SerializeField]
    private UISprite itemIcon;

    private Action<ShopItemTabItem> buttonBuyCallBack;

    private mst_item mstItem;

    /// <summary>
    /// 持っている数(-1:枠のみ).
    /// </summary>
    public int haveNum { get; private set; }

    public Data_itemShop itemData { get; private set; }

    public Data_user_item userItem { get; private set; }

    /// <summary>
    /// 初期化.
    /// </summary>
    public void Init(DateTime nowTime, int haveNum, mst_item mstItem, UIAtlas iconAtlas, Data_itemShop itemData, Data_user_item userItem, Action<ShopItemTabItem> buttonBuyCallBack)
    {
        this.buttonBuyCallBack = buttonBuyCallBack;
        this.mstItem = mstItem;
        this.itemData = itemData;
        this.haveNum = haveNum;
        this.userItem = userItem;

        this.nameLabel.text = itemData.product_name;
        this.priceLabel.text = itemData.price.ToString();
        this.aboutLabel.text = itemData.description;

        SetHaveNum(haveNum);

        // セールの表示.
        if (itemData.bonus_start_date != null && itemData.bonus_end_date != null && itemData.bonus_item != null)
        {
            // Sale data is used only when the start date, end date and bonus items are all
            // present; the two dates are parsed with DateTime.Parse.
            DateTime saleStartTime = DateTime.Parse(itemData.bonus_start_date);
            DateTime saleEndTime = DateTime.Parse(itemData.bonus_end_date);

            // The sale window includes the start and excludes the end, so a nowTime equal to the
            // end shows no sale.
            if (nowTime >= saleStartTime && nowTime < saleEndTime)
            {
                this.saleTimeObject.SetActive(true);

                // With three bonus items, the name is followed by ×3.
                this.nameLabel.text += ("×" + itemData.bonus_item.Length.ToString());

                this.saleScheduleLabel.text = itemData.bonus_end_date;

                this.saleScheduleLabel.text = Shop.ConvertSaleScheduleText(saleEndTime) + "まで";
            }
            else
            {
                this.nameLabel.text += ("×" + itemData.add_item.Length.ToString());
            }
        }

        else
        {
            this.nameLabel.text += ("×" + itemData.add_item.Length.ToString());
        }

        if (itemData.image_path != string.Empty)
        {
            this.itemIcon.atlas = iconAtlas;
            this.itemIcon.spriteName = itemData.image_path + "_0005";
        }
    }

    public void UpdateData()
    {
        foreach (Data_user_item itm in Status.instance.itemList)
        {
            // Rows that show no count (haveNum -1) are never updated. A matching item refreshes
            // both userItem and the label.
            if (this.haveNum != EMPTY_HAVE_NUM && itm.mst_item_id == mstItem.mst_item_id)
            {
                this.userItem = itm;
                SetHaveNum((int)this.userItem.item_num);
            }
        }
    }

    public void SetHaveNum(int num)
    {
        haveNum = num;
        // -1 clears the label; any other value, including 0, is shown as a count.
        if (num != EMPTY_HAVE_NUM)
        {
            this.haveLabel.text = "所持数×" + num.ToString();
        }
        else
        {
            this.haveLabel.text = string.Empty;
        }
    }

    private void ButtonBuy()
    {
        SoundManager.PlaySE(SoundManager.eSeResource.Decide);

        if (buttonBuyCallBack != null)
        {
            buttonBuyCallBack(this);
        }
    }
}
