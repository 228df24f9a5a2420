// Stand-in for NGUI's layout components (UIPanel, UIGrid, UIAnchor, UIDraggablePanel, UIScrollBar, UIDrawCall): they hold their settings; nothing is laid out or drawn.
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
	public void Reposition() { }
}

public class UIAnchor : MonoBehaviour
{
	public Camera uiCamera { get; set; }
}

public class UIDraggablePanel : MonoBehaviour
{
}

public class UIScrollBar : MonoBehaviour
{
	public enum Direction { Horizontal, Vertical }

	public Direction direction { get; set; }
	public UIWidget background { get; set; }
}
