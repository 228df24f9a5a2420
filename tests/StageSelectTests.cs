/*
 * These tests cover area select and stage select opened from the title's story button: tabs, star
 * totals and rewards, locked areas, the stage list and stage info, item select, starting a stage
 * with lives, the chain of no-life dialogs, and when lives come back. The progress, area list and
 * area info requests are sent on the story button's tap, as the last test shows. That is why
 * server records can be changed after LogIn and are still seen. using static Game lets LogIn, Tap
 * and RunUntil be called without the class name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Game;

public class StageSelectTests
{
	/// <summary>
	/// GameObject.Find returns null when there is no such object, so a missing label throws here.
	/// </summary>
	static string Label(string name) {
		return GameObject.Find(name).GetComponent<UILabel>().text;
	}

	[Fact]
	public void TheAreaListShowsTheTabsTheStarsTheNextRewardAndGivesTheRewardsEarned() {
		GameServer.Player player = LogIn();
		player.Stage(1, 1).Star = 3;
		// Area 21 disappears 5.5 hours from now, and the event tab shows 5 hours, so the part hour
		// is dropped.
		Game.Server.Master["areas"].AsArray().Single(a => (int)a["area_id"] == 21)["area_disappear_date"] = DateTime.Now.AddHours(5.5).ToString("yyyy-MM-dd HH:mm:ss");
		OpenStageSelect();
		string[] story = Game.Find<AreaSelect>().GetComponentsInChildren<ButtonArea>().Select(b => b.name).ToArray();
		Assert.Contains("2", story);
		Assert.DoesNotContain("11", story);
		// With 3 stars and the next reward at 6, the label says 3 more are needed, which is 6
		// minus 3.
		Assert.Equal("3", Label("totalStarLabel"));
		Assert.Equal("6", Label("tagetStarLabel"));
		Assert.Equal("勲章6個（残り3個）でチップ×500をGET！！", Label("nextRewardLabel"));
		Game.Tap("RewardWindow.OnClickOpen");
		Game.Tap("RewardWindow.OnClickClose");
		Assert.DoesNotContain("rewardNameLabel", Commands.Show());
		// The reward already reached is given on close, taking cubes from 10 to 11 on both sides.
		Assert.Equal(11, Status.instance.cube);
		Assert.Equal(11, player.Cube);

		Game.Tap("AreaSelect.ButtonTabEX");
		// The EX tab lists only area 11, which the story tab leaves out.
		Assert.Equal(new[] { "11" }, Game.Find<AreaSelect>().GetComponentsInChildren<ButtonArea>().Select(b => b.name));
		Game.Tap("AreaSelect.ButtonTabEvent");
		Assert.Equal("あと5時間", Label("eventTimeLabel"));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ClearingAnAreasLastStageGivesItsClearRewardOnce() {
		// StarRewards gets 1 so that the star reward is not offered on return. The data copies the
		// first stage of the third area over the first area's third stage, index 2, and renumbers
		// it to 3.
		GameServer.Player player = BoardTests.Play(1, 3, setup: p => p.StarRewards.Add(1), data: d => {
			System.Text.Json.Nodes.JsonNode stage = System.Text.Json.Nodes.JsonNode.Parse(d["areas"][2]["stages"][0].ToJsonString());
			stage["stage_id"] = 3;
			d["areas"][0]["stages"][2] = stage;	// 3-1's board: one line of pinks clears it
		});
		BoardTests.Started();
		BoardTests.Drag(Enumerable.Range(0, 6).Select(x => BoardTests.At(x, 0)).ToArray());
		RunUntil(() => Game.Find<StageClearResult>() != null);
		// The chip count is taken before leaving, so the 500 can be checked exactly.
		int chip = player.Chip;
		Game.Tap("DralaVanPaz.PressedBackStageSelect");
		RunUntil(() => Game.Find<RewardWindow>() != null && GameObject.Find("beforeOpenObject") != null);
		Game.Tap("RewardWindow.OnClickOpen");
		Assert.Contains("rewardLabel: はじまりの星クリア！", Commands.Show());
		Game.Tap("RewardWindow.OnClickClose");
		Assert.Equal(chip + 500, player.Chip);
		Assert.Equal(chip + 500, Status.instance.chip);

		Game.Tap("AdviseLoginFacebook.ButtonClose");
		// Leaving and coming back through the title fetches the area list again. No reward window
		// appears and the chips do not change, so the clear reward is given once.
		Game.Tap("StageSelect.OnClickBack");
		Game.Tap("AreaSelect.OnClickClose");
		RunUntil(() => Game.Find<Title>() != null && DralaVanFade.IsEndFadeIn());
		Game.Tap("Title.ButtonStory");
		RunUntil(() => Game.Find<AreaSelect>() != null && GameObject.Find("window") != null);
		Assert.Null(Game.Find<RewardWindow>());
		Assert.Equal(chip + 500, player.Chip);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ALockedAreaShowsItsConditionsOffersTheShopForShortCubesAndUnlocksWithChipsOrCubes() {
		GameServer.Player player = LogIn();
		player.Stage(1, 1).Star = 3;
		player.StarRewards.Add(1);
		player.Chip = 100;
		// 100 chips and 0 cubes meet neither unlock price.
		player.Cube = 0;
		OpenStageSelect();
		Game.Tap("2.Selected");
		Assert.Equal("勲章を3枚集める\n（現在3枚）", Label("explanationLabel"));
		// Button 1 takes the chip path, which ends in the chip shortage message.
		Game.Tap("m_Dialog.OnClickButton", "1");
		Game.Tap("twoSelectionDialog.OnClickButton", "0");
		Assert.Equal("チップが足りません", Label("messageLabel"));
		Game.Tap("messageDialog.OnClickButton", "0");

		// Button 2 takes the cube path. With 0 of the 5 cubes, it offers the shop. Back from the
		// shop returns to the same locked-area dialog, still priced at 5.
		Game.Tap("m_Dialog.OnClickButton", "2");
		Game.Tap("twoSelectionDialog.OnClickButton", "0");
		Assert.NotNull(GameObject.Find("leadShopObj"));
		Game.Tap("twoSelectionDialog.OnClickButton", "0");
		Game.RunUntil(() => GameObject.Find("cubeTabPrefab(Clone)") != null && Game.Find<Loading>() == null && DralaVanFade.IsEndFadeIn());
		Game.Tap("Shop.OnClickBack");
		Game.RunUntil(() => Game.Find<Shop>() == null && DralaVanFade.IsEndFadeIn());
		Assert.Contains("m_Dialog/m_ForcePriceLabel: 5\n", Commands.Show());

		player.Cube = 7;
		Game.Tap("m_Dialog.OnClickButton", "2");
		Game.Tap("twoSelectionDialog.OnClickButton", "0");
		// With 7 cubes, the unlock takes 5 and leaves 2, marks area 2 unlocked on the server, and
		// hides its lock sprite.
		Assert.Contains(2, player.UnlockedAreas);
		Assert.DoesNotContain("m_ForcePriceLabel", Commands.Show());
		Assert.Equal(2, Status.instance.cube);
		Assert.False(GameObject.Find("2").GetComponentsInChildren<UISprite>().Single(s => s.name == "lockSprite").enabled);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void APlayerWhoStartsWithStagesClearedOpensTheNextStage() {
		// The master's new-player data clears stages 1 to 3 of area 3 and the area is unlocked, so
		// stage 4 is the one that opens.
		LogIn(p => p.UnlockedAreas.Add(3), master => master["new_player"]["cleared_stages"] = System.Text.Json.Nodes.JsonNode.Parse(
			"[ { \"area_id\": 3, \"stage_id\": 1 }, { \"area_id\": 3, \"stage_id\": 2 }, { \"area_id\": 3, \"stage_id\": 3 } ]"));
		OpenStageSelect();
		OpenStage(3, 4);
		Assert.Equal("ステージ 4", Label("stageNumLabel"));
	}

	[Fact]
	public void AnOpenAreaShowsItsStagesAndOnlyTheFirstUnclearedOneOpensItsStageInfo() {
		GameServer.Player player = LogIn();
		GameServer.StageProgress cleared = player.Stage(1, 1);
		cleared.Clear = 1;
		cleared.Star = 2;
		cleared.HighScore = 2500;
		OpenStageSelect();
		Game.Tap("1.Selected");
		ButtonStage[] stages = Game.Find<StageSelect>().GetComponentsInChildren<ButtonStage>();
		// Only the cleared stage and the first uncleared one are enabled. The cleared stage shows
		// its 2 stars.
		Assert.Equal(new[] { true, true, false }, stages.Select(b => b.GetComponentInChildren<UIButton>().isEnabled));
		Assert.Equal(2, stages[0].GetComponentsInChildren<UISprite>().Count(s => s.name.StartsWith("starIcons") && s.enabled));

		Tap("ButtonStage#1.Selected");
		Assert.Equal("ステージ 1", Label("stageNumLabel"));
		Assert.Equal("1000点以上取ろう", Label("clearTargetListLabel0"));
		Assert.Equal("20", Label("numTurnOrTime"));
		Assert.Equal("3,000", Label("numCompleteScore1"));
		Assert.Equal("2,500", Label("highScore"));
		// Two of the three complete icons are lit, matching the 2 stars.
		Assert.Equal(new[] { true, true, false }, Game.Find<StageInfo>().GetComponentsInChildren<UISprite>()
			.Where(s => s.name.StartsWith("completeIcons")).Select(s => s.enabled));
		Game.Tap("StageInfo.OnClickBack");
		Assert.DoesNotContain("stageInfoWindow", Commands.Show());
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ItemSelectTakesOneItemPerLineAndOKOrBackKeepsThem() {
		LogIn(p => {
			p.Items[1] = 1;
			p.Items[2] = 1;
			p.Items[5] = 1;
		});
		OpenStageSelect();
		OpenStage(1, 1);
		Game.Tap("StageInfo.ButtonItem");
		ButtonItemSelect[] items = Game.Find<ItemSelect>().GetComponentsInChildren<ButtonItemSelect>();
		Assert.Equal(new ulong[] { 1, 2, 3, 5, 21, 22, 23, 26, 27, 33 }, items.Select(b => b.mst.mst_item_id));
		// Item 3 is not held, so its button is HOLLOW.
		Assert.Equal(ButtonItemSelect.ButtonStatus.HOLLOW, items[2].checkStatus);
		Tap("ButtonItemSelect#1.ButtonPush");
		Tap("ButtonItemSelect#2.ButtonPush");
		Tap("ButtonItemSelect#4.ButtonPush");
		// Items 1 and 2 share a line, so tapping #2 unchecks #1. Together with #4, two items are
		// chosen and the count label shows 2.
		Assert.Equal(ButtonItemSelect.ButtonStatus.UNCHECKED, items[0].checkStatus);
		Game.Tap("ItemSelect.OnClickItem");
		ItemManager.ItemType[] chosen = { ItemManager.ItemType.FeverExtend, ItemManager.ItemType.SpearCounter };
		Assert.Equal(chosen, Enumerable.Range(0, ItemManager.itemCount).Select(ItemManager.GetItem));
		Assert.Equal("2", Label("selectItemNumLabel"));

		Game.Tap("StageInfo.ButtonItem");
		Tap("ButtonItemSelect#1.ButtonPush");
		Game.Tap("ItemSelect.OnClickBack");
		// Back keeps the change as well: #1 takes its line back from the other item and is added
		// after the one that remains.
		Assert.Equal(new[] { ItemManager.ItemType.SpearCounter, ItemManager.ItemType.FeverBooster }, Enumerable.Range(0, ItemManager.itemCount).Select(ItemManager.GetItem));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void PlayUsesALifeAndStartsTheStageWithItsStoryFirst() {
		GameServer.Player player = LogIn();
		OpenStageSelect();
		OpenStage(1, 1);
		Game.Tap("StageInfo.ButtonPlay");
		Game.RunUntil(() => Application.loadedLevel == Scene.Story);
		// Play spends one life (5 to 4) and shows the stage's story before the game. The first
		// star threshold comes from the master, which is 1000.
		Assert.Equal(4, player.Life);
		Assert.Equal(4, Status.instance.life);
		Assert.Equal(Global.GameMode.Story, Global.gameMode);
		Assert.Equal(new[] { 1, 1 }, new[] { Global.selectAreaId, Global.selectStageId });
		Assert.True(Global.storyBeforeTheStartGame);
		Assert.Equal(1000, Global.stageInfoStatus.starScore[0]);
	}

	[Fact]
	public void WithNoLifeTheDialogOffersAHealItemThenCubesThenTheShop() {
		GameServer.Player player = LogIn(p => {
			p.Life = 0;
			p.LifeItemNum = 0;
			p.Cube = 4;
		});
		OpenStageSelect();
		OpenStage(1, 1);
		Game.Tap("StageInfo.ButtonPlay");
		Assert.Equal("サブライフを使いますか？", Label("questionLabel"));
		// With no heal item, OK moves on to the cube offer. With 4 of the 5 cubes needed, the next
		// OK offers the shop.
		Game.Tap("ItemCheckWindow.OnButtonOK");
		Assert.Equal("キューブ×5で回復しますか？", Label("questionLabel"));
		Game.Tap("ItemCheckWindow.OnButtonOK");
		Assert.Equal("ショップで購入しますか？", Label("questionLabel"));
		Game.Tap("ItemCheckWindow.OnButtonCancel");

		player.Cube = 5;
		Game.Tap("StageInfo.ButtonPlay");
		Game.Tap("ItemCheckWindow.OnButtonOK");
		Game.Tap("ItemCheckWindow.OnButtonOK");
		Game.RunUntil(() => Application.loadedLevel == Scene.Story);
		// At exactly 5 cubes, the refill takes all of them and fills the lives, and starting the
		// stage then spends one (5 to 4).
		Assert.Equal(new[] { 0, 4 }, new[] { player.Cube, player.Life });
		Assert.Equal(new[] { 0, 4 }, new[] { Status.instance.cube, Status.instance.life });
	}

	[Fact]
	public void LivesComeBackOnScheduleAndTheStatusBarShowsThemAndCountsUpToNewValues() {
		LogIn(p => {
			p.Life = 3;
			p.RegainTime = 600;
		});
		OpenStageSelect();
		Assert.Equal("3", Label("labelLife"));
		Assert.Equal("01", Label("labelHealItem"));
		// lifeRegainTime is set 1800.5 s in the past. As the asserts here and below imply, the
		// next life is due at that time and each later one 1800 s after it, so two come back and 3
		// becomes the full 5.
		Status.instance.lifeRegainTime = DateTime.Now.AddSeconds(-1800.5);
		Engine.RunFrames(2);
		Assert.Equal("5", Label("labelLife"));
		Assert.Equal("FULL", Label("labelLifeTime"));

		Status.instance.SetLife(4);
		Status.instance.SetLifeRegainTime(600);
		Status.instance.chip = 5000;
		Status.instance.ApplyParameter();
		Engine.RunFrames(2);
		Assert.Equal("4", Label("labelLife"));
		// A 600 s wait shows as 9:59 once a frame has passed.
		Assert.Equal("9:59", Label("labelLifeTime"));
		// ApplyParameter does not show the new chip value at once. The status bar counts up to it
		// over the next seconds.
		Assert.NotEqual("5,000", Label("labelChip"));
		Engine.RunSeconds(2);
		Assert.Equal("5,000", Label("labelChip"));
	}

	[Fact]
	public void ALifeComingBackLateKeepsTheScheduleOfTheNextOne() {
		GameServer.Player player = LogIn(p => {
			p.Life = 3;
			p.RegainTime = 600;
		});
		OpenStageSelect();
		Status.instance.lifeRegainTime = DateTime.Now.AddSeconds(-65);
		Engine.RunFrames(1);
		Assert.Equal(4, Status.instance.life);
		// The life came back 65 s late, so the one after it is due in 1800 − 65, about 1735 s,
		// rather than a full interval from now.
		Assert.InRange((Status.instance.lifeRegainTime - DateTime.Now).TotalSeconds, 1730, 1736);
		// the server gives it back as well: the next start answers 3 lives, one used of 4
		player.LifeCounted = player.LifeCounted.AddSeconds(-665);
		OpenStage(1, 1);
		Game.Tap("StageInfo.ButtonPlay");
		Game.RunUntil(() => Application.loadedLevel == Scene.Story);
		Assert.Equal(new[] { 3, 3 }, new[] { player.Life, Status.instance.life });
		Assert.InRange(player.RegainTime, 1730, 1736);
	}

	[Fact]
	public void BackReturnsToTheTitle() {
		LogIn();
		OpenStageSelect();
		Game.Tap("AreaSelect.OnClickClose");
		Game.RunUntil(() => Application.loadedLevel == Scene.Title);
	}

	[Fact]
	public void AProgressAnsweredWithoutAnItemListStillOpensTheAreaList() {
		LogIn();
		Func<Dictionary<string, string>, object> progress = Game.Server.Apis["star/getMyProgress"];
		// The handler wraps the server's own answer and drops only item_list. The area list still
		// opens and shows 0 stars.
		Game.Server.Apis["star/getMyProgress"] = f => {
			Dictionary<string, object> answer = (Dictionary<string, object>)progress(f);
			answer.Remove("item_list");
			return answer;
		};
		OpenStageSelect();
		Assert.Equal("0", Label("totalStarLabel"));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void AFailedProgressAreaListOrAreaInfoRequestGoesBackToTheTitle() {
		LogIn();
		ToTitle();
		// Each API in turn fails with a 500 on the story tap, and the game must return to the
		// title. The real handler is put back after each one, so exactly one request fails each
		// time.
		foreach (string api in new[] { "star/getMyProgress", "area/getAreaList", "area/newGetAreaInfo" }) {
			Func<Dictionary<string, string>, object> answer = Game.Server.Apis[api];
			Game.Server.Apis[api] = f => { throw new GameServer.ApiError(500, "error"); };
			Game.Tap("Title.ButtonStory");
			RunUntil(() => Game.Find<Title>() != null && DralaVanFade.IsEndFadeIn());
			Game.Server.Apis[api] = answer;
		}
		Assert.Empty(Engine.Errors);
	}
}
