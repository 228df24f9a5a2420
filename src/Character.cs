/*
 * Switches a character between two looping animations, Stay and Fever, each on its own GameObject.
 * It pauses or resumes both at once through PauseableAnimation wrappers.
 */
using UnityEngine;

public class Character : MonoBehaviour {
	public Animation objStay;
	public Animation objFever;

	public enum AnimationType{
		None,
		Stay,
		Fever,
	}

	/// <summary>
	/// Created in Start. AnimationPause and AnimationRestart dereference these, so calling either
	/// before Start has run throws.
	/// </summary>
	DralaVanPaz.PauseableAnimation pauseableStay;
    DralaVanPaz.PauseableAnimation pauseableFever;

	void Start(){
        pauseableStay = new DralaVanPaz.PauseableAnimation(this.objStay);
        pauseableFever = new DralaVanPaz.PauseableAnimation(this.objFever);
	}

    public void AnimationPause()
    {
        this.pauseableStay.OnPauseIn();
        this.pauseableFever.OnPauseIn();
    }

    public void AnimationRestart()
    {
        this.pauseableFever.OnPauseOut();
        this.pauseableStay.OnPauseOut();
    }

	public void ChangeType(AnimationType type){
		// Stay and Fever each stop and hide the other object, then show and loop their own. None
		// changes no visibility; it only sets both to Once, so the playing clip stops after its
		// current pass.
		switch (type) {
		case AnimationType.Stay:
			objFever.Stop ();
			objFever.gameObject.SetActive (false);
			objStay.gameObject.SetActive (true);
			objStay.wrapMode = WrapMode.Loop;
			objStay.Play ();
			break;
		case AnimationType.Fever:
			objStay.Stop ();
			objStay.gameObject.SetActive (false);
			objFever.gameObject.SetActive (true);
			objFever.wrapMode = WrapMode.Loop;
			objFever.Play ();
			break;
		case AnimationType.None: //FEVEREND&&FEVERSTART
			objStay.wrapMode = WrapMode.Once;
			objFever.wrapMode = WrapMode.Once;
			break;
		default:
			Debug.LogError ("chara_change_failed!!!");
			break;
		}
	}
}
