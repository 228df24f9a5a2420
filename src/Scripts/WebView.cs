/*
 * Keeps one persistent GameObject that polls a WebMediator web view each frame. Open converts the
 * on-screen placement of an NGUI backBoard into pixel margins, creates the DontDestroyOnLoad host
 * on first use and starts the web view; Close hides it. Receivers can be added or removed at any
 * time, and each polled message goes to all of them in the order they were added.
 */
using UnityEngine;
using System;

// WebViewまわり
public class WebView : MonoBehaviour
{
	private	static	GameObject					s_Instance;			// WebView用の隠し場所
	private	static	bool						s_IsWebViewEnable;	// これがオンのときにupdateで自作から呼ばれる
	private	static	Action<WebMediatorMessage>	s_MessageProc;		

	private void Awake()
	{
		// 一個あれば十分。
		if(s_Instance != this.gameObject)
		{
			// Any WebView component other than the one created by Open destroys its GameObject.
			// s_Instance is assigned before AddComponent, so the created one survives its own
			// Awake.
			Destroy(this.gameObject);
		}

	}

	// WebView起動
	public	static	void	Open( string url, Transform backBoard)
	{
		// ダイアログのサイズとか場所をゲットして、webview用にはめなおす
		float	normal	=	(float)Screen.height / (float)(GameObject.FindObjectOfType<UIRoot>()).manualHeight ;
		// The factor above turns UI units into pixels: a 1920-pixel-high screen with manualHeight
		// 1280 gives 1.5. Y is flipped because the margins count downward from the top of the
		// screen.
		Vector3	pos		=	backBoard.localPosition * normal;
		pos.y	*=	-1;
		Vector3	ofs		=	new Vector3( (float)(Screen.width/2), (float)(Screen.height/2), 0 );
		Vector3 scale	=	backBoard.localScale * normal;

		// Example on a 1080×1920 screen with factor 1.5: a board at the origin sized 600×800
		// becomes 900×1200 pixels. That gives left 540-450 = 90, up 960-600 = 360, right 90 and
		// down 360.
		float	left	=	ofs.x + pos.x - scale.x*0.5f;
		float	up		=	ofs.y + pos.y - scale.y*0.5f;
		float	right	=	Screen.width	- ( ofs.x + pos.x + scale.x*0.5f );
		float	down	=	Screen.height	- ( ofs.y + pos.y + scale.y*0.5f );
		
		// 受け取り用のGameObject
		if( s_Instance == null )
		{
			s_Instance	=	new GameObject( "WebView" );
			s_Instance.AddComponent<WebView>();

			DontDestroyOnLoad( s_Instance );
		}

		Init( url, (int)(left), (int)(up), (int)(right), (int)(down) );
	}

	// WebView終了
	public	static	void	Close()
	{
		Disable();
	}

	// 受け取り先追加
	public	static	void	AddMessageProcReceiver(Action<WebMediatorMessage> messageReceiver)
	{
		s_MessageProc	+=	messageReceiver;
	}

	// 受け取り先削除
	public static void RemoveMessageProcReceiver(Action<WebMediatorMessage> messageReceiver)
	{
		s_MessageProc -= messageReceiver;
	}

	// ここから先はプライベートorインターナル。
	private	static	void	Init(string url, int mLeft, int mTop, int mRight, int mBottom)
	{
		WebMediator.Install();
		WebMediator.MakeTransparentWebViewBackground();
		WebMediator.LoadUrl(url);
		WebMediator.SetMargin (mLeft, mTop, mRight, mBottom);
		WebMediator.Show();

		s_IsWebViewEnable	=	true;
	}
		
	private	void	Update()
	{
		// Nothing is polled after Close until the next Open.
		if( s_IsWebViewEnable )
		{
			//Control the web view.
			WebMediatorMessage	message	=	WebMediator.PollMessage();
			if( message != null )
			{
				MessageProc( message );
			}
		}
	}

	private	static	void	Disable()
	{
		if( s_IsWebViewEnable )
		{
			WebMediator.Hide( true );
			s_IsWebViewEnable	=	false;
		}
	}

	private	void	MessageProc( WebMediatorMessage message	)
	{
		if( s_MessageProc != null )
		{
			s_MessageProc( message );
		}
	}

}
