/*
 * Runs the start screen's startup sequence, then waits for the player to press start.
 * InitCoroutine works in a fixed order: a minimum asset download if needed, loading a few sound
 * effects, policy agreement and registration for new users, app login, a master data update when
 * the server version is newer, and finally swapping the loading objects for the start objects. A
 * failed login opens the error dialog and stops the sequence there. Button handlers then choose
 * the next scene, link a Facebook account, or reset the master version and run the sequence again.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// スタート画面コントローラ
/// </summary>
public class StartScreen : MonoBehaviour
{
	/// <summary>
	/// 画面状態
	/// </summary>
	private enum eScreenState
	{
		Init,	// 初期化
		Start,	// スタート
	}

	//=========================================================================
	[SerializeField]
	private FirstDownload m_MinimumDownload;

	/// <summary>
	/// アプリ起動時から使う可能性のあるSEリソースファイルのリスト
	/// </summary>
	private SoundManager.eSeResource[] minimumSEs =
	{
		SoundManager.eSeResource.Decide,
		SoundManager.eSeResource.Cancel,
		SoundManager.eSeResource.Select,
		SoundManager.eSeResource.Back,
	};
	
	[SerializeField]
	private GameObject prefabUserRegist = null;
	[SerializeField]
	private DataUpdate dataUpdate = null;				// データ更新
	[SerializeField]
	private DialogBase userPolicyWindow = null;			// ユーザ登録/ポリシー同意確認画面
	/// <summary>
	/// Set by the policy dialog's next button, and ShowUserPolicyCoroutine polls it.
	/// </summary>
	private bool isEndUserPolicy = false;

	/// <summary>
	/// ゲーム終了までアンロードされない SE のリスト
	/// </summary>
	private SoundManager.eSeResource[] noUnloadSEs =
	{
		SoundManager.eSeResource.Decide,
		SoundManager.eSeResource.Cancel,
		SoundManager.eSeResource.Select,
		SoundManager.eSeResource.Back,
		SoundManager.eSeResource.Brilliant,
	};

	[SerializeField]
	private UISprite agreeCheckSprite;
	[SerializeField]
	private UIButton nextButton;
	[SerializeField]
	private UISprite[] nextButtonSprites;

	private readonly Color ENABLE_NEXT_BUTTON_COLOR = new Color(1.0f, 1.0f, 1.0f);
	private readonly Color DISABLE_NEXT_BUTTON_COLOR = new Color(0.5f, 0.5f, 0.5f);
	
	[SerializeField]
	private Login login = null;							// ログイン
	
	[SerializeField]
	private DialogBase errorMessageDialog;
	
	[SerializeField]
	private UILabel errorMessage;
	
	[SerializeField]
	private GameObject facebookLoginObj;				// FBログインボタン
	
	[SerializeField]
	private FacebookAccess facebookAccess;				// FB連携
	
	[SerializeField]
	private BoxCollider touchGuard;						// タッチガード
	
	[SerializeField]
	private GameObject initObj;							// 初期化関連の表示オブジェクト
	
	[SerializeField]
	private GameObject startObj;						// スタート関連の表示オブジェクト

	[SerializeField]
	private UICamera uiCamera;

	[SerializeField]
	private Transform userPolicyWebViewPos = null;

	[SerializeField]								
	private GameObject userPolicyObj;
	[SerializeField]
	private GameObject userPolicyBackButton;
	
	//=========================================================================
	void Start ()
	{
		StartCoroutine(InitCoroutine());
	}

	/// <summary>
	/// スタート画面初期化
	/// </summary>
	/// <returns>The coroutine.</returns>
	private IEnumerator InitCoroutine()
	{
		// The loading objects are shown before the fade, so the start buttons stay hidden for the
		// whole sequence.
		SetScreenState(eScreenState.Init);
		yield return LoadingManager.StartFadeIn();
		
		// 最低限必要なアセットの確認
		if(IsMinimumDownload())
		{
			// Each MinusCount here is matched by a PlusCount once the download screen closes.
			Connecting.MinusCount();
			m_MinimumDownload.gameObject.SetActive(true);
			m_MinimumDownload.StartDownload();
			
			// ダウンロード終了待ち
			while(m_MinimumDownload.goNextTask == false)
			{
				// Polls once per frame until the download component reports that it has finished.
				yield return false;
			}
			m_MinimumDownload.gameObject.SetActive(false);
			Connecting.PlusCount(0.50f);
		}
		
		// 最低限必要なSEをロードする
		List<SoundManager.ISoundHandle> minimumSeHandles = new List<SoundManager.ISoundHandle>();
		// The handles are kept so these sound effects can be unloaded after the fade out.
		Array.ForEach(minimumSEs, (SoundManager.eSeResource se) =>
		{
			minimumSeHandles.Add(SoundManager.RequestLoadSE(se));
		});
		yield return SoundManager.ApplyRequest();

		// ユーザ登録がまだならポリシー同意確認画面を表示して Web API でユーザ登録を行う
		if (IsNewUser())
		{
			// New users must get through the policy dialog before registration starts.
			yield return StartCoroutine(ShowUserPolicyCoroutine());

			GameObject obj = null;
			obj = JalveTo.InstantiatePrefab(prefabUserRegist, this.gameObject.transform);
			// Unity's overloaded equality makes a destroyed object compare equal to null, so this
			// waits until the returned registration object is destroyed.
			while (obj != null)
			{
				yield return false;
			}
		}

		// アプリログイン
		bool result = false;
		yield return login.Request(r => {result = r;});
		// On failure the coroutine ends here, with the init objects still shown and the error
		// dialog open.
		if(result == false)
		{
			errorMessage.text = login.errorMessage;
			errorMessageDialog.Open();
			yield break;
		}
		
		// 更新必要な場合はデータ更新を行う
		bool isUpdate = false;
		if(IsUpdate())
		{
			Connecting.MinusCount();
			// The update music is loaded and played before the download begins, then faded out and
			// unloaded once it ends.
			var bgm = SoundManager.RequestLoadBGM(SoundManager.eBgmResource.PlayTimeStop);
			yield return SoundManager.ApplyRequest();
			bgm.Play();
			
			dataUpdate.gameObject.SetActive(true);
			dataUpdate.Init();
			dataUpdate.StartDownload();
			
			// ダウンロード終了待ち
			while(dataUpdate.goNextTask == false)
			{
				yield return false;
			}
			dataUpdate.gameObject.SetActive(false);
			SoundManager.StopBGM(DralaVanFade.GetFadeSpeed());
			// Waits one fade duration so the music has faded out before its resource is released.
			yield return new WaitForSeconds(DralaVanFade.GetFadeSpeed());
			bgm.RequestUnload();
			Connecting.PlusCount(0.50f);
			
			// Tells SetupNoUnloadSECoroutine to unload every loaded sound effect first, since the
			// update may have replaced their data.
			isUpdate = true;
		}
		
		// フェードアウト
		yield return DralaVanFade.StartFadeOut(null, 0.25f);
		
		// 最低限のSEアンロード
		foreach (var handle in minimumSeHandles){
			// The four startup sound effects are also in noUnloadSEs, so they are requested again
			// right after these unload requests.
			handle.RequestUnload();
		}
		minimumSeHandles.Clear();
		
		// 途中でアンロードさせたくない SE をロードしておく
		yield return StartCoroutine(SetupNoUnloadSECoroutine(isUpdate));

		// 必要なオブジェクトの表示/非表示変更
		SetScreenState(eScreenState.Start);
		
		// FB連携チェック
		if(Status.instance.IsConnectFacebook())
		{
			// FBログインボタン非表示
			facebookLoginObj.SetActive(false);
		}
		
		// フェードイン
		yield return DralaVanFade.StartFadeIn(null, 0.25f);
	}

	/// <summary>
	/// 途中でアンロードさせたくない SE をロードしておく
	/// </summary>
	private IEnumerator SetupNoUnloadSECoroutine(bool isUpdate)
	{
		if(isUpdate)
		{
			// ダウンロードしていたら、全部アンロードしてから、下の処理で
			// 全部ロードする。
			foreach(SoundManager.eSeResource se in Enum.GetValues(typeof(SoundManager.eSeResource)))
			{
				if(SoundManager.IsLoadedSE(se))
				{
					SoundManager.UnLoadSE(se);
				}
			}
		}

		// The handles are discarded, so nothing here ever requests an unload of these sound
		// effects.
		Array.ForEach(noUnloadSEs, (SoundManager.eSeResource se) =>
		{
			SoundManager.RequestLoadSE(se);
		});
		yield return SoundManager.ApplyRequest();
	}

	/// <summary>
	/// ポリシー同意確認画面表示
	/// </summary>
	private IEnumerator ShowUserPolicyCoroutine()
	{
		// Next stays disabled until the agree toggle is checked in OnClickAgree.
		userPolicyWindow.gameObject.SetActive(true);
		nextButton.isEnabled = false;
		// Started without waiting, because this method waits on the next-button flag rather than
		// on the dialog's opening.
		StartCoroutine(OpenUserPolicyWindowCoroutine());
		while (!isEndUserPolicy)
		{
			yield return null;
		}
		yield return StartCoroutine(CloseUserPolicyWindowCoroutine());
		userPolicyWindow.gameObject.SetActive(false);
	}

	/// <summary>
	/// ポリシー同意確認画面表示アニメ
	/// </summary>
	private IEnumerator OpenUserPolicyWindowCoroutine()
	{
		// The window is reopened after each web view switch, so this result handler is registered
		// again on every open.
		yield return userPolicyWindow.Open(n =>
		{
			// 0: 戻る
			if (n == 0)
			{
				SoundManager.PlaySE(SoundManager.eSeResource.Back);
				
				StartCoroutine(CloseUserPolicyWebViewCoroutine());
			}
			
			// 1: ミニうの利用規約・プライバシーポリシー
			if (n == 1)
			{
				OnClickUserPolicyButton();
			}
			
			// 2: 同意
			if (n == 2)
			{
				OnClickAgree();
			}
			
			// 3: 次へ
			if (n == 3)
			{
				SoundManager.PlaySE(SoundManager.eSeResource.Decide);

				isEndUserPolicy = true;
			}
		});
	}

	/// <summary>
	/// ポリシー同意確認画面閉じアニメ
	/// </summary>
	private IEnumerator CloseUserPolicyWindowCoroutine()
	{
		yield return userPolicyWindow.Close();
	}

	/// <summary>
	/// 利用規約表示ボタンをクリックしたとき
	/// </summary>
	private void OnClickUserPolicyButton()
	{
		SoundManager.PlaySE(SoundManager.eSeResource.Decide);
		
		StartCoroutine(OpenUserPolicyWebViewCoroutine());
	}
	
	/// <summary>
	/// 利用規約表示アニメ
	/// </summary>
	private IEnumerator OpenUserPolicyWebViewCoroutine()
	{
		// The window closes, its content is swapped for the back button, and it reopens before the
		// web view is placed.
		yield return StartCoroutine(CloseUserPolicyWindowCoroutine());
		
		userPolicyObj.SetActive(false);
		userPolicyBackButton.SetActive(true);
		
		yield return StartCoroutine(OpenUserPolicyWindowCoroutine());
		
		// The view rectangle is taken from the userPolicyWebViewPos marker through the UI camera,
		// so it follows the layout.
		Rect webViewRect = Global.TransformToScreenRect(userPolicyWebViewPos, uiCamera.camera);
		DralaVanWebView.Show("http://www.terms.example/kiyaku/", webViewRect, null);
	}

	/// <summary>
	/// 利用規約閉じアニメ
	/// </summary>
	private IEnumerator CloseUserPolicyWebViewCoroutine()
	{
		// The web view is hidden first, then the policy content is restored between the close and
		// open animations.
		DralaVanWebView.Hide();
		
		yield return StartCoroutine(CloseUserPolicyWindowCoroutine());
		
		userPolicyObj.SetActive(true);
		userPolicyBackButton.SetActive(false);
		
		yield return StartCoroutine(OpenUserPolicyWindowCoroutine());
	}
	
	private void OnClickAgree()
	{
		SoundManager.PlaySE(SoundManager.eSeResource.Select);

		// The check sprite's enabled flag holds the agreement state. Each click flips it, and the
		// next button's colour and enabled state follow.
		if(agreeCheckSprite.enabled)
		{
			agreeCheckSprite.enabled = false;
			foreach(var sprite in nextButtonSprites)
			{
				sprite.color = DISABLE_NEXT_BUTTON_COLOR;
				nextButton.isEnabled = false;
			}
		}
		else
		{
			agreeCheckSprite.enabled = true;
			foreach(var sprite in nextButtonSprites)
			{
				sprite.color = ENABLE_NEXT_BUTTON_COLOR;
				nextButton.isEnabled = true;
			}
		}
	}
	
	/// <summary>
	/// 最小限必要なダウンロード必要？
	/// </summary>
	/// <returns><c>true</c> if this instance is minimum download; otherwise, <c>false</c>.</returns>
	private bool IsMinimumDownload()
	{
		// A master version of 0 or less also forces the minimum download, which is why
		// OnClickButtonReDownload sets it to 0.
		return (IsNewUser() == true || Status.instance.masterVersion <= 0);
	}
	
	/// <summary>
	/// ユーザ登録はまだか？
	/// </summary>
	/// <returns><c>true</c> if this instance is new user; otherwise, <c>false</c>.</returns>
	private bool IsNewUser()
	{
		// Either a zero user id or a missing login hash counts as unregistered.
		return (Status.instance.userId == 0 || string.IsNullOrEmpty(Status.instance.loginHash));
	}
	
	/// <summary>
	/// アップデート？
	/// </summary>
	/// <returns><c>true</c> if this instance is update; otherwise, <c>false</c>.</returns>
	private bool IsUpdate()
	{
		// Only a strictly newer server master version triggers an update. An equal or older
		// version does not.
		return (ServerAccess.master_version > Status.instance.masterVersion);
	}
	
	/// <summary>
	/// Sets the state of the screen.
	/// </summary>
	/// <param name="state">State.</param>
	private void SetScreenState(eScreenState state)
	{
		switch(state)
		{
			case eScreenState.Init:
				initObj.SetActive(true);
				startObj.SetActive(false);
				break;
			
			case eScreenState.Start:
				initObj.SetActive(false);
				startObj.SetActive(true);
				break;
			
			default:
				throw new System.InvalidOperationException("Unexpected state: " + state);
		}
	}
	
	
	//=========================================================================
	private void OnClickButtonStart()
	{
		SoundManager.PlaySE(SoundManager.eSeResource.Decide);

		// 初回ならチュートリアルへ、以降はタイトルへ
		if(Global.IsFirstTutorial())
		{
			DralaVanFade.StartFadeOut(() => 
			{
				LoadingManager.LoadLevel(Scene.FirstTutorial);
			}
			, 0.25f);
		}
		else
		{
			DralaVanFade.StartFadeOut(() => 
			{
				LoadingManager.LoadLevel(Scene.Title);
			}
			, 0.25f);
		}
	}
	
	private void OnClickButtonLoginFacebook()
	{
		SoundManager.PlaySE(SoundManager.eSeResource.Decide);

		//タッチガード
		touchGuard.enabled = true;
		// The touch guard stays on until OnFacebookAccessResult runs, so input returns only when
		// that result arrives.
		facebookAccess.Login(OnFacebookAccessResult);
	}
	
	private void OnFacebookAccessResult(FacebookAccess.Result result)
	{
		//タッチガード解除
		touchGuard.enabled = false;
		
		// Failed, Overlapped and LogIn hide the login button. Inherited hides it and logs in to
		// the app again. Any other result shows it again.
		if (result == FacebookAccess.Result.Failed
		    || result == FacebookAccess.Result.Overlapped
		    || result == FacebookAccess.Result.LogIn) {
			// FBログインボタン非表示
			facebookLoginObj.SetActive(false);
		}else if (result == FacebookAccess.Result.Inherited) {
			
			facebookLoginObj.SetActive(false);
			StartCoroutine(AppLoginCoroutine());
			
		} else {
			facebookLoginObj.SetActive(true);
		}
	}
	
	/// <summary>
	/// 再ダウンロード
	/// </summary>
	private void OnClickButtonReDownload()
	{
		// バージョンを0に戻してデータダウンロードシーケンスで最初だけマスタをダウンロードさせて起動チェック
		Status.instance.masterVersion = 0;
		// Applied at once, so IsMinimumDownload and IsUpdate see the reset version when
		// InitCoroutine runs again.
		Status.instance.ApplyParameter();
		
		// 即画面遷移とする
		DralaVanFade.StartFadeOut(() => 
		{
			// 必要なオブジェクトの表示/非表示変更
			initObj.SetActive(true);
			startObj.SetActive(false);
			
			// Restarts the whole sequence while faded out, and InitCoroutine handles the fades
			// from there.
			StartCoroutine(InitCoroutine());
		}
		, 0.25f);
	}
	/// <summary>
	/// アプリログイン強制ログイン
	/// </summary>
	/// <returns>The to connect coroutine.</returns>
	private IEnumerator AppLoginCoroutine()
	{
		//タッチガード有効化
		touchGuard.enabled = true;
		//ログイン
		bool result = false;
		// Unlike the startup login, a failure here only shows the error, and the start screen
		// stays usable.
		yield return login.Request(r => {result = r;});
		//タッチガード無効化
		touchGuard.enabled = false;
		if(result == false)
		{
			errorMessage.text = login.errorMessage;
			errorMessageDialog.Open();
		}
	}
}
