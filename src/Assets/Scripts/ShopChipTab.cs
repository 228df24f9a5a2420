/*
 * Fills a grid with one item per chip shop entry, and shows the under-construction object when the
 * list is null or empty. Every item gets the same current time and buy callback. The grid is
 * repositioned once after all items are added, and ResetScrollBar returns the scroll bar to 0.
 */
using UnityEngine;

public class ShopChipTab : MonoBehaviour {

	[SerializeField] private ShopChipTabItem tabItemPrefab;
	[SerializeField] private UIGrid grid;
	[SerializeField] private GameObject underConstruction;
	[SerializeField] private UIScrollBar scrollBar;

	public void Init(System.DateTime nowTime, Data_chipShop[] chipDataList, System.Action<Data_chipShop> buttonBuyCallBack) {
		if(chipDataList == null || chipDataList.Length == 0) {
			this.underConstruction.SetActive(true);
		} else {
			this.underConstruction.SetActive(false);
		}

		// The null test in the loop condition means a null list creates no items.
		for(int i = 0; chipDataList != null && i < chipDataList.Length; ++i) {
			CreateItem(i, nowTime, chipDataList[i], buttonBuyCallBack);
		}
		grid.Reposition();
	}

	private void CreateItem(int index, System.DateTime nowTime, Data_chipShop chipData, System.Action<Data_chipShop> buttonBuyCallBack) {
		ShopChipTabItem item = Instantiate(tabItemPrefab) as ShopChipTabItem;
		item.transform.parent = this.grid.transform;
		item.transform.localScale = Vector3.one;
		item.transform.localPosition = Vector3.zero;
		item.Init(nowTime, chipData, buttonBuyCallBack);
	}

	public void ResetScrollBar() {
		scrollBar.scrollValue = 0F;
	}
}
