/*
 * Plays or stops the named in and out clips on one Animation component, stopping any current clip
 * before each plays.
 */
using UnityEngine;

public class BottomAnimals : MonoBehaviour {
	[SerializeField] private Animation animalAnim;

	public void PlayIn() {
		animalAnim.Stop();
		animalAnim.Play("BottomAnimalsIn");
	}
	
	public void PlayOut() {
		animalAnim.Stop();
		animalAnim.Play("BottomAnimalsOut");
		}

	public void StopAnim() {
		animalAnim.Stop();
	}
}
