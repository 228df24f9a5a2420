// Stand-in for NGUI's widgets (UIWidget, UISprite, UILabel, UIAtlas): components that hold what the game sets. Nothing is drawn.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	public Color color { get; set; } = Color.white;
	public float alpha {
		get { return color.a; }
		set { Color c = color; c.a = value; color = c; }
	}
	public Pivot pivot { get; set; } = Pivot.Center;
	public int depth { get; set; }
	public virtual Vector2 relativeSize { get { return new Vector2(1f, 1f); } }
}

public class UISprite : UIWidget
{
	public enum Type { Simple, Sliced, Tiled, Filled }

	public Type type { get; set; }
	UIAtlas m_Atlas;

	/// <summary>The atlas set in the prefab: art, so a blank one unless the game sets it.</summary>
	public UIAtlas atlas {
		get {
			if (m_Atlas == null) {
				GameObject blank = new GameObject("atlas");
				blank.SetActive(false);
				m_Atlas = blank.AddComponent<UIAtlas>();
			}
			return m_Atlas;
		}
		set { m_Atlas = value; }
	}
	public string spriteName { get; set; } = "";
	public float fillAmount { get; set; } = 1f;
	public void MakePixelPerfect() { }
}

public class UILabel : UIWidget
{
	public enum Effect { None, Shadow, Outline }

	public Effect effectStyle { get; set; }
	public Color effectColor { get; set; } = new Color(0f, 0f, 0f);
	public int lineWidth { get; set; }
	public string text { get; set; } = "";
	public override Vector2 relativeSize { get { return new Vector2(text.Length, 1f); } }
}

public class UITexture : UIWidget
{
	public Texture mainTexture { get; set; }
}

/// <summary>An atlas is art: every sprite name resolves to a blank sprite.</summary>
public class UIAtlas : MonoBehaviour
{
	public class Sprite
	{
		public string name;
		public Rect outer = new Rect(0f, 0f, 1f, 1f);
	}

	public Sprite GetSprite(string name) { return new Sprite { name = name }; }
}

public class UISlider : MonoBehaviour
{
	public float sliderValue { get; set; }
}

/// <summary>Typed text arrives as NGUI's OnInput message and is added to the label.</summary>
public class UIInput : MonoBehaviour
{
	public UILabel label;

	public string text {
		get { return Label().text; }
		set { Label().text = value; }
	}
	UILabel Label() {
		if (label == null) {
			label = GetComponentInChildren<UILabel>();
		}
		return label;
	}
	void OnInput(string input) { text += input; }
}
