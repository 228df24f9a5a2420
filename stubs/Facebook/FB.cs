// Stand-in for the Facebook SDK's FB: Init calls back at once; nobody is ever logged in, and Login answers cancelled.
public delegate void InitDelegate();
public delegate void HideUnityDelegate(bool isUnityShown);
public delegate void FacebookDelegate(FBResult result);

public class FBResult
{
	public string Error { get; set; }
	public string Text { get; set; }
}

public static class FB
{
	public static bool IsLoggedIn { get { return false; } }
	public static string UserId { get { return ""; } }

	/// <summary>Answers at once with a cancelled login.</summary>
	public static void Login(string scope, FacebookDelegate callback = null) {
		UnityEngine.Debug.Log("[FB] Login " + scope + ": cancelled");
		if (callback != null) {
			callback(new FBResult { Text = "{\"is_logged_in\":false,\"cancelled\":true}" });
		}
	}

	public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null) {
		UnityEngine.Debug.Log("[FB] Init");
		if (onInitComplete != null) {
			onInitComplete();
		}
	}
}
