/// <summary>
/// コンシューム済みの購入情報（サーバーの応答まで一時ファイルに残す）
/// </summary>
public class SaveGooglePurchase
{
    /// <summary>
    /// These nine public fields match the nine GooglePurchase properties one for one. SetData and
    /// GetData copy every one, so a field added here must be added to both methods.
    /// </summary>
    public string packageName;
    public string orderId;
    public string productId;
    public string developerPayload;
    public long purchaseTime;
    public int purchaseState;
    public string purchaseToken;
    public string signature;
    public string originalJson;

    /// <summary>
    /// Copies each value from data into this object. data must not be null, because its members are
    /// read directly.
    /// </summary>
    public void SetData(GooglePurchase data)
    {
        packageName = data.packageName;
        orderId = data.orderId;
        productId = data.productId;
        developerPayload = data.developerPayload;
        purchaseTime = data.purchaseTime;
        purchaseState = data.purchaseState;
        purchaseToken = data.purchaseToken;
        signature = data.signature;
        originalJson = data.originalJson;
    }

    /// <summary>
    /// Builds a new GooglePurchase from the stored fields, so the caller gets an object separate
    /// from this one.
    /// </summary>
    public GooglePurchase GetData()
    {
        GooglePurchase data = new GooglePurchase();
        data.packageName = packageName;
        data.orderId = orderId;
        data.productId = productId;
        data.developerPayload = developerPayload;
        data.purchaseTime = purchaseTime;
        data.purchaseState = purchaseState;
        data.purchaseToken = purchaseToken;
        data.signature = signature;
        data.originalJson = originalJson;
        return data;
    }
}
