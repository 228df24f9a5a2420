/*
 * Checks the first tutorial and its story scenes. Helpers log a player in, mark stages of tutorial
 * area 100 as cleared on the fake server, tap Start to open the tutorial dialog, and can go on
 * into the first stage's story. Tests read the forms the game last posted (story_start,
 * logstoryview/regist, tutorialSkip) through LastForm and check which scene each choice loads.
 * Forced error codes show that a failed request leaves the player where the same action can be
 * tried again.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class StoryTests
{
	/// <summary>A registered player whose phone has not downloaded the master yet, at the start screen once it has.</summary>
	static GameServer.Player LaunchToStart(int scoreattackRelease = 0) {
		// A ScoreattackRelease of 0 keeps the player in the first tutorial; 1 releases score
		// attack.
		return Game.LogIn(p => p.ScoreattackRelease = scoreattackRelease);
	}

	/// <summary>The start button of a player in the first tutorial, who cleared that many of its stages: its dialog is open.</summary>
	static GameServer.Player LaunchToTutorial(int cleared = 0) {
		GameServer.Player player = LaunchToStart();
		// Stages 1 to cleared are marked before Start, so the dialog's remaining-stage count drops
		// by one for each.
		for (int i = 1; i <= cleared; i++) {
			player.Stage(100, i).Clear = 1;
		}
		Game.Tap("StartScreen.OnClickButtonStart");
		Game.RunUntil(() => Application.loadedLevel == Scene.FirstTutorial && Game.Find<DialogBase>() != null);
		return player;
	}

	/// <summary>The first tutorial's first stage started: its story, until its first line shows.</summary>
	static void LaunchToStory() {
		LaunchToTutorial();
		Game.Tap("DialogBase.OnClickButton", "1");
		Game.RunUntil(() => Commands.Show().Contains("今日からオレは宇宙海賊だ！"));
	}

	/// <summary>
	/// Skip opens a popup holding the story's summary, and OK confirms the skip.
	/// </summary>
	static void SkipWithSummary(string summary) {
		Game.Tap("StoryTalk.ButtonSkip");
		Assert.Contains(summary, Commands.Show());
		Game.Tap("Popup.ButtonOk");
	}

	[Fact]
	public void TheFirstTutorialStartsItsNextStageWithTheStoryFirstWhereItHasOne() {
		LaunchToTutorial();
		// With nothing cleared, three stages remain and stage 1 has a story, so the Story scene
		// loads; with one cleared, stage 2 goes straight to the game in story mode.
		Assert.Contains("残り3ステージ", Commands.Show());
		Game.Tap("DialogBase.OnClickButton", "1");
		Game.RunUntil(() => Application.loadedLevel == Scene.Story);
		Assert.Equal("100", Game.Server.LastForm["game/story_start"]["area_id"]);
		Assert.Equal("1", Game.Server.LastForm["game/story_start"]["stage_id"]);

		LaunchToTutorial(1);
		Assert.Contains("残り2ステージ", Commands.Show());
		Game.Tap("DialogBase.OnClickButton", "1");
		Game.RunUntil(() => Application.loadedLevel == Scene.Game);
		Assert.Equal("2", Game.Server.LastForm["game/story_start"]["stage_id"]);
		Assert.Equal(Global.GameMode.Story, Global.gameMode);
		Assert.Equal(2, Global.selectStageId);
	}

	[Fact]
	public void TheStoryShowsItsLinesOneByOneWithFacesAndBalloonsTapsGoOnAndTheEndLoadsTheGame() {
		LaunchToStory();
		string screen = Commands.Show();
		Assert.Contains("ﾁｭｰﾄﾘｱﾙｴﾘｱ", screen);
		Assert.Contains("char1_5001", screen);
		Assert.Contains("story010_0001", screen);
		Assert.DoesNotContain("ワンワン！", screen);
		// Two forced taps move past the first line to the second speaker's line, face and balloon.
		Game.Tap("StoryTalk.OnForceNextTalk");
		Game.Tap("StoryTalk.OnForceNextTalk");
		screen = Commands.Show();
		Assert.Contains("ワンワン！", screen);
		Assert.Contains("char2_5002", screen);
		Assert.Contains("story011_0001", screen);
		Game.RunUntil(() => GameObject.Find("m_btnNext") != null);
		Assert.Contains("パネルをつなげてみよう。", Commands.Show());
		// At the end of the lines the next button shows and the skip button object is gone, yet
		// the test still uses ButtonSkip to leave.
		Assert.Null(GameObject.Find("m_btnSkip"));

		Game.Tap("StoryTalk.ButtonSkip");
		Game.RunUntil(() => Application.loadedLevel == Scene.Game);
		Assert.Equal("3", Game.Server.LastForm["logstoryview/regist"]["story_unique_id"]);
	}

	[Fact]
	public void SkipShowsTheSummaryAndAFailedViewLogLetsTheSkipBeTriedAgain() {
		LaunchToStory();
		// Code 1 makes the view log fail, so even three seconds after the skip the scene stays on
		// the story; with code 0 the same skip goes on.
		Game.Server.ForceCode = 1;
		SkipWithSummary("ポップイは宇宙海賊になった。");
		Engine.RunSeconds(3);
		Assert.Equal(Scene.Story, Application.loadedLevel);
		Game.Server.ForceCode = 0;
		SkipWithSummary("ポップイは宇宙海賊になった。");
		Game.RunUntil(() => Application.loadedLevel == Scene.Game);
		Assert.Equal("100", Game.Server.LastForm["logstoryview/regist"]["area_id"]);
	}

	[Fact]
	public void TheFirstStageShowsItsTutorialsWindowThenItsGuide() {
		LaunchToStory();
		SkipWithSummary("ポップイは宇宙海賊になった。");
		BoardTests.Started();
		Assert.Contains("Tutorial100_1(Clone)/window (Tutorial step)", Commands.Show());
		// StepClose moves the tutorial from its window step to its guide step.
		Game.Tap("Tutorial.StepClose");
		Assert.Contains("Tutorial100_1(Clone)/guide (Tutorial step)", Commands.Show());
	}

	[Fact]
	public void AStoryAfterAStageGoesBackToTheFirstTutorialOrToStageSelect() {
		LaunchToStory();
		SkipWithSummary("ポップイは宇宙海賊になった。");
		Game.RunUntil(() => Application.loadedLevel == Scene.Game);
		// the game, back from a stage with a story after it, loads the story (DralaVanPaz.PressedBackStage)
		Application.LoadLevel(Scene.Story);
		Game.RunUntil(() => Commands.Show().Contains("今日からオレは宇宙海賊だ！"));
		SkipWithSummary("ポップイは宇宙海賊になった。");
		Game.RunUntil(() => Application.loadedLevel == Scene.FirstTutorial);

		// A released player with area 1, stage 1 selected sees a different story, and it ends at
		// stage select.
		LaunchToStart(1);
		Global.selectAreaId = 1;
		Global.selectStageId = 1;
		Application.LoadLevel(Scene.Story);
		Game.RunUntil(() => Commands.Show().Contains("お宝をさがしに行くぞ！"));
		Assert.Contains("エリア0001", Commands.Show());
		SkipWithSummary("ポップイ、宇宙へ出発！");
		Game.RunUntil(() => Application.loadedLevel == Scene.StageSelect);
	}

	[Fact]
	public void SkippingOrClearingEveryStageEndsTheFirstTutorialAtTheTitle() {
		GameServer.Player player = LaunchToTutorial();
		// Button 0 skips the tutorial: with nothing cleared it sends stage_id 1, and the server
		// then releases score attack.
		Game.Tap("DialogBase.OnClickButton", "0");
		Game.RunUntil(() => Application.loadedLevel == Scene.Title);
		Assert.Equal("1", Game.Server.LastForm["user/tutorialSkip"]["stage_id"]);
		Assert.Equal(1, player.ScoreattackRelease);
		Assert.False(Global.IsFirstTutorial());

		LaunchToTutorial(3);
		Game.Tap("DialogBase.OnClickButton", "0");
		Game.RunUntil(() => Application.loadedLevel == Scene.Title);
		Assert.Equal("0", Game.Server.LastForm["user/tutorialSkip"]["stage_id"]);

		// a stage given up (DralaVanPaz.GiveUp) skips the rest, every stage cleared or not
		player = LaunchToStart();
		for (int i = 1; i <= 3; i++) {
			player.Stage(100, i).Clear = 1;
		}
		// With s_IsSkipAll set, Start skips the whole tutorial and sends stage_id 0, as it does
		// with all three stages cleared.
		TutorialSetup.s_IsSkipAll = true;
		Game.Tap("StartScreen.OnClickButtonStart");
		Game.RunUntil(() => Application.loadedLevel == Scene.Title);
		Assert.Equal("0", Game.Server.LastForm["user/tutorialSkip"]["stage_id"]);
	}

	[Fact]
	public void AFailedStageListTakesTheFirstTutorialBackToTheStartScreen() {
		LaunchToStart();
		// Code 1 fails the tutorial stage list request; the code is cleared once that request is
		// seen, so the second Start succeeds.
		Game.Server.ForceCode = 1;
		Commands.Tap("StartScreen.OnClickButtonStart");
		Game.RunUntil(() => Game.Server.Requests.Contains("user/getTutorialStageInfo"));
		Game.Server.ForceCode = 0;
		Game.RunUntil(() => Application.loadedLevel == Scene.StartScreen && GameObject.Find("startObj") != null);
		Game.Tap("StartScreen.OnClickButtonStart");
		Game.RunUntil(() => Application.loadedLevel == Scene.FirstTutorial && Game.Find<DialogBase>() != null);
	}
}
