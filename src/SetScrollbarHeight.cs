/*
 * Stretches a vertical scrollbar's background to the visible height SetPanelClip computes, without
 * its two extra cells, and moves the bar to topCenter.
 */
using UnityEngine;

public class SetScrollbarHeight : MonoBehaviour {

	public float topCenter = 0.0f;		// これを上下中心とする
	public float bottom = 0.0f;			// これより上を表示領域とする

	void Awake() {
		UIScrollBar scrollBar = gameObject.GetComponent<UIScrollBar>();
		if ( scrollBar == null || scrollBar.direction != UIScrollBar.Direction.Vertical ) return;

		float HandleHeight = Screen.height * 640 / Screen.width;
		// Example: a 640x960 screen with topCenter 0 and bottom 0 gives 960 - 480 = 480.
		float BAR_SIZE_Y = ( HandleHeight / 2.0f ) - ( 480.0f - this.topCenter ) + ( HandleHeight / 2.0f - this.bottom );

		scrollBar.background.transform.localScale = new Vector3 (
			scrollBar.background.transform.localScale.x,
			BAR_SIZE_Y,
			scrollBar.background.transform.localScale.z
			);
		gameObject.transform.localPosition = new Vector3(
			gameObject.transform.localPosition.x,
			this.topCenter,
			gameObject.transform.localPosition.z
			);
	}
}
