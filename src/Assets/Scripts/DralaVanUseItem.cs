/*
 * Drives a toggle that slides a list of item buttons in and out. Setup wires each button to
 * forward its clicks to the item callback and builds the slide helper, which Update advances every
 * frame. A click on the toggle is ignored while any button is recasting; otherwise it goes to the
 * toggle callback. SetChecked swaps the toggle sprites and sets the slide target, so Setup has to
 * run before any call that changes the checked state.
 */
using UnityEngine;
using System;

/// <summary>
/// ミニおなじの使用するアイテム情報を扱います
/// </summary>
public class DralaVanUseItem : MonoBehaviour
{
	[SerializeField]
	UISprite onoffBG;
	[SerializeField]
	UISprite onoffTxt;
	[SerializeField]
	GameObject itemList;
	[SerializeField]
	DralaVanUseItemButton[] itemButton;
	ListInOut m_ListInOut;
	[SerializeField]
	AnimationCurve inOutCurve;
	System.Action<DralaVanUseItem> m_ClickCallback;
	System.Action<DralaVanUseItemButton> m_ClickItemCallback;

	/// <summary>
	/// アイテム使用有無のフラグを取得します
	/// </summary>
	/// <value><c>true</c> 使用中/<c>false</c> 未使用</value>
	public bool isChecked
	{
		get;
		private set;
	}

	void Start()
	{
		SetChecked(false);
	}

	void Update()
	{
		if (m_ListInOut != null)
		{
			m_ListInOut.Update(Time.deltaTime);
		}
	}

	/// <summary>
	/// 表示用のアイテムデータで構成します
	/// </summary>
	/// <param name="mstItems">Mst items.</param>
	/// <param name="itemNums">Item nums.</param>
	public void Setup(mst_item[] mstItems, int[] itemNums, System.Action<DralaVanUseItem> clickCallback, System.Action<DralaVanUseItemButton> clickItemCallback)
	{
		m_ClickCallback = clickCallback;
		m_ClickItemCallback = clickItemCallback;
		// Buttons beyond the shorter of the two arrays keep their earlier state; itemNums must
		// hold at least this many entries.
		var itemListLength = Mathf.Min(mstItems.Length, itemButton.Length);

		for (int i = 0; i < itemListLength; i++)
		{
			itemButton[i].Setup(mstItems[i], itemNums[i], ItemButtonClickFunc);
		}

		var outX = -280f;
		// Each unused button moves the shown position by 90 to the left: with 5 buttons and 3
		// items the list slides between x -280 and -180.
		var inX = (itemButton.Length - itemListLength) * -90;
		m_ListInOut = new ListInOut(itemList.transform, 1.0f, outX, inX);
		m_ListInOut.rateFunc = (float r) => { return inOutCurve.Evaluate(r); };
	}

	void OnClicked()
	{
		foreach (var item in itemButton)
		{
			if (item.IsRecastWait())
			{
                // リキャスト中は何もする必要が無い
				return;
			}
		}

		m_ClickCallback(this);
		return;
	}

	/// <summary>
	/// 使用有無のフラグをセットします
	/// </summary>
	public void SetChecked(bool isChecked)
	{
		// Returning early when unchanged makes the SetChecked(false) from Start do nothing, before
		// Setup has created the slide helper.
		if (this.isChecked == isChecked)
		{
			return;
		}

		// 背景とテキストを使用有無で切替
		if (isChecked)
		{
			this.onoffBG.spriteName = "gui016_0050";
			this.onoffTxt.spriteName = "gui007_0120";
		}
		else
		{
			this.onoffBG.spriteName = "gui016_0040";
			this.onoffTxt.spriteName = "gui008_0120";
		}

		// Only sets the target; the movement happens over the following Update calls.
		m_ListInOut.isShow = isChecked;
		this.isChecked = isChecked;
	}

	void ItemButtonClickFunc(DralaVanUseItemButton button)
	{
		m_ClickItemCallback(button);
	}

	/// <summary>
	/// Slides a transform's local x between an out and an in position, with m_Time running between
	/// 0 and m_TimeMax as the progress.
	/// </summary>
	class ListInOut
	{
		Transform m_Target;
		float m_OutX;
		float m_InX;
		float m_Time;
		float m_TimeMax;
		System.Func<float, float> m_RateFunc;

		public ListInOut(Transform target, float timeMax, float outX, float inX)
		{
			m_Target = target;
			m_TimeMax = timeMax;
			m_OutX = outX;
			m_InX = inX;
			m_Time = 0f;
			isShow = false;
			rateFunc = null;
			UpdateView();
		}

		public bool isShow
		{
			get;
			set;
		}

		public System.Func<float, float> rateFunc
		{
			get
			{
				return m_RateFunc;
			}
			set
			{
				if (value == null)
				{
					m_RateFunc = DefaultRateFunc;
				}
				else
				{
					m_RateFunc = value;
				}
			}
		}

		static float DefaultRateFunc(float rate)
		{
			return rate;
		}

		public void Update(float deltaTime)
		{
			// Time runs forward while shown and backward while hidden, so a reversal mid-slide
			// continues from the current position.
			deltaTime = isShow ? deltaTime : -deltaTime;
			var oldTime = m_Time;
			m_Time = Mathf.Clamp(m_Time + deltaTime, 0f, m_TimeMax);

			// Once the time is clamped at either end, the transform is no longer written.
			if (m_Time != oldTime)
			{
				UpdateView();
			}
		}

		void UpdateView()
		{
			float rate = rateFunc(m_Time / m_TimeMax);
			var pos = m_Target.localPosition;
			// With the default linear rate, out -280, in -180 and half the time elapsed, x is -280
			// + 100 × 0.5 = -230.
			pos.x = ((m_InX - m_OutX) * rate) + m_OutX;
			m_Target.localPosition = pos;
		}
	}
}
