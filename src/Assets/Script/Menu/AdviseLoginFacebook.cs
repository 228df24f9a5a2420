/*
 * Shows a dialog that asks the player to link a Facebook account and reports the outcome through
 * one stored callback. Open checks an AdviseLoginFacebookState and calls Disp only when that state
 * allows display. Disp stores the callback, activates the dialog and returns a coroutine that runs
 * until the dialog closes. The login button hands off to FacebookAccess, and its result goes to
 * the callback after the dialog closes, while the close button passes Cancelled.
 */
using UnityEngine;
using System.Collections;

//! Facebookログイン促進ダイアログ
public class AdviseLoginFacebook : DialogBase
{
    /// <summary>
    /// The checkmark sprite's enabled flag backs this property, so the sprite's visibility is the
    /// only record of the "don't show again" choice.
    /// </summary>
    public bool noDispAll
    {
        get { return checkSprite.enabled; }
        private set { this.checkSprite.enabled = value; }
    }

    [SerializeField] private UISprite checkSprite; //! チェックマーク
    [SerializeField] private FacebookAccess facebookAccess; //! FB
    [SerializeField] private Login login;

    private System.Action<FacebookAccess.Result> callBack;

    public YieldInstruction Disp(System.Action<FacebookAccess.Result> callBack)
    {
        this.callBack = callBack;
        gameObject.SetActive(true);
        Open(null);

        return StartCoroutine(RunningCoroutine());
    }

    //! 状態に応じて表示する（表示しない設定なら何もしない）
    public YieldInstruction Open(System.Action<FacebookAccess.Result> callBack, AdviseLoginFacebookState state)
    {
        // Returns null when display is suppressed, which a caller's yield return treats as a
        // one-frame wait.
        return state.IsDisp() ? Disp(callBack) : null;
    }

    public IEnumerator ShowResultCoroutine(AdviseLoginFacebookState state)
    {
        yield return Open(null, state);
    }

    private IEnumerator RunningCoroutine()
    {
        while (IsOpen())
        {
            yield return null;
        }
    }

    private void OnClickButtonLoginFacebook()
    {
        SoundManager.PlaySE(SoundManager.eSeResource.Decide);

        facebookAccess.Login(OnFacebookAccessResult);
    }

    //! 閉じる
    private void ButtonClose()
    {
        SoundManager.PlaySE(SoundManager.eSeResource.Back);

        Close(() =>
        {
            if (this.callBack != null) { this.callBack(FacebookAccess.Result.Cancelled); }
        });
    }

    //! 今後非表示チェック
    private void CheckNoDispAll()
    {
        SoundManager.PlaySE(SoundManager.eSeResource.Select);
        noDispAll = !noDispAll;
    }

    //! Facebook連携実行結果受取
    private void OnFacebookAccessResult(FacebookAccess.Result result)
    {
        StartCoroutine(ResultCoroutine(result));
    }

    private IEnumerator ResultCoroutine(FacebookAccess.Result result)
    {
        if (result == FacebookAccess.Result.Inherited)
        {
            // An Inherited result first waits for login.Request, so the dialog closes and the
            // callback runs only after that request ends.
            yield return login.Request(null);
        }

        Close(() =>
        {
            if (this.callBack != null) { this.callBack(result); }
        });
    }
}
