/*
 * Builds the level shop list, one row per animal's level data under a grid. When new level data
 * arrives, it refreshes those rows in place. It also resets the scroll position and can turn
 * dragging of the list off and on.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ShopLevelTab : MonoBehaviour
{
    [SerializeField]
    private ShopLevelTabItem tabItemPrefab;

    [SerializeField]
    private UIGrid grid;

    [SerializeField]
    private GameObject underConstruction;

    [SerializeField]
    private UIScrollBar scrollBar;

    [SerializeField]
    private UIDraggablePanel m_DragPanel;

    private List<ShopLevelTabItem> tabItems;

    public void Init(Data_levelShop[] levelDataList, Action<ShopLevelTabItem> buttonBuyCallBack)
    {
        this.tabItems = new List<ShopLevelTabItem>();

        // A null or empty list shows the under-construction notice and creates no rows.
        if (levelDataList == null || levelDataList.Length == 0)
        {
            this.underConstruction.SetActive(true);
        }
        else
        {
            this.underConstruction.SetActive(false);
        }

        for (int i = 0; levelDataList != null && i < levelDataList.Length; i++)
        {
            CreateItem(i, levelDataList[i], buttonBuyCallBack);
        }

        this.grid.Reposition();
    }

    private void CreateItem(int index, Data_levelShop levelData, Action<ShopLevelTabItem> buttonBuyCallBack)
    {
        ShopLevelTabItem itemObj = (ShopLevelTabItem)Instantiate(this.tabItemPrefab);
        itemObj.transform.parent = this.grid.transform;
        itemObj.transform.localScale = Vector3.one;
        itemObj.transform.localPosition = Vector3.zero;

        itemObj.Init(levelData, buttonBuyCallBack);

        this.tabItems.Add(itemObj);
    }

    public void UpdateItems(Data_levelShop[] levelData)
    {
        // Rows are matched to the new data by index, so levelData must keep the order used at
        // Init. Extra entries on either side are ignored.
        for (int i = 0; i < this.tabItems.Count && i < levelData.Length; i++)
        {
            this.tabItems[i].UpdateData(levelData[i]);
        }
    }

    public void ResetScrollBar()
    {
        this.scrollBar.scrollValue = 0;
    }

    public void StopDrag()
    {
        // Disabling the panel stops the list from being dragged until StartDrag enables it again.
        m_DragPanel.enabled = false;
    }

    public void StartDrag()
    {
        m_DragPanel.enabled = true;
    }
}
