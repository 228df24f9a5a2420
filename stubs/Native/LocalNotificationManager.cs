// Stand-in for the game's bridge to the native local-notification plugin. The delegates added are asked for their notifications
// when the app goes to the background (Flush); each notification registered is printed and kept in Reserved.
using System;
using System.Collections.Generic;

public class LocalNotificationManager
{
	public class Register
	{
		public void Regist(DateTime time, string title, string message, int id) {
			Reserved.Add(title + ": " + message + " @" + time.ToString("yyyy-MM-dd HH:mm:ss"));
			UnityEngine.Debug.Log("[LocalNotification] " + Reserved[Reserved.Count - 1]);
		}
	}

	class Handle : IDisposable
	{
		public Action<Register> action;
		public void Dispose() { s_Instance.m_Delegates.Remove(action); }
	}

	static LocalNotificationManager s_Instance;
	readonly List<Action<Register>> m_Delegates = new List<Action<Register>>();

	public static readonly List<string> Reserved = new List<string>();

	public static LocalNotificationManager GetInstance() {
		if (s_Instance == null) {
			s_Instance = new LocalNotificationManager();
		}
		return s_Instance;
	}

	public void Init() { UnityEngine.Debug.Log("[LocalNotification] Init"); }

	public IDisposable AddDelegate(Action<Register> action) {
		m_Delegates.Add(action);
		UnityEngine.Debug.Log("[LocalNotification] notification reserved");
		return new Handle { action = action };
	}

	/// <summary>What the plugin does when the app goes to the background: asks every delegate for its notifications.</summary>
	public void Flush() {
		Register register = new Register();
		foreach (Action<Register> action in m_Delegates.ToArray()) {
			action(register);
		}
	}
}
