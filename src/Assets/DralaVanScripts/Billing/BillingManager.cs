/*
 * Wraps the GoogleIAB plugin in a scene-persistent singleton that routes the plugin's static
 * events to one pending pair of success and failure callbacks. Each public call replaces that
 * pair, so only the latest request's callbacks hear about later events. A purchase runs in two
 * store steps: purchaseProduct raises a purchase success event, that purchase is consumed
 * immediately, and only the consume success passes the GooglePurchase to the success callback. An
 * inventory query passes the list of unconsumed purchases instead. Purchase and consume failures
 * show a store error alert and call the failure callback after it is closed.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Beldarel;

public class BillingManager : SingletonMonoBehaviour<BillingManager>
{
    private Action<object> mOnSuccess = null;
    private Action<string> mOnFailed = null;
    /// <summary>
    /// Set while an inventory query or consume is in flight, and cleared by their result events;
    /// WaitAsyncProcess polls it.
    /// </summary>
    private bool mExitAsyncProccess = false;

    readonly string mPublicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";

    void Awake()
    {
        base.Awake();
        // Keeps the object alive across scene loads, so coroutines that Billing starts on it are
        // not stopped.
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        // Initialises the plugin with the key, then enables logging and automatic signature
        // verification.
        GoogleIAB.init(mPublicKey);
        GoogleIAB.enableLogging(true);

        GoogleIAB.setAutoVerifySignatures(true);
    }


    void Update()
    {

    }

    /// <summary>
    /// Handlers are added here and removed in OnDisable in matching pairs. A disabled manager
    /// therefore ignores plugin events, and re-enabling it does not subscribe twice.
    /// </summary>
    void OnEnable()
    {
        GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
        GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
        GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
        GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent;
        GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
        GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
        GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
        GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
    }
    void OnDisable()
    {
        GoogleIABManager.billingNotSupportedEvent -= billingNotSupportedEvent;
        GoogleIABManager.billingSupportedEvent -= billingSupportedEvent;
        GoogleIABManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
        GoogleIABManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= purchaseCompleteAwaitingVerificationEvent;
        GoogleIABManager.purchaseFailedEvent -= purchaseFailedEvent;
        GoogleIABManager.purchaseSucceededEvent -= purchaseSucceededEvent;
        GoogleIABManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
        GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
    }

    // デバッグ用
    void DebugSuccess(object arg)
    {
        GooglePurchase purchase = arg as GooglePurchase;

    }
    // デバッグ用
    void DebugFailed(string error)
    {
    }

    /// <summary>
    /// Only starts the store purchase; the result arrives later through the purchase and consume
    /// events.
    /// </summary>
    public void BuyItem(string productId, Action<object> onSuccess, Action<string> onFailed)
    {
        mOnSuccess = onSuccess;
        mOnFailed = onFailed;

        GoogleIAB.purchaseProduct(productId);
    }

    public void RestoreItem()
    {

    }

    public void Release()
    {

    }

    void billingNotSupportedEvent(string error)
    {
        if (mOnFailed != null)
            mOnFailed("billingNotSupportedEvent: " + error);
    }

    void billingSupportedEvent()
    {

    }

    void consumePurchaseFailedEvent(string error)
    {
        mExitAsyncProccess = false;

        DisplayPurchaseError(() =>
        {
            if (mOnFailed != null)
                mOnFailed("consumePurchaseFailedEvent: " + error);
        });
    }

    /// <summary>
    /// The purchase reaches the success callback only after consumption, which is the point Billing
    /// waits for before saving the receipt.
    /// </summary>
    void consumePurchaseSucceededEvent(GooglePurchase purchase)
    {

        // 正常にサーバー側でコンシューム終了した時に来る
        if (mOnSuccess != null)
            mOnSuccess(purchase);

        mExitAsyncProccess = false;
    }

    void purchaseCompleteAwaitingVerificationEvent(string purchaseData, string signature)
    {

    }

    void purchaseFailedEvent(string error)
    {
        DisplayPurchaseError(() =>
        {
            if (mOnFailed != null)
                mOnFailed("purchaseFailedEvent: " + error);
        });
    }

    /// <summary>
    /// Each successful purchase is consumed at once, so the success callback fires from the consume
    /// event rather than from here.
    /// </summary>
    void purchaseSucceededEvent(GooglePurchase purchase)
    {
        // Googleから購入物をコンシュームしておく。
        GoogleIAB.consumeProduct(purchase.productId);
    }

    void queryInventoryFailedEvent(string error)
    {
        mExitAsyncProccess = false;

        // 通信とかなんかに失敗した
        mOnFailed("queryInventoryFailedEvent: " + error);
    }

    /// <summary>
    /// Passes only the purchase list to the callback; the sku details are not forwarded.
    /// </summary>
    void queryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
    {
        mExitAsyncProccess = false;

        // 成功
        if (mOnSuccess != null)
            mOnSuccess(purchases);
    }

    public void QueryInventory(string[] productIds, Action<object> onSuccess, Action<string> onFailed)
    {
        mOnFailed = onFailed;
        mOnSuccess = onSuccess;

        mExitAsyncProccess = true;
        StartCoroutine(WaitAsyncProcess());

        GoogleIAB.queryInventory(productIds);
    }

    /// <summary>
    /// Callbacks default to null, and assigning them replaces any pending pair. A call without
    /// callbacks therefore leaves the next events with no handler.
    /// </summary>
    public void ConsumePurchase(string productId, Action<object> onSuccess = null, Action<string> onFailed = null)
    {
        StartCoroutine(WaitAsyncProcess());
        mExitAsyncProccess = true;

        GoogleIAB.consumeProduct(productId);

        mOnSuccess = onSuccess;
        mOnFailed = onFailed;
    }

    /// <summary>
    /// Yields one frame at a time while the flag is set, and ends once a result event clears it.
    /// </summary>
    IEnumerator WaitAsyncProcess()
    {
        while (mExitAsyncProccess)
        {
            yield return null;
        }
    }

    /// <summary>
    /// The alert asks the user to tap the same-priced purchase button again later and says resuming
    /// will not charge again; the callback runs after the alert is closed.
    /// </summary>
    public void DisplayPurchaseError(Action callback = null)
    {
        Alert.show(string.Empty, "Google決済サーバーとの接続でエラーが発生しました。\n課金決済が途中中断されている可能性があるため時間をおいて再度、同額の「購入」ボタンをタップしてください。\n\n※決済処理再開による新たな課金は発生いたしません。", () =>
        {
            if (callback != null) callback();
        });
    }
}
