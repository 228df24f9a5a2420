/*
 * Drives a consumable in-app purchase from the client to the game server, which credits the cubes
 * and returns the user's new balance. BuyItem stores the caller's callbacks in static fields, then
 * does one of three things: resends a receipt saved to a local file, resends unconsumed purchases
 * found by an inventory query, or starts a new purchase through BillingManager. For a new
 * purchase, the receipt is written to the file before it is sent to the server. The file is
 * removed only after the server accepts it, so a crash or failed request leaves it for the next
 * BuyItem call to resend.
 */
using UnityEngine;
using System.Collections.Generic;
using Beldarel;

public static class Billing
{
    /// <summary>
    /// Path of the pending-receipt file; CheckBillingData tests only whether it exists.
    /// </summary>
    const string billingTempFileName = "Billing/billing";
    const bool receiptCheck = true;
    static System.Action SuccessCallback;
    static System.Action FailedCallback;
    /// <summary>
    /// Blocks overlapping inventory queries. It is set before QueryInventory and cleared in three
    /// places: after the purchase is handed to BillingManager, after the retry coroutine finishes,
    /// or before an inventory retry.
    /// </summary>
    static bool singleFlag;
    /// <summary>
    /// Receives the user's cube total and the cubes just added, both read from the server response
    /// with 0 as the default.
    /// </summary>
    static System.Action<uint, uint> UpdateCallback = null;

    public static void BuyItem(string[] productIds, string productCode, int price, System.Action<uint, uint> updateCallback, System.Action successCallback, System.Action failedCallback)
    {
        // Callbacks are stored before any check, so the latest caller receives every later result,
        // including those from the resumed and retried paths.
        UpdateCallback = updateCallback;
        SuccessCallback = successCallback;
        FailedCallback = failedCallback;

        // A saved receipt takes priority. It is resent after the user dismisses the notice, and no
        // inventory query or new purchase is made.
        if (CheckBillingData())
        {
            // GoogleでBillingExceptionの起こった端末用
            Alert.show(string.Empty, "課金決済完了済みの未処理アイテムがあるため、決済処理を再開します。\n\n※この処理による新たな課金は発生いたしません。",
            () =>
            {
                SendBillingData(productCode, price);
            });
            return;
        }

        // A call made while a query or purchase hand-off is pending returns without calling any
        // callback.
        if (singleFlag)
        {
            return;
        }

        singleFlag = true;

        BillingManager manager = BillingManager.Instance;
        manager.QueryInventory(productIds, retryObject =>
        {
            InventorySuccess(retryObject, productCode, price);
        }, errorCode =>
        {
            // After the user dismisses the error alert, the flag is cleared and the whole call
            // repeats with the same arguments, so the query is retried until it succeeds.
            InventoryFailed(errorCode, () =>
            {
                singleFlag = false;
                BuyItem(productIds, productCode, price, updateCallback, successCallback, failedCallback);
            });
        });
    }

    /// <summary>
    /// Starts a new store purchase. Its success delegate saves the receipt and then sends it to the
    /// server, while a store failure goes straight to FailedCallback.
    /// </summary>
    static void _BuyItem(string productCode, int price)
    {
        System.Action<string> billingFailedDelegate = errMsg =>
        {
            if (FailedCallback != null) FailedCallback();
        };
        var delegteSuccess = MakeBillingSuccessDelegate(productCode, price);

        BillingManager billingManager = BillingManager.Instance;
        billingManager.BuyItem(productCode, delegteSuccess, billingFailedDelegate);
        // Cleared as soon as the purchase is started, not when it completes.
        singleFlag = false;
    }

    /// <summary>
    /// The inventory result is the list of purchases still unconsumed. An empty list means nothing
    /// is pending, so a new purchase begins.
    /// </summary>
    static void InventorySuccess(object retryObject, string productCode, int price)
    {
        List<GooglePurchase> retryPurchases = retryObject as List<GooglePurchase>;
        if (retryPurchases.Count == 0)
        {
            _BuyItem(productCode, price);
        }
        else
        {
            Alert.show(string.Empty, "課金決済完了済みの未処理アイテムがあるため、決済処理を再開します。\n\n※この処理による新たな課金は発生いたしません。",
            () =>
            {
                BillingManager.Instance.StartCoroutine(RetryBuyItem(retryPurchases, productCode, price));
            });
        }
    }

    static void InventoryFailed(string errorCode, System.Action callback)
    {
        Alert.show("通信エラー", "通信に失敗しました。\nリトライします。", callback);
    }

    /// <summary>
    /// Sends each pending purchase to the server one at a time, waiting frame by frame until the
    /// current request reports back before starting the next. Example: with two purchases where the
    /// first fails with a non-receipt error and the second succeeds, both are sent, the second is
    /// consumed, and FailedCallback runs once at the end.
    /// </summary>
    static System.Collections.IEnumerator RetryBuyItem(List<GooglePurchase> retryPurchases, string productCode, int price)
    {
        BillingManager billingManager = BillingManager.Instance;
        uint addCubeCounter = 0;
        bool billingFailed = false;

        foreach (GooglePurchase data in retryPurchases)
        {
            bool dataSaveFlag = false;

            System.Action<object> delegteSuccess = o =>
            {
                PartytrackSendPayment(productCode, price);
                TapjoyUnity.Tapjoy.TrackPurchase(productCode, "JPY", price);

                Data_base result = new Data_base(o);
                uint userCube = Data.GetUInt(result, "user_cube", 0);
                uint addCube = Data.GetUInt(result, "add_cube", 0);

                if (UpdateCallback != null) UpdateCallback(userCube, addCube);

                // Consumption happens only after the server has credited the purchase.
                // ConsumePurchase is called without callbacks, so the store's consume result
                // reaches no handler here.
                billingManager.ConsumePurchase(data.productId);

                addCubeCounter += addCube;
                dataSaveFlag = true;
            };
            System.Action<string> delegteFailed = error =>
            {
                // Receipt Verify Error時の解決策
                if (ServerAccess.code == (uint)POPCInternalErrorCode.Receipt_Verify_Error)
                {
                    billingManager.ConsumePurchase(data.productId);
                }
                else
                {
                    billingFailed = true;
                }
                // Set in both branches so the wait loop below ends once the server replies either
                // way.
                dataSaveFlag = true;
            };

            ServerAccess.Request(
                   "shop/buyCube",
                   new Dictionary<string, object>
                   {
                       {"usr_user_id", Status.instance.userId},
                       {"receipt_json", data.originalJson},
                       {"device_cd", Global.deviceCd},
                       {"signature", data.signature}
                   },
               delegteSuccess,
               delegteFailed
             );

            while (!dataSaveFlag)
            {
                yield return null;
            }

        }
        singleFlag = false;

        if (!billingFailed)
        {
            if (SuccessCallback != null) SuccessCallback();
        }
        else
        {
            if (FailedCallback != null) FailedCallback();
        }
    }

    /// <summary>
    /// Common server call for new receipts and receipts restored from the file; data must be a
    /// GooglePurchase.
    /// </summary>
    static void StartBuyRequest(object data, string productCode, int price)
    {
        GooglePurchase purchaseData = data as GooglePurchase;

        Dictionary<string, object> param = new Dictionary<string, System.Object>();
        param["usr_user_id"] = Status.instance.userId;
        param["receipt_json"] = purchaseData.originalJson;
        param["device_cd"] = Global.deviceCd;
        param["signature"] = purchaseData.signature;

        ServerAccess.Request("shop/buyCube", param, o =>
    {
        BuySuccess(o, productCode, price);
    }, BuyFailed);
    }


    static System.Action<object> MakeBillingSuccessDelegate(string productCode, int price)
    {
        return data =>
        {
            SaveTempBilling(data, () =>
            {
                // コールバックから非同期関数をスタートするとなぜか止まったので一度フレームを送る。
                StartBuyRequest(data, productCode, price);
            });
        };
    }

    static void PartytrackSendPayment(string productCode, int price)
    {
        PartytrackBypass.sendPayment(productCode, 1, "JPY", price);
    }

    /// <summary>
    /// The local receipt file is removed only here, after the server has accepted the receipt.
    /// </summary>
    static void BuySuccess(object data, string productCode, int price)
    {
        PartytrackSendPayment(productCode, price);

        TapjoyUnity.Tapjoy.TrackPurchase(productCode, "JPY", price);

        RemoveTempBilling();

        Data_base result = new Data_base(data);
        uint userCube = Data.GetUInt(result, "user_cube", 0);
        uint addCube = Data.GetUInt(result, "add_cube", 0);

        if (UpdateCallback != null) UpdateCallback(userCube, addCube);

        // SuccessCallback runs only after the user closes the completion notice.
        Alert.show(string.Empty, "購入が完了しました", () =>
        {
            if (SuccessCallback != null) SuccessCallback();
        });
    }

    /// <summary>
    /// The saved receipt file is left in place, so the next BuyItem call resends it.
    /// </summary>
    static void BuyFailed(string error)
    {
        if (FailedCallback != null) FailedCallback();
    }

    /// <summary>
    /// Converts the purchase to SaveGooglePurchase and serializes it as XML into a byte array, then
    /// writes it on BillingManager's coroutine.
    /// </summary>
    static void SaveTempBilling(object data, System.Action callback)
    {
        // ConsumeしてしまうとReceipt情報が不要になるのでそれを使って疑似Receipt情報を作る

        SaveGooglePurchase temp = new SaveGooglePurchase();
        temp.SetData(data as GooglePurchase);
        data = temp;

       System.Type t = data.GetType();
       System.Xml.Serialization.XmlSerializer xmls = new System.Xml.Serialization.XmlSerializer(t);
       System.IO.MemoryStream ms = new System.IO.MemoryStream();
       xmls.Serialize(ms, data);
       byte[] stream = ms.ToArray();

        BillingManager.Instance.StartCoroutine(SaveTempBillingCoroutine(stream, callback));
    }

    static System.Collections.IEnumerator SaveTempBillingCoroutine(byte[] saveData, System.Action callback)
    {
        yield return DralaVanFile.Start(file =>
        {
            byte[] encrypt = saveData;
            file.SaveBytes((uint)DralaVanFile.State.Billing, billingTempFileName, encrypt, true);
        });

        // The callback, which sends the receipt to the server, runs only after the file write has
        // finished.
        if (callback != null) callback();
    }

    static void RemoveTempBilling()
    {
        if (DralaVanFile.Exists(billingTempFileName))
            DralaVanFile.Delete(billingTempFileName);
    }

    static bool CheckBillingData()
    {
        bool result = false;
        if (DralaVanFile.Exists(billingTempFileName))
            result = true;

        return result;
    }

    /// <summary>
    /// Rechecks the file, since it may have been removed while the notice was shown. If it is gone,
    /// the purchase is treated as complete.
    /// </summary>
    static void SendBillingData(string productCode, int price)
    {
        if (CheckBillingData())
        {
            BillingManager.Instance.StartCoroutine(LoadTempBillingCoroutine(productCode, price));
        }
        else
        {
            if (SuccessCallback != null) SuccessCallback();
        }
    }

    /// <summary>
    /// Reverses SaveTempBilling: reads the bytes, deserializes a SaveGooglePurchase, and converts
    /// it back to a GooglePurchase before sending it.
    /// </summary>
    static System.Collections.IEnumerator LoadTempBillingCoroutine(string productCode, int price)
    {
        object data = null;

        yield return DralaVanFile.Start(file =>
        {
            byte[] loadData = file.LoadBytes((uint)DralaVanFile.State.Billing, billingTempFileName);

            System.Type t = typeof(SaveGooglePurchase);
            System.Xml.Serialization.XmlSerializer xmls = new System.Xml.Serialization.XmlSerializer(t);
            System.IO.MemoryStream ms = new System.IO.MemoryStream(loadData);
            data = xmls.Deserialize(ms);
        });


        SaveGooglePurchase temp = data as SaveGooglePurchase;
        data = temp.GetData();

        StartBuyRequest(data, productCode, price);
    }

}
