/*
 * While isEnableColor is set, copies scolor onto the UIWidget on the same object every frame; the
 * widget is looked up lazily, and the lookup is retried until it is found.
 */
using UnityEngine;

/// <summary>
/// UIWidget更新反映
/// </summary>
public class UIWidgetAnimeBinding : MonoBehaviour {

	/// <summary>
	/// カラー反映
	/// </summary>
	public bool isEnableColor = false;
	/// <summary>
	/// 対象カラー
	/// </summary>
	public Color scolor;
	UIWidget target;

	bool CheckInit() {
		if(target==null) {
			target = GetComponent<UIWidget>();
		}
		return (target!=null);
	}

	void Awake()
	{
		CheckInit();
	}

	void Update()
	{
		if(!CheckInit()) return;

		if(isEnableColor) {
			target.color = scolor;
		}
	}

}
