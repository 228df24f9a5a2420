/*
 * Drives a confirmation popup that offers ways to restore life before a game starts: first
 * spending a life-restore item, then spending cubes, then going to the shop. Open stores three
 * callbacks and shows the first step. Each OK press sends a restore request through
 * HealLifeCoroutine and RequestAllHealLife. If the request fails, the popup closes, swaps which of
 * the life, item and cube panels is visible, advances checkStatus and reopens. A success calls the
 * game-start callback, the last step closes and calls the shop callback, and cancel closes and
 * calls the cancel callback; touchGardCollider is on during every open or close animation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ItemCheckWindow : MonoBehaviour
{
	/// <summary>
	/// The step the popup is on. OnButtonOK reads it to choose the request, and within one Open it
	/// only moves forward: LIFE, then ITEM, then CUBE.
	/// </summary>
	private enum CheckStatus
	{
		LIFE = 0,
		ITEM = 1,
		CUBE = 2
	}
	
	[SerializeField]
	private GameObject window = null;
	[SerializeField]
	private Animation windowAnimation = null;
	[SerializeField]
	private GameObject life = null;
	[SerializeField]
	private GameObject item = null;
	[SerializeField]
	private GameObject cube = null;
	[SerializeField]
	private UILabel questionLabel = null;
	[SerializeField]
	private BoxCollider touchGardCollider = null;
	private System.Action gameStartCallBack = null;
	private System.Action goShopCallBack = null;
	private System.Action cancelCallBack = null;
	private CheckStatus checkStatus;

	/// <summary>
	/// cancel may be null, and every callback is null-checked before use. Each call resets the
	/// popup to the LIFE step, whatever step it was on before.
	/// </summary>
	public void Open(System.Action gameStart, System.Action goShop, System.Action cancel = null)
	{
		gameStartCallBack = gameStart;
		goShopCallBack = goShop;
		cancelCallBack = cancel;
		life.SetActive(true);
		item.SetActive(false);
		cube.SetActive(false);
		questionLabel.text = "サブライフを使いますか？";
		checkStatus = CheckStatus.LIFE;
		StartCoroutine(OpenWindow());
	}
	
	/// <summary>
	/// Polls isPlaying each frame, so the window is hidden and callBack runs only after Popup_Out
	/// has ended.
	/// </summary>
	private IEnumerator CloseWindow(System.Action callBack = null)
	{
		touchGardCollider.enabled = true;
		windowAnimation.Play("Popup_Out");
		while(windowAnimation.isPlaying) { yield return null; }
		window.SetActive(false);
		touchGardCollider.enabled = false;
		if ( callBack != null ) { callBack(); }
	}

	/// <summary>
	/// callBack runs only after Popup_In ends and touches are unblocked.
	/// </summary>
	private IEnumerator OpenWindow(System.Action callBack = null)
	{
		touchGardCollider.enabled = true;
		window.SetActive(true);
		windowAnimation.Play("Popup_In");
		while(windowAnimation.isPlaying) { yield return null; }
		touchGardCollider.enabled = false;
		if ( callBack != null ) { callBack(); }
	}

	private void OnButtonOK()
	{
		SoundManager.PlaySE(SoundManager.eSeResource.Decide);
		switch (checkStatus) 
		{
		case CheckStatus.LIFE:
			// spendType 0 asks the server to spend a restore item. A result of false here also
			// covers a request error, because the error path leaves the result at false.
			StartCoroutine(HealLifeCoroutine(0, delegate(bool result) {
				if ( result == false ) {
					// The panels are swapped inside the close callback, while the window is
					// hidden, and the window is then reopened on the next step.
					StartCoroutine(CloseWindow( delegate() {
						life.SetActive(false);
						item.SetActive(true);
						cube.SetActive(false);
						questionLabel.text = string.Format("キューブ×{0}で回復しますか？", AppConfig.healLifeSpendCube);
						checkStatus = CheckStatus.ITEM;
						SoundManager.PlaySE(SoundManager.eSeResource.Decide);
						StartCoroutine(OpenWindow());
					}));
				}
				else if (result == true) {
					if ( gameStartCallBack != null ) { gameStartCallBack(); }
				}
			}));
			break;
		case CheckStatus.ITEM:
			// Follows the same pattern with spendType 1, which spends cubes. A failure moves on to
			// the shop offer.
			StartCoroutine(HealLifeCoroutine(1, delegate(bool result) {
				if ( result == false ) {
					StartCoroutine(CloseWindow( delegate() {
						life.SetActive(false);
						item.SetActive(false);
						cube.SetActive(true);
						questionLabel.text = "ショップで購入しますか？";
						checkStatus = CheckStatus.CUBE;
						SoundManager.PlaySE(SoundManager.eSeResource.Decide);
						StartCoroutine(OpenWindow());
					}));
				}
				else if (result == true) {
					if ( gameStartCallBack != null ) { gameStartCallBack(); }
				}
			}));
			break;
		case CheckStatus.CUBE:
			StartCoroutine(CloseWindow( delegate() {
				if ( goShopCallBack != null ) { goShopCallBack(); }
			}));
			break;
		}
	}

	// ライフを回復させるコルーチン
	private IEnumerator HealLifeCoroutine(int spendType, System.Action<bool> resultCallBack) {
		// Starts as false, so if only the error handler runs, the caller still receives false.
		bool result = false;
		// PlusCount and MinusCount bracket the request and must stay paired.
		Connecting.PlusCount(0.5f);
		yield return StartCoroutine( RequestAllHealLife(spendType, (bool r) => {
			result = r;
		}) );
		Connecting.MinusCount();
		// Runs after any Status update made by the response. The window is then closed before the
		// caller is told the outcome.
		Status.instance.ApplyParameter();
		yield return StartCoroutine(CloseWindow());

		if ( resultCallBack != null ) { resultCallBack(result); }
	}

	/// <summary>
	/// 全回復アイテムとキューブでライフを回復するリクエスト
	/// </summary>
	private IEnumerator RequestAllHealLife(int spendType, System.Action<bool> resultCallBack) {
		bool waitFlag = true;
		Dictionary<string,object> healLifeReq = new Dictionary<string, object>();
		healLifeReq["user_id"] = Status.instance.userId;
		healLifeReq["spend_type"] = spendType;
		// The request body holds the user id and the spend type. The success lambda treats result
		// == 1 as a restore and only then updates Status.
		ServerAccess.Request("life/restoreLife/", healLifeReq, (object o) => {
			Data_base d = new Data_base(o);
			bool result = (Data.GetInt(d, "result") == 1);
			if ( result ) {
				int consumptionNum = Data.GetInt(d, "item_num");
				// item_num is written as the new count of whatever was spent: the heal item for
				// spendType 0, cubes for spendType 1.
				if ( spendType == 0 ) {
					Status.instance.healItem = consumptionNum;
				}
				else if ( spendType == 1 ) {
					Status.instance.cube = consumptionNum;
				}
				Status.instance.SetLife( Data.GetInt(d, "stored_life") );
				Status.instance.SetLifeRegainTime( Data.GetInt(d, "regain_time") );
			}

			if ( resultCallBack != null ) { resultCallBack(result); }
			waitFlag = false;
		}, (string s) => {
			waitFlag = false;
		});
		// Keeps the coroutine alive until one of the handlers clears waitFlag, so the yield in
		// HealLifeCoroutine waits for the reply.
		while(waitFlag) { yield return null; }
	}

	private void OnButtonCancel()
	{
		SoundManager.PlaySE(SoundManager.eSeResource.Cancel);
		StartCoroutine(CloseWindow( delegate() {
			if ( cancelCallBack != null ) { cancelCallBack(); }
		}));
	}
}
