// Stand-in for UnityEngine's Application, Time, PlayerPrefs, Screen, SystemInfo, Resources, Debug and the script attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public enum RuntimePlatform { Android = 11, IPhonePlayer = 8, LinuxPlayer = 13 }

	public static class Application
	{
		internal static int s_LoadedLevel = -1;

		public static int loadedLevel { get { return s_LoadedLevel; } }
		public static void LoadLevel(int index) { Engine.RequestLevel(index); }
		/// <summary>
		/// Always Android in this stub, unlike Unity, which reports the platform the player
		/// actually runs on.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static int targetFrameRate { get; set; }

		/// <summary>The folder named by GAME_DATA_DIR, else one under the system temp folder.</summary>
		public static string persistentDataPath {
			get {
				string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				if (string.IsNullOrEmpty(dir)) {
					dir = Path.Combine(Path.GetTempPath(), "dralavan-data");
				}
				Directory.CreateDirectory(dir);
				return dir;
			}
		}
		public static string temporaryCachePath {
			get {
				string dir = Path.Combine(persistentDataPath, "cache");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		/// <summary>The last URL handed to the system (the stand-in's record).</summary>
		public static string openedURL { get; private set; }
		public static void OpenURL(string url) {
			openedURL = url;
			Console.WriteLine("[OpenURL] " + url);
		}
		/// <summary>
		/// Only writes a line in this stub and the game keeps running, unlike a Unity player, which
		/// Quit shuts down.
		/// </summary>
		public static void Quit() { Console.WriteLine("[Quit]"); }
	}

	public static class Time
	{
		public static float time { get { return (float)Engine.s_Time; } }
		public static float deltaTime { get; internal set; }
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get { return Engine.frameCount; } }
	}

	/// <summary>Kept in memory, written to prefs.json in the data folder on Save().</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, JsonElement> s_Values;
		static string s_Path;

		static Dictionary<string, JsonElement> Values {
			get {
				string path = Path.Combine(Application.persistentDataPath, "prefs.json");
				if (s_Values == null || s_Path != path) {
					s_Path = path;
					s_Values = File.Exists(path)
						? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path))
						: new Dictionary<string, JsonElement>();
				}
				return s_Values;
			}
		}

		static void Set(string key, object value) {
			Values[key] = JsonSerializer.SerializeToElement(value);
			Debug.Log("[PlayerPrefs] " + key + " = " + value);
		}
		static JsonElement Get(string key) {
			JsonElement e;
			Values.TryGetValue(key, out e);
			Debug.Log("[PlayerPrefs] " + key + (e.ValueKind == JsonValueKind.Undefined ? " (unset)" : " -> " + e));
			return e;
		}
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value); }
		public static int GetInt(string key, int defaultValue = 0) {
			JsonElement e = Get(key);
			return e.ValueKind == JsonValueKind.Number ? e.GetInt32() : defaultValue;
		}
		public static float GetFloat(string key, float defaultValue = 0f) {
			JsonElement e = Get(key);
			return e.ValueKind == JsonValueKind.Number ? e.GetSingle() : defaultValue;
		}
		public static string GetString(string key, string defaultValue = "") {
			JsonElement e = Get(key);
			return e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
		}
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { Values.Remove(key); }
		public static void Save() {
			string json = JsonSerializer.Serialize(Values);
			File.WriteAllText(s_Path, json);
		}
		/// <summary>Forgets what is in memory, so the next read comes from the file.</summary>
		public static void Reload() { s_Values = null; }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed at 640 by 1136 in this stub, unlike Unity, which reports the device's current
		/// screen size.
		/// </summary>
		public static int width { get { return 640; } }
		public static int height { get { return 1136; } }
		public static int sleepTimeout { get; set; }
	}

	public static class SystemInfo
	{
		public static string operatingSystem { get { return "Android OS (headless)"; } }
		public static string deviceModel { get { return "Headless"; } }
	}

	/// <summary>What the build's Resources folders hold: only what the host registers; anything else is absent.</summary>
	public static class Resources
	{
		static readonly Dictionary<string, Func<Object>> s_Assets = new Dictionary<string, Func<Object>>();

		public static void Register(string path, Func<Object> make) { s_Assets[path] = make; }
		public static Object Load(string path) {
			Func<Object> make;
			return s_Assets.TryGetValue(path, out make) ? make() : null;
		}
		public static Object Load(string path, Type type) {
			Object o = Load(path);
			return o != null && type.IsInstanceOfType(o) ? o : null;
		}
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("[Warning] " + message); }
		public static void LogError(object message) { Console.WriteLine("[Error] " + message); }
		public static void LogException(Exception exception) { Console.WriteLine("[Exception] " + exception); }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		internal readonly Type m_Type0, m_Type1;
		public RequireComponent(Type type) { m_Type0 = type; }
		public RequireComponent(Type type, Type type2) { m_Type0 = type; m_Type1 = type2; }
	}
}
