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
            int value2 = value;
            label.text = value2.ToString ("000");
        }
    }

    public GameObject buttonTarget {
        get{ return uibm.target; }
        set{ uibm.target = value; }
    }
}
