/*
 * Builds a grid of egg panels and runs the buy flow through popups. Initialize clears the grid and
 * creates three panels, each with its button target set to this object, so a panel's buy message
 * reaches ButtonBuy here. That opens a confirmation popup whose callback, BuyCheck, tests the
 * balance for priceType and opens either a success popup or a shortage popup. The shortage popup's
 * OK goes to the matching tab of shop, which must be assigned through setShopInstance before that
 * path runs.
 */
using UnityEngine;

public class EggShop : MonoBehaviour
{

    [SerializeField]
    GameObject pfPanel;

    [SerializeField]
    UIGrid grid;

    [SerializeField]
    PopupContents popupBuy;

    [SerializeField]
    PopupContents popupNGCube;

    [SerializeField]
    PopupContents popupNGChip;

    [SerializeField]
    PopupContents popupNGItem;

    [SerializeField]
    PopupContents popupOK;

    public enum PriceType
    {
        CUBE,
        CHIP,
        ITEM
    }

    public PriceType priceType;

    void Awake()
    {
        Initialize();
    }

    void Initialize()
    {
        // Destroy removes objects at the end of the frame, so childCount and the indexes stay
        // stable during this loop.
        for (int i = 0; i < grid.transform.childCount; i++)
        {
            Transform t = grid.transform.GetChild(i);
            Destroy(t.gameObject);
        }
        for (int i = 0; i < 3; i++)
        {
            CreateEggPanel(i);
        }
        grid.Reposition();
    }

    void CreateEggPanel(int id)
    {
        GameObject o = JalveTo.InstantiatePrefab(pfPanel, grid.gameObject.transform, null);
        EggPanel s = o.GetComponent<EggPanel>();
        // Panels are named by their index, from 0 to 2.
        s.gameObject.name = id.ToString();
        s.buttonTarget = gameObject;
    }

    void CreatePanelMargin(string name)
    {
        GameObject o = JalveTo.InstantiatePrefab(pfPanel, grid.gameObject.transform, name);
        JalveTo.MakeMarginPanel(o);
    }

    void ButtonBuy()
    {
        PopupManager.OpenPopup(Popup.Kind.Simple, popupBuy.gameObject, BuyCheck);
    }

    void BuyCheck()
    {
        switch (priceType)
        {
            case PriceType.CUBE:
                CheckPrice(Status.instance.cube, Popup.Kind.Dialog, popupNGCube);
                break;

            case PriceType.CHIP:
                CheckPrice(Status.instance.chip, Popup.Kind.Dialog, popupNGChip);
                break;

            case PriceType.ITEM:
                // ITEM always passes 0, so this branch always opens the item shortage popup.
                CheckPrice(0f, Popup.Kind.Dialog, popupNGItem);
                break;
        }
    }

    void CheckPrice(float value, Popup.Kind popupKind, PopupContents popupNG)
    {
        // Only the balance is tested, and the threshold is 1. For example, a cube balance of 1
        // opens popupOK, and 0.5 opens the shortage popup.
        if (value >= 1f)
        {
            PopupManager.OpenPopup(Popup.Kind.Dialog, popupOK.gameObject);
        }
        else
        {
            // callbackOK is assigned on the opened popup, so pressing OK calls GoToRequisiteShop
            // for the currency that ran short.
            PopupManager.OpenPopup(popupKind, popupNG.gameObject).callbackOK = GoToRequisiteShop;
        }
    }

    void GoToRequisiteShop()
    {
        switch (priceType)
        {
            case PriceType.CUBE:
                shop.OnClickCubeTab();
                break;

            case PriceType.CHIP:
                shop.OnClickChipTab();
                break;

            case PriceType.ITEM:
                shop.OnClickItemTab();
                break;
        }
    }

    public Shop shop;

    /// <summary>
    /// Gives GoToRequisiteShop the Shop whose tab it switches to.
    /// </summary>
    public void setShopInstance(Shop shop)
    {
        this.shop = shop;
    }

}
