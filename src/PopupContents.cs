/*
 * Data holder for popup content; its height sizes the Popup.
 */
using UnityEngine;

public class PopupContents : MonoBehaviour {
	[HideInInspector]
	public Popup pp;
	public float height;
}
