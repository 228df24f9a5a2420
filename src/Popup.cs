/*
 * A modal dialog whose kind picks which buttons are active and whose height stretches the
 * background and moves the bars and buttons to its edges. Button handlers play a sound, run the OK
 * or cancel callback and usually close the popup. Closing plays an out animation, disables
 * colliders, waits for the clip, runs an optional callback and destroys the object. A static count
 * tracks how many popups are alive.
 */
using UnityEngine;
using System.Collections;

public class Popup : MonoBehaviour {
	public enum Kind {
		First,
		Dialog,
		Game,
		Close,
		Simple,
	}

	[SerializeField] private GameObject bg;
	[SerializeField] private GameObject bgTop;
	[SerializeField] private GameObject bgBottom;
	[SerializeField] private GameObject button_ok;
	[SerializeField] private GameObject button_cancel;
	[SerializeField] private GameObject button_play;
	[SerializeField] private GameObject button_close;
	[SerializeField] private GameObject button_ok_wide;
	[SerializeField] private GameObject button_regist;
	[SerializeField] private GameObject button_reset;
	public Transform anchor;
	public Animation anim;

	private Kind _kind;
	public Kind kind {
		get {return _kind;}
		// Each kind activates a different button set. First and the final branch (Simple, and any
		// other value) also reset the background width to 480 and the bars to 500; Dialog, Game
		// and Close leave widths unchanged. Null button references are skipped.
		set {
			_kind = value;

			bool kindNormal = false;
			if(kind == Kind.First) 
			{			
				if (button_ok != null) button_ok.SetActive(false);
				if (button_cancel != null) button_cancel.SetActive(false);
				if (button_play != null) button_play.SetActive(false);
				if (button_close != null) button_close.SetActive(false);
				if(button_ok_wide != null) button_ok_wide.SetActive(false);
				if(button_regist != null) button_regist.SetActive(true);
				if(button_reset != null) button_reset.SetActive(true);
					kindNormal = true;
			}
			else if(kind == Kind.Dialog) 
			{
				if (button_ok != null) button_ok.SetActive(false);
				if (button_cancel != null) button_cancel.SetActive(false);
				if (button_play != null) button_play.SetActive(false);
				if (button_close != null) button_close.SetActive(false);
				if(button_ok_wide != null) button_ok_wide.SetActive(true);
				if(button_regist != null) button_regist.SetActive(false);
				if(button_reset != null) button_reset.SetActive(false);
			}
			else if(kind == Kind.Game) 
			{
				if (button_ok != null) button_ok.SetActive(false);
				if (button_cancel != null) button_cancel.SetActive(true);
				if (button_play != null) button_play.SetActive(true);
				if (button_close != null) button_close.SetActive(false);
				if(button_ok_wide != null) button_ok_wide.SetActive(false);
				if(button_regist != null) button_regist.SetActive(false);
				if(button_reset != null) button_reset.SetActive(false);
			}
			else if(kind == Kind.Close) 
			{
				if (button_ok != null) button_ok.SetActive(false);
				if (button_cancel != null) button_cancel.SetActive(false);
				if (button_play != null) button_play.SetActive(false);
				if (button_close != null) button_close.SetActive(true);
				if(button_ok_wide != null) button_ok_wide.SetActive(false);
				if(button_regist != null) button_regist.SetActive(false);
				if(button_reset != null) button_reset.SetActive(false);
			}
			else 
			{
				if (button_ok != null) button_ok.SetActive(true);
				if (button_cancel != null) button_cancel.SetActive(true);
				if (button_play != null) button_play.SetActive(false);
				if (button_close != null) button_close.SetActive(false);
				if(button_ok_wide != null) button_ok_wide.SetActive(false);
				if(button_regist != null) button_regist.SetActive(false);
				if(button_reset != null) button_reset.SetActive(false);
				kindNormal = true;
			}

			if(kindNormal) 
			{
				bg.transform.localScale = new Vector3(480,bg.transform.localScale.y,bg.transform.localScale.z);
				bgBottom.transform.localScale = new Vector3(500,bgBottom.transform.localScale.y,bgBottom.transform.localScale.z);
				bgTop.transform.localScale = new Vector3(500,bgTop.transform.localScale.y,bgTop.transform.localScale.z);
			}
		}
	}
	
	public float height {
		get {return bg.transform.localScale.y;}
		// Positions derive from the new height. With 300: top bar at 130, bottom bar at -130, OK,
		// cancel, register and reset at -90, play and wide OK at -280, close at 233.
		set {
			bg.transform.localScale = new Vector3(bg.transform.localScale.x, value, bg.transform.localScale.z);
			bgTop.transform.localPosition    = new Vector3(bgTop.transform.localPosition.x   , value/2-20, bgTop.transform.localPosition.z);
			bgBottom.transform.localPosition = new Vector3(bgBottom.transform.localPosition.x, -value/2+20, bgBottom.transform.localPosition.z);
			if (button_ok != null) button_ok.transform.localPosition             = new Vector3(button_ok.transform.localPosition.x,     -value/2+60 , button_ok.transform.localPosition.z);
			if (button_cancel != null) button_cancel.transform.localPosition     = new Vector3(button_cancel.transform.localPosition.x, -value/2+60, button_cancel.transform.localPosition.z);
			if(button_regist != null) button_regist.transform.localPosition     = new Vector3(button_regist.transform.localPosition.x, -value/2+60, button_regist.transform.localPosition.z);
			if(button_reset != null) button_reset.transform.localPosition     = new Vector3(button_reset.transform.localPosition.x, -value/2+60, button_reset.transform.localPosition.z);
			if (button_play != null) button_play.transform.localPosition         = new Vector3(button_play.transform.localPosition.x,   -value/2-130, button_play.transform.localPosition.z);
			if (button_close != null) button_close.transform.localPosition = new Vector3(button_close.transform.localPosition.x, value/2 + 83, button_close.transform.localPosition.z);
			if(button_ok_wide != null) button_ok_wide.transform.localPosition = new Vector3(button_ok_wide.transform.localPosition.x, -value/2-130, button_ok_wide.transform.localPosition.z);
		}
	}

	public float height_win {
		// Requires button_ok and its child named "bg"; the popup height plus that child's y scale
		// gives the total height.
		get {return height + button_ok.transform.FindChild("bg").localScale.y;}
		set {
			height = value - button_ok.transform.FindChild("bg").localScale.y;
		}
	}

	public GameObject subScreen {get; set;}
	public System.Action callbackOK = null;
	public System.Action callbackCancel = null;

	/// <summary>
	/// When true, OK runs its callback but keeps the popup open.
	/// </summary>
	public bool loop;
	/// <summary>
	/// Incremented in Awake and decremented in OnDestroy, so it counts live popups. PopupManager
	/// uses it for the depth of new popups.
	/// </summary>
	public static int count = 0;

	void Awake() {
		count++;
	}

	void OnDestroy() {
		count--;
	}

	private void ButtonOk() {
		SoundManager.PlaySE(SoundManager.eSeResource.Decide);
		if (callbackOK != null)
			callbackOK(); 
		if (!loop)
			ClosePopup();
	}

	private void ButtonCancel() {
		SoundManager.PlaySE(SoundManager.eSeResource.Cancel);
		if (callbackCancel != null)
			callbackCancel();

		ClosePopup();
	}

	/// <summary>
	/// Runs the cancel callback but does not close the popup.
	/// </summary>
	private void ButtonReset() {
		SoundManager.PlaySE(SoundManager.eSeResource.Cancel);
		if (callbackCancel != null)
			callbackCancel();
		
	}

	void ButtonClose() {
		SoundManager.PlaySE(SoundManager.eSeResource.Back);
		if (callbackCancel != null)
			callbackCancel();
		ClosePopup();
	}

	public YieldInstruction ClosePopup() {
		return ClosePopup(null);
	}

	public YieldInstruction ClosePopup(System.Action endCallback) {
		return StartCoroutine(ClosePopupCoroutine(endCallback));
	} 

	private IEnumerator ClosePopupCoroutine(System.Action endCallback) {
		anim.Play("Popup_Out");
		// Colliders are disabled so that further presses during the out animation cannot run
		// callbacks again.
		foreach(BoxCollider collider in anim.gameObject.GetComponentsInChildren<BoxCollider>()) {
			collider.enabled = false;
		}

		while(anim.isPlaying) {
			yield return null;
		}

		if (endCallback != null) {
			endCallback();
		}
		// The end callback runs before destruction, while the popup still exists.
		ClosePopupImmediate();
	}

	/// <summary>
	/// Destroys at once, with no out animation and no callbacks.
	/// </summary>
	public void ClosePopupImmediate() {
		Destroy(gameObject);
	}

	void Start() {
		anim.Play("Popup_In");
	}
}
