// Stand-in for the Unity engine's player loop: object lifetime, Unity messages by reflection, coroutines,
// a fixed-step frame loop (1/30 s of game time a frame), scenes built from a table on Application.LoadLevel,
// and placeholders for the serialized references a scene or prefab would fill.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		/// <summary>
		/// Each Step adds this fixed 1/30 s times timeScale to game time, unlike Unity, where
		/// deltaTime follows real elapsed time; at timeScale 1, 30 Steps make one second of
		/// Time.time.
		/// </summary>
		public const float FrameTime = 1f / 30f;
		const int MaxPlaceholderDepth = 3;
		const BindingFlags AllInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		static readonly List<GameObject> s_Objects = new List<GameObject>();
		static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly Dictionary<Object, double> s_DestroyQueue = new Dictionary<Object, double>();
		static readonly Dictionary<int, Action> s_Scenes = new Dictionary<int, Action>();
		static readonly Dictionary<string, MethodInfo> s_Methods = new Dictionary<string, MethodInfo>();
		static int s_PendingLevel = -1;

		public static int frameCount { get; private set; }
		internal static double s_Time;
		/// <summary>Exceptions the game threw inside a message or a coroutine (Unity logs them and goes on).</summary>
		public static readonly List<Exception> Errors = new List<Exception>();

		public static IEnumerable<GameObject> Objects { get { return s_Objects.Where(g => !g.m_Destroyed).ToArray(); } }

		public static void RegisterScene(int level, Action build) { s_Scenes[level] = build; }

		/// <summary>Destroys every object and starts the clock again (the scene table stays).</summary>
		public static void Reset() {
			foreach (GameObject go in s_Objects.ToArray()) {
				Kill(go);
			}
			s_Objects.Clear();
			s_Behaviours.Clear();
			s_DestroyQueue.Clear();
			s_PendingLevel = -1;
			frameCount = 0;
			s_Time = 0;
			Time.timeScale = 1f;
			Random.seed = 0;
			Errors.Clear();
			Input.Clear();
		}

		/// <summary>Builds a scene at once, as the player does for the first scene.</summary>
		public static void LoadScene(int level) {
			foreach (GameObject go in s_Objects.ToArray()) {
				if (!go.m_Destroyed && go.transform.parent == null && !go.m_Kept) {
					Kill(go);
				}
			}
			Application.s_LoadedLevel = level;
			Action build;
			if (s_Scenes.TryGetValue(level, out build)) {
				Debug.Log("[Engine] scene " + level);
				build();
			} else {
				Debug.LogError("[Engine] scene " + level + " is not in the scene table");
			}
		}

		public static void Step() {
			frameCount++;
			Time.deltaTime = FrameTime * Time.timeScale;
			s_Time += Time.deltaTime;
			Input.NextFrame();
			MonoBehaviour[] list = s_Behaviours.ToArray();
			foreach (MonoBehaviour mb in list) {
				if (Live(mb) && !mb.m_Started) {
					mb.m_Started = true;
					Message(mb, "Start", null);
				}
			}
			foreach (MonoBehaviour mb in list) {
				if (Live(mb) && mb.m_Started) {
					Message(mb, "Update", null);
				}
			}
			foreach (MonoBehaviour mb in list) {
				foreach (Coroutine c in mb.m_Coroutines.ToArray()) {
					if (!c.m_Done && Ready(c)) {
						Resume(c);
					}
				}
			}
			foreach (MonoBehaviour mb in list) {
				if (Live(mb) && mb.m_Started) {
					Message(mb, "LateUpdate", null);
				}
			}
			EndFrame();
		}

		static void EndFrame() {
			foreach (KeyValuePair<Object, double> pair in s_DestroyQueue.Where(p => p.Value <= s_Time).ToArray()) {
				s_DestroyQueue.Remove(pair.Key);
				Kill(pair.Key);
			}
			if (s_PendingLevel >= 0) {
				int level = s_PendingLevel;
				s_PendingLevel = -1;
				LoadScene(level);
			}
			s_Behaviours.RemoveAll(b => b.m_Destroyed);
			s_Objects.RemoveAll(g => g.m_Destroyed);
		}

		public static void RunFrames(int frames) {
			for (int i = 0; i < frames; i++) {
				Step();
			}
		}
		public static void RunSeconds(float seconds) { RunFrames(Mathf.CeilToInt(seconds / FrameTime)); }
		/// <summary>Runs frames until the condition holds; false when it still does not after maxFrames.</summary>
		public static bool RunUntil(Func<bool> condition, int maxFrames = 30 * 600) {
			for (int i = 0; i < maxFrames; i++) {
				if (condition()) {
					return true;
				}
				Step();
			}
			return condition();
		}

		internal static void RequestLevel(int level) { s_PendingLevel = level; }

		static bool Live(MonoBehaviour mb) { return !mb.m_Destroyed && mb.m_Awoken && mb.m_Enabled && mb.gameObject.activeInHierarchy; }

		// ---- objects and components ----

		internal static void Register(GameObject go) { s_Objects.Add(go); }

		internal static Component NewComponent(GameObject go, Type type) {
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_GameObject = go;
			go.m_Components.Add(c);
			if (c is MonoBehaviour) {
				s_Behaviours.Add((MonoBehaviour)c);
			}
			return c;
		}

		internal static Component CreateComponent(GameObject go, Type type) {
			if (type == typeof(Transform) && go.transform != null) {
				return go.transform;
			}
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true)) {
				foreach (Type t in new[] { req.m_Type0, req.m_Type1 }) {
					if (t != null && go.m_Components.All(x => !t.IsInstanceOfType(x))) {
						CreateComponent(go, t);
					}
				}
			}
			Component c = NewComponent(go, type);
			// Unity's AddComponent leaves unassigned serialized references null. Here each null
			// serialized field of a game type gets a value instead: a placeholder child object, or
			// a new empty value for some array, list, curve and [Serializable] fields. This goes
			// down to three levels of placeholders.
			FillPlaceholders(c, c, go);
			if (c is MonoBehaviour && go.activeInHierarchy) {
				Awake((MonoBehaviour)c);
			}
			return c;
		}

		static bool Serialized(FieldInfo f) {
			if (f.IsStatic || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute))) {
				return false;
			}
			return f.IsPublic || f.IsDefined(typeof(SerializeField));
		}
		static bool IsObjectType(Type t) { return t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t); }
		static bool IsGameType(Type t) { return t != null && t.Assembly != typeof(Engine).Assembly && t != typeof(object); }

		/// <summary>What a scene or prefab would have set: a placeholder child for each null serialized reference.</summary>
		static void FillPlaceholders(object target, Component owner, GameObject go) {
			if (go.m_PlaceholderDepth >= MaxPlaceholderDepth) {
				return;
			}
			for (Type t = target.GetType(); IsGameType(t); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(AllInstance | BindingFlags.DeclaredOnly)) {
					if (!Serialized(f) || f.IsDefined(typeof(HideInInspector))) {
						continue;
					}
					Type ft = f.FieldType;
					Array array = f.GetValue(target) as Array;
					if (array != null && IsObjectType(ft.GetElementType()) && !ft.GetElementType().IsAbstract) {
						// an array sized in code: the prefab fills each element
						for (int i = 0; i < array.Length; i++) {
							if (array.GetValue(i) == null) {
								array.SetValue(Placeholder(go, f.Name + i, ft.GetElementType(), f.Name.ToLower().Contains("prefab")), i);
							}
						}
					}
					if (f.GetValue(target) != null) {
						continue;
					}
					if (ft.IsArray && (IsObjectType(ft.GetElementType()) || IsSerializable(ft.GetElementType()))) {
						f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
					} else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) {
						f.SetValue(target, Activator.CreateInstance(ft));
					} else if (ft == typeof(AnimationCurve)) {
						f.SetValue(target, new AnimationCurve());
					} else if (IsObjectType(ft) && !ft.IsAbstract) {
						f.SetValue(target, Placeholder(go, f.Name, ft, ft == typeof(GameObject) || f.Name.ToLower().Contains("prefab")));
					} else if (IsSerializable(ft)) {
						object value = Activator.CreateInstance(ft, true);
						f.SetValue(target, value);
						FillPlaceholders(value, owner, go);
					}
				}
			}
		}
		static bool IsSerializable(Type t) {
			return IsGameType(t) && t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && t.GetConstructor(AllInstance, null, Type.EmptyTypes, null) != null;
		}
		/// <summary>A prefab (a GameObject, or a field named so) stays inactive: only its Instantiate copies are in the scene.</summary>
		static object Placeholder(GameObject owner, string name, Type type, bool prefab) {
			GameObject child = new GameObject(name);
			child.m_Placeholder = true;
			child.m_PlaceholderDepth = owner.m_PlaceholderDepth + 1;
			child.m_Active = !prefab;
			child.transform.SetParent(owner.transform, false);
			if (type == typeof(GameObject)) {
				return child;
			}
			if (type == typeof(Transform) || type == typeof(Component)) {
				return child.transform;
			}
			return child.AddComponent(type);
		}

		/// <summary>Content a scene table gives a prefab that lies deeper than placeholders reach: T, whose own serialized
		/// references get placeholders again.</summary>
		public static T PrefabContent<T>(GameObject prefab) where T : Component {
			prefab.m_PlaceholderDepth = 0;
			return prefab.AddComponent<T>();
		}
		/// <summary>The same for content such a prefab holds already (a component field's placeholder).</summary>
		public static void PrefabContent(Component content) {
			content.gameObject.m_PlaceholderDepth = 0;
			FillPlaceholders(content, content, content.gameObject);
		}

		internal static void Awake(MonoBehaviour mb) {
			mb.m_Awoken = true;
			Message(mb, "Awake", null);
			if (mb.m_Enabled && !mb.m_Destroyed && mb.gameObject.activeInHierarchy) {
				Message(mb, "OnEnable", null);
			}
		}

		static void Walk(GameObject go, bool all, Action<GameObject> action) {
			action(go);
			foreach (Transform child in go.transform) {
				if (all || child.gameObject.m_Active) {
					Walk(child.gameObject, all, action);
				}
			}
		}

		internal static void OnActiveChanged(GameObject go, bool wasActive) {
			if (go.m_Destroyed || go.activeInHierarchy == wasActive) {
				return;
			}
			bool now = !wasActive;
			Walk(go, false, g => {
				foreach (Component c in g.m_Components.ToArray()) {
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb == null || mb.m_Destroyed) {
						continue;
					}
					if (now) {
						if (!mb.m_Awoken) {
							Awake(mb);
						} else if (mb.m_Enabled) {
							Message(mb, "OnEnable", null);
						}
					} else {
						if (mb.m_Awoken && mb.m_Enabled) {
							Message(mb, "OnDisable", null);
						}
						StopCoroutines(mb, x => true);
					}
				}
			});
		}

		internal static void OnEnabledChanged(Behaviour b) {
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb != null && mb.m_Awoken && mb.gameObject.activeInHierarchy) {
				Message(mb, mb.m_Enabled ? "OnEnable" : "OnDisable", null);
			}
		}

		/// <summary>At once, or at the end of the frame that many seconds on.</summary>
		internal static void Destroy(Object obj, bool immediate, float delay = 0f) {
			if (obj == null) {
				return;
			}
			if (immediate) {
				Kill(obj);
			} else if (!s_DestroyQueue.ContainsKey(obj)) {
				s_DestroyQueue[obj] = s_Time + delay;
			}
		}

		static void Kill(Object obj) {
			if (obj.m_Destroyed) {
				return;
			}
			GameObject go = obj as GameObject;
			if (go == null) {
				Component c = obj as Component;
				if (c != null) {
					KillComponent(c);
				}
				obj.m_Destroyed = true;
				return;
			}
			List<GameObject> tree = new List<GameObject>();
			Walk(go, true, tree.Add);
			foreach (GameObject g in tree) {
				foreach (Component c in g.m_Components.ToArray()) {
					KillComponent(c);
				}
			}
			foreach (GameObject g in tree) {
				g.m_Destroyed = true;
			}
			if (go.transform.parent != null) {
				go.transform.parent.m_Children.Remove(go.transform);
			}
		}

		static void KillComponent(Component c) {
			if (c.m_Destroyed) {
				return;
			}
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null) {
				if (mb.m_Awoken) {
					if (mb.m_Enabled && mb.gameObject.activeInHierarchy) {
						Message(mb, "OnDisable", null);
					}
					Message(mb, "OnDestroy", null);
				}
				StopCoroutines(mb, x => true);
			}
			c.m_Destroyed = true;
			if (!(c is Transform)) {
				c.gameObject.m_Components.Remove(c);
			}
		}

		/// <summary>A deep copy of the object's tree, its components' serialized fields pointing into the copy.</summary>
		internal static Object Instantiate(Object original) {
			GameObject src = original is Component ? ((Component)original).gameObject : (GameObject)original;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = CloneTree(src, map);
			foreach (KeyValuePair<Object, Object> pair in map.ToArray()) {
				if (pair.Key is Component) {
					CopyFields((Component)pair.Key, (Component)pair.Value, map);
				}
			}
			copy.name = src.name + "(Clone)";
			if (src.m_Placeholder) {
				// A copy of a placeholder is always made active, unlike Unity, where a copy keeps
				// the active state of the original it came from.
				copy.m_Active = true;
			}
			if (copy.activeInHierarchy) {
				Walk(copy, false, g => {
					foreach (Component c in g.m_Components.ToArray()) {
						if (c is MonoBehaviour && !((MonoBehaviour)c).m_Awoken && !c.m_Destroyed) {
							Awake((MonoBehaviour)c);
						}
					}
				});
			}
			return map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map) {
			GameObject dst = new GameObject(src.name);
			dst.m_Active = src.m_Active;
			dst.m_Placeholder = src.m_Placeholder;
			dst.m_PlaceholderDepth = src.m_PlaceholderDepth;
			dst.tag = src.tag;
			map[src] = dst;
			foreach (Component c in src.m_Components) {
				map[c] = c is Transform ? dst.transform : NewComponent(dst, c.GetType());
			}
			foreach (Transform child in src.transform) {
				GameObject cc = CloneTree(child.gameObject, map);
				cc.transform.SetParent(dst.transform, false);
			}
			return dst;
		}

		static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map) {
			if (src is Transform) {
				Transform s = (Transform)src, d = (Transform)dst;
				d.localPosition = s.localPosition;
				d.localRotation = s.localRotation;
				d.localScale = s.localScale;
				return;
			}
			if (dst is Behaviour) {
				((Behaviour)dst).m_Enabled = ((Behaviour)src).m_Enabled;
			}
			for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(AllInstance | BindingFlags.DeclaredOnly)) {
					if (f.IsStatic || f.IsInitOnly || (IsGameType(t) && !Serialized(f))) {
						continue;
					}
					f.SetValue(dst, Remap(f.GetValue(src), map));
				}
			}
		}

		static object Remap(object value, Dictionary<Object, Object> map) {
			Object o = value as Object;
			if (o != null) {
				Object m;
				return map.TryGetValue(o, out m) ? m : o;
			}
			if (value != null && IsSerializable(value.GetType())) {
				// a [Serializable] class the component holds: copied, its references pointing into the copy
				object copy = Activator.CreateInstance(value.GetType(), true);
				for (Type t = value.GetType(); IsGameType(t); t = t.BaseType) {
					foreach (FieldInfo f in t.GetFields(AllInstance | BindingFlags.DeclaredOnly)) {
						if (Serialized(f)) {
							f.SetValue(copy, Remap(f.GetValue(value), map));
						}
					}
				}
				return copy;
			}
			Array a = value as Array;
			if (a != null && (IsObjectType(a.GetType().GetElementType()) || IsSerializable(a.GetType().GetElementType()))) {
				Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) {
					copy.SetValue(Remap(a.GetValue(i), map), i);
				}
				return copy;
			}
			if (value is IList && value.GetType().IsGenericType && IsObjectType(value.GetType().GetGenericArguments()[0])) {
				IList list = (IList)Activator.CreateInstance(value.GetType());
				foreach (object x in (IList)value) {
					list.Add(Remap(x, map));
				}
				return list;
			}
			return value;
		}

		// ---- messages ----

		static MethodInfo FindMethod(Type type, string name, bool withArg) {
			string key = type.FullName + ":" + name + ":" + withArg;
			MethodInfo found;
			if (s_Methods.TryGetValue(key, out found)) {
				return found;
			}
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
				MethodInfo[] ms = t.GetMethods(AllInstance | BindingFlags.DeclaredOnly).Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethod).ToArray();
				found = ms.FirstOrDefault(m => m.GetParameters().Length == (withArg ? 1 : 0)) ?? ms.FirstOrDefault();
				if (found != null) {
					break;
				}
			}
			s_Methods[key] = found;
			return found;
		}

		internal static object Call(MonoBehaviour mb, string name, object arg) {
			MethodInfo m = FindMethod(mb.GetType(), name, arg != null);
			if (m == null) {
				return null;
			}
			object[] args = m.GetParameters().Length == 0 ? null : new object[] { arg };
			try {
				return m.Invoke(mb, args);
			} catch (TargetInvocationException e) {
				Report(e.InnerException);
			} catch (ArgumentException e) {
				Report(e);	// a message sent with an argument the method does not take
			}
			return null;
		}

		/// <summary>Calls a Unity message on one behaviour; a message that returns IEnumerator runs as a coroutine.</summary>
		internal static bool Message(MonoBehaviour mb, string name, object arg) {
			if (FindMethod(mb.GetType(), name, arg != null) == null) {
				return false;
			}
			IEnumerator routine = Call(mb, name, arg) as IEnumerator;
			if (routine != null) {
				StartCoroutine(mb, routine, null);
			}
			return true;
		}

		static void Report(Exception e) {
			Errors.Add(e);
			Debug.LogException(e);
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string methodName) {
			if (routine == null) {
				return null;
			}
			if (mb.m_Destroyed || !mb.gameObject.activeInHierarchy) {
				Debug.LogWarning("Coroutine couldn't be started because the game object '" + mb.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(mb, routine, methodName);
			mb.m_Coroutines.Add(c);
			Resume(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour mb, Func<Coroutine, bool> which) {
			foreach (Coroutine c in mb.m_Coroutines.Where(which).ToArray()) {
				Finish(c);
			}
		}

		static void Finish(Coroutine c) {
			c.m_Done = true;
			c.m_Owner.m_Coroutines.Remove(c);
		}

		static void Resume(Coroutine c) {
			c.m_Wait = null;
			try {
				while (!c.m_Done) {
					if (c.m_Stack.Count == 0) {
						Finish(c);
						return;
					}
					IEnumerator top = c.m_Stack.Peek();
					bool more = top.MoveNext();
					if (c.m_Done) {
						return;
					}
					if (!more) {
						c.m_Stack.Pop();
						continue;
					}
					object y = top.Current;
					if (y is IEnumerator) {
						c.m_Stack.Push((IEnumerator)y);
						continue;
					}
					c.m_Wait = y;
					c.m_WaitFrame = frameCount;
					c.m_WaitStart = s_Time;
					return;
				}
			} catch (Exception e) {
				Report(e);
				Finish(c);
			}
		}

		static bool Ready(Coroutine c) {
			if (frameCount <= c.m_WaitFrame) {
				return false;
			}
			object y = c.m_Wait;
			if (y is WaitForSeconds) {
				return s_Time - c.m_WaitStart >= ((WaitForSeconds)y).m_Seconds - 1e-4;
			}
			if (y is WWW) {
				return ((WWW)y).isDone;
			}
			if (y is Coroutine) {
				return ((Coroutine)y).m_Done;
			}
			return true;
		}
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_Owner;
		internal readonly IEnumerator m_Routine;
		internal readonly string m_MethodName;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal object m_Wait;
		internal int m_WaitFrame;
		internal double m_WaitStart;
		internal bool m_Done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName) {
			m_Owner = owner;
			m_Routine = routine;
			m_MethodName = methodName;
			m_Stack.Push(routine);
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting { get { return !m_Predicate(); } }
	}
}
