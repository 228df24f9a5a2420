/*
 * Sends a named message once when the button is pressed, then, if it is still held after
 * startContinueClickTime, repeats it every continueClickPace seconds until release.
 */
using UnityEngine;
using System.Collections;

public class ContinueClickButtonMessage : MonoBehaviour
{
	public GameObject target;
	public string functionName;
	public bool includeChildren = false;
	public float startContinueClickTime = 0.5f;
	public float continueClickPace = 0.05f;

	float	pressTime;
	bool	stopContinueClickButton = true;

	void OnPress (bool isPressed)
	{
		if (enabled) {
			if (isPressed)
			{
				Send();
				stopContinueClickButton = false;
				// With the defaults, repeats begin after 0.5 s of holding and then fire every 0.05
				// s.
				StartCoroutine( ContinueClickButton() );
			}
			else
			{
				// Clearing the flag ends both loops of the coroutine at their next check.
				stopContinueClickButton = true;
			}
		}
	}

	IEnumerator ContinueClickButton()
	{
		pressTime = startContinueClickTime;

		while ( !stopContinueClickButton && pressTime > 0.0f )
		{
			pressTime -= Time.deltaTime;
			yield return null;
		}

		while ( !stopContinueClickButton )
		{
			Send();
			yield return new WaitForSeconds( continueClickPace );
		}
	}

	/// <summary>
	/// Notify the specified target.
	/// </summary>
	void Send ()
	{
		if (string.IsNullOrEmpty(functionName)) return;
		// An unset target falls back to this object and stays assigned.
		if (target == null) target = gameObject;

		if (includeChildren)
		{
			Transform[] transforms = target.GetComponentsInChildren<Transform>();

			for (int i = 0, imax = transforms.Length; i < imax; ++i)
			{
				Transform t = transforms[i];
				// Each object in the target's hierarchy, target included, receives the message
				// with this object as argument; DontRequireReceiver lets objects without the
				// method pass silently.
				t.gameObject.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
			}
		}
		else
		{
			target.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
		}
	}
}
