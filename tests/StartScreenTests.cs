/*
 * Drives the app's launch flow end to end against a local fake server. Each test makes a fresh
 * data folder, starts the server and launches the game, then simulates taps by method name and
 * polls with Game.RunUntil until an expected object, scene or request appears. LaunchRegistered
 * seeds the phone's user file for a player the server already knows, so that tests can start
 * straight at login. Server fields are changed after Launch but before RunUntil, so the game meets
 * the new state on its next requests.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class StartScreenTests
{
	/// <summary>A player the server knows, whose user file (and master version) the phone kept; the game is launched.</summary>
	static GameServer.Player LaunchRegistered(int masterVersion, int scoreattackRelease = 0, int backupScore = 0) {
		Game.NewDataFolder();
		GameServer server = Game.StartServer();
		GameServer.Player player = server.NewPlayer("Hanako");
		if (backupScore > 0) {
			// The leftover result carries the player's id and a score; the login test expects the
			// server's WeekHiScore to become 1234 and the file to be gone afterwards.
			DralaVanFile.Start(file => file.SaveText(1, Global.TEMP_GAME_SCOREATTACK_END_PARAM_PATH,
				"{\"user_id\":" + player.UserId + ",\"score\":" + backupScore + ",\"change_chips\":5}", false));
		}
		player.ScoreattackRelease = scoreattackRelease;
		// The master version stored here is what the launched game compares with the server's;
		// tests raise the server's version to force an update.
		DralaVanFile.Start(file => file.SaveText(1, "user", MiniJSON.Json.Serialize(new Dictionary<string, object> {
			{ "UserID", player.UserId }, { "LoginHash", player.LoginHash }, { "MasterVersion", masterVersion }, { "FacebookUserID", "" } }), false));
		Game.Launch();
		return player;
	}

	/// <summary>
	/// The StartScreen component alone is not enough, so the check also waits for the startObj
	/// object.
	/// </summary>
	static bool AtStart() { return Game.Find<StartScreen>() != null && GameObject.Find("startObj") != null; }

	[Fact]
	public void ANewPlayerDownloadsAgreesToTheTermsAndRegistersAName() {
		string dir = Game.NewDataFolder();
		GameServer server = Game.StartServer();
		Game.Launch();
		// By the first dialog, the master tips file is downloaded and no download list file is
		// left behind.
		Game.RunUntil(() => Game.Find<DialogBase>() != null);
		Assert.True(File.Exists(Path.Combine(dir, "Assets/master/mst_tips")));
		Assert.False(File.Exists(Path.Combine(dir, "Download/downloadList")));
		// the app closed at the terms starts at them again (the user file holds no login hash yet)
		Game.Launch();
		Game.RunUntil(() => Game.Find<DialogBase>() != null);

		// Taps on the dialog buttons with ids 2 and then 3 lead to the name entry.
		Game.Tap("DialogBase.OnClickButton", "2");
		Game.Tap("DialogBase.OnClickButton", "3");
		Game.RunUntil(() => Game.Find<NameEdit>() != null);
		Game.Tap("UIInput.OnInput", "Taro");
		Game.Tap("Popup.ButtonOk");
		// getItemList is awaited as the request after registration; Single then also asserts that
		// exactly one player was created.
		Game.RunUntil(() => server.Requests.Contains("user/getItemList"));

		GameServer.Player player = server.Players.Values.Single();
		Assert.Equal("Taro", player.Name);
		Assert.Equal(player.UserId, Status.instance.userId);
		Assert.True(File.Exists(Path.Combine(dir, "user")));
		Assert.Equal(player.Chip, Status.instance.chip);
	}

	[Fact]
	public void NameEntryRefusesEmptyNamesSpacesBannedCharactersAndNGWordsAndSaysWhy() {
		// A full-width space, a space and a tab together count as space-only, while a name with
		// any letter does not.
		Assert.True(NameInputJudge.judgeSpaceOnly("　 \t"));
		Assert.False(NameInputJudge.judgeSpaceOnly("a b"));
		string name = "<b>(x)";
		// judgeXSS returns true and rewrites angle brackets and parentheses to full-width forms
		// through the ref parameter.
		Assert.True(NameInputJudge.judgeXSS(ref name));
		Assert.Equal("＜b＞（x）", name);
		Assert.True(NameInputJudge.judgeNGWord("ABC@Jalvirix"));
		Assert.False(NameInputJudge.judgeNGWord("Taro"));

		Game.NewDataFolder();
		GameServer server = Game.StartServer();
		Game.Launch();
		Game.RunUntil(() => Game.Find<DialogBase>() != null);
		Game.Tap("DialogBase.OnClickButton", "2");
		Game.Tap("DialogBase.OnClickButton", "3");
		Game.RunUntil(() => Game.Find<NameEdit>() != null);
		// A name of one full-width space gets the void-name message and an NG word gets the
		// NG-word message, and neither registers a player.
		Game.Tap("UIInput.OnInput", "　");
		Game.Tap("Popup.ButtonOk");
		Assert.NotNull(GameObject.Find("pfMessageVoidName(Clone)"));
		Game.Tap("UIInput.OnInput", "@公式");
		Game.Tap("Popup.ButtonOk");
		Assert.NotNull(GameObject.Find("pfMessageNGWord(Clone)"));
		Assert.Empty(server.Players);
	}

	[Fact]
	public void LoginFillsStatusResendsTheGameResultsLeftAndReadsTheItems() {
		// Master version 1, no score-attack release, and a leftover result of 1234 to resend.
		GameServer.Player player = LaunchRegistered(1, 0, 1234);
		// Chip is set after Launch but before the login runs, so the login answer carries 700.
		player.Chip = 700;
		Game.RunUntil(AtStart);

		Assert.Equal(1234, player.WeekHiScore);
		Assert.False(DralaVanFile.Exists(Global.TEMP_GAME_SCOREATTACK_END_PARAM_PATH));
		Assert.Equal(player.Chip, Status.instance.chip);
		Assert.Equal(player.Cube, Status.instance.cube);
		Assert.Equal(player.Life, Status.instance.life);
		Assert.Equal(player.Items.Count, Status.instance.itemList.Count);
	}

	[Fact]
	public void ANewerMasterVersionDownloadsTheRestWithTheHowToPlayPages() {
		LaunchRegistered(1);
		// Both the server's version and the master table's own version entry are raised, and the
		// update shows the HowToPlay pages while downloading.
		Game.Server.MasterVersion = 2;
		Game.Server.Master["master"][0]["version"] = 2;
		Game.RunUntil(() => Game.Find<HowToPlay>() != null && Game.Server.Requests.Contains("download/downloadList"));
		Game.RunUntil(() => Status.instance.masterVersion == 2);
		Game.Tap("DataUpdate.ButtonEndDownLoad");
		Game.RunUntil(AtStart);
		// Clearing the in-memory version and reloading the user file shows that version 2 was
		// saved, not just held.
		Status.instance.masterVersion = 0;
		Status.instance.LoadUserData();
		Assert.Equal(2, Status.instance.masterVersion);

		// an answer without a download list: nothing to download, the update ends as well
		LaunchRegistered(1);
		Game.Server.MasterVersion = 2;
		// The downloadList answer is an empty dictionary, so the update must still reach version 2
		// and end.
		Game.Server.Apis["download/downloadList"] = f => new Dictionary<string, object>();
		Game.RunUntil(() => Status.instance.masterVersion == 2);
		Game.Tap("DataUpdate.ButtonEndDownLoad");
		Game.RunUntil(AtStart);
	}

	[Fact]
	public void StartGoesToTheFirstTutorialUntilItIsDoneThenToTheTitle() {
		LaunchRegistered(1);
		Game.RunUntil(AtStart);
		Game.Tap("StartScreen.OnClickButtonStart");
		Game.RunUntil(() => Application.loadedLevel == Scene.FirstTutorial);

		// With ScoreattackRelease 1, Start skips the first tutorial and goes to the title.
		LaunchRegistered(1, 1);
		Game.RunUntil(AtStart);
		Game.Tap("StartScreen.OnClickButtonStart");
		Game.RunUntil(() => Application.loadedLevel == Scene.Title);
	}

	[Fact]
	public void ReDownloadDownloadsEverythingAgain() {
		LaunchRegistered(1);
		Game.RunUntil(AtStart);
		int before = Game.Server.Requests.Count(r => r == "download/downloadList");
		Game.Tap("StartScreen.OnClickButtonReDownload");
		// A redownload is expected to send downloadList twice more, the last time with
		// master_version "0".
		Game.RunUntil(() => Game.Server.Requests.Count(r => r == "download/downloadList") == before + 2);
		Assert.Equal("0", Game.Server.LastForm["download/downloadList"]["master_version"]);
	}

	[Fact]
	public void MaintenanceShowsTheServersMessageAndRetryGoesToTheTitle() {
		LaunchRegistered(1);
		Game.Server.MaintenanceMessage = "12/24 15:00まで";
		Game.RunUntil(() => Application.loadedLevel == Scene.Maintenance);
		Game.RunUntil(() => Commands.Show().Contains("12/24 15:00まで"));
		Game.Server.MaintenanceMessage = null;
		// The message is cleared before Retry so that the next check passes and the title loads.
		Game.Tap("Maintenance.OnClickRetry");
		Game.RunUntil(() => Application.loadedLevel == Scene.Title);
	}

	[Fact]
	public void ErrorCodesShowAnAlertAndAnEmptyAnswerIsSentAgain() {
		LaunchRegistered(1);
		// One empty answer brings up the connection alert; after OK the login is sent again, so
		// exactly two login requests are counted.
		Game.Server.EmptyAnswers = 1;
		Game.RunUntil(() => Game.Find<Beldarel.Alert>() != null);
		Assert.Contains("接続に失敗しました", Commands.Show());
		Game.Tap("Alert.OnClickOK");
		Game.RunUntil(AtStart);
		Assert.Equal(2, Game.Server.Requests.Count(r => r == "user/login"));

		LaunchRegistered(1);
		// An error code with a message shows that message, and the scene stays on the start
		// screen.
		Game.Server.ForceCode = 901;
		Game.Server.ForceMessage = "不正なアクセスです";
		Game.RunUntil(() => Commands.Show().Contains("不正なアクセスです"));
		Assert.Equal(Scene.StartScreen, Application.loadedLevel);
	}
}
