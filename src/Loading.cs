/*
 * Holds a loading screen's tips label and animation. Init sets the tip text and PlayAnim starts
 * the animation; both references come from serialized fields.
 */
using UnityEngine;

/// <summary>
/// ロード中の表示（Tips とアニメ）
/// </summary>
public class Loading : MonoBehaviour
{
	[SerializeField]
	private UILabel tipsLabel;
	[SerializeField]
	private Animation anim;

	public void Init(string tips)
	{
		tipsLabel.text = tips;
	}

	public void PlayAnim()
	{
		anim.Play();
	}
}
