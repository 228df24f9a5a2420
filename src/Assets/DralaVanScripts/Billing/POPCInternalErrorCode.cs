/// <summary>
/// サーバーの課金関連エラーコード
/// </summary>
public enum POPCInternalErrorCode : uint
{
    Receipt_Verify_Error = 1101,    // レシート検証エラー
}
