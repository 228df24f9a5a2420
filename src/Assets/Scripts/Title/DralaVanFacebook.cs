/// <summary>
/// Facebook の状態
/// </summary>
public static class DralaVanFacebook
{
	/// <summary>
	/// Facebook にログインしているか
	/// </summary>
	public static bool Status
	{
		get { return FB.IsLoggedIn; }
	}
}
