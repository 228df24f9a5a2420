/*
 * Builds one block of item buttons. Init instantiates a ButtonItemSelect for each master item in
 * order and gives it the owned count found in userItems; an absent entry means zero, which makes
 * the button hollow. It then lays the buttons out in the grid. Every button press is routed
 * through OnItemButtonPush, which calls the caller's callback and then records the button as
 * lastClickButton. Init must run before GetHeight or UpdateItem, because it creates
 * itemButtonList.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

public class ItemLine : MonoBehaviour
{
	/// <summary>
	/// ボタンのプレハブ
	/// </summary>
	public GameObject buttonItemSelectPrefab;

	/// <summary>
	/// ボタンを縦に並べるグリッド
	/// </summary>
	public UIGrid itemButtonGrid;

	/// <summary>
	/// １列のインスペクタ
	/// </summary>
	public GameObject itemPosBG;


	//　自身が保持するボタンを配列で保持
	public List<ButtonItemSelect> itemButtonList { get; private set; }
	public ButtonItemSelect lastClickButton { get; private set; }

	private Action<ItemLine, ButtonItemSelect> buttonPushCallBack;

	public UIGrid itemPosBGGrid;

	public void Init(Data_user_item[] userItems
					, List<mst_item> mstItems
					, UIAtlas iconAtlas
					, Action< ItemLine, ButtonItemSelect > buttonPushCallBack )
	{
		itemButtonList = new List<ButtonItemSelect>();
		this.buttonPushCallBack = buttonPushCallBack;

		// 指定のMST情報、所持数でアイテムボタンを生成
		foreach ( mst_item mst in mstItems )
		{
			//生成及び、親オブジェクトの登録
			ButtonItemSelect button = (Instantiate (buttonItemSelectPrefab) as GameObject).GetComponent<ButtonItemSelect>();
			button.transform.parent = itemButtonGrid.transform;
			// Reparenting keeps the world scale, so lossyScale still holds the instance's scale
			// from before parenting; copying it into localScale makes that scale apply relative to
			// the grid.
			button.transform.localScale = button.transform.lossyScale;

			uint	itemNum	=	0;
			Data_user_item userItem
				=	userItems.FirstOrDefault( u => u.mst_item_id == mst.mst_item_id );

			if( userItem != null)
			{
				itemNum	=	userItem.item_num;
			}
			button.Initialize(mst, itemNum, this, iconAtlas, OnItemButtonPush);

			itemButtonList.Add(button);
			// After the loop this holds the last button that started checked, or stays unset if
			// none did.
			if ( button.checkStatus == ButtonItemSelect.ButtonStatus.CHECKED )
			{
				lastClickButton = button;
			}
		}

		itemButtonGrid.Reposition();
		
		// 背景を伸ばす
		int num = ( itemButtonList.Count -1 ) / itemButtonGrid.maxPerLine;
		// Grows the background once for each row beyond the first: 7 buttons at 3 per line give
		// (7-1)/3 = 2 extra cell heights.
		for ( int i = 0; i < num; i ++ )
		{
			itemPosBG.transform.localScale += new Vector3( 0, itemPosBGGrid.cellHeight, 0 );
		}
	}

	public float GetHeight()
	{
		// Integer division truncates, so 1 to 3 buttons at 3 per line give 1 row and 4 give 2; an
		// empty list gives (-1)/3 = 0, which is still 1 row.
		int rows = (( itemButtonList.Count -1 ) / itemButtonGrid.maxPerLine ) + 1;
		return rows * itemPosBGGrid.cellHeight;
	}

	private void OnItemButtonPush( ButtonItemSelect buttonItem )
	{
		// コールバック呼び出し
		if (buttonPushCallBack != null )
			buttonPushCallBack ( this, buttonItem );

		// Recorded after the callback, so inside the callback lastClickButton still names the
		// previously pressed button.
		this.lastClickButton = buttonItem;
	}

	public void UpdateItem(List<Data_user_item> itemList )
	{
		this.itemButtonList.ForEach( b => b.UpdateItem(itemList)); 
	}
}
