/*
 * Marker component with empty Start and Update and no state of its own.
 */
using UnityEngine;

public class StoryArchivePanel : MonoBehaviour {
	void Start () {
	
	}
	
	void Update () {
	
	}
}
