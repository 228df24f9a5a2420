/*
 * A skip-confirmation dialog for the opening. It reports the pressed button to the callback given
 * to Open, as 0 for no, 1 for yes and 2 for the option toggle. It also keeps the option button's
 * look in step with the stored seen flag.
 */
using UnityEngine;
using System.Collections;

public class OpeningSkip : MonoBehaviour 
{
	[SerializeField]
	private Opening target;
	[SerializeField]
	private Animation anim;

	[SerializeField]
	private GameObject onButton;
	[SerializeField]
	private GameObject offButton;

	System.Action<int> callbackButton;

	private void Awake ()
	{
		onButton.SetActive( true );
		offButton.SetActive( false );
		// Each time the dialog wakes, the stored flag is reset to 0, matching the on button shown
		// above.
		PlayerPrefs.SetInt( Global.PlayerPrefsKey.openingSkip , 0 );
	}

	//スキップ確認ダイアログを開く
	public void Open(System.Action<int> callback)
	{
		// The callback must be set before any button is pressed, because the handlers call it
		// without a null check.
		gameObject.SetActive(true);
		callbackButton = callback;
	}

	//スキップ確認ダイアログを閉じる
	public void Close()
	{
		anim.Play( "Popup_Out" );
		StartCoroutine( "CloseCoroutine" );
	}

	//ダイアログを閉じるコルーチン
	private IEnumerator CloseCoroutine()
	{
		// Hides the dialog only after Popup_Out stops playing.
		while(anim.isPlaying)
		{
			yield return null;
		}
		gameObject.SetActive(false);
	}
	
	//ダイアログのいいえボタン
	private void ButtonNo()
	{
		SoundManager.PlaySE(SoundManager.eSeResource.Cancel);
		callbackButton(0);
	}
	
	//ダイアログのはいボタン
	private void ButtonYes()
	{
		SoundManager.PlaySE(SoundManager.eSeResource.Decide);
		callbackButton(1);
	}

	// オプションボタンを押した時
	private void ButtonOption()
	{
		SoundManager.PlaySE(SoundManager.eSeResource.Decide);
		callbackButton(2);
		// Runs after the callback, so it reads the flag the callback has just flipped.
		UpdateOptionButton();
	}

	// オプションボタンの見た目更新
	private void UpdateOptionButton()
	{
		if (PlayerPrefs.GetInt(Global.PlayerPrefsKey.openingSkip) == 1) {
			onButton.SetActive( false );
			offButton.SetActive( true );
		} else {
			onButton.SetActive( true );
			offButton.SetActive( false );
		}
	}
}
