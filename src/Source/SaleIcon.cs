/*
 * Shows the sale icon for the first shop event. With two or more events, it cycles through them
 * every two seconds until Hide stops the coroutine.
 */
using System.Collections;
using UnityEngine;

public class SaleIcon : MonoBehaviour
{
	[SerializeField]
	private UISprite m_Icon;

	private IEnumerator m_Enumerator;

	private readonly string[] READONLY_SALE_ICON_NAMES = new string[2] { "gui802_0002", "gui802_0006" };

	public void Show(Data_login.ShopEvent[] eventList)
	{
		if (eventList == null || eventList.Length == 0)
		{
			Debug.LogError("shopevent is nothing");
			return;
		}
		m_Icon.enabled = true;
		// shop_cd is 1-based: code 1 picks the first sprite name and code 2 the second.
		m_Icon.spriteName = READONLY_SALE_ICON_NAMES[eventList[0].shop_cd - 1];
		if (eventList.Length >= 2)
		{
			m_Enumerator = SwitchingSaleIconCoroutine(eventList);
			StartCoroutine(m_Enumerator);
		}
	}

	public void Hide()
	{
		if (m_Enumerator != null)
		{
			StopCoroutine(m_Enumerator);
			m_Enumerator = null;
		}
		m_Icon.enabled = false;
	}

	private IEnumerator SwitchingSaleIconCoroutine(Data_login.ShopEvent[] eventList)
	{
		WaitForSeconds wait = new WaitForSeconds(2f);
		int dispIndex = 0;
		while (true)
		{
			yield return wait;
			// Wraps around, so with three events the order runs 0, 1, 2, 0, 1.
			dispIndex = (dispIndex + 1) % eventList.Length;
			m_Icon.spriteName = READONLY_SALE_ICON_NAMES[eventList[dispIndex].shop_cd - 1];
			m_Icon.transform.localScale = Global.GetSpriteDefaultScale(m_Icon);
		}
	}
}
