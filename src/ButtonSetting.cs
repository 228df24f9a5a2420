/*
 * Sets up press feedback for an NGUI button in Awake, replacing any existing UIButtonScale and
 * UIButtonColor with freshly configured ones, and lets callers grey out and disable the button
 * through SetEnable.
 */
using UnityEngine;

public class ButtonSetting : MonoBehaviour {
	const float CONST_MAX_SIZE = 1.1f;
	const float CONST_TWEEN_DURATION = 0.1f;

	#region Inspectorに表示する変数
	[SerializeField]
	UISprite spLight;
	[SerializeField]
	UISprite[] targets;
	#endregion

	// 内部データ群------------------------------
	Collider			cacheCollider;							// 自身のコライダー
	// ------------------------------------------

	// 生成・破棄 -------------------------------
	void Awake () {
		GameObject gObj = gameObject;
		// Cached for SetEnable, which relies on this object having a collider.
		cacheCollider	= collider;

		// UIButtonScaleの生成
		UIButtonScale buttonScale = gObj.GetComponent<UIButtonScale>();
		if( buttonScale != null ) Destroy( buttonScale );
		buttonScale = gObj.AddComponent<UIButtonScale>();
		buttonScale.tweenTarget = gObj.transform;
		buttonScale.hover = Vector3.one;	// 1, 1, 1
		// Press scales the button to 110% in x and y over 0.1 s; hover keeps it at normal size.
		buttonScale.pressed = new Vector3( CONST_MAX_SIZE, CONST_MAX_SIZE, 1.0f );
		buttonScale.duration = CONST_TWEEN_DURATION;

		// The light sprite starts invisible; hover targets alpha 0 so it stays hidden, and press
		// fades it to opaque white.
		if( spLight != null ) {
			spLight.alpha = 0.0f;
			// UIButtonColorの生成
			UIButtonColor buttonColor = gObj.GetComponent<UIButtonColor>();
			if( buttonColor != null ) Destroy( buttonColor );
			buttonColor = gObj.AddComponent<UIButtonColor>();
			buttonColor.tweenTarget = spLight.gameObject;
			buttonColor.hover = new Color( 1.0f, 1.0f, 1.0f, 0.0f );
			buttonColor.pressed = Color.white;		// 1, 1, 1, 1
			buttonColor.duration = CONST_TWEEN_DURATION;
		}
	}

	// ボタンの押せる押せない状態の設定
	public void SetEnable( bool isEnable ) {

		Color color = isEnable ? Color.white : Color.gray;
		foreach( var target in targets ) {
			target.color = color;
		}
		cacheCollider.enabled	= isEnable;
	}
}
