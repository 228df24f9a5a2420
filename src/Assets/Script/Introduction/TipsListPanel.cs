/*
 * Wraps a panel's number label and button target. number is kept in the label as three digits, so
 * 5 shows as "005" and int.Parse reads it back as 5.
 */
using UnityEngine;

public class TipsListPanel : MonoBehaviour
{
    [SerializeField]
    private UILabel label;

    [SerializeField]
    private UIButtonMessage uibm;

    public int number{
        get{
            return int.Parse (label.text);
        }

        set {
            label.text = value.ToString ("000");
        }
    }

    public GameObject buttonTarget {
        get{ return uibm.target; }
        set{ uibm.target = value; }
    }
}
