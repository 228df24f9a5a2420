/*
 * Moves this object to one edge of a neighbour UILabel or UISprite. SetPosition derives the
 * neighbour's left, right, top and bottom from its pivot, local position and size, then writes the
 * chosen edge into this object's x or y, once in Awake or every frame when alwaysUpdate is set.
 */
using UnityEngine;

public class SetAdjacent : MonoBehaviour {

	[SerializeField]
	GameObject neighbor;
	[SerializeField]
	POSITION position;
	[SerializeField]
	TYPE type;
	UILabel label;
	UISprite sprite;
	[SerializeField]
	bool alwaysUpdate = false;

	void Awake() {
		if ( type == TYPE.UILabel ) {
			label = neighbor.GetComponent<UILabel>();
			// Disabling the component when the chosen widget is missing stops Update, and Awake
			// then skips SetPosition.
			if ( label == null ) enabled = false;
		}
		if ( type == TYPE.UISprite ) {
			sprite = neighbor.GetComponent<UISprite>();
			if ( sprite == null ) enabled = false;
		}
		if ( enabled ) {
			SetPosition();
		}
	}
	
	void Update () {
		if ( alwaysUpdate ) {
			SetPosition();
		}
	}

	void SetPosition() {
		float top = 0, bottom = 0, left = 0, right = 0;
		UIWidget.Pivot pivot = UIWidget.Pivot.Center;
		float width = 0, height = 0;

		if ( type == TYPE.UILabel ) {
			pivot = label.pivot;
			// A label's size is its scale times relativeSize; a sprite's scale is used as its size
			// directly.
			width = neighbor.transform.localScale.x * label.relativeSize.x;
			height = neighbor.transform.localScale.y * label.relativeSize.y;
		} else if ( type == TYPE.UISprite ) {
			pivot = sprite.pivot;
			width = neighbor.transform.localScale.x;
			height = neighbor.transform.localScale.y;
		}

		// Horizontal extent from the pivot: a centred widget at x 10 with width 100 spans -40 to
		// 60.
		switch ( pivot ) {
		case UIWidget.Pivot.TopLeft:
		case UIWidget.Pivot.Left:
		case UIWidget.Pivot.BottomLeft:
			left = neighbor.transform.localPosition.x;
			right = neighbor.transform.localPosition.x + width;
			break;
		case UIWidget.Pivot.Top:
		case UIWidget.Pivot.Center:
		case UIWidget.Pivot.Bottom:
			left = neighbor.transform.localPosition.x - width / 2.0f;
			right = neighbor.transform.localPosition.x + width / 2.0f;
			break;
		case UIWidget.Pivot.TopRight:
		case UIWidget.Pivot.Right:
		case UIWidget.Pivot.BottomRight:
			left = neighbor.transform.localPosition.x - width;
			right = neighbor.transform.localPosition.x;
			break;
		}

		// Vertical extent with y upward: a top pivot hangs the widget down by height, a bottom
		// pivot raises it by height.
		switch ( pivot ) {
		case UIWidget.Pivot.TopLeft:
		case UIWidget.Pivot.Top:
		case UIWidget.Pivot.TopRight:
			top = neighbor.transform.localPosition.y;
			bottom = neighbor.transform.localPosition.y - height;
			break;
		case UIWidget.Pivot.Left:
		case UIWidget.Pivot.Center:
		case UIWidget.Pivot.Right:
			top = neighbor.transform.localPosition.y + height / 2.0f;
			bottom = neighbor.transform.localPosition.y - height / 2.0f;
			break;
		case UIWidget.Pivot.BottomLeft:
		case UIWidget.Pivot.Bottom:
		case UIWidget.Pivot.BottomRight:
			top = neighbor.transform.localPosition.y + height;
			bottom = neighbor.transform.localPosition.y;
			break;
		}

		// Values are the neighbour's local coordinates, so they line up only when both share a
		// parent space; the other axes keep their current values.
		if ( position == POSITION.LEFT ) {
			gameObject.transform.localPosition = new Vector3( left, gameObject.transform.localPosition.y, gameObject.transform.localPosition.z );
		} else if ( position == POSITION.RIGHT ) {
			gameObject.transform.localPosition = new Vector3( right, gameObject.transform.localPosition.y, gameObject.transform.localPosition.z );
		} else if ( position == POSITION.TOP ) {
			gameObject.transform.localPosition = new Vector3( gameObject.transform.localPosition.x, top, gameObject.transform.localPosition.z );
		} else if ( position == POSITION.BOTTOM ) {
			gameObject.transform.localPosition = new Vector3( gameObject.transform.localPosition.x, bottom, gameObject.transform.localPosition.z );
		}
	}

	enum POSITION {
		TOP,
		BOTTOM,
		LEFT,
		RIGHT
	}

	enum TYPE {
		UILabel,
		UISprite
	}
}
