/*
 * Scene-driven tests of a game's basic flow, plus the helpers that BoardRulesTests imports. Play
 * logs in a prepared player and taps through the menus to a stage, and Started waits until the
 * board takes moves. At and Path pick panels. Feed sends a finger path through their centres, and
 * Drag also waits for the board to settle. Label reads the text of a UILabel. The tests check the
 * board, labels, timers, the forms sent to Game.Server, the saved request files and the result
 * screens.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class BoardTests
{
	/// <summary>
	/// Looked up on each read, so it is null until the game scene's DralaVanPaz exists; Play waits
	/// for that.
	/// </summary>
	public static DralaVanPaz Paz { get { return Game.Find<DralaVanPaz>(); } }

	/// <summary>A registered player plays the stage. A story stage as the player picks it: from the start screen, the title's
	/// story button, the area (open), the stage (those before it cleared), the items in item select (EliteForce leaves out the
	/// cat), play (area 3's stages have no story before them). A score attack from the ranking scene's play button.</summary>
	public static GameServer.Player Play(int area, int stage, Global.GameMode mode = Global.GameMode.Story,
		ItemManager.ItemType[] items = null, System.Action<GameServer.Player> setup = null, System.Action<System.Text.Json.Nodes.JsonObject> data = null) {
		// An empty array in place of null lets the Length and Contains checks below run.
		items = items ?? new ItemManager.ItemType[0];
		// The lambda prepares the player: it opens the area, marks stages 1 to stage − 1 cleared
		// (none for stage 1) and gives one of each item. The caller's setup runs last, so it can
		// override any of these.
		GameServer.Player player = Game.LogIn(p => {
			p.UnlockedAreas.Add(area);
			for (int id = 1; id < stage; id++) {
				p.Stage(area, id).Clear = 1;
			}
			items.ToList().ForEach(item => p.Items[(int)item] = 1);
			PlayerPrefs.SetInt(Global.PlayerPrefsKey.rankingTutorialFlag, 0);	// the score attack's how-to-play seen
			if (setup != null) {
				setup(p);
			}
		}, data);
		if (mode == Global.GameMode.Story) {
			Game.OpenStageSelect();
			Game.OpenStage(area, stage);
			// Item select is opened only when items were asked for.
			if (items.Length > 0) {
				Game.ChooseItems(items);
			}
			Game.Tap("StageInfo.ButtonPlay");
			if (items.Contains(ItemManager.ItemType.EliteForce)) {
				Game.Tap("dialog.OnClickButton", "2");	// its window: the cat
				Game.Tap("dialog.OnClickButton", "0");
			}
			// Both branches return once the game scene's DralaVanPaz exists, before its count-down
			// ends.
			Game.RunUntil(() => Paz != null);
			return player;
		}
		Game.OpenRanking();
		Game.Tap("Ranking.ButtonPlay");
		Game.RunUntil(() => Paz != null);
		return player;
	}

	public static void Started() {
		Game.RunUntil(() => Paz.isGameStart);
	}

	/// <summary>
	/// Single throws when no panel, or more than one, sits at the coordinates, so a gap in the
	/// board fails the lookup.
	/// </summary>
	public static DralaVanPanel At(int x, int y) {
		return Object.FindObjectsOfType<DralaVanPanel>().Single(p => p._x == x && p._y == y);
	}

	/// <summary>n panels in a row the player can link (neighbours of the same colour or animal, or Mighty), from what the board
	/// shows.</summary>
	public static DralaVanPanel[] Path(int n, System.Func<DralaVanPanel, bool> ok) {
		// Only panels that can be dragged and pass ok are candidates.
		DralaVanPanel[] all = Object.FindObjectsOfType<DralaVanPanel>().Where(p => p.canDrag && ok(p)).ToArray();
		// A depth-first search: grow returns the path once it holds n panels, else tries each
		// unused panel linked to its last one and returns the first branch that reaches n, or null
		// when every branch runs dry.
		System.Func<List<DralaVanPanel>, List<DralaVanPanel>> grow = null;
		grow = path => path.Count == n ? path : all.Where(c => !path.Contains(c) && Linked(path.Last(), c))
			.Select(c => grow(path.Concat(new[] { c }).ToList())).FirstOrDefault(p => p != null);
		// First throws when no starting panel leads to n linked panels.
		return all.Select(a => grow(new List<DralaVanPanel> { a })).First(p => p != null).ToArray();
	}

	/// <summary>
	/// Linked means sharing colour or animal, or either panel being Mighty, and also lying close,
	/// with centres under 108 apart in local position.
	/// </summary>
	static bool Linked(DralaVanPanel a, DralaVanPanel b) {
		return (a.color == b.color || a.animal == b.animal || a.isMighty || b.isMighty)
			&& Vector3.Distance(a.myTransform.localPosition, b.myTransform.localPosition) < 108f;
	}

	/// <summary>A finger through the panels' centres, a point a frame, as the host's drag does.</summary>
	public static void Feed(params DralaVanPanel[] panels) {
		// Uses world positions, with the cast to Vector2 dropping z.
		Input.Feed(panels.Select(p => (Vector2)p.myTransform.position).ToArray());
	}

	/// <summary>A drag, and the time the board takes until it takes touches again (its lights back on; at most 10 s).</summary>
	public static void Drag(params DralaVanPanel[] panels) {
		// Waits for the input to be drained, then 0.2 s, then until m_PanelBackLightRoot exists
		// again, with the wait limited by the 300 argument.
		Feed(panels);
		Engine.RunUntil(() => !Input.pending);
		Engine.RunSeconds(0.2f);
		Engine.RunUntil(() => GameObject.Find("m_PanelBackLightRoot") != null, 300);
	}

	public static string Label(string name, Component under = null) {
		// With under given, only that component's children are searched; First throws when no
		// label has the name.
		return (under != null ? under.GetComponentsInChildren<UILabel>() : Object.FindObjectsOfType<UILabel>()).First(l => l.name == name).text;
	}

	/// <summary>
	/// More than 60 frames pass between loading and the start. Rows 0 and 1 come from the stage
	/// data. After 3.5 s the time reads 027, from 030 − 3.5 = 26.5.
	/// </summary>
	[Fact]
	public void AStoryStageBuildsItsBoardShowsItsTargetsCountsDownThenItsTimeRuns() {
		Play(3, 2);
		int loaded = Engine.frameCount;
		Started();
		Assert.True(Engine.frameCount - loaded > 60);
		Assert.Equal(42, Object.FindObjectsOfType<DralaVanPanel>().Length);
		Assert.All(Enumerable.Range(0, 7), x => Assert.Equal(Global.ColorId.Pink, At(x, 0).color));
		Assert.All(Enumerable.Range(0, 7), x => Assert.Equal(Global.AnimalId.Cat, At(x, 1).animal));
		Assert.Equal("20", Label("labelCount"));
		Assert.Equal("030", Label("lbTimeNum"));
		Engine.RunSeconds(3.5f);
		Assert.Equal("027", Label("lbTimeNum"));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ADragLinksStepsBackAndDeletesThreeOrMoreWhichScoresRefillsAndAdvancesTheTarget() {
		Play(3, 1);
		Started();
		DralaVanPanel[] row = Enumerable.Range(0, 7).Select(x => At(x, 0)).ToArray();
		Feed(row[0], row[1], row[2], row[1]);
		Engine.RunFrames(3);
		Assert.Equal(2, Object.FindObjectsOfType<DralaVanLine>().Length);
		Engine.RunFrames(1);
		Assert.Single(Object.FindObjectsOfType<DralaVanLine>());
		Engine.RunSeconds(1f);
		Assert.All(row, p => Assert.True(p.gameObject.activeInHierarchy));
		Assert.Equal("0", Label("lbScoreNum"));
		Assert.Equal("002", Label("lbTimeNum"));

		Drag(row[0], row[1], row[2]);
		Assert.Equal("40", Label("lbScoreNum"));
		Assert.Equal("03", Label("labelCount"));
		Assert.Equal("001", Label("lbTimeNum"));
		Assert.Equal(42, Object.FindObjectsOfType<DralaVanPanel>().Length);
		Assert.Empty(Object.FindObjectsOfType<DralaVanLine>());
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ClearingTheTargetsShowsTheResultSendsStoryEndKeptUntilAnsweredAndGoesBackToStageSelectWithTheStars() {
		GameServer.Player player = Play(3, 1);
		Started();
		Game.Server.EmptyAnswers = 1;
		Drag(Enumerable.Range(0, 6).Select(x => At(x, 0)).ToArray());
		Game.RunUntil(() => Game.Find<Beldarel.Alert>() != null);
		Assert.True(DralaVanFile.Exists(Global.TEMP_GAME_STORY_END_PARAM_PATH));
		Game.Tap("Alert.OnClickOK");
		Game.RunUntil(() => Game.Find<StageClearResult>() != null && Label("labelChip", Game.Find<StageClearResult>()) != "");
		StageClearResult result = Game.Find<StageClearResult>();
		Assert.False(DralaVanFile.Exists(Global.TEMP_GAME_STORY_END_PARAM_PATH));
		Assert.Equal("1", Game.Server.LastForm["game/story_end"]["clear_id"]);
		Assert.Equal(Label("lbScoreNum"), Label("scoreLabel", result));
		Assert.Equal(player.Stage(3, 1).Star, result.GetComponentsInChildren<UISprite>().Count(s => s.name.StartsWith("starImages") && s.enabled));
		Assert.True(player.Stage(3, 1).Star > 0);
		Assert.Equal(player.Chip - 1000, int.Parse(Label("labelChip", result)));
		Game.Tap("DralaVanPaz.PressedBackStageSelect");
		Game.RunUntil(() => Application.loadedLevel == Scene.StageSelect);
	}

	[Fact]
	public void RunningOutOfTurnsOffersAContinueForCubesThenToBuyCubesAndDecliningLeavesTheGameOverResult() {
		GameServer.Player player = Play(3, 1);
		player.Cube = 3;
		Started();
		Drag(At(0, 1), At(1, 1), At(2, 1));
		Drag(At(3, 1), At(4, 1), At(5, 1));
		Game.RunUntil(() => Game.Find<GameOverResult>() != null && Game.Find<GameOverResult>().IsAnimEnd());
		Assert.Equal("0", Game.Server.LastForm["game/story_end"]["clear_id"]);
		Assert.Equal("03", Label("continueCubeNumLabel"));
		Game.Tap("GameOverResult.OnClickContinue");
		Game.RunUntil(() => Paz.isGameStart);
		Assert.Equal(0, player.Cube);
		Assert.Equal("001", Label("lbTimeNum"));

		Drag(Path(3, p => p.color != Global.ColorId.Pink));
		Game.RunUntil(() => Game.Find<GameOverResult>() != null && Game.Find<GameOverResult>().IsAnimEnd());
		Game.Tap("GameOverResult.OnClickContinue");
		Game.RunUntil(() => Commands.Show().Contains("キューブが足りません\n（所持数：0）"));
		Game.Tap("BuyContinueCubeDialog.OnClickApply");
		Game.Tap("Alert.OnClickOK");
		Assert.Contains("キューブが足りません", Commands.Show());
		Game.Tap("BuyContinueCubeDialog.OnClickCancel");
		Assert.DoesNotContain("キューブが足りません", Commands.Show());
		Assert.Equal(0, player.Cube);
		Assert.NotNull(Game.Find<GameOverResult>());
		Game.Tap("DralaVanPaz.PressedBackGameOverStageSelect");
		Game.RunUntil(() => Application.loadedLevel == Scene.StageSelect);
	}

	[Fact]
	public void ThePauseMenuResumesRetriesAndGivesUp() {
		Play(3, 2);
		Started();
		Game.Tap("DralaVanPaz.OnClickedPauseButton");
		string time = Label("lbTimeNum");
		Engine.RunSeconds(2f);
		Assert.Equal(time, Label("lbTimeNum"));
		Assert.Empty(Object.FindObjectsOfType<DralaVanPanel>());
		Game.Tap("DralaVanPaz.PressedBackButton");
		Assert.Equal(42, Object.FindObjectsOfType<DralaVanPanel>().Length);
		Engine.RunSeconds(1f);
		Assert.NotEqual(time, Label("lbTimeNum"));

		Drag(At(0, 0), At(1, 0), At(2, 0));
		Assert.NotEqual("0", Label("lbScoreNum"));
		Game.Tap("DralaVanPaz.OnClickedPauseButton");
		Game.Tap("DralaVanPaz.OnClickRetry");
		Started();
		Assert.Equal("0", Label("lbScoreNum"));
		Assert.Equal("030", Label("lbTimeNum"));
		Assert.Equal("20", Label("labelCount"));
		Assert.Equal(Global.ColorId.Pink, At(0, 0).color);

		Game.Tap("DralaVanPaz.OnClickedPauseButton");
		Game.Tap("DralaVanPaz.PressedGiveupButton");
		Game.RunUntil(() => Application.loadedLevel == Scene.StageSelect);
	}

	[Fact]
	public void AScoreAttackGameEndsAfterItsLastBonusWithScoreAttackEndKeptUntilAnsweredAndItsResult() {
		GameServer.Player player = Play(0, 0, Global.GameMode.ScoreAttack);
		Started();
		Drag(Path(3, p => true));
		Game.Server.EmptyAnswers = 1;
		Game.RunUntil(() => Game.Find<Beldarel.Alert>() != null);
		Assert.True(DralaVanFile.Exists(Global.TEMP_GAME_SCOREATTACK_END_PARAM_PATH));
		Game.Tap("Alert.OnClickOK");
		Game.RunUntil(() => Label("lbResultScoreNum") != "0" && Label("lbResultScoreNum") == Label("lbScoreNum"));
		Assert.False(DralaVanFile.Exists(Global.TEMP_GAME_SCOREATTACK_END_PARAM_PATH));
		Assert.Equal(int.Parse(Label("lbScoreNum"), System.Globalization.NumberStyles.AllowThousands), player.WeekHiScore);
		Assert.Equal((player.Chip - 1000).ToString(), Label("resultChipScoreLabel"));
	}

	[Fact]
	public void AScoreAttackEndAnsweredWithoutAnItemListStillShowsTheResult() {
		Play(0, 0, Global.GameMode.ScoreAttack);
		// Wraps the server's real handler and drops item_list from its answer; the result must
		// still show, with an empty item list.
		System.Func<Dictionary<string, string>, object> end = Game.Server.Apis["game/scoreattack_end"];
		Game.Server.Apis["game/scoreattack_end"] = f => {
			Dictionary<string, object> answer = (Dictionary<string, object>)end(f);
			answer.Remove("item_list");
			return answer;
		};
		Started();
		Drag(Path(3, p => true));
		Game.RunUntil(() => Label("lbResultScoreNum") != "0" && Label("lbResultScoreNum") == Label("lbScoreNum"));
		Assert.Empty(Status.instance.itemList);
	}

	[Fact]
	public void ARetriedGameStartsAfreshItsScoringAndTheLogsStoryEndSends() {
		Play(3, 1);
		Started();
		Drag(At(0, 0), At(1, 0), At(2, 0));
		Game.Tap("DralaVanPaz.OnClickedPauseButton");
		Game.Tap("DralaVanPaz.OnClickRetry");
		Started();
		Feed(Enumerable.Range(0, 6).Select(x => At(x, 0)).ToArray());
		Game.RunUntil(() => Game.Server.Requests.Contains("game/story_end"));
		Dictionary<string, string> form = Game.Server.LastForm["game/story_end"];
		Assert.Equal("1", form["clear_id"]);
		Assert.Equal("640", form["score"]);	// as a first try's
		Assert.Equal("6", form["panel_delete_num"]);
		Assert.All(new[] { "get_score", "last_bonus_flag", "matagi_malti", "all_delete_bonus" }, key => Assert.Single(form[key].Split(',')));
	}
}
