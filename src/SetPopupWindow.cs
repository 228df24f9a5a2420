/*
 * A simpler popup frame whose height stretches the background and places the OK and cancel buttons
 * on its bottom edge.
 */
using UnityEngine;

public class SetPopupWindow : MonoBehaviour {

	[SerializeField] private GameObject anchor;

	[SerializeField] private GameObject bg;
	[SerializeField] private GameObject button_ok;
	[SerializeField] private GameObject button_cancel;
	
	public float height {
		get {return bg.transform.localScale.y;}
		// With height 300, both buttons go to y -150.
		set {
			bg.transform.localScale = new Vector3(bg.transform.localScale.x, value, bg.transform.localScale.z);
			button_ok.transform.localPosition                = new Vector3(button_ok.transform.localPosition.x,     -value/2, button_ok.transform.localPosition.z);
			button_cancel.transform.localPosition            = new Vector3(button_cancel.transform.localPosition.x, -value/2, button_cancel.transform.localPosition.z);
		}
	}
	public float height_win {
		get {return height + button_ok.transform.FindChild("bg").localScale.y;}
		// Subtracts the OK button's "bg" child height. Example: 400 with a child scale of 60 gives
		// height 340 and buttons at -170.
		set {
			height = value - button_ok.transform.FindChild("bg").localScale.y;
		}
	}
}
