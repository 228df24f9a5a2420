using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

public class TitleTests
{
	/// <summary>A registered player past the first tutorial whose phone has no master data yet, with the server stand-in.</summary>
	static GameServer.Player NewPlayer() {
		// Removing the opening-skip preference keeps one test's choice from reaching the next.
		return Game.NewPlayer(p => PlayerPrefs.DeleteKey(Global.PlayerPrefsKey.openingSkip));
	}

	/// <summary>Launches the app, downloads the master data, taps start and waits for the title's first-launch page.</summary>
	static void ToTitle() {
		Game.LaunchToStart();
		Game.Tap("StartScreen.OnClickButtonStart");
		// The web view showing is the title's first-launch page.
		Game.RunUntil(() => Application.loadedLevel == Scene.Title && DralaVanWebView.isShowing);
	}

	/// <summary>A player at the title, its first-launch page closed.</summary>
	static GameServer.Player StartTitle() {
		GameServer.Player player = NewPlayer();
		ToTitle();
		// Button "0" closes the first-launch page.
		Game.Tap("m_TitleNoticeDialog.OnClickButton", "0");
		return player;
	}

	/// <summary>
	/// Tests tap the title only after its fade-in has ended.
	/// </summary>
	static bool AtTitle() { return Game.Find<Title>() != null && DralaVanFade.IsEndFadeIn(); }

	[Fact]
	public void TheTitleShowsIdVersionUnreadNoticesBannersSaleIconCampaignAndTheFirstLaunchPage() {
		NewPlayer();
		// The sale icon and the campaign banner are built from these lists.
		Game.Server.Master["shop_event_list"] = new JsonArray(new JsonObject { ["shop_cd"] = 2 });
		Game.Server.Master["scoreattack_event_list"] = new JsonArray(new JsonObject { ["event_image_path"] = Game.Server.Url + "image/event.png" });
		ToTitle();
		Assert.Equal("https://server.example/topinfo/1", WebMediator.url);
		Game.Tap("m_TitleNoticeDialog.OnClickButton", "0");
		// Closing the page clears the web view's url.
		Assert.Null(WebMediator.url);

		string screen = Commands.Show();
		Assert.Contains("m_UniqueIdLabel: ID:10000001", screen);
		Assert.Contains("m_VersionLabel: version 1.1.9.1", screen);
		// The master's four notices are all unread, so the count shows 4.
		Assert.Contains("m_NoticeCountObj/Num: num_4", screen);
		Assert.Contains("m_SaleIcon/m_Icon: gui802_0006", screen);
		Assert.NotNull(GameObject.Find("m_CampaignObj"));

		// The first of three banner lights is on. After 5.1 seconds the second takes over.
		GameObject[] lights = GameObject.Find("lightGrid").transform.Cast<Transform>().Select(t => t.gameObject).ToArray();
		Assert.Equal(new[] { true, false, false }, lights.Select(l => l.activeSelf));
		Engine.RunSeconds(5.1f);
		Assert.Equal(new[] { false, true, false }, lights.Select(l => l.activeSelf));
		Game.Tap("BannerContent.OnClickContent");
		// The campaign link carries the shop_cd 2 event and user id 1.
		Assert.Equal("https://server.example/campaign/2?usr_user_id=1", WebMediator.url);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void OptionsOpenHelpUserInfoCreditContactAndThePolicyAndEachComesBack() {
		StartTitle();
		Game.Tap("Title.ButtonOption");
		// Option buttons: 1 help, 2 user info, 3 contact, 4 credit, 5 policy. On the dialogs, 0
		// closes.
		Game.Tap("m_OptionWindow.OnClickButton", "1");
		Game.RunUntil(() => GameObject.Find("win0") != null);
		Game.Tap("HowToPlay.ButtonNext");
		Assert.Null(GameObject.Find("win0"));
		Assert.NotNull(GameObject.Find("win1"));
		Game.Tap("HowToPlay.ButtonPrev");
		Assert.NotNull(GameObject.Find("win0"));
		Game.Tap("HowToPlay.ButtonClose");
		Game.RunUntil(AtTitle);
		Assert.Null(Game.Find<HowToPlay>());

		Game.Tap("Title.ButtonOption");
		Game.Tap("m_OptionWindow.OnClickButton", "2");
		Game.RunUntil(() => GameObject.Find("UserInfo(Clone)") != null);
		// User info replaces the title instead of opening over it.
		Assert.Null(Game.Find<Title>());
		Game.Tap("MenuContents.BackToTitle");
		Game.RunUntil(AtTitle);

		Game.Tap("Title.ButtonOption");
		Game.Tap("m_OptionWindow.OnClickButton", "4");
		Game.RunUntil(() => WebMediator.url == "https://credit.example/contract/credit");
		Assert.Contains("Staff B", Commands.Show());
		Game.Tap("CreditDialog.ButtonBack");
		Game.RunUntil(AtTitle);
		Assert.Null(WebMediator.url);

		Game.Tap("Title.ButtonOption");
		Game.Tap("m_OptionWindow.OnClickButton", "3");
		Assert.Equal("https://server.example/contact/", WebMediator.url);
		Game.Tap("m_ContactWindow.OnClickButton", "1");
		Assert.StartsWith("mailto:support@contact.example?subject=", Application.openedURL);
		Game.Tap("m_ContactWindow.OnClickButton", "0");
		Assert.Null(Game.Find<DialogBase>());

		Game.Tap("Title.ButtonOption");
		Game.Tap("m_OptionWindow.OnClickButton", "5");
		Assert.Equal("http://www.terms.example/kiyaku/", Application.openedURL);
		Game.Tap("m_OptionWindow.OnClickButton", "0");
		Assert.Null(Game.Find<DialogBase>());
		Assert.Empty(Engine.Errors);
	}

	/// <summary>Taps the notice whose title is shown.</summary>
	static void TapNotice(string title) {
		// The panel is addressed by its index among NoticePanels, the one with a label equal to
		// the title.
		Game.Tap("NoticePanel#" + Game.Nth<NoticePanel>(p => p.GetComponentsInChildren<UILabel>().Any(l => l.text == title)) + ".OnClickItem");
	}

	[Fact]
	public void NoticesAreReadAndOpenTheirPageAndPresentsAddTheirRewards() {
		GameServer.Player player = StartTitle();
		Game.Tap("Title.ButtonNotice");
		Game.RunUntil(() => Commands.Show().Contains("メンテナンスのお知らせ"));
		Assert.DoesNotContain("m_UniqueIdLabel", Commands.Show());
		TapNotice("メンテナンスのお知らせ");
		// Opening a notice marks it read on the server and opens its page with the user id and
		// login hash.
		Assert.Contains(1, player.ReadInfos);
		Assert.Equal("https://server.example/info/1?usr_user_id=1&ulh=" + player.LoginHash + "&mst_info_id=1", WebMediator.url);
		Game.Tap("m_TitleNoticeDialog.OnClickButton", "0");
		Assert.Null(WebMediator.url);

		TapNotice("ログインボーナス");
		Assert.Contains("rewardNameLabel: キューブ", Commands.Show());
		Game.Tap("RewardWindow.OnClickOpen");
		Game.Tap("RewardWindow.OnClickClose");
		// The cube reward reaches both Status and the server.
		Assert.Equal(15, Status.instance.cube);
		Assert.Equal(15, player.Cube);

		TapNotice("おわび");
		// This notice holds two rewards: chips up to 1500 and item 22 up to 2. Once both are taken
		// it leaves the list.
		Game.Tap("RewardWindow.OnClickOpen");
		Game.Tap("RewardWindow.OnClickClose");
		Game.Tap("RewardWindow.OnClickOpen");
		Game.Tap("RewardWindow.OnClickClose");
		Assert.Equal(1500, Status.instance.chip);
		Assert.Equal(2u, Status.instance.itemList.Single(i => i.mst_item_id == 22).item_num);
		Assert.DoesNotContain("おわび", Commands.Show());

		Game.Tap("Notice.ButtonBack");
		Game.RunUntil(AtTitle);
		Assert.Null(Game.Find<Notice>());
		// Four unread, minus three opened here, leaves 1.
		Assert.Contains("m_NoticeCountObj/Num: num_1", Commands.Show());
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void StoryPlaysTheOpeningOnceThenGoesStraightToStageSelect() {
		StartTitle();
		Game.Tap("Title.ButtonStory");
		Game.RunUntil(() => Application.loadedLevel == Scene.Opening);
		Game.RunUntil(() => Game.Find<Opening>() != null && GameObject.Find("skipButton") != null);
		Game.Tap("Opening.ButtonSkip");
		// Declining the skip keeps the opening going to stage select, and it counts as played.
		Game.Tap("OpeningSkip.ButtonNo");
		Assert.Null(Game.Find<OpeningSkip>());
		Game.RunUntil(() => Application.loadedLevel == Scene.StageSelect);
		Assert.True(Opening.alreadyPlayed);

		ToTitle();
		Game.Tap("m_TitleNoticeDialog.OnClickButton", "0");
		Game.Tap("Title.ButtonStory");
		// The second Story tap goes straight to stage select without the opening scene.
		Game.RunUntil(() => Application.loadedLevel != Scene.Title);
		Assert.Equal(Scene.StageSelect, Application.loadedLevel);
	}

	[Fact]
	public void SkippingTheOpeningGoesToStageSelectAndPlaysItAgainNextTime() {
		StartTitle();
		Game.Tap("Title.ButtonStory");
		Game.RunUntil(() => Game.Find<Opening>() != null && GameObject.Find("skipButton") != null);
		Game.Tap("Opening.ButtonSkip");
		Game.Tap("OpeningSkip.ButtonYes");
		Game.RunUntil(() => Application.loadedLevel == Scene.StageSelect);
		// A skipped opening does not count as played, so it plays again next time.
		Assert.False(Opening.alreadyPlayed);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ShopAndLevelUpOpenTheShopAfterTheFacebookAdvice() {
		StartTitle();
		Game.Tap("Title.ButtonShop");
		Assert.NotNull(Game.Find<AdviseLoginFacebook>());
		Game.Tap("AdviseLoginFacebook.OnClickButtonLoginFacebook");
		Game.RunUntil(() => Game.Find<Shop>() != null);
		Assert.Null(Game.Find<AdviseLoginFacebook>());
		Assert.Equal(Shop.Tab.Cube, Shop.firstTab);
		Assert.Null(Game.Find<Title>());

		StartTitle();
		Game.Tap("Title.ButtonLvUp");
		Game.Tap("AdviseLoginFacebook.ButtonClose");
		Game.RunUntil(() => Game.Find<Shop>() != null);
		Assert.Equal(Shop.Tab.Level, Shop.firstTab);
	}

	[Fact]
	public void TheMenusOfMenuManagerOpenUnderTheTitleAndTheirBackButtonReturnsToIt() {
		StartTitle();
		foreach (string menu in new[] { "StoryArchive", "TipsList", "Customize", "Friend", "Forum" }) {
			// Each name is used three times: for the ChangeMenu method called by reflection, for
			// the "(Clone)" object and for its ButtonBack tap. All three must match.
			typeof(MenuManager).GetMethod("ChangeMenu" + menu).Invoke(MenuManager.instance, null);
			Game.RunUntil(() => GameObject.Find(menu + "(Clone)") != null && DralaVanFade.IsEndFadeIn());
			Assert.Null(Game.Find<Title>());
			Game.Tap(menu + ".ButtonBack");
			Game.RunUntil(AtTitle);
			Assert.Null(GameObject.Find(menu + "(Clone)"));
		}
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ATipOpensItsPopupWithItsNumberAndClosesIt() {
		StartTitle();
		Game.Tap("MenuManager.ChangeMenuTipsList");
		Assert.Null(Game.Find<Popup>());
		Game.Tap("TipsListPanel#7.OnClick");
		// The popup title is the tip's number followed by a newline.
		Assert.Contains("pfPopup(Clone)/lbTitle: 7\n", Commands.Show());
		Game.Tap("Popup.ButtonClose");
		Assert.Null(Game.Find<Popup>());
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void PopupsOpenWithTheirContentAndRunTheOkAndCancelCallbacks() {
		StartTitle();
		MenuManager.instance.ChangeMenuFriend();
		Game.RunUntil(() => DralaVanFade.IsEndFadeIn());
		Game.Tap("RequestApplyFriend.OpenNameEdit");
		Assert.NotNull(GameObject.Find("pfNameEdit(Clone)"));
		Game.Tap("Popup.ButtonOk");
		Assert.Null(GameObject.Find("pfNameEdit(Clone)"));
		Assert.NotNull(GameObject.Find("pfCheckPopup(Clone)"));
		Game.Tap("Popup.ButtonClose");
		Assert.Null(Game.Find<Popup>());

		Game.Tap("CheckPopup.OpenPopup");
		Assert.NotNull(GameObject.Find("pfCheckText(Clone)"));
		Game.Tap("Popup.ButtonCancel");
		Assert.Null(Game.Find<Popup>());

		List<string> calls = new List<string>();
		GameObject content = new GameObject("content");
		content.AddComponent<PopupContents>();
		// The same content object is reused. OK runs only the ok callback and Cancel only the
		// cancel one.
		PopupManager.OpenPopup(Popup.Kind.Simple, content, () => calls.Add("ok"), () => calls.Add("cancel"));
		Game.Tap("Popup.ButtonOk");
		PopupManager.OpenPopup(Popup.Kind.Simple, content, () => calls.Add("ok"), () => calls.Add("cancel"));
		Game.Tap("Popup.ButtonCancel");
		Assert.Equal(new[] { "ok", "cancel" }, calls);
		Assert.Null(Game.Find<Popup>());
	}

	[Fact]
	public void TheFacebookAdviceTickedNotToShowAgainIsNotShownAgain() {
		StartTitle();
		Game.Tap("Title.ButtonShop");
		// The tick outlasts the trip back to the title, so the advice is skipped next time.
		Game.Tap("AdviseLoginFacebook.CheckNoDispAll");
		Game.Tap("AdviseLoginFacebook.ButtonClose");
		Game.RunUntil(() => Game.Find<Shop>() != null);

		ToTitle();
		Game.Tap("m_TitleNoticeDialog.OnClickButton", "0");
		Game.Tap("Title.ButtonShop");
		Assert.Null(Game.Find<AdviseLoginFacebook>());
		Game.RunUntil(() => Game.Find<Shop>() != null);
	}

	[Fact]
	public void TenUnreadNoticesShowNinePlus() {
		NewPlayer();
		JsonArray infos = Game.Server.Master["info_list"].AsArray();
		// Ids 5 to 10 add six to the four, making 10 unread. Over 9 shows the "9plus" sprite and
		// hides the number.
		for (int id = 5; id <= 10; id++) {
			infos.Add(new JsonObject { ["mst_info_id"] = id, ["cd"] = 1, ["title"] = "お知らせ" + id, ["url"] = "https://server.example/info/" + id });
		}
		ToTitle();
		string screen = Commands.Show();
		Assert.Contains("m_NoticeCountObj/m_SpriteOver: num_9plus", screen);
		Assert.DoesNotContain("m_NoticeCountObj/Num", screen);
	}

	[Fact]
	public void ANewNoticeShowsTheCountAgainAfterAllWereRead() {
		GameServer.Player player = NewPlayer();
		player.ReadInfos.UnionWith(new[] { 1, 2, 3, 4 });
		ToTitle();
		Game.Tap("m_TitleNoticeDialog.OnClickButton", "0");
		// With every notice read, the count object is hidden.
		Assert.Null(GameObject.Find("m_NoticeCountObj"));
		// The notice is added after the title is shown. The count only reappears after visiting
		// the notice list.
		Game.Server.Master["info_list"].AsArray().Add(new JsonObject { ["mst_info_id"] = 5, ["cd"] = 1, ["title"] = "新着", ["url"] = "https://server.example/info/5" });
		Game.Tap("Title.ButtonNotice");
		Game.RunUntil(() => Game.Find<Notice>() != null && DralaVanFade.IsEndFadeIn());
		Game.Tap("Notice.ButtonBack");
		Game.RunUntil(AtTitle);
		Assert.Contains("m_NoticeCountObj/Num: num_1", Commands.Show());
	}

	[Fact]
	public void TwoShopEventsTakeTurnsOnTheSaleIcon() {
		NewPlayer();
		Game.Server.Master["shop_event_list"] = new JsonArray(new JsonObject { ["shop_cd"] = 1 }, new JsonObject { ["shop_cd"] = 2 });
		ToTitle();
		UISprite icon = GameObject.Find("m_Icon").GetComponent<UISprite>();
		string first = icon.spriteName;
		// With two events the icon changes every 2 seconds: different after 2 seconds, back to the
		// first after 4.
		Engine.RunSeconds(2f);
		Assert.NotEqual(first, icon.spriteName);
		Engine.RunSeconds(2f);
		Assert.Equal(first, icon.spriteName);
	}
}
