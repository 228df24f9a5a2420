/*
 * A number label shown on the board for DEAD_TIME seconds of unpaused play. Show sets its text,
 * colour and place under the parent and restarts the timer, Update counts down only while not
 * paused, and isEnable stays true until the timer runs out.
 */
using UnityEngine;

/// <summary>
/// 盤の上に出る数字（時間追加など）
/// </summary>
public class DralaVanNumCount : MonoBehaviour, DralaVanPaz.IPauseable
{
	const float DEAD_TIME = 1.0f;

	public enum TypeNumCount
	{
		GET_TIME,	// 時間（ターン）追加
	}

	[SerializeField]
	private UILabel numLabel;

	private float deadTime;
	private bool isPause = false;

	public bool isEnable
	{
		get { return (deadTime > 0); }
	}

	public bool IsRemoveEvent()
	{
		return (this == null);
	}

	public void OnPauseIn()
	{
		isPause = true;
	}

	public void OnPauseOut()
	{
		isPause = false;
	}

	void Update()
	{
		if (deadTime > 0 && !isPause)
		{
			deadTime -= Time.deltaTime;
		}
	}

	public void Show(int num, Vector3 pos, Transform parent, TypeNumCount type, Color32 color)
	{
		deadTime = DEAD_TIME;

		switch (type)
		{
		case TypeNumCount.GET_TIME:
			// Only GET_TIME sets the text, e.g. num 3 shows +3.
			numLabel.text = "+" + num;
			break;
		}
		numLabel.color = color;

		transform.parent = parent;
		transform.localPosition = pos;
		transform.localScale = Vector3.one;
	}
}
