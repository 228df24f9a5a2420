/*
 * Sets the vertical clip range of an alpha-clipped draggable panel that holds a grid, from the
 * screen aspect, topCenter and bottom.
 */
using UnityEngine;

public class SetPanelClip : MonoBehaviour {

	public float topCenter = 0.0f;		// これを上下中心とする
	public float bottom = 0.0f;			// これより上を表示領域とする

	void Awake() {
		UIPanel panel = gameObject.GetComponent<UIPanel>();
		UIDraggablePanel draggablePanel = gameObject.GetComponent<UIDraggablePanel>();
		UIGrid	grid	= gameObject.GetComponentInChildren<UIGrid>();
		if ( draggablePanel == null || panel == null || grid == null ) return;

		if ( panel.clipping != UIDrawCall.Clipping.AlphaClip ) return;

		// Screen height at a 640-wide width, in integer arithmetic: 640x1136 gives 1136, so the
		// clip height is 1136 - 480 + topCenter - bottom + two cell heights.
		float HandleHeight = Screen.height * 640 / Screen.width;
		float COM_DY = grid.cellHeight * 2;
		float CLIP_SIZE_Y = ( HandleHeight / 2.0f ) - ( 480.0f - this.topCenter ) + ( HandleHeight / 2.0f - this.bottom ) + COM_DY;

		panel.clipRange = new Vector4 ( panel.clipRange.x, -CLIP_SIZE_Y / 2.0f, panel.clipRange.z, CLIP_SIZE_Y );
	}

	public void Reset () {
		Awake ();
	}
}
