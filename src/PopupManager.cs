/*
 * A single scene instance opens popups from a dialog prefab, placing the given content under the
 * popup's anchor and wiring up the callbacks and height.
 */
using UnityEngine;

public class PopupManager : MonoBehaviour {
	[SerializeField]
	private GameObject prefabDialog;
	private static PopupManager instance;

	void Awake() {
		// The first instance is kept; any later one destroys its own GameObject.
		if (instance == null) {
			instance = this;
		} else {
			Destroy(gameObject);
		}
	}

	public static Popup OpenPopup(Popup.Kind	kind, GameObject subScreen, System.Action okCallback = null, System.Action cancelCallback = null) {

		// Null is returned if the content lacks PopupContents, and also if either instantiated
		// object lacks its component. Anything already created is destroyed first.
		if (subScreen == null) {
			return null;
		}
		PopupContents content = subScreen.GetComponent<PopupContents>();
		if (content == null) {
			return null;
		}

		GameObject popupObj = JalveTo.InstantiatePrefab(instance.prefabDialog, MenuManager.root);
		// Each live popup moves the new one a further 10 units along -z. With two live popups, z
		// is -20.
		popupObj.transform.localPosition = new Vector3(0f, 0f, -10 * Popup.count);
		Popup popup = popupObj.GetComponent<Popup>();
		if (popup == null) {
			Destroy(popupObj);
			return null;
		}
		GameObject contentObj = JalveTo.InstantiatePrefab(subScreen, popup.anchor);
		PopupContents contentSubScreen = contentObj.GetComponent<PopupContents>();
		if (contentSubScreen == null) {
			Destroy(popupObj);
			Destroy(contentObj);
			return null;
		}

		// Kind is set before height: kind resets widths, and height then moves the bars and
		// buttons.
		popup.kind = kind;
		popup.callbackOK =  okCallback;
		popup.callbackCancel = cancelCallback;
	
		// A z of -1 puts the content in front of the popup's own anchor.
		contentObj.transform.localPosition = new Vector3(0, 0, -1);
		contentObj.SetActive(true);
		popup.subScreen = contentObj;
		popup.height    = contentSubScreen.height;
		contentSubScreen.pp = popup;
		
		return popup;
	}

	/// <summary>
	/// Immediate closing skips every out animation and all callbacks.
	/// </summary>
	public static void CloseAllPopup() {
		Popup[] popups = MenuManager.root.GetComponentsInChildren<Popup>();
		for (int i = 0; i < popups.Length; i++) {
			popups[i].ClosePopupImmediate();
		}
	}
}
