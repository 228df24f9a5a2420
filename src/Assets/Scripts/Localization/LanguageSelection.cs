using UnityEngine;

/// <summary>
/// Lets the attached popup list choose the current localization language.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Language Selection")]
[RequireComponent(typeof(UIPopupList))]
public class LanguageSelection : MonoBehaviour
{
	UIPopupList mList;

	void Start ()
	{
		mList = GetComponent<UIPopupList>();
		UpdateList();

		// Make the UIPopupList send notifications to this script
		mList.eventReceiver  = this.gameObject;
		// The popup invokes this method by name, so renaming OnLanguageSelection breaks the link.
		mList.functionName   = "OnLanguageSelection";
	}

	/// <summary>
	/// Update the list of language choices based on the available languages.
	/// </summary>

	void UpdateList ()
	{
		// With no languages loaded, the popup keeps its existing items.
		if (Localization.instance != null && Localization.instance.languages != null && Localization.instance.languages.Length > 0)
		{
			mList.items.Clear();

			for (int i = 0, imax = Localization.instance.languages.Length; i < imax; ++i)
			{
				TextAsset asset = Localization.instance.languages[i];
				// Null assets are skipped, so popup positions may not match indices in languages.
				if (asset != null) mList.items.Add( asset.name );
			}

			mList.selection = Localization.instance.currentLanguage;
		}
	}

	/// <summary>
	/// When the selection changes, set the Localization's language.
	/// </summary>

	void OnLanguageSelection (string language)
	{
		if (Localization.instance != null) Localization.instance.currentLanguage = language;
	}
}
