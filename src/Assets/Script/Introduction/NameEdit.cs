/*
 * Lets the player type a name, checks it and saves it to Status.instance.playerName. Start keeps
 * the callback already in pp.callbackOK and puts OnButtonOK in its place, so the OK press is
 * checked first. The kept callback runs only after a name passes. IsNameOK rejects names that are
 * empty, made only of the space characters NameInputJudge lists, hold a bracket character judgeXSS
 * looks for, or contain a listed NG word, and opens a message popup for each failure.
 */
using UnityEngine;
using System;

public class NameEdit : PopupContents
{
    [SerializeField]
    private UILabel uilName;
    [SerializeField]
    private UILabel uilMessage;
    [SerializeField]
    private UILabel uilMessageReg;
    [SerializeField]
    private UISprite uisHeader;
    [SerializeField]
    private UISprite uisHeaderReg;

    private System.Action OKCallback;

    public GameObject pfMessageVoidName;
    public GameObject pfMessageNGWord;

    void Start () {
        // The earlier callback must be read before the next line overwrites it, or it could not be
        // called after a name passes.
        OKCallback = pp.callbackOK;
        pp.callbackOK = OnButtonOK;

        // A userId of 0 starts with an empty field; any other id prefills the stored name.
        if(Status.instance.userId == 0){
            uilName.text = string.Empty;
        }else{
            uilName.text = Status.instance.playerName;
        }

        // Only one message and header pair stays visible: the Reg pair when no name is stored yet,
        // the other pair when one exists.
        if(string.IsNullOrEmpty(Status.instance.playerName)){
            uilMessage.gameObject.SetActive(false);
            uisHeader.gameObject.SetActive(false);
        }else{
            uilMessageReg.gameObject.SetActive(false);
            uisHeaderReg.gameObject.SetActive(false);
        }
	}

    void OnButtonOK(){
        if(IsNameOK()){
            pp.loop = false;
            // The name is stored before OKCallback runs, so the callback already sees the new
            // name.
            Status.instance.playerName = uilName.text;
            if(OKCallback != null){
                OKCallback();
            }
        }else{
            pp.loop = true;
        }
    }

    bool IsNameOK(){
        string name = uilName.text;

        if (string.IsNullOrEmpty(name) || NameInputJudge.judgeSpaceOnly(name))
        {
            PopupManager.OpenPopup(Popup.Kind.Close, pfMessageVoidName);
            return false;
        }

        // If judgeXSS finds a bracket character, the || skips judgeNGWord, so judgeNGWord only
        // runs on names without them.
        if( NameInputJudge.judgeXSS(ref name) || NameInputJudge.judgeNGWord(name))
        {
            PopupManager.OpenPopup(Popup.Kind.Close, pfMessageNGWord);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Clears the field of the first NameEdit found under MenuManager.root and does nothing when
    /// there is none.
    /// </summary>
    public static void Reset(){
        NameEdit ne = MenuManager.root.GetComponentInChildren<NameEdit>();
        if (ne != null) {
            ne.uilName.text = string.Empty;
        }
    }
}
