// Stand-in for NGUI's button components: UIButtonScale and UIButtonColor hold their tween settings; UIButtonMessage forwards a click
// (or a press or release, by its trigger) to target.SendMessage(functionName), its own object when no target is set.
using UnityEngine;

public class UIButtonScale : MonoBehaviour
{
	public Transform tweenTarget;
	public Vector3 hover;
	public Vector3 pressed;
	public float duration;
}

public class UIButtonColor : MonoBehaviour
{
	public GameObject tweenTarget;
	public Color hover;
	public Color pressed;
	public float duration;
}

public class UIButtonMessage : MonoBehaviour
{
	public enum Trigger { OnClick, OnMouseOver, OnMouseOut, OnPress, OnRelease, OnDoubleClick }

	public GameObject target;
	public string functionName;
	public Trigger trigger = Trigger.OnClick;
	public bool includeChildren;

	void OnClick() {
		if (enabled && trigger == Trigger.OnClick) {
			Send();
		}
	}

	void OnPress(bool isPressed) {
		if (enabled && (isPressed ? trigger == Trigger.OnPress : trigger == Trigger.OnRelease)) {
			Send();
		}
	}

	void Send() {
		if (!string.IsNullOrEmpty(functionName)) {
			(target != null ? target : gameObject).SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
		}
	}
}

/// <summary>Enabled is its collider's state, as in NGUI: a disabled button takes no touch.</summary>
public class UIButton : UIButtonColor
{
	public bool isEnabled {
		get { return Collider().enabled; }
		set { Collider().enabled = value; }
	}
	Collider Collider() { return collider ?? gameObject.AddComponent<BoxCollider>(); }
}
