/*
 * Confirmation popup for buying an item from the item shop in a chosen quantity. Open stores the
 * row, works out how many more can be held under a cap of 99, resets the quantity to 1 and plays
 * the pop-in. The plus and minus handlers send every change through ChangeBuyNum, which clamps the
 * count and keeps the labels, price and button states in step. Yes passes the row and quantity to
 * the callback from Init, No runs the other callback, and Close plays the pop-out.
 */
using UnityEngine;
using System;
using System.Collections;

public class ShopBuyItemWindow : MonoBehaviour
{
    [SerializeField]
    private GameObject window;

    [SerializeField]
    private Animation windowAnime;

    [SerializeField]
    private UISprite plusButtonSprite;

    [SerializeField]
    private UISprite minusButtonSprite;

    [SerializeField]
    private UIButton plusButton;

    [SerializeField]
    private UIButton minusButton;

    [SerializeField]
    private BoxCollider touchGardCollider;

    [SerializeField]
    private UILabel buyNumLabel;

    [SerializeField]
    private UISprite buyItemIcon;

    [SerializeField]
    private UILabel itemNameLabel;

    [SerializeField]
    private UILabel priceLabel;

    private Action<ShopItemTabItem, int> clickYesCallBack = null;

    private Action clickNoCallBack = null;

    private int buyNum;

    private int limitBuyNum;

    private ShopItemTabItem itemTabItem;


    /// <summary>
    /// The most of one item a player can hold; it also caps the purchase quantity.
    /// </summary>
    private readonly int MAX_BUY_NUM = 99;

    private readonly string PLUS_BUTTON_ON_SPRITE_NAME = "gui080_0001";

    private readonly string PLUS_BUTTON_OFF_SPRITE_NAME = "gui080_0002";

    private readonly string MINUS_BUTTON_ON_SPRITE_NAME = "gui081_0001";

    private readonly string MINUS_BUTTON_OFF_SPRITE_NAME = "gui081_0002";

    public void Init(Action<ShopItemTabItem, int> clickYesCallBack, Action clickNoCallBack)
    {
        this.clickYesCallBack = clickYesCallBack;
        this.clickNoCallBack = clickNoCallBack;
    }

    private void OnPressPlus()
    {
        // The sound plays only while there is room to go up. ChangeBuyNum still runs and clamps,
        // so a press at the limit changes nothing.
        if (this.buyNum < this.limitBuyNum)
        {
            SoundManager.PlaySE(SoundManager.eSeResource.Select);
        }
        
        if(this.itemTabItem.haveNum != MAX_BUY_NUM)
        {
            ChangeBuyNum(this.buyNum + 1);
        }
    }

    private void OnPressMinus()
    {
        if (this.buyNum > 1)
        {
            SoundManager.PlaySE(SoundManager.eSeResource.Select);
        }

        if (this.itemTabItem.haveNum != MAX_BUY_NUM)
        {
            ChangeBuyNum(this.buyNum - 1);
        }
    }

    /// <summary>
    /// At haveNum 99 the window is locked: count and price show 0 and both buttons are disabled.
    /// Otherwise num is clamped to 1..limitBuyNum; with haveNum 95 the limit is 4, so a request for
    /// 5 stays at 4 and greys out plus. This reads itemTabItem, so Open must set it first.
    /// </summary>
    private void ChangeBuyNum(int num)
    {
        if(this.itemTabItem.haveNum == MAX_BUY_NUM)
        {
            this.buyNum = 0;
            this.buyNumLabel.text = this.buyNum.ToString();
            this.minusButtonSprite.spriteName = MINUS_BUTTON_OFF_SPRITE_NAME;
            this.minusButton.isEnabled = false;
            this.plusButtonSprite.spriteName = PLUS_BUTTON_OFF_SPRITE_NAME;
            this.plusButton.isEnabled = false;
            this.priceLabel.text = "0";

            return;
        }

        this.buyNum = Mathf.Clamp(num, 1, this.limitBuyNum);

        this.buyNumLabel.text = this.buyNum.ToString();

        // The total is unit price times quantity; for example, 120 and 3 show 360.
        this.priceLabel.text = (this.itemTabItem.itemData.price * this.buyNum).ToString();

        if (this.buyNum == 1)
        {
            this.minusButtonSprite.spriteName = MINUS_BUTTON_OFF_SPRITE_NAME;
            this.minusButton.isEnabled = false;
        }
        else
        {
            this.minusButtonSprite.spriteName = MINUS_BUTTON_ON_SPRITE_NAME;
            this.minusButton.isEnabled = true;
        }

        if (this.buyNum == this.limitBuyNum)
        {
            this.plusButtonSprite.spriteName = PLUS_BUTTON_OFF_SPRITE_NAME;
            this.plusButton.isEnabled = false;
        }
        else
        {
            this.plusButtonSprite.spriteName = PLUS_BUTTON_ON_SPRITE_NAME;
            this.plusButton.isEnabled = true;
        }
    }

    private void OnClickYes()
    {
        SoundManager.PlaySE(SoundManager.eSeResource.Decide);

        if (this.clickYesCallBack != null)
        {
            // buyNum is 0 here when the player already holds 99.
            this.clickYesCallBack(this.itemTabItem, this.buyNum);
        }
    }

    private void OnClickNo()
    {
        SoundManager.PlaySE(SoundManager.eSeResource.Cancel);

        if (this.clickNoCallBack != null)
        {
            this.clickNoCallBack();
        }
    }

    public YieldInstruction Open(UIAtlas iconAtlas, ShopItemTabItem itemTabItem, Action callBack = null)
    {
        this.itemTabItem = itemTabItem;
        // A bundle row has haveNum -1, which Max turns into 0, giving a limit of 99; holding 95
        // gives a limit of 4.
        this.limitBuyNum = MAX_BUY_NUM - Mathf.Max(itemTabItem.haveNum, 0);

        // Called only after itemTabItem is assigned, because ChangeBuyNum reads it.
        ChangeBuyNum(1);
        this.itemNameLabel.text = itemTabItem.itemData.product_name;
        this.priceLabel.text = (itemTabItem.itemData.price * this.buyNum).ToString();

        if (itemTabItem.itemData.image_path != string.Empty)
        {
            this.buyItemIcon.atlas = iconAtlas;
            // The icon is switched only when the item has a non-empty image path.
            this.buyItemIcon.spriteName = itemTabItem.itemData.image_path + "_0005";
        }

        return StartCoroutine(OpenWindow(callBack));
    }

    private IEnumerator OpenWindow(Action callBack = null)
    {
        // Input is blocked until the pop-in animation ends and the callback has run.
        this.touchGardCollider.enabled = true;
        this.window.SetActive(true);
        this.windowAnime.Play("Popup_In");
        while (this.windowAnime.isPlaying)
        {
            yield return null;
        }

        if (callBack != null)
        {
            callBack();
        }

        this.touchGardCollider.enabled = false;
    }

    public YieldInstruction Close(Action callBack = null)
    {
        return StartCoroutine(CloseWindow(callBack));
    }

    private IEnumerator CloseWindow(Action callBack = null)
    {
        this.touchGardCollider.enabled = true;
        this.windowAnime.Play("Popup_Out");
        while (this.windowAnime.isPlaying)
        {
            yield return null;
        }

        this.window.SetActive(false);

        if (callBack != null)
        {
            callBack();
        }

        this.touchGardCollider.enabled = false;
    }
}
