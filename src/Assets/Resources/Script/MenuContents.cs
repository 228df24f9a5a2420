/*
 * Base component for a menu screen: Awake hides the object when startOnActive is off and registers
 * it with MenuManager under its name, so the manager can reactivate it later instead of
 * instantiating again; the default LoadCoroutine only raises loadCompleteFlg.
 */
using System.Collections;
using UnityEngine;

public class MenuContents : MonoBehaviour
{
	public bool status;
	public bool back;

	/// <summary>
	/// 読み込み、開始前の初期化の完了を示すフラグ
	/// </summary>
	public bool loadCompleteFlg {get; private set;}

	[SerializeField]
	private bool startOnActive = true;

	protected void Awake()
	{
		if (!startOnActive) {
			this.gameObject.SetActive(false);
		}
		MenuManager.SetMenuContents(this);
	}

	/// <summary>
	/// 外部からの読み込みリクエストを受け取ります。
	/// データをロードしてください。
	/// </summary>
	/// <returns>読み込みの進行状況</returns>
	public virtual IEnumerator LoadCoroutine()
	{
		loadCompleteFlg = true;
		yield return 0;
	}

	protected void BackToTitle()
	{
		MenuManager.Access((instance) => {instance.ChangeMenuTitle();});
		this.gameObject.SetActive(false);
	}
	
	public void DestroySelf()
	{
		Destroy(this.gameObject);	
	}
}
