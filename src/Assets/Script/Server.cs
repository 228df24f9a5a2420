using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// HTTP 通信（ハッシュをフォームで送り、結果の WWW を返す）
/// </summary>
public class Server : MonoBehaviour
{
	private static Server instance;

	/// <summary>
	/// post: フォームで POST する（false なら GET のクエリ）
	/// log: 送信と応答をログに出す
	/// urlSuffix: URL の後ろに付ける文字列
	/// </summary>
	public static void Request(string url, Dictionary<string, object> hash, Action<WWW> onSuccess, Func<string, IEnumerator> onError, bool post, bool log, string urlSuffix)
	{
		if (instance == null)
		{
			GameObject obj = new GameObject("Server");
			DontDestroyOnLoad(obj);
			instance = obj.AddComponent<Server>();
		}
		// The suffix is joined before the query, so a GET URL reads url + urlSuffix + query.
		instance.StartCoroutine(instance.RequestCoroutine(url + urlSuffix, hash, onSuccess, onError, post, log));
	}

	private IEnumerator RequestCoroutine(string url, Dictionary<string, object> hash, Action<WWW> onSuccess, Func<string, IEnumerator> onError, bool post, bool log)
	{
		WWWForm form = new WWWForm();
		string query = string.Empty;
		if (hash != null)
		{
			foreach (KeyValuePair<string, object> pair in hash)
			{
				// Null values are sent as empty strings.
				string value = (pair.Value == null) ? string.Empty : pair.Value.ToString();
				form.AddField(pair.Key, value);
				// The first pair starts the query with '?' and later pairs with '&'. For example,
				// {a:1, b:2} gives ?a=1&b=2.
				query += ((query.Length == 0) ? "?" : "&") + WWW.EscapeURL(pair.Key) + "=" + WWW.EscapeURL(value);
			}
		}
		if (log)
		{
			Debug.Log("[Server] " + url + " " + MiniJSON.Json.Serialize(hash));
		}
		WWW www = post ? new WWW(url, form) : new WWW(url + query);
		yield return www;
		if (log)
		{
			Debug.Log("[Server] " + url + " -> " + (string.IsNullOrEmpty(www.error) ? www.text : www.error));
		}
		if (!string.IsNullOrEmpty(www.error))
		{
			if (onError != null)
			{
				// The error coroutine runs to its end before this request's coroutine finishes.
				yield return StartCoroutine(onError(www.error));
			}
		}
		else if (onSuccess != null)
		{
			onSuccess(www);
		}
	}
}
