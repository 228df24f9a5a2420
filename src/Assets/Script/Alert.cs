/*
 * Builds an OK-only message box at run time. show creates an object that outlives scene loads,
 * adds title and message labels, and keeps the callback. The OK handler destroys the box and then
 * runs that callback.
 */
using System;
using UnityEngine;

namespace Beldarel
{
	/// <summary>
	/// OK ボタンだけのメッセージ（OK が押されるまで残る）
	/// </summary>
	public class Alert : MonoBehaviour
	{
		private Action onOk;

		public static void show(string title, string message, Action onOk)
		{
			GameObject obj = new GameObject("Alert");
			DontDestroyOnLoad(obj);
			Alert alert = obj.AddComponent<Alert>();
			alert.onOk = onOk;
			AddLabel(obj, "Title", title);
			AddLabel(obj, "Message", message);
			Debug.Log("[Alert] " + message);
		}

		private static void AddLabel(GameObject parent, string name, string text)
		{
			GameObject obj = new GameObject(name);
			obj.transform.parent = parent.transform;
			obj.AddComponent<UILabel>().text = text;
		}

		private void OnClickOK()
		{
			// Destroy takes effect at the end of the frame, so onOk still runs on this component
			// after the call.
			Destroy(gameObject);
			if (onOk != null)
			{
				onOk();
			}
		}
	}
}
