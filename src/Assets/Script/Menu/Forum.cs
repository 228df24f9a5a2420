/*
 * Forum screen that instantiates the forum web prefab under MenuManager.root after fading in. Both
 * exits destroy it and fade out, and the menu exit also opens the other-menu popup before
 * returning to the title.
 */
using UnityEngine;


public class Forum : MenuContents
{
	[SerializeField]
	private GameObject pfOtherMenu;
	[SerializeField]
	private GameObject pfWebForum;
	private GameObject web;

	private void OnEnable()
	{
		DralaVanFade.StartFadeIn( OpenWebView, 0.25f );
	}

	private void OpenWebView()
	{
		web			= JalveTo.InstantiatePrefab( pfWebForum, MenuManager.root, null );
	}

	private void ButtonBack()
	{
		Destroy( web );

		DralaVanFade.StartFadeOut( BackToTitle ,0.25f );
	}
	
	private void ButtonMenu()
	{
		Destroy( web );
		DralaVanFade.StartFadeOut( OpenOtherMenu, 0.25f );
	}

	private void OpenOtherMenu()
	{
		PopupManager.OpenPopup( Popup.Kind.Close, pfOtherMenu, null, null );
		BackToTitle();
	}
}
