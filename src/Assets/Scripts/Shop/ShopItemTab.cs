/*
 * Builds the item shop list. For each shop entry it finds the matching master item, works out how
 * many the player holds, creates a row from the prefab under the grid, and then lays out the grid.
 * UpdateItems later refreshes owned counts on every row, and ResetScrollBar returns the list to
 * its start.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

public class ShopItemTab : MonoBehaviour
{
    [SerializeField]
    private ShopItemTabItem tabItemPrefab;

    [SerializeField]
    private UIGrid grid;

    [SerializeField]
    private GameObject underConstruction;

    [SerializeField]
    private UIScrollBar scrollBar;

    private List<ShopItemTabItem> tabItems;

    public void Init(DateTime nowTime, List<mst_item> mstItemList, UIAtlas iconAtlas, Data_itemShop[] itemDataList, Action<ShopItemTabItem> buttonBuyCallBack)
    {
        this.tabItems = new List<ShopItemTabItem>();

        // A null or empty list shows the under-construction notice and creates no rows.
        if (itemDataList == null || itemDataList.Length == 0)
        {
            this.underConstruction.SetActive(true);
        }
        else
        {
            this.underConstruction.SetActive(false);
        }

        for (int i = 0; itemDataList != null && i < itemDataList.Length; i++)
        {
            // The master item is matched on the entry's first granted item. An entry with no match
            // gets no row.
            mst_item mstItem = mstItemList.FirstOrDefault(m => (int)m.mst_item_id == itemDataList[i].add_item[0].mst_item_id);
            if (mstItem == null)
            {
                continue;
            }

            Data_user_item u = null;
            int haveNum = 0;

            // Entries that grant exactly one item show the owned count from Status, or 0 if the
            // player has none. Bundles get EMPTY_HAVE_NUM so that no count is shown.
            if (IsSingleType(itemDataList[i]))
            {
                u = Status.instance.itemList.FirstOrDefault((Data_user_item itm) => itm.mst_item_id == mstItem.mst_item_id);
                if (u != null)
                {
                    haveNum = (int)u.item_num;
                }
            }
            else
            {
                haveNum = ShopItemTabItem.EMPTY_HAVE_NUM;
            }

            CreateItem(i, nowTime, haveNum, mstItem, iconAtlas, itemDataList[i], u, buttonBuyCallBack);
        }

        this.grid.Reposition();
    }

    private bool IsSingleType(Data_itemShop itemData)
    {
        bool isSingle = true;

        isSingle = itemData.add_item.Length == 1;

        return isSingle;
    }

    private void CreateItem(int index, DateTime nowTime, int haveNum, mst_item mstItem, UIAtlas iconAtlas, Data_itemShop itemData, Data_user_item userItem, Action<ShopItemTabItem> buttonBuyCallBack)
    {
        ShopItemTabItem itemObj = (ShopItemTabItem)Instantiate(this.tabItemPrefab);
        // Parented to the grid with unit scale and zero position so that grid.Reposition can place
        // it.
        itemObj.transform.parent = this.grid.transform;
        itemObj.transform.localScale = Vector3.one;
        itemObj.transform.localPosition = Vector3.zero;

        itemObj.Init(nowTime, haveNum, mstItem, iconAtlas, itemData, userItem, buttonBuyCallBack);

        this.tabItems.Add(itemObj);
    }

    public void UpdateItems()
    {
        foreach (ShopItemTabItem tabItem in this.tabItems)
        {
            tabItem.UpdateData();
        }
    }

    public void ResetScrollBar()
    {
        this.scrollBar.scrollValue = 0;
    }
}
