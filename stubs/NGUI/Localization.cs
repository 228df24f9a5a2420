// Stand-in for NGUI's Localization and UIPopupList: they hold the languages and the selection; choosing an item sends
// functionName to eventReceiver, as NGUI does.
using System.Collections.Generic;
using UnityEngine;

public class Localization : MonoBehaviour
{
	static Localization s_Instance;

	public TextAsset[] languages;
	public string currentLanguage { get; set; }

	public static Localization instance {
		get {
			if (s_Instance == null) {
				s_Instance = Object.FindObjectOfType<Localization>();
			}
			return s_Instance;
		}
	}
}

public class UIPopupList : MonoBehaviour
{
	string m_Selection;

	public List<string> items = new List<string>();
	public GameObject eventReceiver;
	public string functionName = "OnSelectionChange";

	public string selection {
		get { return m_Selection; }
		set {
			if (m_Selection == value) {
				return;
			}
			m_Selection = value;
			if (eventReceiver != null && !string.IsNullOrEmpty(functionName)) {
				eventReceiver.SendMessage(functionName, value, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
