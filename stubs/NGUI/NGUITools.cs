// Stand-in for NGUI's UICamera and NGUITools: the members the game calls. Nothing is drawn or heard. The first active UICamera
// (while useTouch) sends the finger's OnPress (true on touching, false on lifting) and OnClick to the collider under it, as NGUI does.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public bool useTouch = true;

	static GameObject s_Pressed;

	void Update() {
		if (!useTouch || Input.touchCount == 0 || FindObjectOfType<UICamera>() != this) {
			return;
		}
		Touch touch = Input.GetTouch(0);
		if (touch.phase == TouchPhase.Began) {
			s_Pressed = Hit(touch.position);
			Notify(s_Pressed, "OnPress", true);
		} else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) {
			GameObject pressed = s_Pressed;
			s_Pressed = null;
			Notify(pressed, "OnPress", false);
			if (pressed != null && Hit(touch.position) == pressed) {
				Notify(pressed, "OnClick", null);
			}
		}
	}

	GameObject Hit(Vector2 position) {
		Camera cam = GetComponent<Camera>() ?? Camera.main;
		RaycastHit hit;
		return cam != null && Physics.Raycast(cam.ScreenPointToRay(position), out hit) ? hit.collider.gameObject : null;
	}

	static void Notify(GameObject go, string funcName, object arg) {
		if (go != null) {
			go.SendMessage(funcName, arg, SendMessageOptions.DontRequireReceiver);
		}
	}
}

public static class NGUITools
{
	static float s_Volume = -1f;

	/// <summary>Kept in PlayerPrefs under "Sound", as NGUI does.</summary>
	public static float soundVolume {
		get {
			if (s_Volume < 0f) {
				s_Volume = PlayerPrefs.GetFloat("Sound", 1f);
			}
			return s_Volume;
		}
		set {
			if (s_Volume != value) {
				s_Volume = value;
				PlayerPrefs.SetFloat("Sound", value);
			}
		}
	}

	public static AudioSource PlaySound(AudioClip clip) { return clip == null ? null : PlaySound(clip, 1f); }
	public static AudioSource PlaySound(AudioClip clip, float volume) {
		if (clip == null || soundVolume * volume <= 0f) {
			return null;
		}
		Debug.Log("[Sound] " + clip.name);
		return null;
	}
}
