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
		Engine.RegisterScene(Scene.Ranking, () => {
			Common();
			GameObject scene = Child(GameObject.Find("Anchor"), "Ranking");
			scene.SetActive(false);
			Ranking ranking = scene.AddComponent<Ranking>();
			StatusBar bar = Field<StatusBar>(ranking, "statusBar");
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
				tab.transform.Find("dateLabel").GetComponent<UILabel>().text = "sm月sd日～em月ed日";
			}
			Field<GameObject>(ranking, "nowRankingObject").SetActive(true);
			Field<OfficialPlayerProfileWindow>(ranking, "officialPlayerProfileWindow").gameObject.SetActive(false);
			Field<HowToPlay>(ranking, "howToPlay").gameObject.SetActive(false);
			ItemLine line = Field<GameObject>(Field<ItemSelect>(ranking, "itemSelectPrefab"), "itemLinePrefab").AddComponent<ItemLine>();
			line.itemButtonGrid.maxPerLine = 4;
			Engine.PrefabContent<ButtonItemSelect>(Field<GameObject>(line, "buttonItemSelectPrefab"));
			AnimalSelectWindow animalSelect = Field<AnimalSelectWindow>(ranking, "animalSelectWindow");
			Array<UIButton>(animalSelect, "animalButtons", 5);
			Array<UISprite>(animalSelect, "animalIcons", 5);
			scene.SetActive(true);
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

	/// <summary>An array field the prefab fills: n children holding T.</summary>
	static void Array<T>(Component owner, string name, int n) where T : Component {
		T[] items = new T[n];
		for (int i = 0; i < n; i++) {
			items[i] = Child(owner.gameObject, name + i).AddComponent<T>();
		}
		owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(owner, items);
	}

	/// <summary>A serialized field of a scene object: the placeholder Unity's scene or prefab fills.</summary>
	static T Field<T>(object owner, string name) {
		return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(owner);
	}
}
