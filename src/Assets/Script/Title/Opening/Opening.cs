/*
 * Plays the title opening sequence and then moves on to stage select, either when the sequence
 * ends or when the player confirms a skip. Start fades in, enables the opening prefab once the
 * fade completes, and starts WaitEndCoroutine by name so DialogAction can stop it by name. The
 * coroutine follows the animation by polling last_cut and prelast_cut, then fades out. It then
 * records, in PlayerPrefs and alreadyPlayed, that the opening was seen.
 */
using UnityEngine;
using System.Collections;

public class Opening : MonoBehaviour 
{
	[SerializeField]
	private GameObject openingPrefab = null;
	[SerializeField]
	private GameObject last_cut = null;
	[SerializeField]
	private GameObject prelast_cut = null;
	[SerializeField]
	private GameObject backGroudBlack = null;
	[SerializeField]
	private GameObject backGroudLast = null;
	[SerializeField]
	private GameObject skipButton = null;
	[SerializeField]
	private OpeningSkip skipDialog = null;
	/// <summary>
	/// Static, so it survives scene loads. Set by EndOpening and toggled by the dialog's option
	/// button.
	/// </summary>
	public static bool alreadyPlayed = false;

	void Start()
	{
		backGroudLast.SetActive(false);
		backGroudBlack.SetActive(true);
		openingPrefab.SetActive(false);
		LoadingManager.StartFadeIn(PlayOpening);
		SoundManager.PlayBGM(SoundManager.eBgmResource.Title);
		StartCoroutine("WaitEndCoroutine");
	}

	private void PlayOpening()
	{
		openingPrefab.SetActive(true);
	}

	/// <summary>
	/// The skip button appears after 2 seconds. The coroutine then waits for last_cut to become
	/// active, switches to the last background, waits for prelast_cut to go inactive, and holds 5
	/// seconds before fading.
	/// </summary>
	private IEnumerator WaitEndCoroutine()
	{
		yield return new WaitForSeconds(2.0f);
		skipButton.SetActive( true );

		while(!last_cut.activeInHierarchy)
		{
			yield return 0;
		}
		backGroudBlack.SetActive( false );
		backGroudLast.SetActive( true );

		while(prelast_cut.activeInHierarchy)
		{
			yield return 0;
		}

		yield return new WaitForSeconds(5.0f);
		skipButton.SetActive( false );
		DralaVanFade.StartFadeOut(null, 0.25f);
		yield return StartCoroutine( DralaVanFade.WaitFadeCoroutine() );
		EndOpening();
	}

	/// <summary>
	/// Only a full playthrough marks the opening as seen here; a skip through DialogAction goes
	/// straight to Next.
	/// </summary>
	private void EndOpening()
	{
		// オープニング終わり
		PlayerPrefs.SetInt(Global.PlayerPrefsKey.openingSkip, 1);
		alreadyPlayed = true;
		Next ();
	}

	private void Next()
	{
		// 終了後、指定のシーンへ移行
		SoundManager.StopBGM(DralaVanFade.GetFadeSpeed());
		
		// The BGM is unloaded and the scene changed only once the fade-out finishes.
		DralaVanFade.StartFadeOut(delegate {
			SoundManager.UnLoadBGM(SoundManager.eBgmResource.Title);
			// Load Scene is Log In
			LoadingManager.LoadLevel( LoadingManager.eLevelKind.StageSelect );
		}, 0.25f);
	}

	// ダイアログでスキップを行った際の処理
	private void DialogAction(int id)
	{
		// id comes from OpeningSkip: 0 means no, 1 means yes, 2 means option. Option flips the
		// seen flag: a stored 1 becomes 0 and any other value becomes 1, with alreadyPlayed kept
		// in step.
		switch (id) {
		// NO
		case 0:
			skipDialog.Close();
			break;
		// YES
		case 1:
			StopCoroutine("WaitEndCoroutine");
			Next ();
			break;
		case 2: //オプション
		{
			if( PlayerPrefs.GetInt(Global.PlayerPrefsKey.openingSkip) == 1)
			{
				PlayerPrefs.SetInt(Global.PlayerPrefsKey.openingSkip, 0);
				alreadyPlayed = false;
			}else{
				PlayerPrefs.SetInt(Global.PlayerPrefsKey.openingSkip, 1);
				alreadyPlayed = true;
			}
		}
			break;
		}
	}
	
	private void ButtonSkip()
	{
		SoundManager.PlaySE(SoundManager.eSeResource.Decide);
		skipDialog.Open(DialogAction);
	}

}
