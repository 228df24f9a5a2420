/*
 * Credit screen that fades in with menu music and opens CreditDialog with the entry animations as
 * its callback. On any dialog button it closes the dialog, plays the exit animations, fades the
 * music and screen out and returns to the title.
 */
using UnityEngine;


public class Credit : MenuContents
{
	[SerializeField]
	private CreditDialog	creditDialog;
	[SerializeField]
	private BottomAnimals		bottomAnimals;

    private void OnEnable()
	{
		SoundManager.PlayBGM( SoundManager.eBgmResource.TitleMenu );
		DralaVanFade.StartFadeIn( () => creditDialog.Open(ButtonAction, InAnim) ,0.25f );
	}

	private void InAnim()
	{
		StatusBar.Access( bar => bar.PlayIn() );
		bottomAnimals.PlayIn();
	}

	private void ButtonAction( int param )
	{
		creditDialog.Close( ( ) => 
		{
			OutAnim();
			SoundManager.StopBGM( DralaVanFade.GetFadeSpeed() );
			DralaVanFade.StartFadeOut ( BackToTitle ,0.25f );
		} );
	}

	private void OutAnim()
	{
		StatusBar.Access( bar => bar.PlayOut() );
		bottomAnimals.PlayOut();
	}
}
