/*
 * Opens a Simple popup built from pfCheckText when OpenPopup is called.
 */
using UnityEngine;

public class CheckPopup : MonoBehaviour
{
    public GameObject pfCheckText;

    public void OpenPopup()
    {
        PopupManager.OpenPopup( Popup.Kind.Simple, pfCheckText, null, null );
    }
}
