// Stand-in for NGUI's layout components (UIPanel, UIGrid, UIAnchor, UIDraggablePanel, UICenterOnChild, UIRoot, UIScrollBar, UIDrawCall): they hold their settings; nothing is laid out or drawn.
using UnityEngine;

public class UIDrawCall
{
	public enum Clipping { None, HardClip, AlphaClip, SoftClip }
}

public class UIPanel : MonoBehaviour
{
	public UIDrawCall.Clipping clipping { get; set; }
	public Vector4 clipRange { get; set; }
	public float alpha { get; set; } = 1f;
}

public class UIGrid : MonoBehaviour
{
	public float cellWidth { get; set; } = 200f;
	public float cellHeight { get; set; } = 200f;
	public int maxPerLine { get; set; }
	public bool repositionNow { get; set; }
	public void Reposition() { }
}

public class UIAnchor : MonoBehaviour
{
	public enum Side { BottomLeft, Left, TopLeft, Top, TopRight, Right, BottomRight, Bottom, Center }

	public Side side = Side.Center;
	public Camera uiCamera { get; set; }
}

/// <summary>Dragging moves the panel's content by the amount given.</summary>
public class UIDraggablePanel : MonoBehaviour
{
	public bool disableDragIfFits { get; set; }

	public void MoveRelative(Vector3 relative) { transform.localPosition += relative; }
	public void ResetPosition() { }
}

public class UICenterOnChild : MonoBehaviour
{
	public GameObject centeredObject { get; set; }
}

public class UIRoot : MonoBehaviour
{
	public int manualHeight { get; set; } = 960;
	public int activeHeight { get { return manualHeight; } }
}

public class UIScrollBar : MonoBehaviour
{
	public enum Direction { Horizontal, Vertical }

	public Direction direction { get; set; }
	public float scrollValue { get; set; }
	public UIWidget background { get; set; }
}
