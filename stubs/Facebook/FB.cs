// Stand-in for the Facebook SDK's FB: Init calls back at once; nobody is ever logged in.
public delegate void InitDelegate();
public delegate void HideUnityDelegate(bool isUnityShown);

public static class FB
{
	public static bool IsInitialized { get; private set; }
	public static bool IsLoggedIn { get { return false; } }

	public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null) {
		IsInitialized = true;
		UnityEngine.Debug.Log("[FB] Init");
		if (onInitComplete != null) {
			onInitComplete();
		}
	}
}
