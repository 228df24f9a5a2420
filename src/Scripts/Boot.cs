/*
 * Start initializes notifications, status, globals and the external SDKs and registers empty
 * connect handlers. InitCoroutine then loads user data, writes the stored settings back, and
 * switches to the start screen.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class Boot : MonoBehaviour {

	private void Start () {
		LocalNotificationManager.GetInstance ().Init ();
        Status.instance.ReserveNotify();
		Global.Init();

		FB.Init(this.OnInitComplete, this.OnHideUnity);
		PartytrackBypass.start();

		TapjoyUnity.Tapjoy.OnConnectSuccess += OnConnectSuccess;
		TapjoyUnity.Tapjoy.OnConnectFailure += OnConnectFailure;

		StartCoroutine(InitCoroutine());
	}
	
	private static void OnConnectSuccess()
	{
	}
	private static void OnConnectFailure()
	{
	}

	private void OnInitComplete()
	{
	}


	private void OnHideUnity(bool isGameShown)
	{
	}

    private IEnumerator InitCoroutine()
    {
        GameObject slobj = new GameObject("SleepTimeoutWatcher");
        slobj.AddComponent<SleepTimeoutWatcher>();
        // Kept with DontDestroyOnLoad so the watcher survives the LoadLevel at the end.
        DontDestroyOnLoad(slobj);

        // The volumes and slide speed are read only after user data has loaded.
        yield return Status.instance.LoadUserData();
		float volBgm = Sound.GetVolume(Sound.Category.BGM);
		float volSe = Sound.GetVolume(Sound.Category.SE);
		Sound.SetVolume(Sound.Category.BGM, volBgm);
		Sound.SetVolume(Sound.Category.SE, volSe);
		// PlayerPrefs.GetInt returns 0 for a missing key, so an unset preference becomes the enum
		// value 0.
		Global.panelSlideSpeed = (Global.PanelSlideSpeed)PlayerPrefs.GetInt(Global.PlayerPrefsKey.slideSpeed);

        Application.LoadLevel(Scene.StartScreen);
    }
}
