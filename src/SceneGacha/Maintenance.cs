/*
 * Maintenance screen. Start loads the decide sound and title music, calls RequestUnload on each
 * handle, then plays the music and fades in. The static text property can be set from anywhere,
 * and Update copies it into the label on the following frame. Retry fades out and loads the Title
 * scene.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class Maintenance : MonoBehaviour
{
	[SerializeField]
	private UILabel infoDayLabel;
	
	/// <summary>
	/// Static flag so the label is written only after text actually changes.
	/// </summary>
	private static bool isTextChange = false;
	private static string _text;
	public static string text{
		get{return _text;}
		set{
			isTextChange = true;
			_text = value;
		}
	}
	private bool isRetry;
	
	void Start()
	{
		isRetry = false;
		StartCoroutine(InitCoroutine());
	}
	
	IEnumerator InitCoroutine()
	{
		var soundList = new List<SoundManager.ISoundHandle>();
		soundList.Add(SoundManager.RequestLoadSE(SoundManager.eSeResource.Decide));
		soundList.Add(SoundManager.RequestLoadBGM(SoundManager.eBgmResource.TitleMenu));
		yield return SoundManager.ApplyRequest();

		foreach(var sound in soundList) {
			sound.RequestUnload();
		}
		
		Open();
	}

	void Open()
	{
		SoundManager.PlayBGM(SoundManager.eBgmResource.TitleMenu);
		LoadingManager.StartFadeIn();
	}
	
	void OnClickRetry()
	{
		// Ignores further presses so only one fade and scene load starts.
		if (isRetry) {
			return;
		}
		isRetry = true;

		SoundManager.PlaySE(SoundManager.eSeResource.Decide);

		SoundManager.StopBGM(DralaVanFade.GetFadeSpeed());
		
		DralaVanFade.StartFadeOut(() => {
			LoadingManager.LoadLevel(SceneKind.Title);
		});
	}
	void Update()
	{
		if(isTextChange){
			isTextChange = false;
			infoDayLabel.text = text;
		}
	}
}
