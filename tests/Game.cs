// Starts the game as the host does, in a fresh data folder, for one test.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Game
{
	/// <summary>A fresh data folder, as on a phone where the game was never run.</summary>
	public static string NewDataFolder() {
		string dir = Path.Combine(Path.GetTempPath(), "dralavan-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
		PlayerPrefs.Reload();
		return dir;
	}

	/// <summary>A new launch of the app: empty engine, the game's static tables as a new process has them, scene 0 built.</summary>
	public static void Launch() {
		Engine.Reset();
		foreach (string table in new[] { "colors", "animals", "rightTopIcons", "frameImageNames" }) {
			typeof(Global).GetProperty(table, BindingFlags.Static | BindingFlags.Public).SetValue(null, null);
		}
		SceneTable.Register();
		Engine.LoadScene(0);
	}
}
