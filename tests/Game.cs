// Starts the game as the host does, for one test: a fresh data folder, the game-server stand-in on a loopback port, and the
// game's static state as a new process has it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Game
{
	public static GameServer Server { get; private set; }

	/// <summary>A fresh data folder, as on a phone where the game was never run.</summary>
	public static string NewDataFolder() {
		// A new folder per test, so nothing a previous test saved is found.
		string dir = Path.Combine(Path.GetTempPath(), "dralavan-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		// PlayerPrefs are reloaded after the variable changes, so they follow the new folder.
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
		PlayerPrefs.Reload();
		return dir;
	}

	/// <summary>A new server stand-in with its data.json, which the game is pointed at.</summary>
	public static GameServer StartServer() {
		// Only one server runs at a time; the previous one is stopped first.
		if (Server != null) {
			Server.Stop();
		}
		Server = new GameServer();
		// The game is pointed at the URL that Start answers.
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", Server.Start());
		return Server;
	}

	/// <summary>A new launch of the app: empty engine, the game's statics as a new process has them, scene 0 built.</summary>
	public static void Launch() {
		// Order matters: the engine is emptied, then the statics go back, and scene 0 is loaded
		// only once both are fresh, as at a process start.
		Engine.Reset();
		ResetStatics(typeof(Boot).Assembly);
		SceneTable.Register();
		Engine.LoadScene(0);
	}

	/// <summary>A registered player who has seen the opening, on a phone that has not downloaded yet, logs in, downloading
	/// everything (the stage files too), up to the start screen.</summary>
	public static GameServer.Player LogIn(Action<GameServer.Player> before = null, Action<System.Text.Json.Nodes.JsonObject> data = null) {
		GameServer.Player player = NewPlayer(before, data);
		LaunchToStart();
		return player;
	}

	/// <summary>A registered player past the first tutorial who has seen the opening, on a phone that has not downloaded yet
	/// (before: what else the server and the phone keep before the launch; data: the server's data.json as it is changed).</summary>
	public static GameServer.Player NewPlayer(Action<GameServer.Player> before = null, Action<System.Text.Json.Nodes.JsonObject> data = null) {
		NewDataFolder();
		StartServer();
		if (data != null) {
			// Data edits run before the player is made, since a new player is built from the
			// master (its new_player entry, for one).
			data(Server.Master);
		}
		GameServer.Player player = Server.NewPlayer("Hanako");
		player.ScoreattackRelease = 1;
		// Set before before runs, so a test can still override it.
		PlayerPrefs.SetInt(Global.PlayerPrefsKey.openingSkip, 1);
		if (before != null) {
			before(player);
		}
		// MasterVersion 0 is older than the server's, so the launch downloads. LaunchToStart waits
		// for the version to become 1.
		DralaVanFile.Start(file => file.SaveText(1, "user", MiniJSON.Json.Serialize(new Dictionary<string, object> {
			{ "UserID", player.UserId }, { "LoginHash", player.LoginHash }, { "MasterVersion", 0 }, { "FacebookUserID", "" } }), false));
		return player;
	}

	/// <summary>Launches the app, which downloads what the server lists, up to the start screen.</summary>
	public static void LaunchToStart() {
		Launch();
		// Version 1 means the download has finished; the end button is tapped only then.
		RunUntil(() => Status.instance.masterVersion == 1);
		Tap("DataUpdate.ButtonEndDownLoad");
		RunUntil(() => GameObject.Find("startObj") != null);
	}

	/// <summary>From the start screen, the start button, until the title is up.</summary>
	public static void ToTitle() {
		Tap("StartScreen.OnClickButtonStart");
		RunUntil(() => Find<Title>() != null && DralaVanFade.IsEndFadeIn());
	}

	/// <summary>From the start screen, the ranking scene as the title's score button opens it.</summary>
	public static void OpenRanking() {
		ToTitle();
		Tap("Title.ButtonScore");
		RunUntil(() => Application.loadedLevel == Scene.Ranking && DralaVanFade.IsEndFadeIn());
	}

	/// <summary>From the start screen, stage select as the title's story button opens it, once the area list is up.</summary>
	public static void OpenStageSelect() {
		ToTitle();
		Tap("Title.ButtonStory");
		RunUntil(() => Find<AreaSelect>() != null && GameObject.Find("window") != null);
		Engine.RunSeconds(1);
	}

	/// <summary>The area's stage list (of the tab shown), then the stage info of the stage.</summary>
	public static void OpenStage(int area, int stage) {
		// An area's object is named by its id, so area 2 is tapped as "2.Selected".
		Tap(area + ".Selected");
		RunUntil(() => Find<ButtonStage>() != null);
		Tap("ButtonStage#" + stage + ".Selected");
	}

	/// <summary>The stage info's item select: each item's button, then OK.</summary>
	public static void ChooseItems(params ItemManager.ItemType[] items) {
		Tap("StageInfo.ButtonItem");
		foreach (ItemManager.ItemType item in items) {
			Tap("ButtonItemSelect#" + Nth<ButtonItemSelect>(b => b.mst.mst_item_id == (ulong)item) + ".ButtonPush");
		}
		Tap("ItemSelect.OnClickItem");
	}

	/// <summary>Runs frames until the condition holds (at most ten minutes of game time).</summary>
	public static void RunUntil(Func<bool> condition) {
		// On failure the message carries the scene and every engine error.
		Assert.True(Engine.RunUntil(condition), "the game did not get there (scene " + Application.loadedLevel + ")"
			+ string.Concat(Engine.Errors.Select(e => "\n" + e)));
	}

	public static void Tap(string typeAndMethod, string arg = null) {
		Commands.Tap(typeAndMethod, arg);
		// Game time runs after each tap, so the tap's effects are in place before the next step or
		// assertion.
		Engine.RunSeconds(Commands.SettleSeconds);
	}

	/// <summary>Which of the active T the one wanted is, counted as the host's tap counts them (from 1).</summary>
	public static int Nth<T>(Func<T, bool> wanted) where T : Component {
		// The index is counted from 1; no match gives -1 + 1 = 0. For example, the second target
		// has index 1 and is tapped as "#2".
		return Array.FindIndex(Commands.Targets(typeof(T).Name), c => wanted((T)c)) + 1;
	}

	public static T Find<T>() where T : UnityEngine.Object {
		return UnityEngine.Object.FindObjectOfType<T>();
	}

	/// <summary>Every static field of the game with the value a new process gives it.</summary>
	static readonly Dictionary<FieldInfo, object> s_Statics = Snapshot(typeof(Boot).Assembly);

	static Dictionary<FieldInfo, object> Snapshot(Assembly assembly) {
		Dictionary<FieldInfo, object> statics = new Dictionary<FieldInfo, object>();
		// Open generic types are skipped, since their statics cannot be read without type
		// arguments.
		foreach (Type type in assembly.GetTypes().Where(t => !t.ContainsGenericParameters)) {
			// Base types are walked only inside the game's assembly. The dictionary keeps one
			// entry per field.
			for (Type t = type; t != null && t.Assembly == assembly; t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					// Constants have no storage to read or set.
					if (!f.IsLiteral) {
						statics[f] = f.GetValue(null);
					}
				}
			}
		}
		return statics;
	}

	/// <summary>The game's statics back as a new process has them; a collection starts as it was (empty, or a copy).</summary>
	static void ResetStatics(Assembly assembly) {
		foreach (KeyValuePair<FieldInfo, object> pair in s_Statics) {
			object value = pair.Value;
			// Arrays are cloned, so a test writing into one leaves the snapshot as it was.
			if (value is Array) {
				value = ((Array)value).Clone();
			} else if (value is System.Collections.ICollection && value.GetType().GetConstructor(Type.EmptyTypes) != null) {
				// A readonly field cannot be pointed at a new collection, so the collection it
				// holds is emptied in place.
				if (pair.Key.IsInitOnly) {
					value.GetType().GetMethod("Clear").Invoke(value, null);
					continue;
				}
				// Collections start empty even if the snapshot held items.
				value = Activator.CreateInstance(value.GetType());
			}
			// Other readonly fields keep what they hold.
			if (!pair.Key.IsInitOnly) {
				pair.Key.SetValue(null, value);
			}
		}
	}
}
