// Stand-in for the WebMediator web-view plugin: a web view that "shows" nothing; each call is printed, and no page sends a message.
using System.Collections.Generic;

public class WebMediatorMessage
{
	public string path;
	public Dictionary<string, string> args = new Dictionary<string, string>();
}

public static class WebMediator
{
	/// <summary>The page loaded, until the view is hidden (the stand-in's record).</summary>
	public static string url { get; private set; }

	public static void Install() { }
	public static void MakeTransparentWebViewBackground() { }
	public static void LoadUrl(string url) {
		WebMediator.url = url;
		UnityEngine.Debug.Log("[WebView] " + url);
	}
	public static void SetMargin(int left, int top, int right, int bottom) { }
	public static void Show() { }
	public static void Hide(bool clear) {
		url = null;
		UnityEngine.Debug.Log("[WebView] hidden");
	}
	public static WebMediatorMessage PollMessage() { return null; }
}
