// The scene table: for each scene number the game loads, what Unity would build from that scene (the game components at its root,
// the objects the code finds by name, and the content of the prefabs the code relies on). No positions, art or layout.
using System;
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
		Engine.RegisterScene(Scene.Game, Game);
		Resources.Register("Tutorial/Tutorial3_12", TutorialPrefab);
		Engine.RegisterScene(Scene.Maintenance, () => {
			Common();
			new GameObject("Maintenance").AddComponent<Maintenance>();
		});
	}

	/// <summary>The puzzle board: DralaVanPaz, built inactive so that the prefab content below is in place before its Awake, its
	/// centre at the screen's.</summary>
	static void Game() {
		Common();
		GameObject board = new GameObject("DralaVanPaz");
		board.SetActive(false);
		board.transform.position = new Vector3(Screen.width / 2, Screen.height / 2, 0f);
		DralaVanPaz paz = board.AddComponent<DralaVanPaz>();
		Children<DralaVanFood>(paz, "foods", 2).ForEach(food => food.gameObject.AddComponent<Animation>());
		Children<ParticlePool>(paz, "panelHideEffects", Enum.GetValues(typeof(Global.EffectType)).Length);
		Children<ParticlePool>(paz, "m_PanelDownEffects", 4);
		Children<UISprite>(paz, "sprFeverLeftText", 5);
		Children<UISprite>(paz, "sprFeverRightText", 5);
		Set(paz, "panelDownShakeSize", new Vector3[3]);
		Set(paz, "panelDownShakeNum", new int[3]);
		Set(paz, "panelDownShakeTime", new float[3]);
		Children<UISprite>(paz.uiTurnBar, "starList", 3);
		Children<DralaVanUseItemButton>(Field<DralaVanUseItem>(paz, "useItem"), "itemButton", 6).ForEach(button => button.gameObject.AddComponent<BoxCollider>());
		paz.uiTurnBar.gameObject.AddComponent<UISlider>();
		// the lock and the pause guard cover the board in front of the panels; the guard is off until a pause
		Set(paz, "lockCollider", Cover(Child(board, "lockCollider")));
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
		collider.AddComponent<BoxCollider>().size = new Vector3(DralaVanPanel.SIZE, DralaVanPanel.SIZE, 1f);
		collider.AddComponent<SphereCollider>().radius = DralaVanPanel.SIZE * 0.45f;
		Set(collider.AddComponent<DralaVanPanelColl>(), "panel", panel);
		UIButtonMessage press = collider.AddComponent<UIButtonMessage>();
		Set(press, "target", panel.gameObject);
		press.functionName = "Press";
		press.trigger = UIButtonMessage.Trigger.OnPress;
		board.SetActive(true);
		new GameObject("BillingManager").AddComponent<BillingManager>();
	}

	/// <summary>The tutorial of stage 3-12 (Resources/Tutorial/Tutorial3_12), kept in an inactive holder as an asset: a window that
	/// pauses the board, then a guide that lets only the bottom row's first three panels be linked, in order.</summary>
	static UnityEngine.Object TutorialPrefab() {
		GameObject holder = new GameObject("Resources");
		holder.SetActive(false);
		GameObject root = Child(holder, "Tutorial3_12");
		GameObject window = Child(root, "window");
		TutorialStep guide = Child(root, "guide").AddComponent<TutorialStep>();
		Set(guide, "isDragOrderLimit", true);
		Set(guide, "dragPosList", new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(2f, 0f) });
		Tutorial tutorial = root.AddComponent<Tutorial>();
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
		BoxCollider box = go.GetComponent<BoxCollider>() ?? go.AddComponent<BoxCollider>();
		box.size = new Vector3(2000f, 2000f, 10f);
		return box;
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

	/// <summary>A serialized array field the scene fills: n children of the owner, each holding a T.</summary>
	static System.Collections.Generic.List<T> Children<T>(Component owner, string name, int n) where T : Component {
		System.Collections.Generic.List<T> list = new System.Collections.Generic.List<T>();
		for (int i = 0; i < n; i++) {
			list.Add(Child(owner.gameObject, name + i).AddComponent<T>());
		}
		Set(owner, name, list.ToArray());
		return list;
	}

	/// <summary>Sets a serialized field, dropping the placeholder child it had.</summary>
	static void Set(Component owner, string name, object value) {
		FieldInfo field = owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		object old = field.GetValue(owner);
		GameObject placeholder = old is Component ? ((Component)old).gameObject : old as GameObject;
		if (placeholder != null && placeholder.transform.parent == owner.transform) {
			UnityEngine.Object.DestroyImmediate(placeholder);
		}
		field.SetValue(owner, value);
	}

	/// <summary>A serialized field of a scene object: the placeholder Unity's scene or prefab fills.</summary>
	static T Field<T>(object owner, string name) {
		return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(owner);
	}
}
