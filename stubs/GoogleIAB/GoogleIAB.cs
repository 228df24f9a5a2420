// Stand-in for Prime31's Google in-app billing plugin (GoogleIAB, GoogleIABManager, GooglePurchase, GoogleSkuInfo), in the global
// namespace. It answers unpaid: the inventory holds no purchases and a purchase fails. Only a test's own call (Pay) makes the next
// purchase of a product succeed. Answers come as events on the next frame, as the plugin's do. A purchase is signed with the key
// init was given (HMAC-SHA256 of its originalJson, in Base64), which the server stand-in verifies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class GooglePurchase
{
	public string packageName { get; set; }
	public string orderId { get; set; }
	public string productId { get; set; }
	public string developerPayload { get; set; }
	public long purchaseTime { get; set; }
	public int purchaseState { get; set; }
	public string purchaseToken { get; set; }
	public string signature { get; set; }
	public string originalJson { get; set; }
}

public class GoogleSkuInfo
{
	public string productId { get; set; }
	public string price { get; set; }
}

public static class GoogleIABManager
{
	public static event Action billingSupportedEvent;
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
	public static event Action<GooglePurchase> purchaseSucceededEvent;
	public static event Action<string> purchaseFailedEvent;
	public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
	public static event Action<string> consumePurchaseFailedEvent;

	internal static void BillingSupported() { if (billingSupportedEvent != null) billingSupportedEvent(); }
	internal static void InventorySucceeded(List<GooglePurchase> p, List<GoogleSkuInfo> s) { if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(p, s); }
	internal static void PurchaseSucceeded(GooglePurchase p) { if (purchaseSucceededEvent != null) purchaseSucceededEvent(p); }
	internal static void PurchaseFailed(string e) { if (purchaseFailedEvent != null) purchaseFailedEvent(e); }
	internal static void ConsumeSucceeded(GooglePurchase p) { if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(p); }
	internal static void ConsumeFailed(string e) { if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(e); }
}

public static class GoogleIAB
{
	class Runner : MonoBehaviour { }

	static readonly List<GooglePurchase> s_Owned = new List<GooglePurchase>();
	static readonly HashSet<string> s_Paid = new HashSet<string>();
	static Runner s_Runner;
	static string s_Key = "";

	/// <summary>For a test only: the next purchase of this product is paid.</summary>
	public static void Pay(string productId) { s_Paid.Add(productId); }
	/// <summary>For a test only: forgets every payment and owned purchase.</summary>
	public static void Reset() {
		s_Owned.Clear();
		s_Paid.Clear();
	}

	static void Later(Action action) {
		if (s_Runner == null) {
			GameObject go = new GameObject("GoogleIAB");
			UnityEngine.Object.DontDestroyOnLoad(go);
			s_Runner = go.AddComponent<Runner>();
		}
		s_Runner.StartCoroutine(Next(action));
	}
	static IEnumerator Next(Action action) {
		yield return null;
		action();
	}

	public static void init(string publicKey) {
		s_Key = publicKey;
		Later(GoogleIABManager.BillingSupported);
	}
	public static void enableLogging(bool shouldEnable) { }
	public static void setAutoVerifySignatures(bool shouldVerify) { }

	public static void queryInventory(string[] skus) {
		List<GooglePurchase> owned = s_Owned.Where(p => skus.Contains(p.productId)).ToList();
		List<GoogleSkuInfo> infos = skus.Select(s => new GoogleSkuInfo { productId = s }).ToList();
		Later(() => GoogleIABManager.InventorySucceeded(owned, infos));
	}

	public static void purchaseProduct(string sku) {
		Debug.Log("[GoogleIAB] purchase " + sku + (s_Paid.Contains(sku) ? ": paid" : ": unpaid"));
		if (!s_Paid.Remove(sku)) {
			Later(() => GoogleIABManager.PurchaseFailed("User canceled"));
			return;
		}
		string orderId = "order." + (s_Owned.Count + 1);
		string json = MiniJSON.Json.Serialize(new Dictionary<string, object> { { "orderId", orderId }, { "productId", sku }, { "purchaseState", 0 } });
		GooglePurchase purchase = new GooglePurchase { productId = sku, orderId = orderId, originalJson = json,
			signature = Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes(s_Key), Encoding.UTF8.GetBytes(json))) };
		s_Owned.Add(purchase);
		Later(() => GoogleIABManager.PurchaseSucceeded(purchase));
	}

	public static void consumeProduct(string sku) {
		GooglePurchase purchase = s_Owned.FirstOrDefault(p => p.productId == sku);
		if (purchase == null) {
			Later(() => GoogleIABManager.ConsumeFailed("Item not owned"));
			return;
		}
		s_Owned.Remove(purchase);
		Later(() => GoogleIABManager.ConsumeSucceeded(purchase));
	}
}
