/*
 * These tests cover the shop: opening it from the title, what each tab lists from the server's
 * data, buying chips with cubes, the item window's count limits, animal level-up, eggs, and buying
 * cubes through GoogleIAB, including a purchase left unfinished. NewPlayer empties GoogleIAB's
 * owned purchases and then makes the player. ToShop launches and taps through the title's dialogs
 * to the shop window. Results are checked on both the server's player record and Status.instance.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ShopTests
{
	/// <summary>A registered player past the first tutorial on a phone where the game never ran (and no purchase is owned).</summary>
	static GameServer.Player NewPlayer(System.Action<System.Text.Json.Nodes.JsonObject> data = null) {
		// The reset comes before the player is made, so no owned purchase is there when the game
		// launches and reads GoogleIAB.
		GoogleIAB.Reset();
		return Game.NewPlayer(null, data);
	}

	/// <summary>Launches the app, goes from the title to the shop by the button (the Facebook advice ends as not logged in)
	/// and waits for the shop's window.</summary>
	static void ToShop(string button = "Title.ButtonShop") {
		// LaunchToStart starts a new launch with reset statics but keeps the data folder, so a
		// second ToShop behaves like reopening the app.
		Game.LaunchToStart();
		Game.Tap("StartScreen.OnClickButtonStart");
		Game.RunUntil(() => Application.loadedLevel == Scene.Title && DralaVanWebView.isShowing);
		Game.Tap("DialogBase.OnClickButton", "0");
		Game.Tap(button);
		Game.Tap("AdviseLoginFacebook.OnClickButtonLoginFacebook");
		// The shop counts as ready only once it exists, has finished initializing, and its window
		// is up.
		Game.RunUntil(() => Game.Find<Shop>() != null && Game.Find<Shop>().isInit && GameObject.Find("window") != null);
	}

	/// <summary>Taps the buy button of the nth item of the tab shown.</summary>
	static void TapItem<T>(int n) where T : Component {
		// n counts from 0 but the tap's index counts from 1, so TapItem<ShopChipTabItem>(1) taps
		// ShopChipTabItem#2.
		Game.Tap(typeof(T).Name + "#" + (n + 1) + ".ButtonBuy");
	}

	static string AlertText() {
		Beldarel.Alert alert = Game.Find<Beldarel.Alert>();
		// The alert's message is read from its second UILabel.
		return alert == null ? null : alert.GetComponentsInChildren<UILabel>()[1].text;
	}

	[Fact]
	public void TheShopOpensOnTheCubeTabWithTheServersListsAndShowsTheOtherTabsHelpAndLegalPages() {
		NewPlayer();
		ToShop();
		string screen = Commands.Show();
		// The cube tab opens first, and its first row shows the server's count and bonus.
		Assert.Contains("cubeTabPrefab(Clone)/grid/tabItemPrefab(Clone)/numLabel: 55個", screen);
		Assert.Contains("bonusNumLabel: ＋5", screen);
		Assert.DoesNotContain("chipShopPrefab(Clone)", screen);
		Game.Tap("Shop.OnClickChipTab");
		Assert.Contains("chipShopPrefab(Clone)/grid/tabItemPrefab(Clone)/numLabel: 1000個", Commands.Show());
		Game.Tap("Shop.OnClickItemTab");
		screen = Commands.Show();
		Assert.Contains("nameLabel: へんしん×1", screen);
		Assert.Contains("haveLabel: 所持数×1", screen);
		Assert.DoesNotContain("chipShopPrefab(Clone)", screen);

		Game.Tap("Shop.OnClickHelp");
		Assert.NotNull(GameObject.Find("helpDispObj"));
		Game.Tap("Shop.OnClickHelpScreen");
		Assert.Null(GameObject.Find("helpDispObj"));
		Game.Tap("Shop.OnClickCubeTab");
		Game.Tap("Shop.ButtonLaw2");
		// The legal button opens a web page and hides the shop's anchor. Back closes the page,
		// leaving url null, and shows the anchor again.
		Assert.Equal("https://contract-info.example/contract/shikin", WebMediator.url);
		Assert.Null(GameObject.Find("anchor"));
		Game.Tap("Shop.OnClickBack");
		Assert.Null(WebMediator.url);
		Assert.NotNull(GameObject.Find("anchor"));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ChipsBoughtWithCubesUpdateBothCountsAndWithoutEnoughCubesItSaysSo() {
		GameServer.Player player = NewPlayer();
		ToShop();
		Game.Tap("Shop.OnClickChipTab");
		TapItem<ShopChipTabItem>(0);
		Assert.Contains("buyChipCheckNumLabel: 1000枚", Commands.Show());
		Game.Tap("Shop.OnClickBuyCheckYes");
		// One cube buys 1000 chips. A new player's 10 cubes and 1000 chips become 9 and 2000, on
		// the server and in Status alike.
		Assert.Equal(new[] { 9, 2000 }, new[] { player.Cube, player.Chip });
		Assert.Equal(new[] { 9, 2000 }, new[] { Status.instance.cube, Status.instance.chip });
		Assert.Contains("StatusBar/labelCube: 9\n  label StatusBar/labelChip: 2,000\n", Commands.Show());

		TapItem<ShopChipTabItem>(1);
		// The second chip item costs more than the 9 cubes left, so Yes shows the cube shortage
		// check. A second Yes leads to the cube tab, nothing changes, and only the first buyChip
		// request was ever sent.
		Game.Tap("Shop.OnClickBuyCheckYes");
		Assert.NotNull(GameObject.Find("cubeCheckItems"));
		Game.Tap("Shop.OnClickBuyCheckYes");
		Assert.Null(GameObject.Find("cubeCheckItems"));
		Assert.NotNull(GameObject.Find("cubeTabPrefab(Clone)"));
		Assert.Equal(new[] { 9, 2000 }, new[] { player.Cube, player.Chip });
		Assert.Single(Game.Server.Requests, "shop/buyChip");
	}

	[Fact]
	public void TheItemWindowCountsWithinLimitsAndBuyingAddsTheItemsForTheirCubes() {
		// An extra set row is added that gives items 21 and 22 for 3 cubes. The player holds 97 of
		// item 21.
		GameServer.Player player = NewPlayer(data => data["item_shop_list"].AsArray().Add(System.Text.Json.Nodes.JsonNode.Parse(
			"{\"mst_item_shop_id\":90,\"product_name\":\"セット\",\"description\":\"\",\"image_path\":\"item021\",\"add_item\":[{\"mst_item_id\":21,\"item_num\":1},{\"mst_item_id\":22,\"item_num\":1}],\"bonus_item\":[],\"price\":3}")));
		player.Items[21] = 97;
		ToShop();
		Game.Tap("Shop.OnClickItemTab");
		TapItem<ShopItemTabItem>(0);
		Game.Tap("ShopBuyItemWindow.OnPressMinus");
		// The count starts at 1, and Minus does not take it lower.
		Assert.Contains("buyNumLabel: 1", Commands.Show());
		Game.Tap("ShopBuyItemWindow.OnPressPlus");
		Game.Tap("ShopBuyItemWindow.OnPressPlus");
		Assert.Contains("buyNumLabel: 2", Commands.Show());
		// Plus stops at 2, because 97 held plus 2 reaches the cap of 99. Two at one cube each
		// takes 10 cubes down to 8.
		Assert.False(Object.FindObjectsOfType<UIButton>().Single(b => b.name == "plusButton").isEnabled);
		Game.Tap("ShopBuyItemWindow.OnClickYes");
		Assert.Equal(99, player.Items[21]);
		Assert.Equal(8, player.Cube);
		Assert.Equal(8, Status.instance.cube);
		// The set row also gives item 21, so its own label must not show the 99.
		Assert.Single(Commands.Show().Split('\n'), l => l.EndsWith("haveLabel: 所持数×99"));	// not the set's
		Assert.DoesNotContain("buyItemWindow", Commands.Show());

		TapItem<ShopItemTabItem>(0);
		// At the cap, the window opens with a count of 0, and Yes sends no second buyItem request.
		Assert.Contains("buyNumLabel: 0", Commands.Show());
		Game.Tap("ShopBuyItemWindow.OnClickYes");
		Assert.Single(Game.Server.Requests, "shop/buyItem");
	}

	[Fact]
	public void LevellingAnAnimalShowsTheResultAndTakesTheChipsAndTheLevelTutorialShowsTheFirstTime() {
		GameServer.Player player = NewPlayer();
		ToShop("Title.ButtonLvUp");
		Assert.NotNull(GameObject.Find("levelShopPrefab(Clone)"));
		Game.RunUntil(() => GameObject.Find("ExplainDialog") != null);
		Game.Tap("DialogBase.OnClickButton", "0");
		// Levelling the first animal from Lv.1 to Lv.2 takes 100 chips (1000 to 900) and sets the
		// server's level to 2.
		TapItem<ShopLevelTabItem>(0);
		string screen = Commands.Show();
		Assert.Contains("beforeLevelLabel: Lv.1", screen);
		Assert.Contains("afterLevelLabel: Lv.2", screen);
		Assert.Equal(900, player.Chip);
		Assert.Equal(900, Status.instance.chip);
		Assert.Equal(2, player.AnimalLevels[1]);
		Game.Tap("LevelUpResult.OnClickOK");
		Assert.NotNull(GameObject.Find("EndExplainDialog"));
		Game.Tap("DialogBase.OnClickButton", "0");
		Assert.Contains("m_NowLevelLabel: Lv.2", Commands.Show());

		// A second visit in the same data folder does not show the explain dialog again, so the
		// tutorial is marked as seen.
		ToShop("Title.ButtonLvUp");
		Engine.RunSeconds(1);
		Assert.Null(GameObject.Find("ExplainDialog"));
	}

	[Fact]
	public void TheEggTabsPanelsAskAndSayWhetherTheCubesSuffice() {
		NewPlayer();
		ToShop();
		Game.Tap("Shop.OnClickEggTab");
		Assert.Equal(3, Object.FindObjectsOfType<EggPanel>().Length);
		// With 10 cubes, the buy popup is followed by the OK popup.
		Game.Tap("EggPanel.ButtonBuy");
		Assert.NotNull(GameObject.Find("popupBuy(Clone)"));
		Game.Tap("Popup.ButtonOk");
		Assert.NotNull(GameObject.Find("popupOK(Clone)"));
		Game.Tap("Popup.ButtonOk");

		Game.Tap("Shop.OnClickChipTab");
		TapItem<ShopChipTabItem>(1);
		Game.Tap("Shop.OnClickBuyCheckYes");
		Game.Tap("Shop.OnClickEggTab");
		Game.Tap("EggPanel.ButtonBuy");
		Game.Tap("Popup.ButtonOk");
		// Once the cubes fall short, the egg's confirm shows the cube shortage popup, and its OK
		// opens the cube tab.
		Assert.NotNull(GameObject.Find("popupNGCube(Clone)"));
		Game.Tap("Popup.ButtonOk");
		Assert.NotNull(GameObject.Find("cubeTabPrefab(Clone)"));

		// priced in chips, an egg asks the chips held, not the cubes spent
		Game.Tap("Shop.OnClickEggTab");
		// priceType is changed on the live EggShop, so the next check uses the chips held and
		// passes even though cubes are short.
		Game.Find<EggShop>().priceType = EggShop.PriceType.CHIP;
		Game.Tap("EggPanel.ButtonBuy");
		Game.Tap("Popup.ButtonOk");
		Assert.NotNull(GameObject.Find("popupOK(Clone)"));
	}

	[Fact]
	public void CubesForMoneyAnUnpaidPurchaseChangesNothingAndAPaidOneAddsTheCubesTheServerVerified() {
		GameServer.Player player = NewPlayer();
		ToShop();
		TapItem<ShopCubeTabItem>(1);
		// No payment is readied in GoogleIAB, so the tap ends in a connection error alert. Cubes
		// stay at 10 and no buyCube request is sent.
		Assert.StartsWith("Google決済サーバーとの接続でエラー", AlertText());
		Game.Tap("Alert.OnClickOK");
		Assert.Equal(10, player.Cube);
		Assert.Equal(10, Status.instance.cube);
		Assert.DoesNotContain("shop/buyCube", Game.Server.Requests);

		// Pay readies a payment for cube_060. The second cube row then adds 60 (10 to 70) and
		// deletes the saved receipt file.
		GoogleIAB.Pay("cube_060");
		TapItem<ShopCubeTabItem>(1);
		Assert.Equal("購入が完了しました", AlertText());
		Game.Tap("Alert.OnClickOK");
		Assert.Equal(70, player.Cube);
		Assert.Equal(70, Status.instance.cube);
		Assert.False(DralaVanFile.Exists("Billing/billing"));
	}

	[Fact]
	public void AReceiptLeftByAnUnfinishedPurchaseIsSentAgainWithoutANewChargeAndALaterPurchaseCallsBack() {
		GameServer.Player player = NewPlayer();
		ToShop();
		GoogleIAB.Pay("cube_010");
		// The server fails the verification, so the receipt stays in Billing/billing and cubes
		// stay at 10.
		Game.Server.ForceCode = 500;
		TapItem<ShopCubeTabItem>(0);
		Game.Server.ForceCode = 0;
		Assert.True(DralaVanFile.Exists("Billing/billing"));
		Assert.Equal(10, player.Cube);

		TapItem<ShopCubeTabItem>(1);
		// Tapping any cube row first resends the stored receipt. That adds cube_010's 10 (10 to
		// 20), not the tapped row's 60, and deletes the file.
		Assert.StartsWith("課金決済完了済みの未処理アイテム", AlertText());
		Game.Tap("Alert.OnClickOK");
		Assert.Equal("購入が完了しました", AlertText());
		Game.Tap("Alert.OnClickOK");
		Assert.Equal(20, player.Cube);
		Assert.Equal(20, Status.instance.cube);
		Assert.False(DralaVanFile.Exists("Billing/billing"));

		TapItem<ShopCubeTabItem>(0);
		// With no payment readied this time, the new purchase goes to GoogleIAB again and fails.
		Assert.StartsWith("Google決済サーバーとの接続でエラー", AlertText());
	}

	[Fact]
	public void APurchaseTheAppClosedOnIsResumedFromGooglesInventoryAndALaterPurchaseCallsBack() {
		GameServer.Player player = NewPlayer();
		ToShop();
		GoogleIAB.Pay("cube_010");
		// Commands.Tap plus one frame leaves the purchase unanswered. The next ToShop relaunches
		// the app, and no receipt file was written.
		Commands.Tap("ShopCubeTabItem.ButtonBuy");
		Engine.RunFrames(1);	// Google has charged; the app closes before its answer
		ToShop();
		Assert.False(DralaVanFile.Exists("Billing/billing"));
		TapItem<ShopCubeTabItem>(1);
		// The unfinished purchase is found in GoogleIAB's inventory and verified, adding 10 (10 to
		// 20).
		Assert.StartsWith("課金決済完了済みの未処理アイテム", AlertText());
		Game.Tap("Alert.OnClickOK");
		Assert.Equal(20, player.Cube);
		Assert.Equal(20, Status.instance.cube);

		TapItem<ShopCubeTabItem>(1);
		Assert.StartsWith("Google決済サーバーとの接続でエラー", AlertText());
		Game.Tap("Alert.OnClickOK");
		Assert.Equal(20, player.Cube);
	}
}
