/*
 * Shows one item button: its icon, its count, a greyed state when the count is empty, a fill
 * overlay during recast, and whether the item is toggled for use. Setup accepts only the listed
 * item ids. UpdateRecast has to be called each frame by the owner to count the recast down.
 * UpdateView recomputes the collider, sprites and colours from the count, the use flag and the
 * recast state, so changes made through SetItemNum or SetUseActive show only after UpdateView
 * runs.
 */
using UnityEngine;
using System;

/// <summary>
/// ミニおなじボタンのアイテム情報を扱います
/// </summary>
public class DralaVanUseItemButton : MonoBehaviour
{
	[SerializeField]
	UISprite buttonBG;
	[SerializeField]
	UILabel numLabel;
	[SerializeField]
	UISprite itemIcon;
	[SerializeField]
	UISprite recastImage;
	float recastTime;
	float recastWait;

	Action<DralaVanUseItemButton> clickDelegate;


	/// <summary>
	/// 使用数を取得します
	/// </summary>
	/// <value>使用数</value>

	public int itemNum
	{
		get;
		private set;
	}

	public bool isUseActive
	{
		get;
		private set;
	}

	public mst_item masterData
	{
		get;
		private set;
	}

	void Awake()
	{
		// Clicks stay off until UpdateView enables the collider for an item that has a count and
		// no running recast.
		collider.enabled = false;
	}

	public bool IsRecastWait()
	{
		return (recastWait > 0f);
	}

	/// <summary>
	/// アイテムのリキャストタイムのを開始します
	/// </summary>
	/// <param name="seconds">リキャストする時間</param>
	public void StartRecast(float seconds)
	{
		// Non-positive durations are ignored, which leaves any running recast as it was.
		if (seconds <= 0f)
		{
			return;
		}

		recastWait = seconds;
		recastTime = seconds;
		recastImage.enabled = true;
		UpdateRecastView(1f);
	}

	/// <summary>
	/// リキャスト更新
	/// </summary>
	/// <param name="deltaTime">デルタタイム</param>
	public void UpdateRecast(float deltaTime)
	{
		// The fill is the remaining fraction: a 3 s recast after 1 s has 2 s left, so 2/3 is
		// shown.
		if (recastWait > 0 && recastTime > 0)
		{
			recastWait -= deltaTime;

			float rate;
			if (recastWait <= 0)
			{
				rate = 0f;
				// Only the overlay is hidden here; the collider comes back on at the next
				// UpdateView.
				recastImage.enabled = false;
			}
			else
			{
				rate = recastWait / recastTime;
			}

			UpdateRecastView(rate);
		}
	}

	void UpdateRecastView(float rate)
	{
		recastImage.fillAmount = rate;
	}

	enum ItemId
	{
		None = 0,
		Swap = 21,
		ChangeMighty = 22,
		OneDelete = 23,
		MightySplash = 26,
		HungryMist = 27,
		CrossStick = 33,
	}
	
	/// <summary>
	/// 表示用のボタンデータで初期化
	/// </summary>
	/// <param name="item">アイテムクラス</param>
	/// <param name="num">使用数</param>
	public void Setup(mst_item item, int num, System.Action<DralaVanUseItemButton> clickDelegate)
	{
		// Ids not listed leave the button untouched, masterData included, so UpdateView relies on
		// an earlier accepted Setup.
		switch ((ItemId)item.mst_item_id)
		{
		case ItemId.Swap:
		case ItemId.ChangeMighty:
		case ItemId.OneDelete:
		case ItemId.MightySplash:
		case ItemId.HungryMist:
		case ItemId.None:
		case ItemId.CrossStick:
			masterData = item;
			itemNum = num;
			this.isUseActive = false;
			this.clickDelegate = clickDelegate;
			UpdateView();
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// 使用有無のフラグを設定
	/// </summary>
	/// <param name="isActive">使用有無</param>
	public void SetUseActive(bool isActive)
	{
		// 使用数が0で使用中にはできない
		if (isActive && itemNum == 0)
		{
			return;
		}

		isUseActive = isActive;
	}

	public void SetItemNum(int num)
	{
		itemNum = num;
	}
	
	public void UpdateView()
	{
		// 初期設定
		switch ((ItemId)masterData.mst_item_id)
		{
		default:
			itemIcon.enabled = true;
			itemIcon.spriteName = masterData.image_name + "_0005";
			break;
		case ItemId.None:
			itemIcon.enabled = false;
			break;
		}
		
		// ボタン毎の見た目の設定
		switch ((ItemId)masterData.mst_item_id)
		{
		case ItemId.None:
			// The None id deactivates the whole button object.
			gameObject.SetActive(false);
			break;
		default:
			gameObject.SetActive(true);
			if (itemNum == 0)
			{
				collider.enabled = false;
				buttonBG.spriteName = "gui008_0006";
				buttonBG.color = Color.gray;
				itemIcon.color = Color.gray;
			}
			else
			{
				buttonBG.color = Color.white;
				itemIcon.color = Color.white;
				collider.enabled = !IsRecastWait();
				if (isUseActive)
				{
					buttonBG.spriteName = "gui002_0006";
				}
				else
				{
					buttonBG.spriteName = "gui008_0006";
				}
			}
			
			//Item数表示
			numLabel.enabled = true;
			// Pads to two digits: 5 shows as ×05, and 123 as ×123.
			numLabel.text = "×" + itemNum.ToString("00");
			break;
		}
	}

	void OnClicked()
	{
		if (clickDelegate != null)
		{
			clickDelegate(this);
		}
	}
}
