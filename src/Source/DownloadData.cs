/*
 * Holds one entry of the server's download list and fetches it. SetData reads the code, URL and
 * encryption flag from a JSON object and derives the local save path from the URL. Download
 * requests the URL, shows an alert and retries on error or stall, then writes text or bytes under
 * "Assets/" through DralaVanFile.
 */
using System;
using System.Collections;
using Beldarel;
using UnityEngine;

public class DownloadData
{
	/// <summary>
	/// Json and Text entries are saved as text; Asset and Bin are saved as raw bytes.
	/// </summary>
	public enum eDownloadCd
	{
		Json = 1,
		Asset,
		Bin,
		Text
	}

	/// <summary>
	/// Seconds a request may run with no change in either download or upload progress before it
	/// counts as timed out.
	/// </summary>
	private readonly float READONLY_TIMEOUT = 20f;

	private string m_SaveName;

	private Downloader m_Downloader;

	public ulong download_cd { get; private set; }

	public string download_url { get; private set; }

	public int encryption_flag { get; private set; }

	public DownloadData()
	{
		download_cd = 0uL;
		download_url = string.Empty;
		encryption_flag = 0;
		m_SaveName = string.Empty;
	}

	public void SetData(object obj, Downloader downloader)
	{
		Data_base jsonData = new Data_base(obj);
		download_cd = jsonData.GetULong("download_cd");
		download_url = jsonData.GetString("download_url");
		encryption_flag = jsonData.GetInt("encryption_flag");
		m_SaveName = UrlToRelativePath(download_url);
		m_Downloader = downloader;
	}

	public IEnumerator Download()
	{
		string text;
		byte[] saveByte;
		// A save path with a ".." segment is logged and the method ends without any request.
		if (!IsWithinSaveFolder(m_SaveName))
		{
			Debug.LogError("invalid download path: " + m_SaveName);
			yield break;
		}
		while (true)
		{
			using (WWW www = new WWW(download_url))
			{
				float stockV = 0f;
				float stockU = 0f;
				float stockCount = 0f;
				bool isTimeOut = false;
				// The counter grows only while both progress values stay the same and resets on
				// any change, so a slow transfer that keeps moving never times out.
				while (!www.isDone)
				{
					if (stockV == www.progress && stockU == www.uploadProgress)
					{
						stockCount += Time.deltaTime;
					}
					else
					{
						stockCount = 0f;
						stockV = www.progress;
						stockU = www.uploadProgress;
					}
					if (stockCount > READONLY_TIMEOUT)
					{
						isTimeOut = true;
						break;
					}
					yield return null;
				}
				if (isTimeOut || !string.IsNullOrEmpty(www.error))
				{
					// Waits for the player to dismiss the alert, then continue starts a fresh
					// request. The loop repeats until one request succeeds.
					yield return m_Downloader.StartCoroutine(Alert());
					continue;
				}
				text = null;
				saveByte = null;
				if (IsStringData())
				{
					text = www.text;
				}
				else
				{
					saveByte = www.bytes;
				}
				yield return DralaVanFile.Start(delegate(DralaVanFile file)
				{
					// Any nonzero flag becomes 1.
					int encrypt = ((encryption_flag != 0) ? 1 : 0);
					if (text != null)
					{
						file.SaveText(encrypt, "Assets/" + m_SaveName, text, true);
					}
					else
					{
						file.SaveBytes(encrypt, "Assets/" + m_SaveName, saveByte, true);
					}
				});
			}
			break;
		}
	}

	private IEnumerator Alert()
	{
		bool close = false;
		Beldarel.Alert.show(string.Empty, "接続に失敗しました\nリトライします", delegate
		{
			close = true;
		});
		while (!close)
		{
			yield return null;
		}
	}

	/// <summary>
	/// Keeps what follows the last "download/", then strips the first platform prefix found. For
	/// example, ".../download/and/img/a.png" becomes "and/img/a.png" and then "img/a.png".
	/// ".../download/data.json" has no prefix, so it becomes "master/data.json".
	/// </summary>
	public static string UrlToRelativePath(string fullPath)
	{
		string wordEnd = "download/";
		string relativePath = fullPath;
		if (relativePath.LastIndexOf(wordEnd) >= 0)
		{
			relativePath = relativePath.Substring(relativePath.LastIndexOf(wordEnd) + wordEnd.Length);
		}
		bool isMaster = true;
		foreach (string deletePrefix in new string[3] { "ios/", "and/", "common/" })
		{
			if (relativePath.LastIndexOf(deletePrefix) >= 0)
			{
				relativePath = relativePath.Substring(relativePath.LastIndexOf(deletePrefix) + deletePrefix.Length);
				isMaster = false;
				break;
			}
		}
		if (isMaster)
		{
			relativePath = "master/" + relativePath;
		}
		return relativePath;
	}

	private bool IsStringData()
	{
		return download_cd == (ulong)eDownloadCd.Json || download_cd == (ulong)eDownloadCd.Text;
	}

	/// <summary>
	/// Splitting on both separators also catches a "..\" segment.
	/// </summary>
	private static bool IsWithinSaveFolder(string relativePath)
	{
		string[] segments = relativePath.Split('/', '\\');
		foreach (string segment in segments)
		{
			if (segment == "..")
			{
				return false;
			}
		}
		return true;
	}
}
