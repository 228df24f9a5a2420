// Stand-in for the Tapjoy SDK: the connect events are held and never raised (no network to Tapjoy here); a purchase is printed.
namespace TapjoyUnity
{
	public static class Tapjoy
	{
		public delegate void OnConnectSuccessHandler();
		public delegate void OnConnectFailureHandler();

		public static event OnConnectSuccessHandler OnConnectSuccess;
		public static event OnConnectFailureHandler OnConnectFailure;

		public static void TrackPurchase(string productId, string currencyCode, double price) {
			UnityEngine.Debug.Log("[Tapjoy] purchase " + productId + " " + price + " " + currencyCode);
		}
	}
}
