/*
 * Points this object's UIAnchor at the Camera child of the object named "UI Root (2D)", doing
 * nothing if any step of that lookup finds nothing.
 */
using UnityEngine;

public class SetAnchorCamera : MonoBehaviour {

	void Awake() {

		UIAnchor anchor = gameObject.GetComponent<UIAnchor>();
		if ( anchor == null ) return;

		GameObject UIRoot = GameObject.Find( "UI Root (2D)" );
		if ( UIRoot == null ) return;

		Transform UICameraObj = UIRoot.transform.FindChild( "Camera" );
		if ( UICameraObj == null ) return;

		Camera UICamera = UICameraObj.gameObject.GetComponent<Camera>();
		if ( UICamera == null ) return;

		anchor.uiCamera = UICamera;
	}
}
