// Stand-in for UnityEngine's animation, sound, particle and art types. Nothing is drawn or heard: art is a blank
// placeholder, and a played clip counts as playing for its length (0 s for a blank clip).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public class AnimationClip : Object
	{
		public float length { get; set; }
		public WrapMode wrapMode { get; set; }
	}

	public class AnimationState
	{
		public string name { get; internal set; }
		public AnimationClip clip { get; internal set; }
		public bool enabled { get; set; }
		public float time { get; set; }
		public float speed { get; set; } = 1f;
		public float length { get { return clip == null ? 0f : clip.length; } }
		public WrapMode wrapMode { get; set; }
		internal float m_Until = -1f;
		internal bool playing { get { return enabled && (wrapMode == WrapMode.Loop || Time.time < m_Until); } }
	}

	public class Animation : Behaviour, IEnumerable
	{
		readonly Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();

		public AnimationClip clip { get; set; }
		public WrapMode wrapMode { get; set; }

		/// <summary>A state named in the prefab; unknown names give a blank clip.</summary>
		public AnimationState this[string name] {
			get {
				AnimationState s;
				if (!m_States.TryGetValue(name, out s)) {
					s = new AnimationState { name = name, clip = new AnimationClip { name = name }, wrapMode = wrapMode };
					m_States[name] = s;
				}
				return s;
			}
		}

		public bool Play() { return Play(clip != null ? clip.name : "default"); }
		public bool Play(string name) {
			foreach (AnimationState other in m_States.Values) {
				other.enabled = false;
			}
			AnimationState s = this[name];
			s.enabled = true;
			s.time = 0f;
			s.m_Until = Time.time + s.length / (s.speed == 0 ? 1f : s.speed);
			if (wrapMode != WrapMode.Default) {
				s.wrapMode = wrapMode;
			}
			return true;
		}
		/// <summary>
		/// The clip starts at once and every other state is switched off, with no fade, unlike
		/// Unity, which blends the new state in over a fade time.
		/// </summary>
		public void CrossFade(string name) { Play(name); }
		public AnimationState PlayQueued(string name) {
			// The clip plays at once instead of waiting, unlike Unity, which queues it to start
			// after the clips already playing end.
			Play(name);
			return this[name];
		}
		public void Stop() {
			foreach (AnimationState s in m_States.Values) {
				s.enabled = false;
			}
		}
		public void Stop(string name) { this[name].enabled = false; }
		public void Rewind() {
			foreach (AnimationState s in m_States.Values) {
				s.time = 0f;
			}
		}
		/// <summary>
		/// Does nothing in this stub, unlike Unity, which applies the current pose of the playing
		/// states to the object.
		/// </summary>
		public void Sample() { }
		public IEnumerator GetEnumerator() { return new List<AnimationState>(m_States.Values).GetEnumerator(); }
		public bool IsPlaying(string name) { return m_States.ContainsKey(name) && m_States[name].playing; }
		public bool isPlaying {
			get {
				foreach (AnimationState s in m_States.Values) {
					if (s.playing) {
						return true;
					}
				}
				return false;
			}
		}
	}

	public struct AnimationInfo
	{
		public AnimationClip clip { get; internal set; }
	}

	public class Animator : Behaviour
	{
		readonly Dictionary<int, object> m_Params = new Dictionary<int, object>();
		int m_State;
		string m_StateName = "";

		/// <summary>The same number for the same name in every run (FNV-1a).</summary>
		public static int StringToHash(string name) {
			uint hash = 2166136261;
			foreach (char c in name) {
				hash = (hash ^ c) * 16777619;
			}
			return (int)hash;
		}
		public void SetBool(string name, bool value) { m_Params[StringToHash(name)] = value; }
		public void SetInteger(string name, int value) { m_Params[StringToHash(name)] = value; }
		public void SetInteger(int id, int value) { m_Params[id] = value; }
		public void SetTrigger(string name) { m_Params[StringToHash(name)] = true; }
		public void SetTrigger(int id) { m_Params[id] = true; }
		/// <summary>
		/// The fade time is ignored and the state switches at once. This overload leaves the stored
		/// state name unchanged, so the name given by GetCurrentAnimationClipState comes from the
		/// last CrossFade call that took a string.
		/// </summary>
		public void CrossFade(int stateNameHash, float transitionDuration) { m_State = stateNameHash; }
		public void CrossFade(string stateName, float transitionDuration) {
			m_State = StringToHash(stateName);
			m_StateName = stateName;
		}
		/// <summary>The clip of the current state: a blank clip named after the state.</summary>
		public AnimationInfo[] GetCurrentAnimationClipState(int layerIndex) {
			return new[] { new AnimationInfo { clip = new AnimationClip { name = m_StateName } } };
		}
	}

	public class AudioClip : Object
	{
		public AudioClip() { }
		public AudioClip(string name) { this.name = name; }
		public float length { get; set; }
	}

	public class AudioSource : Behaviour
	{
		float m_Until = -1f;

		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public bool playOnAwake { get; set; }
		public float volume { get; set; } = 1f;
		public bool isPlaying { get { return m_Until >= 0 && (loop || Time.time < m_Until); } }
		public void Play() { PlayDelayed(0f); }
		public void PlayDelayed(float delay) { m_Until = clip == null ? -1f : Time.time + delay + clip.length; }
		public void Stop() { m_Until = -1f; }
	}

	/// <summary>A blank effect: once played it counts as playing for its length, 0 s, as a blank clip does.</summary>
	public class ParticleSystem : Component
	{
		float m_Until = -1f;

		public bool isPlaying { get { return Time.time < m_Until; } }
		public void Play() { m_Until = Time.time; }
		public void Play(bool withChildren) { Play(); }
		public void Stop() { m_Until = -1f; }
		public void Pause() { m_Until = -1f; }
		public void Clear() { }
		/// <summary>
		/// Always false in this stub, unlike Unity, which returns true while the system is emitting
		/// or still has live particles.
		/// </summary>
		public bool IsAlive() { return false; }
		public bool IsAlive(bool withChildren) { return false; }
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) {
			this.width = width;
			this.height = height;
		}
		/// <summary>
		/// Nothing is decoded here: only a null array fails, and width and height keep their
		/// constructor values, unlike Unity, which reads the image data and resizes the texture to
		/// it.
		/// </summary>
		public bool LoadImage(byte[] data) { return data != null; }
	}

	public class TextAsset : Object
	{
		public TextAsset() { }
		public TextAsset(string name) { this.name = name; }
		public string text { get; set; } = "";
		public byte[] bytes { get { return System.Text.Encoding.UTF8.GetBytes(text); } }
	}
}
