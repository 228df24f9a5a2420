// Stand-in for UnityEngine's Input (touches fed by the host or a test), Camera (one plain 2D mapping: screen = world),
// colliders and Physics.Raycast against the colliders' boxes in world space.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum KeyCode { None = 0, Escape = 27, Return = 13, Space = 32 }

	public struct Touch
	{
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		static readonly Queue<Touch> s_Queue = new Queue<Touch>();
		static readonly Queue<KeyCode> s_Keys = new Queue<KeyCode>();
		static Touch[] s_Touches = new Touch[0];
		static KeyCode s_KeyDown;

		/// <summary>Feeds one finger over the next frames: down on the first point, moving through the others, up on the last.</summary>
		public static void Feed(params Vector2[] points) {
			for (int i = 0; i < points.Length; i++) {
				s_Queue.Enqueue(new Touch { position = points[i], phase = i == 0 ? TouchPhase.Began : TouchPhase.Moved });
			}
			if (points.Length > 0) {
				s_Queue.Enqueue(new Touch { position = points[points.Length - 1], phase = TouchPhase.Ended });
			}
		}
		/// <summary>A key pressed for one frame (KeyCode.Escape is Android's back button).</summary>
		public static void PressKey(KeyCode key) { s_Keys.Enqueue(key); }
		public static bool pending { get { return s_Queue.Count > 0 || s_Keys.Count > 0; } }

		internal static void Clear() {
			s_Queue.Clear();
			s_Keys.Clear();
			s_Touches = new Touch[0];
			s_KeyDown = KeyCode.None;
		}
		internal static void NextFrame() {
			s_Touches = s_Queue.Count > 0 ? new[] { s_Queue.Dequeue() } : new Touch[0];
			s_KeyDown = s_Keys.Count > 0 ? s_Keys.Dequeue() : KeyCode.None;
		}

		public static int touchCount { get { return s_Touches.Length; } }
		public static Touch GetTouch(int index) { return s_Touches[index]; }
		public static bool GetKeyDown(KeyCode key) { return s_KeyDown == key; }
	}

	public class Camera : Behaviour
	{
		public static Camera main {
			get {
				Camera[] all = Object.FindObjectsOfType<Camera>();
				// Falls back to the first camera found when none is tagged MainCamera, unlike
				// Unity, which gives null then.
				return all.FirstOrDefault(c => c.tag == "MainCamera") ?? all.FirstOrDefault();
			}
		}

		/// <summary>
		/// Ignores the camera's transform and projection: the ray starts at the screen point at z
		/// -10000 and runs along +z, unlike Unity, which casts through the camera's view.
		/// </summary>
		public Ray ScreenPointToRay(Vector3 position) { return new Ray(new Vector3(position.x, position.y, -10000f), new Vector3(0f, 0f, 1f)); }
		public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
		public Vector3 WorldToScreenPoint(Vector3 position) { return position; }
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public Vector3 point { get; internal set; }
		public float distance { get; internal set; }
		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}

	public abstract class Collider : Component
	{
		public bool enabled { get; set; } = true;
		/// <summary>The distance along the ray to this collider's box, or -1.</summary>
		internal abstract float Hit(Ray ray);
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal override float Hit(Ray ray) {
			Vector3 c = transform.TransformPoint(center);
			// The box stays aligned to the world axes and its rotation is ignored, unlike Unity's
			// BoxCollider, which turns with its transform.
			Vector3 s = Vector3.Scale(size, transform.lossyScale);
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			for (int i = 0; i < 3; i++) {
				float half = Math.Abs(s[i]) / 2f, o = ray.origin[i], d = ray.direction[i];
				if (Math.Abs(d) < 1e-6f) {
					if (o < c[i] - half || o > c[i] + half) {
						return -1f;
					}
					continue;
				}
				float t1 = (c[i] - half - o) / d, t2 = (c[i] + half - o) / d;
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
			}
			return near <= far && far >= 0 ? Math.Max(near, 0f) : -1f;
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		internal override float Hit(Ray ray) {
			Vector3 s = transform.lossyScale;
			float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
			Vector3 oc = ray.origin - transform.TransformPoint(center);
			Vector3 d = ray.direction.normalized;
			float b = Vector3.Dot(oc, d), q = Vector3.Dot(oc, oc) - r * r, disc = b * b - q;
			if (disc < 0) {
				return -1f;
			}
			float t = -b - (float)Math.Sqrt(disc);
			return t >= 0 ? t : -1f;
		}
	}

	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, float.PositiveInfinity); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) {
			hitInfo = new RaycastHit();
			float best = float.PositiveInfinity;
			foreach (Collider c in Object.FindObjectsOfType<Collider>()) {
				float t = c.enabled ? c.Hit(ray) : -1f;
				if (t >= 0 && t <= maxDistance && t < best) {
					best = t;
					hitInfo = new RaycastHit { collider = c, distance = t, point = ray.origin + ray.direction.normalized * t };
				}
			}
			return hitInfo.collider != null;
		}
	}
}
