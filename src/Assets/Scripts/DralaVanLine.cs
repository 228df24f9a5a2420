/*
 * Draws a line between two panels. The sprite is placed at their midpoint under the panel root,
 * rotated to the direction from start to end, and its x scale is stretched to their distance.
 */
using UnityEngine;

/// <summary>
/// つないだパネルの間に引く線
/// </summary>
public class DralaVanLine : MonoBehaviour
{
	[SerializeField]
	private UISprite lineSprite;

	private int baseDepth = -1;

	/// <summary>
	/// 2つのパネルの座標（パネルの親の中）の間に線を引く
	/// </summary>
	public void Initialize(Vector3 start, Vector3 end)
	{
		// Keeps the sprite's depth from the first Initialize as the base, so SetDepthOffset always
		// offsets from it even when the line is reused.
		if (baseDepth < 0)
		{
			baseDepth = lineSprite.depth;
		}
		transform.parent = DralaVanPaz.instance.panelRoot;
		transform.localScale = Vector3.one;

		Vector3 diff = end - start;
		transform.localPosition = (start + end) * 0.5f;
		// For example, start (0,0) and end (10,10) give a midpoint of (5,5), an angle of 45
		// degrees and a length of about 14.1.
		transform.localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg);
		lineSprite.transform.localScale = new Vector3(Vector3.Distance(start, end), lineSprite.transform.localScale.y, 1f);
		SetColor(new Color32(0xFF, 0xFF, 0xFF, 0xFF));
		SetDepthOffset(0);
	}

	public void SetColor(Color32 color)
	{
		lineSprite.color = color;
	}

	public void SetDepthOffset(int offset)
	{
		lineSprite.depth = baseDepth + offset;
	}
}
