// Stand-in for UnityEngine's WWW, WWWForm and AssetBundle: real HTTP through HttpClient (GET, and POST with the form),
// file:// reads a file. The request completes when the WWW is made, so runs repeat exactly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
	public sealed class WWW : IDisposable
	{
		static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

		public string url { get; private set; }
		public byte[] bytes { get; private set; }
		public string error { get; private set; }
		public bool isDone { get { return true; } }
		public float progress { get { return 1f; } }
		public float uploadProgress { get { return 1f; } }
		public string text { get { return bytes == null ? "" : Encoding.UTF8.GetString(bytes); } }
		public Texture2D texture { get { return new Texture2D(1, 1); } }
		public AssetBundle assetBundle { get { return error == null ? new AssetBundle(url, text.Trim()) : null; } }

		public WWW(string url) : this(url, (byte[])null) { }
		public WWW(string url, WWWForm form) : this(url, form.data) { }
		public WWW(string url, byte[] postData) {
			this.url = url;
			try {
				if (url.StartsWith("file://")) {
					bytes = File.ReadAllBytes(url.Substring("file://".Length));
					return;
				}
				HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
				if (postData != null) {
					request.Content = new ByteArrayContent(postData);
					request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
				}
				using (HttpResponseMessage response = s_Client.Send(request)) {
					bytes = response.Content.ReadAsByteArrayAsync().Result;
					if (!response.IsSuccessStatusCode) {
						error = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
			} catch (Exception e) {
				error = e.InnerException != null ? e.InnerException.Message : e.Message;
			}
		}

		public void Dispose() { }
		public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }
	}

	public sealed class WWWForm
	{
		readonly StringBuilder m_Body = new StringBuilder();

		public void AddField(string fieldName, string value) {
			if (m_Body.Length > 0) {
				m_Body.Append('&');
			}
			m_Body.Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value ?? ""));
		}
		public void AddField(string fieldName, int value) { AddField(fieldName, value.ToString()); }
		public byte[] data { get { return Encoding.UTF8.GetBytes(m_Body.ToString()); } }
	}

	/// <summary>A bundle's assets are blank placeholders: art is not part of this build. The bundle file names the type of its
	/// main asset (AudioClip, Texture2D, TextAsset; else a prefab, an inactive placeholder GameObject).</summary>
	public sealed class AssetBundle : Object
	{
		readonly string m_Type;

		public AssetBundle(string name, string mainAssetType) {
			this.name = name;
			m_Type = mainAssetType;
		}
		public Object mainAsset {
			get {
				switch (m_Type) {
				case "AudioClip": return new AudioClip(name);
				case "Texture2D": return new Texture2D(1, 1);
				case "TextAsset": return new TextAsset(name);
				}
				GameObject prefab = new GameObject(name);
				prefab.m_Placeholder = true;
				prefab.m_Active = false;
				return prefab;
			}
		}
		public void Unload(bool unloadAllLoadedObjects) { }
	}
}
