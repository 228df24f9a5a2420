/*
 * A shop entry panel that shows a price label and forwards buy clicks to a target object. In
 * Start, the price type of the target's EggShop decides which of the three price labels is shown.
 * The kind property reads and switches between the cube and chip labels. The price property parses
 * or writes the number in whichever of those two labels kind points to, removing or adding a unit
 * suffix.
 */
using UnityEngine;

public class EggPanel : MonoBehaviour {
	[SerializeField] UILabel lbName;
	[SerializeField] UILabel lbPriceCube;
	[SerializeField] UILabel lbPriceChip;
	[SerializeField] UILabel lbPriceItem;
	[SerializeField] UILabel lbAbout;
	[SerializeField] UIButtonMessage uibm;
	[SerializeField] string cube = "cube";
	[SerializeField] string chip = "xhip";
	[SerializeField] GameObject targetObj;

	public enum Kind {
		Pratinum,
		Pure,
	}

	/// <summary>
	/// kind is worked out from which label is active: Pratinum while the cube label is active,
	/// otherwise Pure. Setting it only toggles the two labels.
	/// </summary>
	public Kind kind {
		get {
			if (lbPriceCube.gameObject.activeSelf)
				return Kind.Pratinum;
			return Kind.Pure;
		}
		set {
			if (value == Kind.Pratinum) {
				lbPriceChip.gameObject.SetActive(false);
				lbPriceCube.gameObject.SetActive(true);
			} else {
				lbPriceChip.gameObject.SetActive(true);
				lbPriceCube.gameObject.SetActive(false);
			}
		}
	}

	public string about {
		get{
			return lbAbout.text;
		}
		set {
			lbAbout.text = value;
		}
	}

	public int price {
		get{
			if (kind == Kind.Pratinum) {
				// The suffix is removed before parsing. For example, with cube set to "cube", the
				// text "300cube" gives 300. Any other leftover text makes int.Parse throw.
				return int.Parse(lbPriceCube.text.Replace(cube, string.Empty));
			}
			return int.Parse(lbPriceChip.text.Replace(chip, string.Empty));
		}
		set {
			if (kind == Kind.Pratinum) {
				lbPriceCube.text = value.ToString() + cube;
			} else {
				lbPriceChip.text = value.ToString() + chip;
			}
		}
	}

	public GameObject buttonTarget {
		get {
			return targetObj;
		}
		set {
			targetObj = value;
		}
	}

	/// <summary>
	/// Needs targetObj to be set and to carry an EggShop. Start only activates a label, so labels
	/// already active in the prefab stay active.
	/// </summary>
	void Start () {
		switch (targetObj.GetComponent<EggShop>().priceType) {

		case EggShop.PriceType.CUBE:
			lbPriceCube.gameObject.SetActive (true);
			break;

		case EggShop.PriceType.CHIP:
			lbPriceChip.gameObject.SetActive (true);
			break;

		case EggShop.PriceType.ITEM:
			lbPriceItem.gameObject.SetActive (true);
			break;

		default:
			break;
		}
	}

	/// <summary>
	/// Sends the method name configured on uibm to targetObj, passing this panel's GameObject.
	/// DontRequireReceiver means no error is raised when nothing handles it.
	/// </summary>
	void ButtonBuy() {
		targetObj.SendMessage (uibm.functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}
