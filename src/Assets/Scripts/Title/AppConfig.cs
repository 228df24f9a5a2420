/// <summary>
/// アプリ設定
/// </summary>
public static class AppConfig
{
	/// <summary>
	/// ライフ回復に使うキューブ数（ログイン時に設定）
	/// </summary>
	public static int healLifeSpendCube;
}
