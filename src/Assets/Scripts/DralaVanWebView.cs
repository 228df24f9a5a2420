/*
 * Wraps WebMediator so that at most one web view shows at a time, tracked by isShowing. Show loads
 * the URL inside a screen rectangle and creates a hidden GameObject carrying this component. That
 * object's coroutine polls WebMediator every frame and passes each message to the callback. Hide
 * clears the callback, destroys that GameObject, which ends the polling, and hides the view.
 * UrlBuilder separately assembles a URL with query parameters and can split it back into path and
 * query.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// UnoWebViewプラグインを操作するクラス
/// </summary>
public class DralaVanWebView : MonoBehaviour {

	/// <summary>
	/// Host of the polling coroutine; it exists only between Show and Hide.
	/// </summary>
	private static MonoBehaviour s_MonoInstance;
	private static Action<WebMediatorMessage> s_MessageCallBack;

	/// <summary>
	/// WebView表示フラグを取得
	/// </summary>
	public static bool isShowing { get; private set; }

	/// <summary>
	/// WebViewを開く
	/// </summary>
	/// <param name="url">URL</param>
	/// <param name="viewRange"></param>
	/// <param name="onGetMessage"></param>
	public static void Show( string url, Rect viewRange, Action<WebMediatorMessage> onGetMessage ) {
		// 日本語対応
		url	=	new Uri(url).AbsoluteUri;

		// The URL is converted before this check, so a malformed URL throws even when a view is
		// already open. The conversion escapes non-ASCII characters.
		if ( isShowing ) {
			// 既にWebViewを開いている場合はリターン
			return;
		}

		s_MessageCallBack	=	onGetMessage;
		WebMediator.Install();
		WebMediator.MakeTransparentWebViewBackground();
		WebMediator.LoadUrl( url );
		// Margins are distances from each screen edge. On a 1080×1920 screen, a rect at (40,100)
		// sized 1000×1600 gives left 40, top 100, right 1080-1040 = 40 and bottom 1920-1700 = 220.
		WebMediator.SetMargin( (int)viewRange.x, (int)viewRange.y, Screen.width - (int)( viewRange.x + viewRange.width ), Screen.height - (int)( viewRange.y + viewRange.height ) );
		WebMediator.Show();
		isShowing = true;

		GameObject obj = new GameObject( "DralaVanWebView" );
		s_MonoInstance	=	obj.AddComponent<DralaVanWebView>();

		s_MonoInstance.StartCoroutine( UpdateViewCoroutine() );
	}

	private static IEnumerator UpdateViewCoroutine() {
		// Runs until its host GameObject is destroyed in Hide, taking at most one message per
		// frame.
		while ( true ) {
			// Webからのメッセージが来たらコールバックを呼ぶ
			WebMediatorMessage	message	=	WebMediator.PollMessage();
			if ( message != null && s_MessageCallBack != null ) {
				s_MessageCallBack( message );
			}

			yield return null;
		}	
	}

	/// <summary>
	/// WebViewを閉じる
	/// </summary>
	public static void Hide() {
		if ( isShowing ) {
			s_MessageCallBack	=	null;
			// Destroying the host ends the polling coroutine along with it.
			Destroy( s_MonoInstance.gameObject );
			WebMediator.Hide( true );
			isShowing = false;
		}
	}


	/// <summary>
	/// URL作成用のクラス
	/// </summary>
	public class UrlBuilder {
		/// <summary>
		/// 最初のパラメータを分割するための文字
		/// </summary>
		public const char CONST_FIRST_SEPARATOR = '?';

		/// <summary>
		/// 二つ目以降のパラメータを分割するための文字
		/// </summary>
		public const char CONST_NOT_FIRST_SEPARATOR = '&';

		private StringBuilder m_Builder;
		private char m_Separator;
		/// <summary>
		/// Index where the query text starts: just after an existing '?', or url.Length + 1, the
		/// position after the '?' that the first added parameter will bring.
		/// </summary>
		private int m_ParamStartIndex;

		/// <summary>
		/// URL作成クラスのコンストラクタ
		/// 既にあるURLを初期値に変更可能
		/// </summary>
		/// <param name="url">URLの初期値</param>
		public UrlBuilder( string url ) {
			m_Builder	=	new StringBuilder( url, 1024 );
			int index	=	url.IndexOf( CONST_FIRST_SEPARATOR );
			if ( index >= 0 ) {
				// 既にURLにクエリパラメータがついている場合は分割文字は二つ目以降に使う文字
				m_Separator		=	CONST_NOT_FIRST_SEPARATOR;
				// For "page?x=1" the '?' is at 4, so parameters start at 5. For "page" the start
				// is also 5, just past the '?' that AddParam will append.
				m_ParamStartIndex = index + 1;
			} else {
				// 最初のクエリパラメータ分割文字を使う
				m_Separator		=	CONST_FIRST_SEPARATOR;
				m_ParamStartIndex = url.Length + 1;
			}
		}

		/// <summary>
		/// URLにパラメータを付与
		/// </summary>
		/// <typeparam name="T">パラメータの値の型</typeparam>
		/// <param name="key">パラメータのキー</param>
		/// <param name="value">パラメータの値</param>
		/// <returns></returns>
		public UrlBuilder AddParam<T>( string key, T value ) {
			// The value is appended as text with no URI encoding; after the first call, every
			// later parameter uses '&'.
			m_Builder.Append( m_Separator ).Append( key ).Append( '=' ).Append( value );
			m_Separator	=	CONST_NOT_FIRST_SEPARATOR;
			return this;
		}

		/// <summary>
		/// URLにパラメータを付与
		/// URIエンコードはしない
		/// </summary>
		/// <param name="param">エンコードされたパラメータの文字列</param>
		/// <returns></returns>
		public UrlBuilder AddParam( string param ) {
			m_Builder.Append( m_Separator ).Append( param );
			m_Separator	=	CONST_NOT_FIRST_SEPARATOR;
			return this;
		}

		/// <summary>
		/// 作成したURLを文字列として取得
		/// </summary>
		/// <returns></returns>
		public override string ToString() {
			return m_Builder.ToString();
		}

		/// <summary>
		/// URL部分（クエリ・パラメータは省く）を文字列として取得
		/// </summary>
		/// <returns></returns>
		public string ToUrlString() {

			// The separator is still '?' only when the URL had no query and no parameter was
			// added, so the whole text is the URL part.
			if ( m_Separator == CONST_FIRST_SEPARATOR ) {
				return m_Builder.ToString();
			}
			// Cuts before the '?': for "page?x=1" this returns the first 4 characters, "page".
			return m_Builder.ToString( 0, m_ParamStartIndex - 1 );
		}

		/// <summary>
		/// パラメータ部分を文字列として取得
		/// </summary>
		/// <returns></returns>
		public string ToParamString() {
			if ( m_Separator == CONST_FIRST_SEPARATOR ) {
				return string.Empty;
			}
			// For "page?x=1" this returns "x=1".
			return m_Builder.ToString( m_ParamStartIndex, m_Builder.Length - m_ParamStartIndex );
		}
	}
}
