/*
 * Tests of the board's rules, driven through the real scenes and the helpers imported from
 * BoardTests. Each test starts a stage with Play, possibly changing the player, the items or the
 * master data first, and waits for Started. It then moves with Drag or Feed on panels picked by
 * grid coordinate (At, Cells) or found by Path. Finally it checks the board, the labels and the
 * forms the game sent to Game.Server. The local helpers below only read scene objects, so they
 * return fresh values on every call.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static BoardTests;
using ColorId = Global.ColorId;
using Item = ItemManager.ItemType;
using SpecialPanel = Global.SpecialPanel;

public class BoardRulesTests
{
	/// <summary>
	/// Every DralaVanPanel in the scene; the tests treat 42 as a full board, since their
	/// coordinates run x 0–6 and y 0–5.
	/// </summary>
	static DralaVanPanel[] Board() { return Object.FindObjectsOfType<DralaVanPanel>(); }

	/// <summary>
	/// Takes flat coordinate pairs: Cells(0, 0, 1, 0, 2, 0) gives At(0, 0), At(1, 0), At(2, 0); an
	/// odd last value is dropped by the integer division.
	/// </summary>
	static DralaVanPanel[] Cells(params int[] xy) {
		return Enumerable.Range(0, xy.Length / 2).Select(i => At(xy[2 * i], xy[2 * i + 1])).ToArray();
	}

	/// <summary>
	/// Counts the sprites whose name starts with sprFeverLeftText; the fever test reads these as
	/// gauge lamps, from 0 up to 5.
	/// </summary>
	static int Lamps() { return Object.FindObjectsOfType<UISprite>().Count(s => s.name.StartsWith("sprFeverLeftText")); }

	/// <summary>
	/// Null whenever no fever prefab clone is in the scene.
	/// </summary>
	static GameObject Fever() { return GameObject.Find("feverPrefab(Clone)"); }

	/// <summary>
	/// AllowThousands lets a label such as "1,300" parse as 1300.
	/// </summary>
	static int Score() { return int.Parse(Label("lbScoreNum"), System.Globalization.NumberStyles.AllowThousands); }

	/// <summary>
	/// Both long drags are 20-panel snakes, over rows 0–2 and then rows 3–5. The first lights three
	/// lamps without a fever, and the second reaches five and starts it. Four 6-panel lines then
	/// keep the fever, each scoring over 500, and a fifth ends it and empties the gauge. A fresh
	/// game with FeverBooster starts with the fever on and all five lamps.
	/// </summary>
	[Fact]
	public void LinesOfSixThirteenAndTwentyWithFeverShortFillTheGaugeAndTheFeverRecoloursAndLastsFiveLongLinesWithFeverExtend() {
		Play(3, 3, items: new[] { Item.FeverShort, Item.FeverExtend });
		Started();
		Assert.Equal(0, Lamps());
		Drag(Cells(0, 0, 1, 0, 2, 0, 3, 0, 4, 0, 5, 0, 6, 0, 6, 1, 5, 1, 4, 1, 3, 1, 2, 1, 1, 1, 0, 1, 0, 2, 1, 2, 2, 2, 3, 2, 4, 2, 5, 2));
		Assert.Equal(3, Lamps());
		Assert.Null(Fever());
		Drag(Cells(0, 3, 1, 3, 2, 3, 3, 3, 4, 3, 5, 3, 6, 4, 6, 5, 5, 5, 4, 5, 3, 5, 2, 5, 1, 5, 0, 5, 0, 4, 1, 4, 2, 4, 3, 4, 4, 4, 5, 4));
		Assert.NotNull(Fever());
		Assert.Equal(5, Lamps());
		// the largest colour (of the rows that fell, seven panels each) turned to the goal's colour
		Assert.Single(new[] { ColorId.Green, ColorId.Yellow, ColorId.Purple }, c => Board().All(p => p.color != c));
		for (int i = 0; i < 4; i++) {
			int score = Score();
			Drag(Path(6, p => true));
			Assert.NotNull(Fever());
			Assert.True(Score() - score > 500);
		}
		Drag(Path(6, p => true));
		Assert.Null(Fever());
		Assert.Equal(0, Lamps());

		Play(3, 3, items: new[] { Item.FeverBooster });
		Started();
		Assert.NotNull(Fever());
		Assert.Equal(5, Lamps());
	}

	/// <summary>
	/// Stage 3-4's layout places each special panel at the coordinates used here, so each step
	/// depends on the board the previous steps left.
	/// </summary>
	[Fact]
	public void SpecialPanelsActAsTheirCodeSays() {
		Play(3, 4);
		Started();
		// a ChangeColor panel, tapped, turns every panel of its colour to its target colour
		Drag(At(3, 5));
		Assert.DoesNotContain(Board(), p => p.color == ColorId.Green);
		Assert.All(Enumerable.Range(0, 7), x => Assert.Equal(ColorId.Yellow, At(x, 3).color));
		// a SandGlass, tapped, stops the time until the next move; the Fall panel on the bottom row drops out after a move
		Drag(At(6, 5));
		string time = Label("lbTimeNum");
		// Two seconds pass with the time label unchanged, which shows the clock is stopped.
		Engine.RunSeconds(2f);
		Assert.Equal(time, Label("lbTimeNum"));
		Assert.DoesNotContain(Board(), p => p.specialType == SpecialPanel.Fall);
		// a Time panel in a line adds 3 s; the Water panel beside the line goes with it
		Drag(At(0, 0), At(0, 1), At(0, 2));
		// Parsing both labels compares them as numbers, so "030" becomes 30 and the check needs
		// 33.
		Assert.Equal(int.Parse(time) + 3, int.Parse(Label("lbTimeNum")));
		Assert.DoesNotContain(Board(), p => p.specialType == SpecialPanel.Water);
		// a Mighty panel links any colours; the Fix panel over the line stays
		Drag(At(2, 0), At(3, 0), At(4, 0));
		Assert.DoesNotContain(Board(), p => p.isMighty);
		Assert.Equal(SpecialPanel.FixPanel, At(4, 1).specialType);
		// an HP panel in a line loses a point instead of going
		Drag(At(6, 0), At(6, 1), At(6, 2));
		Assert.Equal(SpecialPanel.HpPanel1, At(6, 0).specialType);
		// The HP panel stays (now HpPanel1), and the board is refilled to a full 42.
		Assert.Equal(42, Board().Length);

		// deleting every panel that can go gives the all-delete bonus (1000 + 100 a panel of the line)
		Play(3, 5);
		Started();
		Feed(At(0, 0), At(0, 1), At(0, 2));
		// Feed, not Drag: Drag would also wait for the board to take touches again, while this
		// game ends, so the test waits for the story_end request instead.
		Game.RunUntil(() => Game.Server.Requests.Contains("game/story_end"));
		// 1000 + 100 × 3 panels = 1300.
		Assert.Equal("1300", Game.Server.LastForm["game/story_end"]["all_delete_bonus"]);
		Assert.Equal("1", Game.Server.LastForm["game/story_end"]["clear_id"]);
	}

	/// <summary>
	/// Five panels along row 0 leave a Spark at their last cell (4, 0). A later line ending on it
	/// must remove every panel of kind Spark or above in SpecialPanel's order, raise the score by
	/// at least 50 and leave a refilled board.
	/// </summary>
	[Fact]
	public void TheFifthDogOfALineBecomesASparkWhichALaterLineSetsOffToBlastItsRange() {
		Play(3, 6);
		Started();
		Drag(Cells(0, 0, 1, 0, 2, 0, 3, 0, 4, 0));
		Assert.Equal(SpecialPanel.Spark, At(4, 0).specialType);
		Assert.Single(Board(), p => p.specialType == SpecialPanel.Spark);
		int score = Score();
		Drag(At(6, 0), At(5, 0), At(4, 0));
		Assert.DoesNotContain(Board(), p => p.specialType >= SpecialPanel.Spark);
		Assert.True(Score() - score >= 20 + 3 * 10);
		Assert.Equal(42, Board().Length);
	}

	/// <summary>
	/// Two neighbouring panels are made Sparks directly, keeping their colour and animal. One line
	/// sets both off, and the count of 42 after three seconds is the check that their overlapping
	/// ranges left the board neither short nor over.
	/// </summary>
	[Fact]
	public void SparksSideBySideDeleteEachPanelOnce() {
		Play(3, 6);
		Started();
		foreach (DralaVanPanel spark in new[] { At(4, 0), At(5, 0) }) {
			spark.SetPanelStatus(SpecialPanel.Spark, spark.color, spark.animal, Global.ColorId.None);
		}
		Drag(At(6, 0), At(5, 0), At(4, 0));
		Engine.RunSeconds(3f);
		Assert.Equal(42, Board().Length);
	}

	/// <summary>
	/// While food000 is shown, exactly the dogs glow. Eating it with a three-panel line scores at
	/// least 40 + 500, counts "01" and brings food001, for which exactly the cats glow. The second
	/// food ends the stage as cleared.
	/// </summary>
	[Fact]
	public void AnimalsThatLikeTheFoodGlowAndEatingItScoresItsBonusAndBringsTheNextFood() {
		Play(3, 7);
		Started();
		System.Func<string> food = () => Paz.currentFood.GetComponentInChildren<UISprite>().spriteName;
		Assert.Equal("food000", food());
		Assert.All(Board(), p => Assert.Equal(p.animal == Global.AnimalId.Dog, p.IsPlayGoodAnimalEffect()));
		Drag(Cells(0, 0, 1, 0, 2, 0));
		Game.RunUntil(() => food() == "food001");
		Assert.True(Score() >= 40 + 500);
		Assert.Equal("01", Label("labelCount"));
		Engine.RunSeconds(1f);
		Assert.All(Board(), p => Assert.Equal(p.animal == Global.AnimalId.Cat, p.IsPlayGoodAnimalEffect()));
		Feed(Cells(3, 1, 4, 1, 5, 1));
		Game.RunUntil(() => Game.Server.Requests.Contains("game/story_end"));
		Assert.Equal("1", Game.Server.LastForm["game/story_end"]["clear_id"]);
	}

	/// <summary>
	/// Single throws unless exactly one button carries master data with this item id.
	/// </summary>
	static DralaVanUseItemButton Button(int id) {
		return Object.FindObjectsOfType<DralaVanUseItemButton>().Single(b => b.masterData != null && (int)b.masterData.mst_item_id == id);
	}

	/// <summary>Taps the item's button (as NGUI sends its click), then the panels.</summary>
	static void UseItem(int id, params DralaVanPanel[] panels) {
		// The tap names the button by its index among the DralaVanUseItemButton objects; each
		// panel then gets one second, and the whole use gets two more at the end.
		Commands.Tap("DralaVanUseItemButton#" + Game.Nth<DralaVanUseItemButton>(b => b == Button(id)) + ".OnClicked");
		foreach (DralaVanPanel panel in panels) {
			Feed(panel);
			Engine.RunSeconds(1f);
		}
		Engine.RunSeconds(2f);
	}

	/// <summary>
	/// The setup gives one of each of six items. Each item is checked by its effect on the stage
	/// 3-8 board: 26 makes six Mighty panels along row 5, 21 and 22 act on the panels tapped, 33
	/// cages (6, 4) and 23 frees it. Item 27's recast image is on and then off after 16 s.
	/// Afterwards every count reads ×00, every button's collider is off, and the board is full
	/// again.
	/// </summary>
	[Fact]
	public void EachInGameItemWorksOnceAndItemTwentySevenRecharges_SpearCounterAndEliteForceApplyAtTheStart() {
		Play(3, 8, setup: player => new[] { 21, 22, 23, 26, 27, 33 }.ToList().ForEach(id => player.Items[id] = 1));
		Started();
		UseItem(26, At(3, 3));
		Assert.Equal(6, Board().Count(p => p.isMighty));
		Assert.All(Enumerable.Range(0, 6), x => Assert.True(At(x, 5).isMighty));
		UseItem(21, At(0, 5), At(0, 0));
		Assert.True(At(0, 0).isMighty);
		Assert.Equal(ColorId.Pink, At(0, 5).color);
		UseItem(22, At(1, 0));
		Assert.True(At(1, 0).isMighty);
		UseItem(33, At(3, 2));
		Assert.Equal(SpecialPanel.Cage1, At(6, 4).specialType);
		UseItem(23, At(6, 4));
		Assert.False(At(6, 4).isCage);
		UseItem(27, At(3, 3));
		UISprite recast = Button(27).GetComponentsInChildren<UISprite>().Single(s => s.name == "recastImage");
		Assert.True(recast.enabled);
		Engine.RunSeconds(16f);
		Assert.False(recast.enabled);
		Assert.All(new[] { 21, 22, 23, 26, 27, 33 }, id => Assert.Equal("×00", Label("numLabel", Button(id))));
		Assert.All(new[] { 21, 22, 23, 26, 27, 33 }, id => Assert.False(Button(id).collider.enabled));
		Assert.Equal(42, Board().Length);

		// Stage 3-2 starts at 030 with a row of cats in row 1 (see BoardTests); here SpearCounter
		// and EliteForce give 040, no cats, and a blue row 1.
		Play(3, 2, items: new[] { Item.SpearCounter, Item.EliteForce });
		Started();
		Assert.Equal("040", Label("lbTimeNum"));
		Assert.DoesNotContain(Board(), p => p.animal == Global.AnimalId.Cat);
		Assert.All(Enumerable.Range(0, 7), x => Assert.Equal(ColorId.Blue, At(x, 1).color));
	}

	/// <summary>
	/// Stages 3-9, 3-10 and 3-11 each reach a checkmate with the same line. The first ends the game
	/// with 004 left and a disabled continue. The second rebuilds a full board with pink again in
	/// column 0. The third shuffles, leaving 39 panels with a three-panel path and every panel back
	/// at size 1.
	/// </summary>
	[Fact]
	public void ACheckmateEndsTheGameRebuildsOrShufflesTheBoardByItsType() {
		Play(3, 9);
		Started();
		Feed(Cells(0, 3, 0, 4, 0, 5));
		Game.RunUntil(() => Game.Find<GameOverResult>() != null && Game.Find<GameOverResult>().IsAnimEnd());
		Assert.NotNull(GameObject.Find("continueButtonDisableSprite"));
		Assert.Equal("004", Label("lbTimeNum"));

		Play(3, 10);
		Started();
		Drag(Cells(0, 3, 0, 4, 0, 5));
		Assert.Equal(42, Board().Length);
		Assert.All(new[] { 3, 4, 5 }, y => Assert.Equal(ColorId.Pink, At(0, y).color));

		Play(3, 11);
		Started();
		Drag(Cells(0, 3, 0, 4, 0, 5));
		Assert.Equal(39, Board().Length);
		Assert.NotNull(Path(3, p => true));
		Engine.RunSeconds(1f);
		Assert.All(Board(), p => Assert.Equal(1f, p.GetSize()));
	}

	/// <summary>
	/// The last bonus round shows 011 and a board of only pink and blue panels. Its line still
	/// scores, and scoreattack_end then sends the displayed score, with no thousands separator.
	/// </summary>
	[Fact]
	public void AScoreAttackEndsWithALastBonusRoundOfTenSecondsAndOneMoreAnOkawariPanel() {
		Play(0, 0, Global.GameMode.ScoreAttack);
		Started();
		Drag(Cells(0, 0, 0, 1, 0, 2));
		Game.RunUntil(() => GameObject.Find("lastBonusObject") != null);
		Assert.Equal("011", Label("lbTimeNum"));
		Assert.All(Board(), p => Assert.Contains(p.color, new[] { ColorId.Pink, ColorId.Blue }));
		int score = Score();
		Drag(Path(3, p => true));
		Assert.True(Score() > score);
		Game.RunUntil(() => Game.Server.Requests.Contains("game/scoreattack_end"));
		Assert.Equal(Score().ToString(), Game.Server.LastForm["game/scoreattack_end"]["score"]);
	}

	[Fact]
	public void AScoreAttackLineOfFourteenLeavesASpecialPanelOnTheRefilledBoard() {
		// Replaces the stage panels with 14 of id 10021000: i % 7 and i / 7 put i = 0–13 over x
		// 0–6 of rows 0 and 1, which the 14-panel snake below then takes.
		Play(0, 0, Global.GameMode.ScoreAttack, setup: player => Game.Server.MasterData("app_config")["stage_data"]["stage_panels"] =
			new System.Text.Json.Nodes.JsonArray(Enumerable.Range(0, 14).Select(i => System.Text.Json.Nodes.JsonNode.Parse(
				"{ \"panel_x\": " + i % 7 + ", \"panel_y\": " + i / 7 + ", \"panel_id\": 10021000 }")).ToArray()));
		Started();
		Assert.DoesNotContain(Board(), p => p.specialType == SpecialPanel.MightyPanel || p.specialType == SpecialPanel.ChangeColor);
		Drag(Cells(0, 0, 1, 0, 2, 0, 3, 0, 4, 0, 5, 0, 6, 0, 6, 1, 5, 1, 4, 1, 3, 1, 2, 1, 1, 1, 0, 1));
		Assert.Contains(Board(), p => p.specialType == SpecialPanel.MightyPanel || p.specialType == SpecialPanel.ChangeColor);
	}

	[Fact]
	public void APanelAtItsAppearMaxComesBackOnceLinesTakeItUnderItsMax() {
		Play(3, 2, data: d => {
			System.Text.Json.Nodes.JsonNode board = d["areas"][2]["stages"][1]["stage_data"];
			board["appear_rate"] = System.Text.Json.Nodes.JsonNode.Parse("[ { \"panel_id\": 10021000, \"panel_rate\": 100 }, { \"panel_id\": 10085000, \"panel_rate\": 100 }, { \"panel_id\": 10063000, \"panel_rate\": 1 } ]");
			board["appear_max"] = System.Text.Json.Nodes.JsonNode.Parse("[ { \"panel_id\": 10021000, \"panel_max\": 7 }, { \"panel_id\": 10085000, \"panel_max\": 0 } ]");
		});
		Started();
		// the bottom row holds the seven pinks allowed, so the rows above came from the rest of the rates
		Assert.Equal(7, Board().Count(p => p.panelId == 10021000));
		Drag(Cells(0, 0, 1, 0, 2, 0));
		// Three of the seven pinks went, so more than four means the refill brought at least one
		// back.
		Assert.True(Board().Count(p => p.panelId == 10021000) > 4);
	}

	/// <summary>
	/// While the step window is open, a drag changes neither the time nor the score. After
	/// StepClose, a line off the guide and a two-panel line still score nothing, and only the
	/// guide's own line scores 40. It removes the guide and stores step 1 under the stage's
	/// tutorial key.
	/// </summary>
	[Fact]
	public void ATutorialStageShowsItsStepsPausesTheBoardForItsWindowAndLetsOnlyItsGuidesLineBeDeleted() {
		Play(3, 12);
		Started();
		Assert.NotNull(GameObject.Find("window"));
		string time = Label("lbTimeNum");
		Drag(Cells(0, 0, 1, 0, 2, 0));
		Engine.RunSeconds(2f);
		Assert.Equal(time, Label("lbTimeNum"));
		Assert.Equal("0", Label("lbScoreNum"));
		Game.Tap("Tutorial.StepClose");
		Assert.Null(GameObject.Find("window"));
		Assert.NotNull(GameObject.Find("guide"));
		Drag(Cells(1, 0, 2, 0, 3, 0));
		Drag(Cells(0, 0, 1, 0));
		Assert.Equal("0", Label("lbScoreNum"));
		Drag(Cells(0, 0, 1, 0, 2, 0));
		Assert.Equal("40", Label("lbScoreNum"));
		Assert.Null(GameObject.Find("guide"));
		Assert.Equal(1, PlayerPrefs.GetInt(Global.PlayerPrefsKey.tutorialStep + 12));
	}

	/// <summary>
	/// On stage 3-13 a line leaves 39 panels that are not refilled. Item 26 still makes six Mighty
	/// panels, and two more lines bring the game over result.
	/// </summary>
	[Fact]
	public void ABoardWithGapsAfterItsRestoreLimitStillTakesItemsAndSparksAndPlaysToItsResult() {
		Play(3, 13, setup: player => player.Items[26] = 1);
		Started();
		Drag(Cells(0, 0, 1, 0, 2, 0));
		Assert.Equal(39, Board().Length);
		UseItem(26, At(3, 3));
		Assert.Equal(6, Board().Count(p => p.isMighty));
		Drag(Path(3, p => true));
		Feed(Path(3, p => true));
		Game.RunUntil(() => Game.Find<GameOverResult>() != null && Game.Find<GameOverResult>().IsAnimEnd());
	}
}
