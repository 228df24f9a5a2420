/*
 * Dialog that opens a web view of the credit page inside backBoard once its open animation ends,
 * and closes that web view before reporting button 0 to the receiver passed to Open.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class CreditDialog : DialogBase 
{
	private const string URL = "https://credit.example/contract/credit";

	[SerializeField]
	private GameObject	prefabWebCredit;
	private GameObject	web;
	[SerializeField]
	private Transform	backBoard;

	public override YieldInstruction Open ( Action<int> buttonReceiver, Action callback = null )
	{
		base.Open( buttonReceiver, callback );
		return StartCoroutine( "WaitAnimation" );
	}

	private System.Collections.IEnumerator WaitAnimation()
	{
		// Polls once per frame, so the web view opens in the first frame after anim stops playing.
		while( anim.isPlaying )
		{
			yield return null;
		}

		WebView.Open( URL, backBoard );
	}

	private void ButtonBack()
	{
		SoundManager.PlaySE( SoundManager.eSeResource.Back );

		WebView.Close();
		m_ButtonAction( 0 );
	}

	public override YieldInstruction Close( Action callback = null)
	{
	    return base.Close( callback );
	}
}
