// The scene table: for each scene number the game loads, what Unity would build from that scene (the game components at its root,
// the objects the code finds by name, and the content of the prefabs the code relies on). No positions, art or layout.
using System.Reflection;
using UnityEngine;

public static class SceneTable
{
	public static void Register() {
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
			MenuManager manager = new GameObject("MenuManager").AddComponent<MenuManager>();
			Field<GameObject>(manager, "_prefabTitle").name = "Title";
			ShopContent(Menu<Shop>(manager, "_prefabShop"));
			Menu<Help>(manager, "_prefabHelp");
			Menu<MenuContents>(manager, "_prefabUserInfo");
			Menu<Forum>(manager, "_prefabForum");
			Menu<StoryArchive>(manager, "_prefabStoryArchive");
			Menu<TipsList>(manager, "_prefabTipsList");
			Menu<Customize>(manager, "_prefabCustomize");
			Friend friend = Menu<Friend>(manager, "_prefabFriend");
			RequestApplyFrend request = Field<GameObject>(friend, "pfAdd").AddComponent<RequestApplyFrend>();
			request.pfNameEdit.AddComponent<PopupContents>();
			request.pfCheckPopup.AddComponent<PopupContents>();
			Field<GameObject>(friend, "pfPanel").AddComponent<CheckPopup>().pfCheckText.AddComponent<PopupContents>();
			Credit credit = Menu<Credit>(manager, "_prefabCredit");
			CreditListManager list = Child(Field<CreditDialog>(credit, "creditDialog").gameObject, "CreditList").AddComponent<CreditListManager>();
			list.creditState = new[] { new CreditState { occupationName = "Producer", memberNameList = new[] { "Staff A", "Staff B" }, spriteList = new UISprite[0] } };

			GameObject go = Child(Object.FindObjectOfType<UIAnchor>().gameObject, "Title");
			go.SetActive(false);
			Title title = go.AddComponent<Title>();
			Field<GameObject>(title, "m_Offset").SetActive(true);
			GameObject count = Field<GameObject>(title, "m_NoticeCountObj");
			count.SetActive(true);
			UISprite digit = Child(count, "Num").AddComponent<UISprite>();
			SetField(title, "m_NumSprites", new[] { digit });
			SetField(title, "m_NumSpriteNames", new[] { "num_0", "num_1", "num_2", "num_3", "num_4", "num_5", "num_6", "num_7", "num_8", "num_9" });
			UISprite over = Field<UISprite>(title, "m_SpriteOver");
			over.spriteName = "num_9plus";
			over.transform.parent = count.transform;
			AdviseLoginFacebook advise = Field<AdviseLoginFacebook>(title, "m_AdviseLoginDialog");
			SetField(advise, "facebookAccess", Field<FacebookAccess>(title, "m_FacebookAccess"));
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
			Field<OpeningSkip>(opening, "skipDialog").gameObject.SetActive(false);
			go.SetActive(true);
		});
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
			new GameObject("TutorialSetup").AddComponent<TutorialSetup>();
		});
	}

	/// <summary>What every scene holds: the UI root with its camera and centre anchor, and the managers the code finds.</summary>
	static void Common() {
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

	static GameObject Child(GameObject parent, string name) {
		GameObject child = new GameObject(name);
		child.transform.parent = parent.transform;
		return child;
	}

	/// <summary>A menu prefab of MenuManager, named as the menu it holds.</summary>
	static T Menu<T>(MenuManager manager, string field) where T : MenuContents {
		GameObject prefab = Field<GameObject>(manager, field);
		prefab.name = typeof(T) == typeof(MenuContents) ? field.Substring("_prefab".Length) : typeof(T).Name;
		return prefab.AddComponent<T>();
	}

	/// <summary>The shop prefab's content: the tabs' item prefabs (deeper than the placeholders go) with the cube and chip counts'
	/// format, the egg panel prefab whose buy button calls the egg shop, the level tutorial's dialogs; and the BillingManager
	/// (DontDestroyOnLoad) a purchase finds.</summary>
	static void ShopContent(Shop shop) {
		foreach (string tab in new[] { "cubeTabPrefab", "chipShopPrefab", "itemShopPrefab", "levelShopPrefab" }) {
			Component item = Field<Component>(Field<Component>(shop, tab), "tabItemPrefab");
			Engine.FillPlaceholders(item);
			if (item is ShopCubeTabItem || item is ShopChipTabItem) {
				SetField(item, "numText", "{0}個");
			}
		}
		EggPanel panel = Field<GameObject>(Field<EggShop>(shop, "eggShopPrefab"), "pfPanel").AddComponent<EggPanel>();
		Engine.FillPlaceholders(panel);
		Field<UIButtonMessage>(panel, "uibm").functionName = "ButtonBuy";
		LevelTutorial tutorial = Field<LevelTutorial>(shop, "m_LevelTutorial");
		SetField(tutorial, "m_ExplainDialog", new[] { Child(tutorial.gameObject, "ExplainDialog").AddComponent<DialogBase>() });
		SetField(tutorial, "m_EndExplainDialog", new[] { Child(tutorial.gameObject, "EndExplainDialog").AddComponent<DialogBase>() });
		new GameObject("BillingManager").AddComponent<BillingManager>();
	}

	static void SetField(object owner, string name, object value) {
		owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(owner, value);
	}

	/// <summary>A serialized field of a scene object: the placeholder Unity's scene or prefab fills.</summary>
	static T Field<T>(object owner, string name) {
		return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(owner);
	}
}
