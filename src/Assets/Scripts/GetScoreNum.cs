/*
 * Shows a score with thousands separators at a local position, e.g. 12345 as 12,345.
 */
using UnityEngine;

/// <summary>
/// 獲得スコアのポップ表示
/// </summary>
public class GetScoreNum : MonoBehaviour
{
	[SerializeField]
	private UILabel numLabel;

	public void Show(int score, Vector3 pos)
	{
		numLabel.text = string.Format("{0:#,0}", score);
		transform.localPosition = pos;
	}
}
