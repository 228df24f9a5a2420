/*
 * Opens the given store URL, and does nothing for a null or empty URL.
 */
using UnityEngine;

/// <summary>
/// ストアのアプリページを開く
/// </summary>
public static class StoreUpdate
{
	public static void goToStore(string url)
	{
		if (!string.IsNullOrEmpty(url))
		{
			Application.OpenURL(url);
		}
	}
}
