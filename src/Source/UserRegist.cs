/*
 * Opens the name-entry popup on Awake. OK sends the registration request, and Success stores the
 * returned user data, closes the popup, and destroys this object once the popup is gone.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UserRegist : MonoBehaviour
{
	[SerializeField]
	private GameObject nameEditPrefab;

	private Popup popupInstance;

	private void Awake()
	{
		popupInstance = PopupManager.OpenPopup(Popup.Kind.First, nameEditPrefab, OK, NameEdit.Reset);
	}

	private void OK()
	{
		popupInstance.loop = true;
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary["user_name"] = Status.instance.playerName;
		dictionary["app_version"] = 45;
		dictionary["device_cd"] = Global.deviceCd;
		dictionary["device_name"] = SystemInfo.deviceModel;
		dictionary["device_version"] = SystemInfo.operatingSystem;
		ServerAccess.Request("user/regist", dictionary, Success, Failed);
	}

	private void Success(object obj)
	{
		// A null response skips storing user data but still closes the popup and moves on.
		if (obj == null)
		{
			popupInstance.ClosePopup();
			StartCoroutine("Next");
			return;
		}
		Data_base data_base = new Data_base(obj);
		int userId = Data.GetInt(data_base, "usr_user_id");
		string userName = Data.GetString(data_base, "user_name");
		int chip = Data.GetInt(data_base, "user_chip");
		int cube = Data.GetInt(data_base, "user_cube");
		string loginHash = Data.GetString(data_base, "user_login_hash");
		Status.instance.userId = userId;
		Status.instance.loginHash = loginHash;
		// User data is saved right after the id and login hash are set, before the name and
		// currencies are copied.
		Status.instance.SaveUserData();
		Status.instance.playerName = userName;
		Status.instance.chip = chip;
		Status.instance.cube = cube;
		// Sends the user_regist_finish event only when a response body was returned.
		PartytrackBypass.sendEvent(PartytrackBypass.eEvent.user_regist_finish);
		popupInstance.ClosePopup();
		StartCoroutine("Next");
	}

	private void Failed(string error)
	{
	}

	/// <summary>
	/// Waits each frame until the popup's object has been destroyed, then removes this object.
	/// </summary>
	private IEnumerator Next()
	{
		GameObject pObj = popupInstance.gameObject;
		while (pObj != null)
		{
			yield return null;
		}
		Object.Destroy(base.gameObject);
	}
}
