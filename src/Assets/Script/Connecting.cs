/*
 * Counts requests in flight with static state. A single persistent label, created by the first
 * PlusCount, is shown only while the count is above zero and the delay has passed.
 */
using UnityEngine;

/// <summary>
/// 通信中表示（カウントが 0 より大きい間、遅延の後に表示する）
/// </summary>
public class Connecting : MonoBehaviour
{
	private static int count;
	private static float showTime;
	private static Connecting instance;

	private UILabel label;

	public static void PlusCount(float delay)
	{
		if (instance == null)
		{
			GameObject obj = new GameObject("Connecting");
			DontDestroyOnLoad(obj);
			instance = obj.AddComponent<Connecting>();
			instance.label = obj.AddComponent<UILabel>();
			instance.label.text = "通信中";
			instance.label.enabled = false;
		}
		// Only the call that takes the count from 0 to 1 sets the show time, so nested requests
		// keep the first delay. For example, delay 0.5 at time 10 shows the label from 10.5.
		if (++count == 1)
		{
			showTime = Time.time + delay;
		}
	}

	public static void MinusCount()
	{
		--count;
	}

	/// <summary>
	/// Sets the count to zero whatever its value, so the next Update hides the label.
	/// </summary>
	public static void ResetCount()
	{
		count = 0;
	}

	private void Update()
	{
		label.enabled = (count > 0 && Time.time >= showTime);
	}
}
