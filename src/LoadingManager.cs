/*
 * Shows a loading screen built from a prefab, fills it with a randomly picked tip read from a JSON
 * master file, and removes it during a fade. PlayLoading replaces any existing loading object and
 * starts the tip coroutine. The tip arrives later, so the shared static loading field may already
 * be cleared by FadeInCoroutine. StartFadeIn gives callers a YieldInstruction that finishes only
 * after its fade callback has run.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

public partial class LoadingManager : MonoBehaviour
{
	private const string CONST_TIPS_MASTER_PATH = "Assets/master/mst_tips";

	[SerializeField]
	private Loading loadingPrefab;
	private static Loading loading;
	/// <summary>
	/// Guarded against null because the tip is delivered asynchronously and the loading object may
	/// have been destroyed before then.
	/// </summary>
	private static System.Action<string> showTips = delegate(string s)
	{
		if (loading != null) 
		{
			loading.Init(s);
			loading.PlayAnim();
		}
	};

	private	static LoadingManager _instance	= null;
	private static LoadingManager instance {
		get	{
			if (_instance == null) {
				// Found lazily in the scene; it stays null if no LoadingManager is present.
				_instance = FindObjectOfType<LoadingManager>();
			}
			return _instance;
		}
	}

	private IEnumerator SelectTipsCoroutine(System.Action<string> callBack)
	{
		// Stays empty when the tips file is absent, so the callback still runs, with an empty
		// string.
		string tipsText = string.Empty;
		if(DralaVanFile.Exists(CONST_TIPS_MASTER_PATH)) 
		{
			List<object> tipsObjList = null;

			yield return DralaVanFile.Start((file) =>
			{
				var text = file.LoadText(1, CONST_TIPS_MASTER_PATH);				
				tipsObjList = Json.Deserialize(text) as List<object>;
			});

			// Random.Range with ints excludes the upper bound, so the index runs from 0 to Count -
			// 1.
			object tipsObj = tipsObjList[UnityEngine.Random.Range(0, tipsObjList.Count)];
			tipsText = Data.GetString(new Data_base(tipsObj), "text");
		}

		if (null != callBack) 
		{
			callBack(tipsText);
		}	
	}

	public static void LoadLevel(int sceneNo) {
		Application.LoadLevel(sceneNo);
		instance.PlayLoading();
	}

	public static void ShowLoading() {
		instance.StartCoroutine(instance.ShowLoadingCoroutine());
	}

	private IEnumerator ShowLoadingCoroutine() {
		PlayLoading();
		yield return null;
		DralaVanFade.StartFadeIn(null, 0f);
	}

	public void PlayLoading() {
		if (loading != null) {
			// Only one loading object exists at a time; a new call replaces the old one.
			Destroy(loading.gameObject);
			loading = null;
		}

		loading = Instantiate(instance.loadingPrefab) as Loading;
		// Local scale and position are set under MenuManager.root first; reparenting to
		// this.transform keeps that world placement.
		loading.transform.parent = MenuManager.root;
		loading.transform.localScale = Vector3.one;
		loading.transform.localPosition = Vector3.zero;
		loading.transform.parent = this.transform;
		
		StartCoroutine(SelectTipsCoroutine(showTips));
	}

	public static YieldInstruction StartFadeIn(System.Action callback = null) {
		return instance.StartCoroutine(instance.FadeInCoroutine(callback));
	}

	public IEnumerator FadeInCoroutine(System.Action callback) {
		// Cleared by the fade-in callback; the final loop holds the coroutine until then.
		bool waitFlag = true;
		yield return DralaVanFade.StartFadeOut(null, 0f);
		DralaVanFade.StartFadeIn(
			() => {
				if (callback != null) {
					callback();
				}
				waitFlag = false;
			}, 0.25f);
		yield return null;

		// Destroyed one frame after the fade-in starts, while the fade is still running.
		if (loading != null) {
			Destroy(loading.gameObject);
			loading = null;
		}

		while(waitFlag) {
			yield return null;
		}
	}
}
