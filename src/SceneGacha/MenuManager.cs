/*
 * Switches between menu screens under the UI root. ChangeMenuCore hides every MenuContents under
 * root, then either reactivates the instance registered under the prefab's name or instantiates a
 * new one, which registers itself through MenuContents.Awake. It then sets the status bar's
 * visibility from that screen's status flag. Static accessors find and cache the manager, a
 * "Manager" object and the root's center anchor. The shop path also wraps the switch in a
 * coroutine that loads data, fades in and opens the shop.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class MenuManager : MonoBehaviour
{
	[SerializeField] private GameObject _prefabTitle;
	public GameObject prefabTitle {get{return _prefabTitle;}}
	[SerializeField] private GameObject _prefabCustomize;
	public GameObject prefabCustomize {get{return _prefabCustomize;}}
	[SerializeField] private GameObject _prefabShop;
	public GameObject prefabShop {get{return _prefabShop;}}
	[SerializeField] private GameObject _prefabFriend;
	public GameObject prefabFriend {get{return _prefabFriend;}}
	[SerializeField] private GameObject _prefabEntry;
	public GameObject prefabEntry {get{return _prefabEntry;}}
	[SerializeField] private GameObject _prefabHelp;
	public GameObject prefabHelp {get{return _prefabHelp;}}
	[SerializeField] private GameObject _prefabTipsList;
	public GameObject prefabTipsList {get{return _prefabTipsList;}}
	[SerializeField] private GameObject _prefabStoryArchive;
	public GameObject prefabStoryArchive {get{return _prefabStoryArchive;}}
	[SerializeField] private GameObject _prefabUserInfo;
	public GameObject prefabUserInfo {get{return _prefabUserInfo;}}
	[SerializeField] private GameObject _prefabForum;
	public GameObject prefabForum {get{return _prefabForum;}}
	[SerializeField] private GameObject _prefabCredit;
	public GameObject prefabCredit {get{return _prefabCredit;}}
	[SerializeField] private GameObject _prefabNotice;
	public GameObject prefabNotice {get{return _prefabNotice;}}
	[SerializeField] private GameObject _prefabBackButton;
	public GameObject prefabBackButton {get{return _prefabBackButton;}}
	[SerializeField] private GameObject _prefabStatusBar;
	public GameObject prefabStatusBar {get{return _prefabStatusBar;}}
	[SerializeField] private GameObject _prefabFade;
	public GameObject prefabFade {get{return _prefabFade;}}
	[SerializeField] private GameObject _prefabConnecting;
	public GameObject prefabConnecting {get{return _prefabConnecting;}}
	[SerializeField] private GameObject _prefabLoading;
	public GameObject prefabLoading {get {return _prefabLoading;}}

	private static MenuManager _instance;

	/// <summary>
	/// Keyed by prefab name without "(Clone)"; static, so entries outlive a single manager. An
	/// entry whose object was destroyed compares equal to null and is replaced by a new instance.
	/// </summary>
	private static Dictionary<string, MenuContents> dictionaryMenu = new Dictionary<string, MenuContents>();
	

	public static MenuManager instance
	{
		get
		{
			// Looked up lazily and cached; when no manager is in the scene this returns null, and
			// Access then skips its action.
			if(_instance == null) {
				_instance = FindObjectOfType<MenuManager>();
				
				if(_instance == null) {
					return null;
				}
			}
			return _instance;
		}
	}

	public static void Access(Action<MenuManager> action)
	{
		if( instance == null ){return;}
		if( action != null ){
			action(instance);
		}	
	}


	private static GameObject _manager;
	private static GameObject manager
	{
		get
		{
			// Reuses an object named "Manager" or creates one under Status.system.
			if(_manager == null) {
				_manager = GameObject.Find("Manager");
				
				if(_manager == null) {
					_manager = new GameObject("Manager");
					_manager.transform.parent = Status.system.transform;
				}
			}
			
			return _manager;
		}
	}
	private static Transform _root;
	public static Transform root
	{
		get
		{
			// Caches the first UIAnchor with Side.Center under "UI Root (2D)"; nothing is cached
			// until it is found, so the search repeats on each call until then.
			if(_root == null) {
				var parent = GameObject.Find ("UI Root (2D)");
				if( parent == null){ return null;}
				var uiAnchors = parent.GetComponentsInChildren<UIAnchor>();
				if(uiAnchors == null){return null;}
				var centerObj = Array.Find(uiAnchors, (UIAnchor anchor)=>{return anchor.side == UIAnchor.Side.Center;});
				
				if(centerObj != null) {
					_root = centerObj.gameObject.transform;
					return _root;
				}
				return null;
			}
			return _root;
		}
	}

	public void ChangeMenuTitle()
	{
		ChangeMenuCore(prefabTitle);
		
	}
	
	public void ChangeMenuCustomize()
	{
		ChangeMenuCore(prefabCustomize);
	}
	
	public void ChangeMenuShop(Action exitCallBack)
	{
		StartCoroutine(ChangeMenuShopCoroutine(exitCallBack));
	}

	private IEnumerator ChangeMenuShopCoroutine(Action exitCallBack)
	{
		LoadingManager.ShowLoading();

		var shop		= ChangeMenuCore(prefabShop).GetComponent<Shop>();
		// Closing the shop starts a fade-out that runs exitCallBack when it finishes, while the
		// music stops at the same fade speed and the status bar animates out.
		Action backFromShop	= () => {
			shop.Close(() => {
				DralaVanFade.StartFadeOut(() => {
					if(exitCallBack != null) {
						exitCallBack();
					}
				});
				SoundManager.StopBGM(DralaVanFade.GetFadeSpeed());
				StatusBar.Access(bar => bar.PlayOut());
			});
		};

		// A reused shop keeps its earlier Init.
		if(!shop.isInit) {
			yield return shop.Init(backFromShop);
		}

		// Order is load data, start music, finish the fade-in, open the shop, then bring the
		// status bar in.
		yield return shop.LoadData();
		SoundManager.PlayBGM(SoundManager.eBgmResource.TitleMenu);
		yield return LoadingManager.StartFadeIn();

		yield return shop.Open();
		StatusBar.Access(bar => bar.PlayIn());
	}
	
	public void ChangeMenuFriend()
	{
		ChangeMenuCore(prefabFriend);
	}
	
	public void ChangeMenuNotice()
	{
		ChangeMenuCore(prefabNotice);
	}
	
	public void ChangeMenuStoryArchive()
	{
		ChangeMenuCore(prefabStoryArchive);
	}
	
	public void ChangeMenuTipsList()
	{
		ChangeMenuCore(prefabTipsList);
	}
	
	public void ChangeMenuUserInfo()
	{
		ChangeMenuCore(prefabUserInfo);
	}
	
	public void ChangeMenuCredit()
	{
		ChangeMenuCore(prefabCredit);
	}
	
	public void ChangeMenuHelp()
	{
		ChangeMenuCore(prefabHelp);
	}
	
	public void ChangeMenuForum()
	{
		ChangeMenuCore(prefabForum);
	}
	
	
	private GameObject ChangeMenuCore(GameObject prefab)
	{
		GameObject copy = null;
		// Everything is hidden first so only the target screen is left active.
		CloseAllMenuContents();
		var prefabName = prefab.name;
		if(dictionaryMenu.ContainsKey(prefabName) && dictionaryMenu[prefabName] != null){

			dictionaryMenu[prefabName].gameObject.SetActive(true);
			copy = dictionaryMenu[prefabName].gameObject;
		}else{
			// The status-bar step below reads dictionaryMenu[prefabName], so the new screen must
			// already have registered itself through MenuContents.Awake.
			copy = JalveTo.InstantiatePrefab(prefab, root);
		}

		StatusBar.Access(bar => bar.gameObject.SetActive(dictionaryMenu[prefabName].status));

		return copy;
	}

	public static void CloseAllMenuContents()
	{

		// By default only active children are found; inactive ones are already hidden.
		var allmc = root.gameObject.GetComponentsInChildren<MenuContents>();
		for (int i = 0; i < allmc.Length; i++) {
			allmc[i].gameObject.SetActive(false);
		}
	}

	public static void SetMenuContents(MenuContents mc)
	{
		// For example, "Shop(Clone)" becomes "Shop", matching the prefab.name that ChangeMenuCore
		// looks up; a later screen with the same name overwrites the entry.
		var prefabName = mc.gameObject.name.Replace("(Clone)",string.Empty);
		dictionaryMenu[prefabName] = mc;
	}

}
