// Stand-in for UnityEngine.Transform: parent/child tree and local/world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent {
			get { return m_Parent; }
			set { SetParent(value, true); }
		}
		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays) {
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			bool was = gameObject.activeInHierarchy;
			if (m_Parent != null) {
				m_Parent.m_Children.Remove(this);
			}
			m_Parent = p;
			if (p != null) {
				p.m_Children.Add(this);
			}
			if (worldPositionStays) {
				position = pos;
				rotation = rot;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			Engine.OnActiveChanged(gameObject, was);
		}
		static float Div(float a, float b) { return b == 0 ? a : a / b; }

		public Transform root { get { return m_Parent == null ? this : m_Parent.root; } }
		public int childCount { get { return m_Children.Count; } }
		/// <summary>A placeholder stands for prefab content: a child it lacks is made, blank.</summary>
		public Transform GetChild(int index) {
			// On a placeholder, blank children named "child" plus their index are made until the
			// index exists. Elsewhere an out-of-range index throws the list's
			// ArgumentOutOfRangeException, unlike Unity, which throws its own exception.
			while (gameObject.m_Placeholder && m_Children.Count <= index) {
				PlaceholderChild("child" + m_Children.Count);
			}
			return m_Children[index];
		}
		Transform PlaceholderChild(string name) {
			GameObject child = new GameObject(name);
			child.m_Placeholder = true;
			child.m_PlaceholderDepth = gameObject.m_PlaceholderDepth;
			child.transform.SetParent(this, false);
			return child.transform;
		}
		public IEnumerator GetEnumerator() { return new List<Transform>(m_Children).GetEnumerator(); }

		public Transform Find(string name) {
			Transform t = this;
			foreach (string part in name.Split('/')) {
				Transform parent = t;
				t = t.m_Children.Find(c => c.name == part && c);
				if (t == null) {
					// A placeholder makes the missing child with this part as its name, unlike
					// Unity, which returns null when any part of the path is missing.
					if (!parent.gameObject.m_Placeholder) {
						return null;
					}
					t = parent.PlaceholderChild(part);
				}
			}
			return t;
		}
		public Transform FindChild(string name) { return Find(name); }

		public Vector3 lossyScale {
			get {
				Vector3 s = localScale;
				return m_Parent == null ? s : Vector3.Scale(m_Parent.lossyScale, s);
			}
		}
		public Quaternion rotation {
			get { return m_Parent == null ? localRotation : m_Parent.rotation * localRotation; }
			set { localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
		}
		public Vector3 position {
			get { return m_Parent == null ? localPosition : m_Parent.TransformPoint(localPosition); }
			set { localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
		}
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
		public Vector3 InverseTransformPoint(Vector3 p) {
			Vector3 v = Quaternion.Inverse(rotation) * (p - position);
			Vector3 s = lossyScale;
			return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
		}
		public void Rotate(Vector3 eulerAngles) { localRotation = localRotation * Quaternion.Euler(eulerAngles); }
		public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }
	}
}
