/*
 * Shows the confirmation dialog for buying continue cubes with a scale animation. Start
 * deactivates every child, and SetHaveCubeNum and SetBuyCubeData fill the labels. Open stores the
 * callback, activates the children and animates the scale up. The two button handlers pass Cancel
 * or Apply to that callback without closing the dialog, so they rely on Open having run first.
 * Close animates back down and deactivates the children. Durations default to the time of the
 * curve's last key.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// [ストーリーシーン]達成時のやりなおしキューブ購入確認ダイアログ
/// </summary>
public class BuyContinueCubeDialog : MonoBehaviour {
	/// <summary>スケールの変化に使うカーブ</summary>
	[ SerializeField ] private	AnimationCurve	m_ScaleCurve = null;
	/// <summary>スケールを参照するトランスフォーム</summary>
	[ SerializeField ] private	Transform		m_Contents = null;
	/// <summary>暗転対象（無くてもOK）</summary>
	[ SerializeField ] private	UIWidget		m_BlackBoard = null;
	/// <summary>暗さ</summary>
	[ SerializeField ] private	float			m_BlackAlpha;
	/// <summary>所持キューブ数</summary>
	[ SerializeField ] private	UILabel			m_StatusLabel = null;
	/// <summary>購入キューブ数</summary>
	[ SerializeField ] private	UILabel			m_BuyCubeNumLabel = null;
	/// <summary>購入価格</summary>
	[ SerializeField ] private	UILabel			m_PriceLabel = null;

	private System.Action<eResult>	m_InputCallback = null;

	private const string	CONST_STATUS_FORMAT		= "キューブが足りません\n（所持数：{0}）";
	private const string	CONST_BUY_CUBE_NUM_FORMAT	= "*{0}";
	private const string	CONST_PRICE_FORMAT		= "{0}";

	/// <summary>入力結果</summary>
	public enum eResult {
		Unknown,
		Cancel,
		Apply,
	}

	/// <summary>
	/// Unity calls Reset when the component is added or reset in the editor. It sets a curve from 0
	/// to 1 over 0.25 seconds.
	/// </summary>
	private void Reset() {
		m_ScaleCurve = AnimationCurve.EaseInOut( 0f, 0f, 0.25f, 1f );
		m_Contents = transform;
		m_BlackAlpha = 0.5f;
	}
	
	private void Start() {
		//最初は非アクティブ化
		SetActiveChildren( false );
	}

	private void SetActiveChildren( bool isActive ) {
		foreach( Transform item in transform ) {
			item.gameObject.SetActive( isActive );
		}
	}

	/// <summary>
	/// 所持キューブを設定
	/// </summary>
	/// <param name="num">個数</param>
	public void SetHaveCubeNum( int num ) {
		m_StatusLabel.text = string.Format( CONST_STATUS_FORMAT, num );
	}

	/// <summary>
	/// 購入情報を設定
	/// </summary>
	/// <param name="cubeData">購入情報リスト</param>
	public void SetBuyCubeData( Data_cubeShop cubeData ) {
		m_BuyCubeNumLabel.text = string.Format( CONST_BUY_CUBE_NUM_FORMAT, cubeData.product_add_cube );
		m_PriceLabel.text = string.Format( CONST_PRICE_FORMAT, cubeData.product_price );
	}

	public UnityEngine.YieldInstruction Open( System.Action<eResult> inputCallback ) {
		return Open( GetDurationTime(), inputCallback );
	}

	public UnityEngine.YieldInstruction Open( float duration, System.Action<eResult> inputCallback ) {
		// A negative duration throws. Zero skips the animation and jumps to the end state.
		if( duration < 0f ) {
			throw new System.ArgumentException( "0 <= Parameter", "duration" );
		}
		if( inputCallback == null ) {
			throw new System.ArgumentException( "Parameter cannot be null", "inputCallback" );
		}
		m_InputCallback = inputCallback;
		SetActiveChildren( true );	//アニメーションの前に、開始位置に移動しているのでここで切り替え
		if( 0f < duration ) {
			return StartCoroutine( OpenCoroutine( duration ) );
		} else {
			ApplyAnimation( 1f );
			// Returns null, which a caller's coroutine treats as a one-frame wait.
			return null;
		}
	}

	private IEnumerator OpenCoroutine( float duration ) {
		// Sets the closed pose, then waits one frame before animating.
		ApplyAnimation( 0f );
		yield return null;
		yield return StartCoroutine( AnimationCoroutine( duration, 0f, 1f ) );
	}

	public UnityEngine.YieldInstruction Close() {
		return Close( GetDurationTime() );
	}

	public UnityEngine.YieldInstruction Close( float duration ) {
		if( duration < 0f ) {
			throw new System.ArgumentException( "0 <= Parameter", "duration" );
		}
		if( 0f < duration ) {
			return StartCoroutine( CloseCoroutine( duration ) );

		} else {
			ApplyAnimation( 0f );
			SetActiveChildren( false );
			return null;
		}
	}

	private IEnumerator CloseCoroutine( float duration ) {
		yield return StartCoroutine( AnimationCoroutine( duration, 1f, 0f ) );
		SetActiveChildren( false );
	}

	private IEnumerator AnimationCoroutine( float duration, float from, float to ) {
		float time = 0f;
		while( true ) {
			// The rate is applied before the exit check, so the final value is always applied. For
			// example, duration 0.25 with 0.1-second frames gives rates 0, 0.4, 0.8 and 1.
			var rate = Mathf.Clamp01( time / duration );
			ApplyAnimation( Mathf.Lerp( from, to, rate ) );
			if( 1f <= rate ) { break; }
			yield return null;
			time += Time.deltaTime;
		}
	}

	/// <summary>所要時間を取得する</summary>
	/// <returns>所要時間</returns>
	public float GetDurationTime() {
		var time = 0f;
		var num = m_ScaleCurve.length;
		if( 0 < num ) {
			//右側がもっとも時間がかかるものなので
			time = m_ScaleCurve[ num - 1 ].time;
		}
		return time;
	}

	private void ApplyAnimation( float rate ) {
		// The 0 to 1 rate is mapped onto the curve's own time span, whatever the duration passed
		// in. scaleX is the reciprocal of scaleY, so scaleY 0.5 gives scaleX 2. The 0.001 floor
		// avoids dividing by zero, which caps scaleX at 1000.
		var scaleY = Mathf.Max( 0f, m_ScaleCurve.Evaluate( rate * GetDurationTime() ) );
		var scaleX = 1.0f / Mathf.Max( 0.001f, scaleY );
		m_Contents.localScale = new Vector3( scaleX, scaleY, 1f );
		if( m_BlackBoard != null ) {
			// The dimming rises linearly with the rate, up to m_BlackAlpha.
			m_BlackBoard.alpha = rate * m_BlackAlpha;
		}
	}

	/// <summary>ボタンコールバック</summary>
	private void OnClickCancel() {
		// Only reports the choice; closing is left to the callback's owner.
		m_InputCallback( eResult.Cancel );
	}

	/// <summary>ボタンコールバック</summary>
	private void OnClickApply() {
		m_InputCallback( eResult.Apply );
	}
}
