/*
 * Chains two popups: OpenNameEdit shows the name-edit prefab in a Simple popup, and only that
 * popup's OK callback opens the check prefab in a Dialog popup.
 */
using UnityEngine;

public class RequestApplyFriend : MonoBehaviour
{
    public GameObject pfNameEdit;
    public GameObject pfCheckPopup;

    public void OpenNameEdit()
    {
        PopupManager.OpenPopup( Popup.Kind.Simple, pfNameEdit, null, null ).callbackOK = OpenCheck;
    }
    private void OpenCheck()
    {
        PopupManager.OpenPopup(Popup.Kind.Dialog, pfCheckPopup, null, null);
    }
}
