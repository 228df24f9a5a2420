/*
 * Item picker window for a stage. Init builds one ItemLine per item_type below 999 that has at
 * least one item allowed in the stage, stacks the lines downward and sizes the scroll collider to
 * fit them. Button presses edit m_TempItemList, a working selection that Open reloads from
 * ItemManager. The back, decide and shop buttons write that selection back through
 * ApplyTempItemList. Update cycles the select icon through the chosen items every half second, and
 * the class registers with Status so the lines refresh when the player's item list changes.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;

public class ItemSelect: MonoBehaviour, IStatusEvent
{
	[SerializeField] private GameObject		itemLinePrefab;		// ラインのオブジェクト
	[SerializeField] private Transform		itemListPanel;		// リストを持つパネル
	[SerializeField] private UILabel		useItemNumLabel;			// 所持アイテムの数
	[SerializeField] private UILabel		itemExplanationLabel;		// アイテムの名前、説明
	[SerializeField] private UILabel		pleaseSelectLabel;			// 表示しますね用ラベル
	[SerializeField] private UISprite		explanationIcon;			// 選択したアイテムのアイコン
	[SerializeField] private GameObject		window;				// アイテムセレクト画面のルート
	[SerializeField] private Animation		windowAnime;			// 開閉演出
	[SerializeField] private GameObject		offset;				// 画面外
	[SerializeField] private UISprite		customizeIcon;			// カスタマイズアイコン
	[SerializeField] private UISprite		selectIcon;			// 選択アイコン
	[SerializeField] private BoxCollider	dragCollider;			// スクロールのドラッグ判定
	[SerializeField] private BoxCollider	touchGardCollider;		// タッチガード（出現時）
	[SerializeField] private Transform		cantUseLabelTransform;	// 使えませんラベル
	[SerializeField] private GameObject		helpDispObj;			// ヘルプ説明
	[SerializeField] private SaleIcon		m_SaleIcon;			// セール中アイコンスクリプト

	/// <summary>
	/// ショップで使うアイコンバリエーション
	/// </summary>
	public static readonly string[] READONLY_SALE_ICON_NAMES = new string[] {
		"gui802_0002",
		"gui802_0006"
	};

	System.Action			m_ShopButtonCallBack;
	System.Action			m_ClickBackCallBack;
	List<ItemLine>			m_ItemLineList;

	List<mst_item>			m_MstItem;
	StageInfoStatus			m_StageInfo;
	/// <summary>
	/// Working selection. Items stay in the order they were added, Remove drops only the first
	/// match, and ItemManager sees the list only when ApplyTempItemList runs.
	/// </summary>
	List<ItemManager.ItemType> m_TempItemList = new List<ItemManager.ItemType>();

	float					m_SelectDispTime;
	int 					m_SelectCnt;
	ItemManager.ItemType	m_SelectType;
	UIAtlas					m_IconAtlas;

	void Update()
	{
		// InitCoroutine assigns the atlas, so until Init has run the icon cannot draw and is kept
		// hidden.
		if(null == selectIcon.atlas) {
			if(selectIcon.gameObject.activeInHierarchy) {
				selectIcon.gameObject.SetActive(false);
			}
			return;
		}

		if(m_TempItemList.Count > 0) {
			// When the icon first appears, the counter and timer are reset so cycling starts from
			// the first chosen item.
			if(!selectIcon.gameObject.activeInHierarchy) {
				selectIcon.gameObject.SetActive(true);
				customizeIcon.gameObject.SetActive(false);
				m_SelectCnt = 0;
				m_SelectDispTime = 0f;
			}

			m_SelectDispTime += Time.deltaTime;

			// Subtracting keeps any overshoot, for example 0.52 s becomes 0.02 s, so the pace does
			// not drift with frame time.
			if(m_SelectDispTime >= 0.5f) {
				m_SelectCnt++;
				m_SelectDispTime -= 0.5f;
			}

			// Wraps the cycle and also pulls the index back in range after items were removed.
			if(m_SelectCnt >= m_TempItemList.Count) {
				m_SelectCnt = 0;
			}

			var nowType = m_TempItemList[m_SelectCnt];

			// The sprite is set only when the shown type changes, and the timer resets so each
			// item stays up a full half second; with a single item the sprite is set once.
			if(nowType != m_SelectType) {
				var itemData = m_MstItem.FirstOrDefault(i => i.mst_item_id == (ulong)nowType);

				if(null != itemData) {
					selectIcon.spriteName = itemData.image_name + "_0005";
					m_SelectDispTime = 0f;
					m_SelectType = nowType;
				}
			}
		}
		else {
			// With nothing chosen, the customize icon returns, and m_SelectType is cleared so the
			// next pick sets the sprite again.
			if(selectIcon.gameObject.activeInHierarchy) {
				selectIcon.gameObject.SetActive(false);
				customizeIcon.gameObject.SetActive(true);
				m_SelectType = ItemManager.ItemType.None;
			}
		}
	}

	public void Init(StageInfoStatus stageInfo, List<mst_item> mstItem, UIAtlas iconAtlas, Action shopButtonCallBack, Action clickBackCallBack)
	{
		// OnApplyStatus relies on m_ItemLineList, which InitCoroutine fills.
		Status.instance.AddEventReceiver(this);

		m_StageInfo				= stageInfo;
		m_MstItem				= mstItem;
		m_IconAtlas				= iconAtlas;
		m_ShopButtonCallBack	= shopButtonCallBack;
		m_ClickBackCallBack		= clickBackCallBack;

		StartCoroutine(InitCoroutine());
	}

	IEnumerator InitCoroutine()
	{
		m_SelectDispTime			= 0f;
		m_SelectCnt					= 0;
		m_SelectType				= ItemManager.ItemType.None;
		m_ItemLineList				= new List<ItemLine>();
		var itemResourceList		= new List<uint>();

		selectIcon.atlas			= m_IconAtlas;
		explanationIcon.atlas		= m_IconAtlas;

		// Collects distinct item_type values below 999 in first-seen order; each becomes at most
		// one line.
		foreach(var data in m_MstItem) {
			if((data.item_type < 999)&&(!itemResourceList.Contains(data.item_type)))
			{
				itemResourceList.Add(data.item_type);
			}
		}

		float interval				= 50;
		var  nextLine				= Vector3.zero;

		foreach(var resourceId in itemResourceList) {
			// Keeps items of this type whose id is in the stage's possibleItemList; with no stage
			// info, every item of the type passes.
			var itemList			= m_MstItem.Where(mst => {
									if(mst.item_type != resourceId) { return false; }
									if(null == m_StageInfo) { return true; }
									foreach(int i in m_StageInfo.possibleItemList) {
										if(i == (int)mst.mst_item_id) {
											return true;
										}
									}
									return false;
								}).ToList();

			// A type with no allowed items gets no line.
			if(itemList.Count == 0) {
				continue;
			}

			var itemLineObject		= (Instantiate(itemLinePrefab) as GameObject).GetComponent<ItemLine>();
			itemLineObject.Init(Status.instance.itemList.ToArray(), itemList, m_IconAtlas, OnItemButtonPush);
			itemLineObject.transform.parent		= itemListPanel;
			itemLineObject.transform.localScale	= Vector3.one;
			itemLineObject.transform.localPosition= nextLine;
			// Each line sits its height plus 50 below the previous one; with heights 100 and 80
			// the lines land at 0 and -150, and nextLine ends at -280.
			nextLine				+= Vector3.down * (itemLineObject.GetHeight() + interval);
			m_ItemLineList.Add(itemLineObject);
		}

		if(m_ItemLineList.Count > 0) {
			// The collider spans the whole stack including the trailing gap. With the first line
			// at 0, height 100 and span 280, the center is 0 - 140 + 50 = -90, which puts the
			// collider's top at 50, level with the first line's top edge.
			dragCollider.size		= new Vector3(dragCollider.size.x, Mathf.Abs(nextLine.y), dragCollider.size.z);
			var pos					= m_ItemLineList[0].transform.localPosition.y - dragCollider.size.y/2 + m_ItemLineList[0].GetHeight()/2;
			dragCollider.center		= new Vector3(dragCollider.center.x, pos, dragCollider.center.z);
		}

		useItemNumLabel.text	= ItemManager.itemCount + "";

		// With no lines, the prompt label is reused for the cannot-set message and moved to its
		// own spot.
		if(m_ItemLineList.Count == 0) {
			pleaseSelectLabel.text		= "このステージでは\nアイテムをセットできません";
			pleaseSelectLabel.transform.localPosition = cantUseLabelTransform.localPosition;
		}

		yield break;
	}

	void OnItemButtonPush(ItemLine line, ButtonItemSelect buttonItem)
	{
		// HOLLOW buttons do nothing, not even play a sound.
		if(buttonItem.checkStatus == ButtonItemSelect.ButtonStatus.HOLLOW) {
			return;
		}

		SoundManager.PlaySE(SoundManager.eSeResource.Select);

		if(buttonItem.checkStatus == ButtonItemSelect.ButtonStatus.CHECKED) {
			buttonItem.UnChecked();
			RemoveTempItem((ItemManager.ItemType)buttonItem.mst.mst_item_id);
		}
		else if(buttonItem.checkStatus == ButtonItemSelect.ButtonStatus.UNCHECKED) {
			buttonItem.Checked();
			AddTempItem((ItemManager.ItemType)buttonItem.mst.mst_item_id);

			// The new pick is added first, then the line's previous pick is unchecked and removed,
			// which keeps one choice per line.
			if((null != line.lastClickButton)&&(line.lastClickButton != buttonItem)) {
				line.lastClickButton.UnChecked();
				RemoveTempItem((ItemManager.ItemType)line.lastClickButton.mst.mst_item_id);
			}
		}

		// The first press swaps the prompt for the explanation label and icon.
		if(pleaseSelectLabel.gameObject.activeInHierarchy) {
			pleaseSelectLabel.gameObject.SetActive(false);
			itemExplanationLabel.gameObject.SetActive(true);
			explanationIcon.gameObject.SetActive(true);
		}

		// Line breaks are stripped so the description fits on one line under the name.
		var desc = buttonItem.mst.item_description.Replace("\n",string.Empty);
		desc = desc.Replace("\r",string.Empty);
		itemExplanationLabel.text	= buttonItem.mst.item_name + "\n" + desc;
		// The count shows the unsaved selection, not ItemManager's stored count.
		useItemNumLabel.text		= m_TempItemList.Count + "";
		explanationIcon.spriteName	= buttonItem.mst.image_name + "_0005";
	}

	void OnClickBack()
	{
		ApplyTempItemList();
		SoundManager.PlaySE(SoundManager.eSeResource.Back);
		if(null != m_ClickBackCallBack) {
			m_ClickBackCallBack();
		}
	}

	void OnClickItem()
	{
		ApplyTempItemList();
		SoundManager.PlaySE(SoundManager.eSeResource.Decide);
		if(null != m_ClickBackCallBack) {
			m_ClickBackCallBack();
		}
	}

	void ButtonShop()
	{
		ApplyTempItemList();
		SoundManager.PlaySE(SoundManager.eSeResource.Decide);
		// Set before the callback so the shop opens on the item tab.
		Shop.firstTab = Shop.Tab.Item;
		if(null != m_ShopButtonCallBack) {
			m_ShopButtonCallBack();
		}
	}

	public YieldInstruction Open(Action callBack = null)
	{
		// Any unsaved picks from an earlier opening are discarded by reloading from ItemManager
		// before the window animates.
		RestoreTempItem();
		return StartCoroutine(OpenWindow(callBack));
	}

	IEnumerator OpenWindow(Action callBack = null)
	{
		if(Global.IsOpeningShopEvent()) {
			m_SaleIcon.Show(Global.shopEventList);
		} else {
			m_SaleIcon.Hide();
		}
		window.SetActive(true);

		// The guard collider blocks touches while the popup animates; it is released only after
		// the callback.
		touchGardCollider.enabled = true;
		windowAnime.Play("Popup_In");

		while(windowAnime.isPlaying) {
			yield return null;
		}

		if(null != callBack) {
			callBack();
		}
		touchGardCollider.enabled = false;
	}

	public YieldInstruction Close(Action callBack = null)
	{
		return StartCoroutine(CloseWindow(callBack));
	}

	IEnumerator CloseWindow(Action callBack = null)
	{
		touchGardCollider.enabled = true;

		windowAnime.Play("Popup_Out");

		while(windowAnime.isPlaying) {
			yield return null;
		}

		// The window is deactivated after the out animation and before the callback runs.
		window.SetActive(false);

		if(null != callBack) {
			callBack();
		}
		touchGardCollider.enabled = false;
	}

	void ApplyTempItemList()
	{
		// Clearing first makes ItemManager match the working list exactly, in the same order.
		ItemManager.ClearItem();

		foreach(ItemManager.ItemType item in m_TempItemList) {
			ItemManager.AddItem(item);
		}
	}

	public void AddTempItem(ItemManager.ItemType buttonItem)
	{
		m_TempItemList.Add(buttonItem);
	}

	public void RemoveTempItem(ItemManager.ItemType buttonItem)
	{
		m_TempItemList.Remove(buttonItem);
	}

	void RestoreTempItem()
	{
		m_TempItemList.Clear();

		for(int i = 0; i < ItemManager.itemCount; i++) {
			m_TempItemList.Add(ItemManager.GetItem(i));
		}

		useItemNumLabel.text = m_TempItemList.Count + "";
	}

	public void OnApplyStatus(PlayerParameter oldParameter, PlayerParameter nowParameter)
	{
		m_ItemLineList.ForEach(l => l.UpdateItem(nowParameter.itemList));
	}

	public bool IsRemoveEvent()
	{
		// Unity's overloaded == treats a destroyed component as null, so Status is told to drop
		// this receiver once the object is gone.
		return (this == null);
	}

	void OnClickHelp()
	{
		SoundManager.PlaySE(SoundManager.eSeResource.Decide);
		helpDispObj.SetActive(true);
	}

	void OnClickHelpScreen()
	{
		SoundManager.PlaySE(SoundManager.eSeResource.Decide);
		helpDispObj.SetActive(false);
	}
}
