/*
 * Opens and closes a dialog by playing its DialogOpen or DialogClose animation in a coroutine,
 * activating the object before opening and deactivating it after closing. The receiver given to
 * Open gets each pressed button's number until a later Open replaces it.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// ダイアログの基底（開く・閉じるアニメと、押されたボタンの番号の通知）
/// </summary>
public class DialogBase : MonoBehaviour
{
	[SerializeField]
	protected Animation anim;

	protected Action<int> m_ButtonAction;

	private bool isOpen;

	protected virtual void Awake()
	{
		// 開かれるまでは表示しない
		if (!isOpen)
		{
			gameObject.SetActive(false);
		}
	}

	public virtual YieldInstruction Open(Action<int> buttonReceiver = null, Action callback = null)
	{
		m_ButtonAction = buttonReceiver;
		// Set before activation: if this activation runs Awake for the first time, Awake sees true
		// and leaves the dialog shown.
		isOpen = true;
		gameObject.SetActive(true);
		return StartCoroutine(PlayCoroutine("DialogOpen", callback));
	}

	public virtual YieldInstruction Close(Action callback = null)
	{
		isOpen = false;
		// An inactive object cannot run a coroutine, so the callback runs at once and null is
		// returned.
		if (!gameObject.activeInHierarchy)
		{
			if (callback != null)
			{
				callback();
			}
			return null;
		}
		return StartCoroutine(PlayCoroutine("DialogClose", () =>
		{
			gameObject.SetActive(false);
			if (callback != null)
			{
				callback();
			}
		}));
	}

	public void Hide()
	{
		isOpen = false;
		gameObject.SetActive(false);
	}

	public bool IsOpen()
	{
		return isOpen;
	}

	/// <summary>
	/// index 番目のボタンが押された
	/// </summary>
	private void OnClickButton(int index)
	{
		if (m_ButtonAction != null)
		{
			m_ButtonAction(index);
		}
	}

	private IEnumerator PlayCoroutine(string animName, Action callback)
	{
		anim.Play(animName);
		while (anim.isPlaying)
		{
			yield return null;
		}
		if (callback != null)
		{
			callback();
		}
	}
}
