/*
 * Shows or hides one heart icon by comparing its index with the player's current life, and plays
 * or queries two particle effects for gains and losses.
 */
using UnityEngine;

public class HeartHeal : MonoBehaviour {

	public ParticleSystem particlePlus;
	public ParticleSystem particleMinus;
	
	public int num;
	private bool onceOff = false;

	private UISprite sprite;
	/// <summary>
	/// Visible means alpha exactly 1; setting true writes 1 and false writes 0, so partial alphas
	/// read as hidden.
	/// </summary>
	public bool spriteEnable {
		get {return sprite.alpha == 1f;}
		set {sprite.alpha = value ? 1:0;}
	}

	public void PlayPlusEffect() {
		particlePlus.Play();
	}

	public void PlayMinusEffect() {
		particleMinus.Play();
	}

	public bool IsPlayPlusEffect() {
		return particlePlus.isPlaying;
	}

	public bool IsPlayMinusEffect() {
		return particleMinus.isPlaying;
	}

	void OnDisable() {
		onceOff = true;
	}

	/// <summary>
	/// Refreshed on every enable: with life 3, hearts with num 1 to 3 show and num 4 hides. Reading
	/// Status.instance here creates the Status object if none exists yet.
	/// </summary>
	void OnEnable() {
		sprite = GetComponent<UISprite>();
		spriteEnable = (num <= Status.instance.life);
		if (onceOff) {
			onceOff = false;
		}
	}
}
