// Stand-in for the game's bridge to the native Partytrack plugin: each call is printed and returns.
public static class PartytrackBypass
{
	public enum eEvent
	{
		user_regist_finish,
		download_finish,
		T02_1,
		T02_2,
		T02_3,
		T02_4,
		T02_5,
	}

	public static void start() { UnityEngine.Debug.Log("[Partytrack] start"); }
	public static void sendEvent(eEvent e) { UnityEngine.Debug.Log("[Partytrack] event " + e); }
	public static void sendPayment(string itemName, int itemNum, string currency, int price) {
		UnityEngine.Debug.Log("[Partytrack] payment " + itemName + " x" + itemNum + " " + price + " " + currency);
	}
}
