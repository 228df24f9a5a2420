/*
 * Singleton component that keeps itself across scene loads.
 */
using UnityEngine;

public class DontDestroyObject : Beldarel.SingletonMonoBehaviour<DontDestroyObject> {
	new void Awake() {
		base.Awake();
		DontDestroyOnLoad ( this );
	}
}
