// The scene table: for each scene number the game loads, what Unity would build from that scene (the game components at its root,
// the objects the code finds by name, and the content of the prefabs the code relies on). No positions, art or layout.
using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Every builder follows one pattern. Field reads a serialized field's placeholder, which then gets
/// the components and children the code needs, and Set replaces it where a fresh object is needed.
/// Objects whose Awake reads those fields are built inactive and activated last.
/// </summary>
public static class SceneTable
{
	public static void Register() {
		// Boot holds no UI, so it skips Common.
		Engine.RegisterScene(Scene.Boot, () => new GameObject("Boot").AddComponent<Boot>());
		Engine.RegisterScene(Scene.StartScreen, () => {
			Common();
			StartScreen start = new GameObject("StartScreen").AddComponent<StartScreen>();
			UserRegist regist = Field<GameObject>(start, "prefabUserRegist").AddComponent<UserRegist>();
			NameEdit nameEdit = Field<GameObject>(regist, "nameEditPrefab").AddComponent<NameEdit>();
			Field<UILabel>(nameEdit, "uilName").gameObject.AddComponent<UIInput>();
		});
		Engine.RegisterScene(Scene.Title, () => {
			Common();
			AddStatusBar();
			// the menus MenuManager swaps under the centre anchor; ChangeMenuTitle shows the scene's Title again by its name
			MenuManager manager = new GameObject("MenuManager").AddComponent<MenuManager>();
			Field<GameObject>(manager, "_prefabTitle").name = "Title";
			Shop shop = Menu<Shop>(manager, "_prefabShop");
			shop.status = true;
			ShopContent(shop);
			Menu<Help>(manager, "_prefabHelp");
			Menu<MenuContents>(manager, "_prefabUserInfo");	// no script of its own: its back button sends BackToTitle
			Menu<Forum>(manager, "_prefabForum");
			Menu<StoryArchive>(manager, "_prefabStoryArchive");
			// a tip's panel is its button, which sends ButtonTips with itself to the list; the popup (a prefab) shows the tip's
			// title and text
			TipsList tips = Menu<TipsList>(manager, "_prefabTipsList");
			TipsListPanel tip = Engine.PrefabContent<TipsListPanel>(Field<GameObject>(tips, "pfPanel"));
			UIButtonMessage tipButton = tip.gameObject.AddComponent<UIButtonMessage>();
			tipButton.functionName = "ButtonTips";
			// Set drops the old uibm placeholder only if it was a child of the panel; the new
			// button sits on the panel itself.
			Set(tip, "uibm", tipButton);
			Popup popup = Field<Popup>(tips, "pfPopup");
			// Under the inactive Prefabs holder the popup is inactive in the hierarchy, so its
			// scripts do not wake and neither Show nor Targets lists it.
			popup.transform.parent = Child(tips.gameObject, "Prefabs").transform;
			popup.transform.parent.gameObject.SetActive(false);
			// Moved under the popup so they go active and inactive with it.
			Field<UILabel>(tips, "lbTitle").transform.parent = popup.transform;
			Field<UILabel>(tips, "lbText").transform.parent = popup.transform;
			Menu<Customize>(manager, "_prefabCustomize");
			Friend friend = Menu<Friend>(manager, "_prefabFriend");
			RequestApplyFriend request = Field<GameObject>(friend, "pfAdd").AddComponent<RequestApplyFriend>();
			request.pfNameEdit.AddComponent<PopupContents>();
			request.pfCheckPopup.AddComponent<PopupContents>();
			Field<GameObject>(friend, "pfPanel").AddComponent<CheckPopup>().pfCheckText.AddComponent<PopupContents>();
			Credit credit = Menu<Credit>(manager, "_prefabCredit");
			CreditListManager list = Child(Field<CreditDialog>(credit, "creditDialog").gameObject, "CreditList").AddComponent<CreditListManager>();
			// One heading with two names; the sprite list is an empty array rather than none.
			list.creditState = new[] { new CreditState { occupationName = "Producer", memberNameList = new[] { "Staff A", "Staff B" }, spriteList = new UISprite[0] } };

			// The only UIAnchor is the one Common just made, so this must come after Common.
			GameObject go = Child(UnityEngine.Object.FindObjectOfType<UIAnchor>().gameObject, "Title");
			// Inactive until every field below is filled, so Title wakes with them in place.
			go.SetActive(false);
			Title title = go.AddComponent<Title>();
			// the title's screen is in m_Offset, which the notices hide
			RewardWindowContent(Field<RewardWindow>(Field<Notice>(title, "m_NoticePrefab"), "presentWindowPrefab"));
			GameObject offset = Field<GameObject>(title, "m_Offset");
			offset.SetActive(true);
			foreach (string shown in new[] { "m_VersionLabel", "m_UniqueIdLabel", "m_Banner", "m_SaleIcon" }) {
				Field<Component>(title, shown).transform.parent = offset.transform;
			}
			Field<GameObject>(title, "m_CampaignObj").transform.parent = offset.transform;
			// the unread-notice count: one digit, and 9+, in the frame that hides at 0
			GameObject count = Field<GameObject>(title, "m_NoticeCountObj");
			count.SetActive(true);
			count.transform.parent = offset.transform;
			UISprite digit = Child(count, "Num").AddComponent<UISprite>();
			Set(title, "m_NumSprites", new[] { digit });
			Set(title, "m_NumSpriteNames", new[] { "num_0", "num_1", "num_2", "num_3", "num_4", "num_5", "num_6", "num_7", "num_8", "num_9" });
			UISprite over = Field<UISprite>(title, "m_SpriteOver");
			over.spriteName = "num_9plus";
			over.transform.parent = count.transform;
			// the Facebook advice logs in through the title's FacebookAccess (the title reads its result); its tick starts off
			AdviseLoginFacebook advise = Field<AdviseLoginFacebook>(title, "m_AdviseLoginDialog");
			Set(advise, "facebookAccess", Field<FacebookAccess>(title, "m_FacebookAccess"));
			Field<UISprite>(advise, "checkSprite").enabled = false;
			go.SetActive(true);
		});
		Engine.RegisterScene(Scene.Opening, () => {
			Common();
			GameObject go = new GameObject("Opening");
			go.SetActive(false);
			Opening opening = go.AddComponent<Opening>();
			// the cut-scene: its last cut shows as soon as it plays (no art, no length)
			GameObject lastCut = Field<GameObject>(opening, "last_cut");
			lastCut.transform.parent = Field<GameObject>(opening, "openingPrefab").transform;
			lastCut.SetActive(true);
			// the skip dialog starts closed
			OpeningSkip skip = Field<OpeningSkip>(opening, "skipDialog");
			skip.gameObject.SetActive(false);
			Set(skip, "target", opening);
			go.SetActive(true);
		});
		Engine.RegisterScene(Scene.StageSelect, () => {
			Common();
			AddStatusBar();
			StageSelect select = new GameObject("StageSelect").AddComponent<StageSelect>();
			// Under the window, the grid shows and hides with it.
			Field<UIGrid>(select, "buttonStageGrid").transform.parent = Field<GameObject>(select, "window").transform;
			AreaSelect area = Field<AreaSelect>(select, "areaSelectWindow");
			foreach (string grid in new[] { "gridStory", "gridEx", "gridEvent" }) {
				Field<UIGrid>(area, grid).transform.parent = Field<GameObject>(area, "window").transform;
				// Only the story grid starts shown.
				Field<UIGrid>(area, grid).gameObject.SetActive(grid == "gridStory");
			}
			// Three stars, starIcons0 to starIcons2, replace the placeholder array.
			Children<UISprite>(Field<ButtonStage>(select, "buttonStagePrefab"), "starIcons", 3);
			StageInfo info = Field<StageInfo>(select, "stageInfoWindow");
			Children<UILabel>(info, "clearTargetListLabel", 3);
			Children<UISprite>(info, "clearTargetIcons", 3);
			Children<UILabel>(info, "numCompleteScore", 3);
			Children<UISprite>(info, "completeIcons", 3);
			Under(info, "window", "stageNumLabel", "clearTargetListLabel", "clearTargetIcons", "numCompleteScore", "completeIcons", "highScore",
				"itemIconNull", "itemIcon", "numTurnOrTime", "restrictIcon", "restrictTextSprite", "isContinueSprite", "isFerverSprite",
				"isSwitchBoardSprite", "isSparkSprite", "emptyItemIcon", "selectItemNumLabel");
			AnimalSelectWindow animals = Field<AnimalSelectWindow>(info, "animalSelectWindow");
			Children<UIButton>(animals, "animalButtons", 5);
			Children<UISprite>(animals, "animalIcons", 5);
			DialogBase dialog = Field<DialogBase>(animals, "dialog");
			// The dialog's anim field becomes an Animation on a new child named anim. Set first
			// drops the old placeholder if it was a child of the dialog.
			Set(dialog, "anim", Child(dialog.gameObject, "anim").AddComponent<Animation>());
			UnLockWindow unlock = Field<UnLockWindow>(select, "unLockWindow");
			Children<UnLockRequirementItem>(unlock, "requirementItem", 3);
			Under(unlock, "m_Dialog", "requirementItem", "m_ForceUnlockButton", "m_NormalUnLockButton",
				"m_ForcePriceLabel", "m_NormalPriceLabel", "totalStarLabel", "nextRewardStarLabel", "areaSprite", "areaAboutLabel", "starNumsObj",
				"forceUnlockLabel", "m_StageNumLabel", "m_DifficultySprite", "m_RewardLabel");
			Under(unlock, "messageDialog", "messageLabel");
			Under(unlock, "twoSelectionDialog", "twoSelectionDialogLabel", "leadShopObj");
			RewardWindowContent(Field<RewardWindow>(select, "getRewardWindowPrefab"));
			ShopContent(Field<Shop>(select, "shopPrefab"));
			ItemSelectContent(Field<ItemSelect>(select, "itemSelectPrefab"));
		});
		Engine.RegisterScene(Scene.Game, Game);
		// Registered under the path TutorialPrefab's summary names; both stages get the same
		// two-step tutorial.
		Resources.Register("Tutorial/Tutorial3_12", () => TutorialPrefab("Tutorial3_12"));
		Resources.Register("Tutorial/Tutorial100_1", () => TutorialPrefab("Tutorial100_1"));
		Engine.RegisterScene(Scene.Maintenance, () => {
			Common();
			new GameObject("Maintenance").AddComponent<Maintenance>();
		});
		Engine.RegisterScene(Scene.Story, () => {
			Common();
			StoryTalk story = new GameObject("StoryTalk").AddComponent<StoryTalk>();
			// the summary popup's label is in the popup; a talk line's face and balloon are under their roots, which it shows and hides
			GameObject summaryLabel = Field<UILabel>(story, "summaryPopupItemPrefabLabel").gameObject;
			summaryLabel.transform.parent = Field<GameObject>(story, "summaryPopupItemPrefab").transform;
			summaryLabel.SetActive(true);
			StoryTalkIconAndBalloon line = Field<StoryTalkIconAndBalloon>(story, "iconAndBalloonPrefab");
			Field<UISprite>(line, "m_FaceIconImage").transform.parent = Field<GameObject>(line, "m_FaceIconRoot").transform;
			Field<UISprite>(line, "m_BalloonImage").transform.parent = Field<GameObject>(line, "m_BalloonRoot").transform;
			Field<UILabel>(line, "m_TextLabel").transform.parent = Field<GameObject>(line, "m_BalloonRoot").transform;
		});
		Engine.RegisterScene(Scene.FirstTutorial, () => {
			Common();
			RewardWindowContent(Field<RewardWindow>(new GameObject("TutorialSetup").AddComponent<TutorialSetup>(), "rewardWindowPrefab"));
		});
		Engine.RegisterScene(Scene.Ranking, () => {
			Common();
			// GameObject.Find sees only active objects and returns the first "Anchor". Common's
			// anchor is the only one here, so this must come after Common.
			GameObject scene = Child(GameObject.Find("Anchor"), "Ranking");
			// Inactive until the fields below are set, so Ranking wakes with them.
			scene.SetActive(false);
			Ranking ranking = scene.AddComponent<Ranking>();
			StatusBar bar = Field<StatusBar>(ranking, "statusBar");
			// Ranking has its own status bar field, so its counters get the same "0" start that
			// AddStatusBar gives.
			Field<UILabel>(bar, "labelCube").text = "0";
			Field<UILabel>(bar, "labelChip").text = "0";
			// the window holds a page per tab, each page its tab, whose date label has the week's dates to fill in
			GameObject window = Field<GameObject>(ranking, "window");
			window.SetActive(true);
			foreach (string page in new[] { "now", "last", "space" }) {
				GameObject pageObject = Field<GameObject>(ranking, page + "RankingObject");
				pageObject.transform.parent = window.transform;
				Component tab = Field<Component>(ranking, page + "RankingTab");
				tab.transform.parent = pageObject.transform;
				// The tab's placeholder must already hold a child named dateLabel, or Find returns
				// null and this line throws.
				tab.transform.Find("dateLabel").GetComponent<UILabel>().text = "sm月sd日～em月ed日";
			}
			Field<GameObject>(ranking, "nowRankingObject").SetActive(true);
			Field<OfficialPlayerProfileWindow>(ranking, "officialPlayerProfileWindow").gameObject.SetActive(false);
			Field<HowToPlay>(ranking, "howToPlay").gameObject.SetActive(false);
			ItemSelectContent(Field<ItemSelect>(ranking, "itemSelectPrefab"));
			AnimalSelectWindow animalSelect = Field<AnimalSelectWindow>(ranking, "animalSelectWindow");
			Children<UIButton>(animalSelect, "animalButtons", 5);
			Children<UISprite>(animalSelect, "animalIcons", 5);
			ShopContent(Field<Shop>(ranking, "shopPrefab"));
			scene.SetActive(true);
		});
	}

	/// <summary>The puzzle board: DralaVanPaz, built inactive so that the prefab content below is in place before its Awake, its
	/// centre at the screen's.</summary>
	static void Game() {
		Common();
		GameObject board = new GameObject("DralaVanPaz");
		board.SetActive(false);
		// Integer halves: a 1024 by 768 screen puts the centre at (512, 384).
		board.transform.position = new Vector3(Screen.width / 2, Screen.height / 2, 0f);
		DralaVanPaz paz = board.AddComponent<DralaVanPaz>();
		Children<DralaVanFood>(paz, "foods", 2).ForEach(food => food.gameObject.AddComponent<Animation>());
		// One pool per EffectType value, so indexing the pools by effect type stays in range.
		Children<ParticlePool>(paz, "panelHideEffects", Enum.GetValues(typeof(Global.EffectType)).Length);
		Children<ParticlePool>(paz, "m_PanelDownEffects", 4);
		Children<UISprite>(paz, "sprFeverLeftText", 5);
		Children<UISprite>(paz, "sprFeverRightText", 5);
		// The three shake arrays are kept the same length, each entry zero.
		Set(paz, "panelDownShakeSize", new Vector3[3]);
		Set(paz, "panelDownShakeNum", new int[3]);
		Set(paz, "panelDownShakeTime", new float[3]);
		Children<UISprite>(paz.uiTurnBar, "starList", 3);
		// Six item buttons; the BoxCollider is what lets NGUI hit each one.
		Children<DralaVanUseItemButton>(Field<DralaVanUseItem>(paz, "useItem"), "itemButton", 6).ForEach(button => button.gameObject.AddComponent<BoxCollider>());
		paz.uiTurnBar.gameObject.AddComponent<UISlider>();
		// the lock and the pause guard cover the board in front of the panels; the guard is off until a pause
		Set(paz, "lockCollider", Cover(Child(board, "lockCollider")));
		// Cover reuses this BoxCollider rather than adding one, so it only resizes it and the
		// guard stays disabled.
		Field<BoxCollider>(paz, "pauseTouchGard").enabled = false;
		Cover(Field<BoxCollider>(paz, "pauseTouchGard").gameObject);
		Field<Animation>(paz, "getScorePrefab").gameObject.AddComponent<GetScoreNum>();
		Field<GameObject>(paz, "button").AddComponent<UILabel>();
		// windows and what they hold
		Field<UILabel>(paz, "m_SelectPanelNumLabel").transform.parent = Field<Transform>(paz, "m_SelectPanelNumTrans");
		Field<StageClearResult>(paz, "stageClearResult").transform.parent = paz.resultClear.transform;
		Field<GameOverResult>(paz, "gameOverResult").transform.parent = paz.resultGameOver.transform;
		// "Go" hides its own parent when it ends
		Field<Animation>(paz, "countDownGo").transform.parent = Child(board, "countDownGoRoot").transform;
		// a panel: its collider (a child the panel moves under panelRootDmy) presses it through NGUI
		DralaVanPanel panel = Field<DralaVanPanel>(paz, "panelPrefab");
		GameObject collider = Field<GameObject>(panel, "panelCollider");
		collider.SetActive(true);
		// The sphere sits inside the box: with SIZE 100 the box is 100 square and the sphere's
		// radius is 45.
		collider.AddComponent<BoxCollider>().size = new Vector3(DralaVanPanel.SIZE, DralaVanPanel.SIZE, 1f);
		collider.AddComponent<SphereCollider>().radius = DralaVanPanel.SIZE * 0.45f;
		Set(collider.AddComponent<DralaVanPanelColl>(), "panel", panel);
		UIButtonMessage press = collider.AddComponent<UIButtonMessage>();
		Set(press, "target", panel.gameObject);
		press.functionName = "Press";
		// OnPress fires as the touch goes down, not on click, so a link starts as the finger
		// lands.
		press.trigger = UIButtonMessage.Trigger.OnPress;
		// Activated only now, after all the prefab content is in place.
		board.SetActive(true);
		new GameObject("BillingManager").AddComponent<BillingManager>();
	}

	/// <summary>A stage's tutorial (Resources/Tutorial/Tutorial{area}_{stage}), kept in an inactive holder as an asset: a window that
	/// pauses the board, then a guide that lets only the bottom row's first three panels be linked, in order.</summary>
	static UnityEngine.Object TutorialPrefab(string name) {
		GameObject holder = new GameObject("Resources");
		// An inactive holder keeps the tutorial from waking while it sits as an asset; Resources
		// hands out the root, not the holder.
		holder.SetActive(false);
		GameObject root = Child(holder, name);
		GameObject window = Child(root, "window");
		TutorialStep guide = Child(root, "guide").AddComponent<TutorialStep>();
		Set(guide, "isDragOrderLimit", true);
		// Grid positions (0,0), (1,0), (2,0): the bottom row's first three panels, linked in that
		// order.
		Set(guide, "dragPosList", new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(2f, 0f) });
		Tutorial tutorial = root.AddComponent<Tutorial>();
		// tStep is a private nested type, so its array and entries are made through reflection.
		// Step 0 is the window with its Animation, step 1 the guide with none.
		Type stepType = typeof(Tutorial).GetNestedType("tStep", BindingFlags.NonPublic);
		System.Array steps = System.Array.CreateInstance(stepType, 2);
		for (int i = 0; i < 2; i++) {
			object step = Activator.CreateInstance(stepType, true);
			stepType.GetField("step").SetValue(step, i == 0 ? window : guide.gameObject);
			stepType.GetField("anim").SetValue(step, i == 0 ? window.AddComponent<Animation>() : null);
			steps.SetValue(step, i);
		}
		Set(tutorial, "stepList", steps);
		return root;
	}

	/// <summary>A box over the whole board, nearer the camera than the panels.</summary>
	static BoxCollider Cover(GameObject go) {
		// Reuses a BoxCollider the object already has, keeping its enabled state.
		BoxCollider box = go.GetComponent<BoxCollider>() ?? go.AddComponent<BoxCollider>();
		box.size = new Vector3(2000f, 2000f, 10f);
		return box;
	}

	/// <summary>What every scene holds: the UI root with its camera and centre anchor, and the managers the code finds.</summary>
	static void Common() {
		// This name heads every path Show prints.
		GameObject root = new GameObject("UI Root (2D)");
		root.AddComponent<UIRoot>();
		GameObject camera = Child(root, "Camera");
		camera.AddComponent<Camera>();
		camera.AddComponent<UICamera>();
		Child(camera, "Anchor").AddComponent<UIAnchor>();
		new GameObject("SoundManager").AddComponent<SoundManager>();
		new GameObject("AssetBundleManager").AddComponent<AssetBundleManager>();
		new GameObject("LoadingManager").AddComponent<LoadingManager>();
		new GameObject("PopupManager").AddComponent<PopupManager>();
	}

	/// <summary>The status bar of the menu scenes; its counters start at a number, as the prefab's do.</summary>
	static void AddStatusBar() {
		GameObject bar = new GameObject("StatusBar");
		// Inactive while the labels get their "0", so StatusBar wakes with numbers in them.
		bar.SetActive(false);
		StatusBar status = bar.AddComponent<StatusBar>();
		Field<UILabel>(status, "labelCube").text = "0";
		Field<UILabel>(status, "labelChip").text = "0";
		bar.SetActive(true);
	}

	static GameObject Child(GameObject parent, string name) {
		GameObject child = new GameObject(name);
		child.transform.parent = parent.transform;
		return child;
	}

	/// <summary>A menu prefab of MenuManager, named as the menu it holds.</summary>
	static T Menu<T>(MenuManager manager, string field) where T : MenuContents {
		GameObject prefab = Field<GameObject>(manager, field);
		// "_prefabShop" names its prefab "Shop".
		prefab.name = field.Substring("_prefab".Length);
		return prefab.AddComponent<T>();
	}

	/// <summary>The shop prefab's content: the tabs' item prefabs (deeper than the placeholders go) with the cube and chip counts'
	/// format, the chip count in the chip check, the egg shop's popups (prefabs) and its panel prefab whose buy button calls it,
	/// the level tutorial's dialogs; and the BillingManager (DontDestroyOnLoad) a purchase finds.</summary>
	static void ShopContent(Shop shop) {
		foreach (string tab in new[] { "cubeTabPrefab", "chipShopPrefab", "itemShopPrefab", "levelShopPrefab" }) {
			Component item = Field<Component>(Field<Component>(shop, tab), "tabItemPrefab");
			Engine.PrefabContent(item);
			if (item is ShopCubeTabItem || item is ShopChipTabItem) {
				// A format with one slot for the count.
				Set(item, "numText", "{0}個");
			}
		}
		Field<UILabel>(shop, "buyChipCheckNumLabel").transform.parent = Field<GameObject>(shop, "buyChipCheckItems").transform;
		Under(Field<ShopBuyItemWindow>(shop, "buyItemWindow"), "window", "plusButtonSprite", "minusButtonSprite", "plusButton", "minusButton",
			"buyNumLabel", "buyItemIcon", "itemNameLabel", "priceLabel");
		EggShop egg = Field<EggShop>(shop, "eggShopPrefab");
		foreach (string popup in new[] { "popupBuy", "popupNGCube", "popupNGChip", "popupNGItem", "popupOK" }) {
			Field<PopupContents>(egg, popup).gameObject.SetActive(false);
		}
		EggPanel panel = Engine.PrefabContent<EggPanel>(Field<GameObject>(egg, "pfPanel"));
		Field<UIButtonMessage>(panel, "uibm").functionName = "ButtonBuy";
		LevelTutorial tutorial = Field<LevelTutorial>(shop, "m_LevelTutorial");
		Set(tutorial, "m_ExplainDialog", new[] { Child(tutorial.gameObject, "ExplainDialog").AddComponent<DialogBase>() });
		Set(tutorial, "m_EndExplainDialog", new[] { Child(tutorial.gameObject, "EndExplainDialog").AddComponent<DialogBase>() });
		new GameObject("BillingManager").AddComponent<BillingManager>();
	}

	/// <summary>The item select prefab's content: its line prefab (four buttons a line), and what it shows in the window that it
	/// closes.</summary>
	static void ItemSelectContent(ItemSelect select) {
		ItemLine line = Field<GameObject>(select, "itemLinePrefab").AddComponent<ItemLine>();
		line.itemButtonGrid.maxPerLine = 4;
		Engine.PrefabContent<ButtonItemSelect>(Field<GameObject>(line, "buttonItemSelectPrefab"));
		Under(select, "window", "itemListPanel", "useItemNumLabel", "itemExplanationLabel", "pleaseSelectLabel", "explanationIcon",
			"customizeIcon", "selectIcon", "cantUseLabelTransform", "m_SaleIcon");
	}

	/// <summary>The reward window prefab's content: what it shows is in the window that it closes.</summary>
	static void RewardWindowContent(RewardWindow reward) {
		Under(reward, "window", "rewardLabel", "rewardSprite", "rewardNameLabel", "rewardNumLabel", "congratulationsSprite", "beforeOpenObject",
			"openedObject", "boxCoverAnime", "backLightTransform");
	}

	/// <summary>Puts the objects of the owner's fields (each of an array's) or children of those names under the object of its field
	/// window.</summary>
	static void Under(Component owner, string window, params string[] names) {
		Transform parent = TransformOf(Field<object>(owner, window));
		foreach (string name in names) {
			FieldInfo field = owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			// A name that is not a field is looked up as a direct child; a missing child leaves
			// null, and TransformOf throws.
			object value = field != null ? field.GetValue(owner) : owner.transform.Find(name);
			// An array field moves each element; a single value is wrapped as a one-element array.
			foreach (object o in value as Array ?? new[] { value }) {
				TransformOf(o).parent = parent;
			}
		}
	}

	/// <summary>
	/// Takes only a GameObject or a Component; anything else fails the cast.
	/// </summary>
	static Transform TransformOf(object o) { return o is GameObject ? ((GameObject)o).transform : ((Component)o).transform; }

	/// <summary>A serialized array field the scene fills: n children of the owner, each holding a T.</summary>
	static System.Collections.Generic.List<T> Children<T>(Component owner, string name, int n) where T : Component {
		System.Collections.Generic.List<T> list = new System.Collections.Generic.List<T>();
		for (int i = 0; i < n; i++) {
			// Children are named by index: starIcons0, starIcons1, starIcons2.
			list.Add(Child(owner.gameObject, name + i).AddComponent<T>());
		}
		Set(owner, name, list.ToArray());
		return list;
	}

	/// <summary>Sets a serialized field, dropping the placeholder child it had.</summary>
	static void Set(Component owner, string name, object value) {
		// GetField with NonPublic misses private fields declared on a base class, and an unknown
		// name leaves field null. The name must be on the owner's own type or be inherited as
		// non-private.
		FieldInfo field = owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		object old = field.GetValue(owner);
		GameObject placeholder = old is Component ? ((Component)old).gameObject : old as GameObject;
		// An array, or a placeholder elsewhere, is left in place. Only a single object directly
		// under the owner is destroyed.
		if (placeholder != null && placeholder.transform.parent == owner.transform) {
			// DestroyImmediate, so the placeholder is gone before any lookup later in the same
			// build.
			UnityEngine.Object.DestroyImmediate(placeholder);
		}
		field.SetValue(owner, value);
	}

	/// <summary>A serialized field of a scene object: the placeholder Unity's scene or prefab fills.</summary>
	static T Field<T>(object owner, string name) {
		// Uses the same lookup rule as Set; the cast throws when the field's value is not a T.
		return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(owner);
	}
}
