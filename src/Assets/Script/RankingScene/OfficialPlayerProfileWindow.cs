/*
 * Shows a player's profile. Open activates the window, fills the labels from the player data,
 * shows the icon only when one is given and plays Popup_In. Close plays Popup_Out, then
 * deactivates the window once the animation stops and calls back. The back button only plays a
 * sound and calls the action given to Open, so the caller chooses when to Close.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Linq;

/// <summary>
/// 公式プレイヤーのプロフィールウインドウ
/// </summary>
public class OfficialPlayerProfileWindow : MonoBehaviour
{
    [SerializeField] private UILabel nameLabel;
    [SerializeField] private UILabel commentLabel;
    [SerializeField] private UILabel profileLabel;
    [SerializeField] private UILabel linksLabel;
    [SerializeField] private UILabel battleResultLabel;
    [SerializeField] private UITexture playerIcon;
    [SerializeField] private Animation anim;

    private Action onBack;

    public void Open(Data_getPublicPlayer playerData, Texture icon, Action back)
    {
        onBack = back;
        gameObject.SetActive(true);
        nameLabel.text = playerData.user_name;
        commentLabel.text = playerData.comment;
        profileLabel.text = playerData.profile;
        // Each link URL, and below each week's result as week_no, a colon and result_cd, takes its
        // own line; two links give two lines with no trailing newline.
        linksLabel.text = string.Join("\n", playerData.links.Select(l => l.link_url).ToArray());
        battleResultLabel.text = string.Join("\n", playerData.battle_result.Select(r => r.week_no + ": " + r.result_cd).ToArray());
        playerIcon.mainTexture = icon;
        playerIcon.gameObject.SetActive(icon != null);
        anim.Play("Popup_In");
    }

    public void Close(Action callback)
    {
        StartCoroutine(CloseWindow(callback));
    }

    IEnumerator CloseWindow(Action callback)
    {
        anim.Play("Popup_Out");
        while (anim.isPlaying)
        {
            yield return null;
        }
        gameObject.SetActive(false);
        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// 戻るボタン
    /// </summary>
    private void OnClickBack()
    {
        SoundManager.PlaySE(SoundManager.eSeResource.Back);
        if (onBack != null)
        {
            onBack();
        }
    }
}
