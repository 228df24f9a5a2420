/*
 * These tests cover the ranking scene opened from the title's score button: its week tabs, the
 * official player's profile, item select and the shop round trip, and how Play spends lives and
 * items before a score attack game. Each test logs in a fresh player through Game.LogIn, with a
 * setup action that runs before launch. It then taps named handlers and checks two things: the
 * text dump from Commands.Show and the player record kept by Game.Server.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class RankingTests
{
	/// <summary>A registered player (the server's player before the launch: set), logged in at the start screen with every
	/// download, taps the title's score button.</summary>
	static GameServer.Player OpenRanking(System.Action<GameServer.Player> set = null) {
		// The setup action runs before launch, so the server's values are already in place when
		// the game downloads and opens the ranking.
		GameServer.Player player = Game.LogIn(set);
		Game.OpenRanking();
		return player;
	}

	/// <summary>
	/// Formats the seven days from start to start plus six as month and day. For example, Monday 29
	/// January gives 1月29日～2月4日, because the end takes its own month from AddDays(6).
	/// </summary>
	static string Week(System.DateTime start) {
		return start.Month + "月" + start.Day + "日～" + start.AddDays(6).Month + "月" + start.AddDays(6).Day + "日";
	}

	[Fact]
	public void OpensOnThisWeeksRankingTabsSwitchWeeksAndAnOfficialPlayersRowOpensTheProfile() {
		OpenRanking(p => {
			p.WeekHiScore = 3000;
			p.TotalHiScore = 8000;
			p.LastWeekHiScore = 45000;
			Game.Server.NewPlayer("Taro").WeekHiScore = 60000;
		});
		// the weeks of the server's calendar start on Mondays
		System.DateTime monday = System.DateTime.Today.AddDays(-(((int)System.DateTime.Today.DayOfWeek + 6) % 7));
		// The monday computed above goes back (DayOfWeek + 6) % 7 days: 6 days on a Sunday, 0 on a
		// Monday and 2 on a Wednesday.
		string screen = Commands.Show();
		Assert.Contains("nowRankingTab/dateLabel: " + Week(monday) + "\n", screen);
		Assert.Contains("nowRankingTab/rankLabel: 3\n", screen);
		// The week label shows WeekHiScore and the high label shows TotalHiScore, both with
		// thousands separators.
		Assert.Contains("weekScoreLabel: 3,000\n", screen);
		Assert.Contains("highScoreLabel: 8,000\n", screen);
		// LastForm keeps the last form posted to each API. The last week's tab is checked for the
		// same play_cd, so switching tabs does not change that parameter.
		Assert.Equal("1", Game.Server.LastForm["ranking/getRanking"]["play_cd"]);

		Game.Tap("Ranking.OnClickLastRankingTab");
		screen = Commands.Show();
		Assert.Contains("lastRankingTab/dateLabel: " + Week(monday.AddDays(-7)) + "\n", screen);
		Assert.Contains("lastRankingTab/rankLabel: 1\n", screen);
		// The tabs replace one another, so the dump holds only the tab being shown.
		Assert.DoesNotContain("nowRankingTab", screen);
		Assert.Equal("1", Game.Server.LastForm["ranking/getRanking"]["play_cd"]);

		Game.Tap("Ranking.OnClickSpaceRankingTab");
		Assert.Contains("spaceRankingTab/rankLabel: 3\n", Commands.Show());
		// The official player's row opens a profile window in place of the space tab. Its back
		// button brings the tab back and removes the profile.
		Game.Tap("RankingItemOfficial.OnClickProfile");
		screen = Commands.Show();
		Assert.Contains("profileLabel: 宇宙海賊ポップイ号の船長。\n", screen);
		Assert.Contains("https://twitter.com/popui_official", screen);
		Assert.DoesNotContain("spaceRankingTab", screen);
		Game.Tap("OfficialPlayerProfileWindow.OnClickBack");
		screen = Commands.Show();
		Assert.DoesNotContain("profileLabel", screen);
		Assert.Contains("spaceRankingTab", screen);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ItemSelectsShopOpensOnTheItemTabAndAnItemBoughtThereIsChosenBackInItemSelectAndUsed() {
		// With rankingTutorialFlag set to 0, Play skips the how-to-play pages. Only the test that
		// leaves this flag alone sees them.
		GameServer.Player player = OpenRanking(p => PlayerPrefs.SetInt(Global.PlayerPrefsKey.rankingTutorialFlag, 0));
		Game.Tap("Ranking.ButtonItem");
		Game.Tap("ItemSelect.ButtonShop");
		Game.RunUntil(() => GameObject.Find("itemShopPrefab(Clone)") != null && Game.Find<Loading>() == null && DralaVanFade.IsEndFadeIn());
		Game.Tap("ShopItemTabItem#3.ButtonBuy");
		Game.Tap("ShopBuyItemWindow.OnClickYes");
		// The third row of the item tab sells one fever booster. A new player's 10 cubes become 7,
		// so that row costs 3.
		Assert.Equal(new[] { 7, 1 }, new[] { player.Cube, player.Items[(int)ItemManager.ItemType.FeverBooster] });
		Game.Tap("Shop.OnClickBack");
		Game.RunUntil(() => Game.Find<Shop>() == null && Game.Find<ItemSelect>() != null && DralaVanFade.IsEndFadeIn());
		Assert.Contains("statusBar/labelCube: 7\n", Commands.Show());
		Game.Tap("ButtonItemSelect#1.ButtonPush");
		Game.Tap("ItemSelect.OnClickItem");
		Game.Tap("Ranking.ButtonPlay");
		Game.RunUntil(() => Application.loadedLevel == Scene.Game);
		// The booster bought in the shop was chosen in item select, and starting the game spends
		// it on the server, from 1 to 0.
		Assert.Equal(0, player.Items[(int)ItemManager.ItemType.FeverBooster]);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void PlayUsesTheChosenItemsAndALifeShowsHowToPlayTheFirstTimeAndStartsAScoreAttackGame() {
		GameServer.Player player = OpenRanking(p => {
			p.Items[(int)ItemManager.ItemType.FeverBooster] = 2;
			p.AnimalLevels[(int)Global.AnimalType.Dog] = 3;	// bought in the shop
		});
		Game.Tap("Ranking.ButtonItem");
		Game.Tap("ButtonItemSelect.ButtonPush");
		Game.Tap("ItemSelect.OnClickItem");
		Assert.Contains("selectItemNumLabel: 1\n", Commands.Show());
		Assert.DoesNotContain("itemSelectPrefab(Clone)", Commands.Show());
		Game.Tap("Ranking.ButtonPlay");
		// Play has already spent one life (5 to 4) and one booster (2 to 1) before the how-to-play
		// pages open.
		Assert.Equal(4, player.Life);
		Assert.Equal(1, player.Items[(int)ItemManager.ItemType.FeverBooster]);
		Assert.NotNull(Game.Find<HowToPlay>());
		// Five Next taps page through to the start button.
		for (int i = 0; i < 5; i++) {
			Game.Tap("HowToPlay.ButtonNext");
		}
		Assert.NotNull(GameObject.Find("howToPlayButtonStart"));
		Game.Tap("Ranking.OnHowToPlayButtonStart");
		Game.RunUntil(() => Application.loadedLevel == Scene.Game && BoardTests.Paz != null);
		Assert.Equal(Global.GameMode.ScoreAttack, Global.gameMode);
		Assert.Equal(4, Status.instance.life);
		// The dog level set on the server before launch reaches the game's animal data.
		Assert.Equal(3, Global.GetAnimalData(Global.AnimalType.Dog).level);

		BoardTests.Started();
		BoardTests.Drag(BoardTests.Path(3, p => true));
		// The wait ends once the result's count-up stops at the board's final score, which is not
		// zero.
		Game.RunUntil(() => BoardTests.Label("lbResultScoreNum") != "0" && BoardTests.Label("lbResultScoreNum") == BoardTests.Label("lbScoreNum"));
		string score = BoardTests.Label("lbScoreNum");
		// Ending the game stored the score on the server as both the week high and the total high.
		// The formatted values match the label.
		Assert.Equal(score, player.WeekHiScore.ToString("#,0"));
		Assert.Equal(score, player.TotalHiScore.ToString("#,0"));
		Game.Tap("DralaVanPaz.OnClickRetry");
		Game.RunUntil(() => Application.loadedLevel == Scene.Ranking && DralaVanFade.IsEndFadeIn());
		Assert.Contains("weekScoreLabel: " + score + "\n", Commands.Show());
	}

	[Fact]
	public void WithEliteForcePlayAsksForTheAnimalToLeaveOut() {
		OpenRanking(p => {
			p.Items[(int)ItemManager.ItemType.EliteForce] = 1;
			PlayerPrefs.SetInt(Global.PlayerPrefsKey.rankingTutorialFlag, 0);
		});
		Game.Tap("Ranking.ButtonItem");
		Game.Tap("ButtonItemSelect#" + Game.Nth<ButtonItemSelect>(b => b.mst.mst_item_id == (ulong)ItemManager.ItemType.EliteForce) + ".ButtonPush");
		Game.Tap("ItemSelect.OnClickItem");
		Game.Tap("Ranking.ButtonPlay");
		// These two dialog answers pick the animal left out, which the last assert checks is Cat.
		Game.Tap("DialogBase.OnClickButton", "2");
		Game.Tap("DialogBase.OnClickButton", "0");
		Game.RunUntil(() => Application.loadedLevel == Scene.Game);
		Assert.Equal(Global.AnimalType.Cat, ItemManager.restAnimalType);
	}

	[Fact]
	public void WithNoLifePlayOffersTheSubLifeWhichRefillsTheLivesBeforeOneIsUsed() {
		GameServer.Player player = OpenRanking(p => {
			p.Life = 0;
			PlayerPrefs.SetInt(Global.PlayerPrefsKey.rankingTutorialFlag, 0);
		});
		Game.Tap("Ranking.ButtonPlay");
		// With no lives, Play stays in the ranking scene and asks about the sub-life before any
		// life is spent.
		Assert.Contains("サブライフを使いますか？", Commands.Show());
		Assert.Equal(Scene.Ranking, Application.loadedLevel);
		Assert.Equal(0, player.Life);
		// a failed restore heals nothing: the cubes are offered next, and play asks again after cancel
		Game.Server.ForceCode = 500;
		// ForceCode fails only the one request made by this tap. It is reset straight away so that
		// later requests succeed.
		Game.Tap("ItemCheckWindow.OnButtonOK");
		Game.Server.ForceCode = 0;
		Assert.Contains("キューブ×5で回復しますか？", Commands.Show());
		Game.Tap("ItemCheckWindow.OnButtonCancel");
		Game.Tap("Ranking.ButtonPlay");
		Assert.Contains("サブライフを使いますか？", Commands.Show());
		Game.Tap("ItemCheckWindow.OnButtonOK");
		Game.RunUntil(() => Application.loadedLevel == Scene.Game);
		// Using the sub-life takes the player's one heal item, fills the lives to LifeMax, and
		// then spends one of them for the game.
		Assert.Equal(0, player.LifeItemNum);
		Assert.Equal(player.LifeMax - 1, player.Life);
	}

	[Fact]
	public void AfterTheFirstTimePlayStartsTheGameWithoutTheHowToPlayPages() {
		OpenRanking(p => PlayerPrefs.SetInt(Global.PlayerPrefsKey.rankingTutorialFlag, 0));
		Game.Tap("Ranking.ButtonPlay");
		Assert.Null(Game.Find<HowToPlay>());
		Game.RunUntil(() => Application.loadedLevel == Scene.Game);
	}

	[Fact]
	public void PlayTappedTwiceBeforeTheAnswerStartsOneGameWithOneLife() {
		GameServer.Player player = OpenRanking(p => PlayerPrefs.SetInt(Global.PlayerPrefsKey.rankingTutorialFlag, 0));
		// Commands.Tap runs no frames, so both taps land before any answer comes. The game still
		// sends one start request and spends one life (5 to 4).
		Commands.Tap("Ranking.ButtonPlay");
		Commands.Tap("Ranking.ButtonPlay");
		Game.RunUntil(() => Application.loadedLevel == Scene.Game);
		Assert.Equal(1, Game.Server.Requests.Count(r => r == "game/scoreattack_start"));
		Assert.Equal(4, player.Life);
	}

	[Fact]
	public void BackReturnsToTheTitle() {
		OpenRanking();
		Game.Tap("Ranking.ButtonBack");
		Game.RunUntil(() => Game.Find<Title>() != null);
	}
}
