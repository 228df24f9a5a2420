/*
 * Runs a scrolling banner strip. InitCoroutine clears the old items, sorts the banner data by
 * sort_no and creates one BannerContent per banner, up to contentMax. When there is more than one
 * banner it also creates a row of indicator lights. Every five seconds AutoMoveBanner shifts the
 * draggable panel left by one banner width. After each shift or drag release, SetContentPos moves
 * the content at one end of contentList to the other end so the strip keeps wrapping.
 * BannerContent children report clicks, presses and releases back here by SendMessage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Banner : MonoBehaviour {

	[SerializeField]
	private UIDraggablePanel bannerPanel;

	[SerializeField]
	private BannerContent bannerContentPrefab;

	[SerializeField]
	private UISprite bannerLightPrefab;

	[SerializeField]
	private UISprite bannerLightBasePrefab;

	[SerializeField]
	private UIGrid grid = null;

	[SerializeField]
	private UIGrid lightGrid = null;

	[SerializeField]
	private UIGrid lightBaseGrid;

	[SerializeField]
	private UICenterOnChild centerContent;

	[SerializeField]
	private DialogBase webViewDialog;

	[SerializeField]
	private Transform webViewPos;

	[SerializeField]
	private UICamera uiCamera;
	
	private List<BannerContent> contentList;
	
	private List<UISprite> lightList;

	private List<UISprite> lightBaseList;

	/// <summary>
	/// Its x is both the distance the panel shifts per step and the gap used when a content is
	/// moved to the other end of the strip.
	/// </summary>
	private Vector3 dispSize;
	
	private Vector3 lightSize;
	
	private Vector3 dragPanelInitPos;

	private Data_banner[] bannerdatas;

	private bool autoFlag;

	/// <summary>
	/// dispNo of the content now shown; oldDispNo keeps the previous one so CheckMoveDirection can
	/// tell which way the strip moved.
	/// </summary>
	private int nowDispNo;
	private int oldDispNo;
	
	public bool finishAllSetting{get; private set;}

	private float bannerSwitchtime = 5.0f;

	private int contentMax = 6;
	
	private enum MoveDirection
	{
		None,
		Left,
		Right,
	}
	
	// Use this for initialization
	private void Awake() {
		contentList = new List<BannerContent>();
		lightList = new List<UISprite>();
		lightBaseList = new List<UISprite>();
		dispSize = new Vector3(288,128,1);
		lightSize = new Vector3(24, 24, 1);
		dragPanelInitPos = bannerPanel.transform.localPosition;
		nowDispNo = 0;
	}

	private void OnEnable()
	{
		// Deactivating the GameObject stops its coroutines, so auto-scrolling is restarted here.
		// Stopping it by name first keeps two copies from running.
		if(contentList.Count > 1)
		{
			StopCoroutine("AutoMoveBanner");
			autoFlag = true;
			StartCoroutine("AutoMoveBanner");
		}
	}

	private Action<string> m_BannerClickCallback;

	public void SetClickCallback(Action<string> urlCallback)
	{
		m_BannerClickCallback = urlCallback;
	}
	
	public IEnumerator InitCoroutine(Data_banner[] data){
		if(contentList.Count > 1)
		{
			StopCoroutine("AutoMoveBanner");
		}

		// The old items are destroyed and the panel is moved back to the position captured in
		// Awake before the new data is used.
		DeleteElement();
		
		grid.Reposition();
		lightGrid.Reposition();
		lightBaseGrid.Reposition();
		bannerPanel.MoveRelative(dragPanelInitPos - bannerPanel.transform.localPosition);
		
		bannerdatas = data;
		nowDispNo = 0;
		
		// Ascending by sort_no, e.g. values 3, 1, 2 become 1, 2, 3.
		Array.Sort(bannerdatas, delegate(Data_banner a, Data_banner b){
				return (a.sort_no - b.sort_no);
		});
		
		bool createLight = false;
		
		if(bannerdatas.Length > 1)
		{
			createLight = true;
		}
		
		yield return StartCoroutine(CreateElementCoroutine(bannerdatas.Length, createLight));
		
		// With exactly two banners, a second copy of both is created without lights. That gives
		// four contents with dispNo 0 to 3, so a neighbour can sit on each side while wrapping.
		if(bannerdatas.Length == 2)
		{
			yield return StartCoroutine(CreateElementCoroutine(bannerdatas.Length, false));
		}
		
		grid.Reposition();
		lightGrid.Reposition();
		lightBaseGrid.Reposition();

		// Places the last content one width left of the first, so there is a neighbour on both
		// sides from the start.
		if(contentList.Count > 1)
		{
			MoveTopRightContentToTopLeft();
		}

		SetDispLight();

		finishAllSetting = true;

		if(contentList.Count > 1)
		{
			autoFlag = true;
			StartCoroutine("AutoMoveBanner");
		}
	}
	
	// 管理リストと生成していたオブジェクトを削除
	private void DeleteElement(){
		if(contentList != null){
			// Each item is unparented before Destroy because Destroy only takes effect at the end
			// of the frame. This keeps the Reposition calls that follow from laying out removed
			// children.
			for(int i = contentList.Count-1 ; i >= 0 ; i--){
				if(contentList[i] != null){
					contentList[i].gameObject.transform.parent = null;
					Destroy(contentList[i].gameObject);
					contentList.RemoveAt(i);
				}
			}
			contentList.Clear();
		}
		
		if(lightList != null){
			for(int i = lightList.Count-1 ; i >= 0 ; i--){
				if(lightList[i] != null){
					lightList[i].gameObject.transform.parent = null;
					Destroy(lightList[i].gameObject);
					lightList.RemoveAt(i);
				}
			}
			lightList.Clear();
		}

		if(lightBaseList != null){
			for(int i = lightBaseList.Count-1 ; i >= 0 ; i--){
				if(lightBaseList[i] != null){
					lightBaseList[i].gameObject.transform.parent = null;
					Destroy(lightBaseList[i].gameObject);
					lightBaseList.RemoveAt(i);
				}
			}
			lightBaseList.Clear();
		}
	}
	
	private IEnumerator CreateElementCoroutine(int count, bool createLight){
		BannerContent content = null;
		UISprite light = null;
		UISprite lightBase = null;
		// count is clamped to contentMax; the contentList check below also keeps the second pass
		// for two banners within the cap.
		int countMax = count;
		if(countMax > contentMax){
			countMax = contentMax;
		}
		for(int i = 0 ; i < countMax ; i++){
			if(contentList.Count < contentMax){
				content = CreateContent(bannerdatas[i]);
				// dispNo is the list size before adding, so the copies made by the second pass get
				// 2 and 3.
				content.SetDispNo(contentList.Count);
				
				// Waits for the image download, so contents load one after another in sorted
				// order.
				while(! content.finishSetting){yield return null;}
				
				contentList.Add(content);
				
				if(createLight){
					light = CreateLight(lightGrid.gameObject);
					light.spriteName = "frame020_0201";
					lightList.Add(light);

					lightBase = CreateLightBase(lightBaseGrid.gameObject);
					lightBase.spriteName = "frame020_0301";
					lightBaseList.Add(lightBase);
				}
			}
		}
	}
	
	private BannerContent CreateContent(Data_banner data){
		var obj = (BannerContent)Instantiate(bannerContentPrefab);
		obj.transform.parent = bannerPanel.gameObject.transform;
		obj.gameObject.transform.localPosition = new Vector3(0,0,-6);
		obj.gameObject.transform.localScale = Vector3.one;
		
		obj.SetSize(dispSize);
		// The loading coroutine runs on this Banner, and this gameObject is the target of the
		// content's SendMessage calls.
		StartCoroutine(obj.SetDataCoroutine(data, this.gameObject));
		
		return obj;
	}
	
	private UISprite CreateLight(GameObject parent){
		var obj = (UISprite)Instantiate(bannerLightPrefab);
		obj.transform.parent = parent.transform;
		obj.gameObject.transform.localScale = lightSize;
		return obj;
	}

	private UISprite CreateLightBase(GameObject parent){
		var obj = (UISprite)Instantiate(bannerLightBasePrefab);
		obj.transform.parent = parent.transform;
		obj.gameObject.transform.localScale = lightSize;
		return obj;
	}
	
	private IEnumerator AutoMoveBanner(){
		Vector3 move = new Vector3(dispSize.x, 0, 0);
		
		if(contentList.Count > 0){
			while(autoFlag){
				// Counts the five seconds down in 0.1-second steps, so a press that clears
				// autoFlag ends the wait within one step.
				float remainTime = bannerSwitchtime;
				do{
					yield return new WaitForSeconds(0.1f);
					remainTime -= 0.1f;
				}while(remainTime > 0 && autoFlag);

				if(contentList.Count <= 0){
					autoFlag = false;
				}
				if(autoFlag){
					yield return StartCoroutine(Moving(-move, 0));
				}
			}
		}
	}
	
	private IEnumerator Moving(Vector3 move, float time){
		if(autoFlag){
			float tt = 0.01f;
			Vector3 temp = new Vector3(0, 0, 0);
			Vector3 remainmove = move;
			float remaintime = time;

			// Each step of tt seconds moves by move divided by time/tt, and the last step applies
			// what remains. With time 0, as AutoMoveBanner passes, the whole move happens at once
			// after a zero wait.
			do{
				if(remaintime >= tt){
					yield return new WaitForSeconds(tt);
					remaintime -= tt;
					temp = move / (time / tt);
					remainmove -= temp;
				}else{
					yield return new WaitForSeconds(remaintime);
					remaintime = 0;
					temp = remainmove;
				}
				bannerPanel.MoveRelative(temp);
			}while(remaintime > 0 && autoFlag);
			oldDispNo = nowDispNo;
			// Shifting the panel left shows the next content, so the index advances and wraps to 0
			// after the last one.
			nowDispNo++;
			
			if(nowDispNo >= contentList.Count){
				nowDispNo = 0;
			}
			
			SetContentPos();
			SetDispLight();
		}
	}

	/// <summary>
	/// The user id is appended as usr_user_id before the URL goes to the callback; with no callback
	/// set, nothing happens, not even the sound.
	/// </summary>
	private void OnClickContent(string data) {
		if(m_BannerClickCallback != null)
		{
			SoundManager.PlaySE(SoundManager.eSeResource.Decide);

			string url = new DralaVanWebView.UrlBuilder(data)
				.AddParam("usr_user_id", Status.instance.userId)
				.ToString();

			m_BannerClickCallback(url);
		}
	}
	
	private void OnPressBanner(){
		if(contentList.Count > 1){
			autoFlag = false;
			StopCoroutine("AutoMoveBanner");
		}
	}
	
	private void OnReleaseBanner(){
		oldDispNo = nowDispNo;
		// The shown banner is whichever content centerContent has centred after the drag.
		nowDispNo = centerContent.centeredObject.GetComponent<BannerContent>().dispNo;
		SetContentPos();
		SetDispLight();
		if(contentList.Count > 1){
			autoFlag = true;
			StartCoroutine("AutoMoveBanner");
		}
	}
	
	private void MoveTopRightContentToTopLeft(){
		// If contentList is [A,B,C,D] and A sits at x 0, D is placed at -288 and the list becomes
		// [D,A,B,C], keeping it in left-to-right order.
		BannerContent obj = contentList[contentList.Count - 1];
		Vector3 move = new Vector3(dispSize.x, 0, 0);
		obj.transform.localPosition = contentList[0].transform.localPosition - move;
		
		contentList.Remove(obj);
		contentList.Insert(0, obj);
		
	}
	
	private void MoveTopLeftContentToTopRight(){
		BannerContent obj = contentList[0];
		Vector3 move = new Vector3(dispSize.x, 0, 0);
		obj.transform.localPosition = contentList[contentList.Count - 1].transform.localPosition + move;

		contentList.Remove(obj);
		contentList.Add(obj);
	}
	
	private MoveDirection CheckMoveDirection(){
		MoveDirection ret = MoveDirection.None;
		// 向き判定
		if(nowDispNo == oldDispNo){
			return ret;
		}
		// A step between the first and last index is a wrap-around, so the sign is reversed. With
		// four contents, going from 3 to 0 gives Right and going from 0 to 3 gives Left.
		if(((nowDispNo == 0) && (oldDispNo == (contentList.Count - 1))) || 
		   ((nowDispNo == (contentList.Count - 1)) && (oldDispNo == 0))){
			if(((nowDispNo - oldDispNo) > 0)){
				ret = MoveDirection.Left;
			}else{
				ret = MoveDirection.Right;
			}
		}else if((nowDispNo - oldDispNo) > 0){
			ret = MoveDirection.Right;
		}else{
			ret = MoveDirection.Left;
		}
		return ret;
	}
	
	private void SetContentPos(){
		// Right means the view moved toward higher dispNo, so the leftmost content goes to the
		// right end; Left does the opposite.
		MoveDirection dir = CheckMoveDirection();
		switch(dir){
		case MoveDirection.None:
				break;
		case MoveDirection.Left:
			MoveTopRightContentToTopLeft();
			break;
		case MoveDirection.Right:
			MoveTopLeftContentToTopRight();
			break;
		}
	}
	
	private void SetDispLight(){
		bool flag = false;
		for(int i = 0 ; i < lightList.Count ; i++){
			// With two banners there are four contents but two lights, so light i is lit for
			// dispNo i and i+2; e.g. nowDispNo 3 lights index 1.
			if(bannerdatas.Length == 2){
				if(i == nowDispNo || i == nowDispNo - 2){
					flag = true;
				}else{
					flag = false;
				}
			}else{
				if(i == nowDispNo){
					flag = true;
				}else{
					flag = false;
				}
			}
			lightList[i].gameObject.SetActive(flag);
		}
	}
}
