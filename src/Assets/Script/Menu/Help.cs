/*
 * Help screen that fades in with menu music and shows a HowToPlay instance, whose close action
 * plays the back sound and leads to CloseHelp. CloseHelp destroys that instance, plays the exit
 * animations and fades the screen and music out before BackToTitle. The web-prefab members follow
 * the same destroy-then-fade pattern.
 */
using UnityEngine;


public class Help : MenuContents
{
	[SerializeField]
	private GameObject		otherMenuPrefab;
	[SerializeField]
	private GameObject		webHelpPrefab;
	[SerializeField]
	private HowToPlay		howToPlayPrefab;
	[SerializeField]
	private Animation		bottomAnimalsAnime;

	private GameObject		web;
	private HowToPlay		howToPlay;

	private void OnEnable()
	{
		SoundManager.PlayBGM( SoundManager.eBgmResource.TitleMenu );
		DralaVanFade.StartFadeIn( OpenHowToPlay ,0.25f );
	}
	
	private void OpenHowToPlay()
	{
		howToPlay = Instantiate( howToPlayPrefab, Vector3.zero, Quaternion.identity ) as HowToPlay;
		// Parented beside this object, under its parent, with the scale reset to one after
		// reparenting.
		howToPlay.transform.parent = this.transform.parent;
		howToPlay.transform.localScale = Vector3.one;
		howToPlay.Init( null, null,
        () =>
        {
            SoundManager.PlaySE( SoundManager.eSeResource.Back );

            // CloseHelp is passed as the close callback, so the instance is destroyed only after
            // its close finishes.
            howToPlay.Close( CloseHelp );
        });

		howToPlay.Open( () => 
			{
				StatusBar.Access( bar => bar.PlayIn() );
				bottomAnimalsAnime.Play( "BottomAnimalsIn" );
			});
	}

	private void OpenWebView()
	{
		web			= JalveTo.InstantiatePrefab( webHelpPrefab, MenuManager.root, null );
	}

	private void CloseHelp()
	{
		Destroy(howToPlay.gameObject);
		StatusBar.Access( bar => bar.PlayOut() );
		bottomAnimalsAnime.Play( "BottomAnimalsOut" );
		DralaVanFade.StartFadeOut ( BackToTitle ,0.25f );
		SoundManager.StopBGM (DralaVanFade.GetFadeSpeed());
	}

	private void ButtonBack()
	{
		Destroy( web );

		DralaVanFade.StartFadeOut ( BackToTitle ,0.25f );
		SoundManager.StopBGM (DralaVanFade.GetFadeSpeed());
	}
	
	private void ButtonMenu()
	{
		Destroy( web );
		DralaVanFade.StartFadeOut( OpenOtherMenu, 0.25f );
	}

	private void OpenOtherMenu()
	{
		PopupManager.OpenPopup( Popup.Kind.Close, otherMenuPrefab, null, null );
		BackToTitle();
	}
}
