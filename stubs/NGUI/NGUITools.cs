// Stand-in for NGUI's UICamera and NGUITools: the members the game calls. Nothing is drawn or heard.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public bool useTouch = true;
	public bool useMouse = true;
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
