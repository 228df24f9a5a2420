/*
 * Holds the UITexture whose mainTexture Customize assigns on each animal panel.
 */
using UnityEngine;

public class IconSetter : MonoBehaviour
{
    public UITexture iconObject;
}
