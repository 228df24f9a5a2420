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
		Engine.RegisterScene(Scene.StageSelect, () => {
			Common();
			AddStatusBar();
			StageSelect select = new GameObject("StageSelect").AddComponent<StageSelect>();
			Field<UIGrid>(select, "buttonStageGrid").transform.parent = Field<GameObject>(select, "window").transform;
			AreaSelect area = Field<AreaSelect>(select, "areaSelectWindow");
			foreach (string grid in new[] { "gridStory", "gridEx", "gridEvent" }) {
				Field<UIGrid>(area, grid).transform.parent = Field<GameObject>(area, "window").transform;
				Field<UIGrid>(area, grid).gameObject.SetActive(grid == "gridStory");
			}
			Array<UISprite>(Field<ButtonStage>(select, "buttonStagePrefab"), "starIcons", 3);
			StageInfo info = Field<StageInfo>(select, "stageInfoWindow");
			Array<UILabel>(info, "clearTargetListLabel", 3);
			Array<UISprite>(info, "clearTargetIcons", 3);
			Array<UILabel>(info, "numCompleteScore", 3);
			Array<UISprite>(info, "completeIcons", 3);
			AnimalSelectWindow animals = Field<AnimalSelectWindow>(info, "animalSelectWindow");
			Array<UIButton>(animals, "animalButtons", 5);
			Array<UISprite>(animals, "animalIcons", 5);
			DialogBase dialog = Field<DialogBase>(animals, "dialog");
			SetField(dialog, "anim", Child(dialog.gameObject, "anim").AddComponent<Animation>());
			Array<UnLockRequirementItem>(Field<UnLockWindow>(select, "unLockWindow"), "requirementItem", 3);
			ItemLine line = Field<GameObject>(Field<ItemSelect>(select, "itemSelectPrefab"), "itemLinePrefab").AddComponent<ItemLine>();
			line.itemButtonGrid.maxPerLine = 4;
			Engine.PrefabContent<ButtonItemSelect>(Field<GameObject>(line, "buttonItemSelectPrefab"));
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

	/// <summary>The status bar of the menu scenes; its counters start at a number, as the prefab's do.</summary>
	static void AddStatusBar() {
		GameObject bar = new GameObject("StatusBar");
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

	/// <summary>An array field the prefab fills: n children holding T.</summary>
	static void Array<T>(Component owner, string name, int n) where T : Component {
		T[] items = new T[n];
		for (int i = 0; i < n; i++) {
			items[i] = Child(owner.gameObject, name + i).AddComponent<T>();
		}
		SetField(owner, name, items);
	}

	static void SetField(object owner, string name, object value) {
		owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(owner, value);
	}

	/// <summary>A serialized field of a scene object: the placeholder Unity's scene or prefab fills.</summary>
	static T Field<T>(object owner, string name) {
		return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(owner);
	}
}
