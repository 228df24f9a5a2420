/*
 * Drives one item button in a selection list. Initialize records the item master, owned count and
 * owning ItemLine, then picks one of three looks. A zero count gives the hollow look with the
 * collider off, so the button cannot be pressed. Any other count starts the button checked when
 * its item id is among ItemManager's current items, and unchecked otherwise. Checked, UnChecked
 * and SetHollow each set status, label colour, background sprite, collider and icon together.
 * UpdateItem later refreshes the count from a new list and switches between hollow and unchecked
 * when the count crosses zero.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ButtonItemSelect : MonoBehaviour
{
	const string CHECKED_SPRITE_NAME	= "gui002_0005";
	const string UNCHECKED_SPRITE_NAME	= "gui008_0005";
	const string HOLLOW_SPRITE_NAME		= "itemset003_0201";

	/// <summary>
	/// 背景を設定するUISprite
	/// </summary>
	[SerializeField]
	private UISprite backGroundSprite;

	/// <summary>
	/// 自身が持つアイテムの数をセットするUILabel
	/// </summary>
	[SerializeField]
	private UILabel haveNumLabel;

	/// <summary>
	/// アイテム画像を設定するUISprite
	/// </summary>
	[SerializeField]
	private UISprite itemIcon;

	/// <summary>
	/// ボタンのコライダー
	/// </summary>
	[SerializeField]
	private BoxCollider buttonCollider;

	/// <summary>
	/// Owned count last shown; UpdateItem compares against it to tell when a hollow button has
	/// regained stock.
	/// </summary>
	private UInt32	itemNum;
	private Action<ButtonItemSelect> buttonPushCallBack = null;

	public enum ButtonStatus
	{
		CHECKED		= 0,
		UNCHECKED	= 1,
		HOLLOW		= 2,
	}

	private readonly Color32 enableLabelColor = new Color32(90, 93, 108, 255);

	private readonly Color32 disableLabelColor = new Color32(87, 126, 148, 255);

	public	mst_item		  mst { get; private set; }
	public	ItemLine		 itemLine { get; private set; }
	public	ButtonStatus	  checkStatus { get; private set; }


	/// <summary>
	/// Initialize
	/// </summary>
	/// <param name="mstItem"> 表示するアイテム情報</param>
	/// <param name="num"> 所有数</param>
	/// <param name="buttonPushCallBack"> 押下時のコールバック</param>
	public void Initialize(mst_item mstItem, UInt32 num, ItemLine line, UIAtlas iconAtlas, Action<ButtonItemSelect> buttonPushCallBack)
	{
		this.buttonPushCallBack = buttonPushCallBack;
		mst = mstItem;
		itemNum = num;
		itemLine = line;

		itemIcon.atlas = iconAtlas;

		// 値セット
		haveNumLabel.text = "×" + num.ToString("00");

		// The label above pads to at least two digits, so 5 shows as ×05 and 123 stays ×123. A
		// zero count makes the button hollow and unpressable; any other count is checked only if
		// some ItemManager slot holds this item id.
		if ( num == 0 )
		{
			// hollow化
			SetHollow();

		}else
		{
			// ボタンをチェック
			// リストをチェックし、一致するものがあったらチェックしちゃうよ
			bool set = false;
			for ( int i = 0; i < ItemManager.itemCount; i++ )
			{
				if ( mst.mst_item_id == (uint)ItemManager.GetItem(i) )
				{
					set = true;
					break;
				}
			}

			// ターン開始時の初期値
			if ( set )
			{
				Checked();

			}else
			{
				UnChecked();
			}
		}
	}

	/// <summary>
	/// Checkedプロパティーのセット
	/// </summary>
	public void Checked()
	{
		checkStatus = ButtonStatus.CHECKED;
		haveNumLabel.color = enableLabelColor;
		backGroundSprite.spriteName = CHECKED_SPRITE_NAME;
		buttonCollider.enabled = true;
		// Both pressable states use the _0005 icon suffix; only the hollow state switches to
		// _0006.
		itemIcon.spriteName = mst.image_name + "_0005";
	}

	/// <summary>
	/// UnCheckedプロパティーのセット
	/// </summary>
	public void UnChecked()
	{
		checkStatus = ButtonStatus.UNCHECKED;
		haveNumLabel.color = enableLabelColor;
		backGroundSprite.spriteName = UNCHECKED_SPRITE_NAME;
		buttonCollider.enabled = true;
		itemIcon.spriteName = mst.image_name + "_0005";
	}

	/// <summary>
	/// 穴埋め設定
	/// </summary>
	private void SetHollow()
	{
		checkStatus = ButtonStatus.HOLLOW;
		haveNumLabel.color = disableLabelColor;
		backGroundSprite.spriteName = HOLLOW_SPRITE_NAME;
		buttonCollider.enabled = false;
		itemIcon.spriteName = mst.image_name + "_0006";
	}

	/// <summary>
	/// ボタン押下時のメソッド
	/// </summary>
	private void ButtonPush()
	{
		// Does nothing when Initialize was given no callback.
		if (buttonPushCallBack != null )
			buttonPushCallBack(this);
	}

	/// <summary>
	/// ソート毎にアイテム情報を更新
	/// </summary>
	public void UpdateItem(List<Data_user_item> itemList )
	{
		// ソートしていないアイテム情報から更新するアイテムを取得
		foreach ( Data_user_item item in itemList )
		{
			// 更新対象であった場合
			if ( item.mst_item_id == mst.mst_item_id )
			{
				//holo化した場合は押されない
				if ( item.item_num == 0 )
				{
					// Zero makes the button hollow. A button whose stored count was zero and now
					// has stock comes back unchecked, whatever it was before. A change between two
					// non-zero counts keeps the current status.
					SetHollow();

				}else if( this.itemNum == 0 )
				{
					UnChecked();
				}

				// 新しい値で未取得データを作成
				this.itemNum = item.item_num;

				// 値セット
				haveNumLabel.text = "×" + this.itemNum.ToString("00");
				// Only the first entry with this item id is used.
				break;
			}
		}
	}
}
