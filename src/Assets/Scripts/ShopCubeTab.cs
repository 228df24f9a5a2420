/*
 * Fills a grid with one item per cube shop entry, and shows the under-construction object when the
 * list is null or empty. The array is stored first so CreateItem can fetch each entry by index.
 * The grid is repositioned after all items are added, and ResetScrollBar returns the scroll bar to
 * 0.
 */
using UnityEngine;

public class ShopCubeTab : MonoBehaviour {

	[SerializeField] private ShopCubeTabItem tabItemPrefab;
	[SerializeField] private UIGrid grid;
	[SerializeField] private GameObject underConstruction;
	[SerializeField] private UIScrollBar scrollBar;
	
	private Data_cubeShop[] cubeDataList;

	public void Init(System.DateTime nowTime, Data_cubeShop[] cubeDataList, System.Action<Data_cubeShop> buttonBuyCallBack) {

		// Must be stored before the loop below, because CreateItem reads entries from this field.
		this.cubeDataList = cubeDataList;

		if(cubeDataList == null || cubeDataList.Length == 0) {
			this.underConstruction.SetActive(true);
		} else {
			this.underConstruction.SetActive(false);
		}

		// A null list creates no items.
		for(int i = 0; cubeDataList != null && i < cubeDataList.Length; ++i) {
			CreateItem(i, nowTime, buttonBuyCallBack);
		}

		grid.Reposition();
	}

	private void CreateItem(int index, System.DateTime nowTime, System.Action<Data_cubeShop> buttonBuyCallBack) {
		ShopCubeTabItem item = Instantiate(tabItemPrefab) as ShopCubeTabItem;
		item.transform.parent = this.grid.transform;
		item.transform.localScale = Vector3.one;
		item.transform.localPosition = Vector3.zero;
		item.Init(nowTime, this.cubeDataList[index], buttonBuyCallBack);
	}
	
	public void ResetScrollBar() {
		scrollBar.scrollValue = 0F;
	}
}
