/*
 * Keeps the screen awake while this component is enabled and the app is running, and returns to
 * the system setting on pause or disable.
 */
using UnityEngine;

public class SleepTimeoutWatcher : MonoBehaviour {

	void OnApplicationPause(bool pauseStatus) {
		if (pauseStatus) {
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
		} else {
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
		}
	}

	void OnEnable() {
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}

	void OnDisable() {
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
	}
}
