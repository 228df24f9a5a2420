/*
 * Builds a stage-select window that places one button per area into three tabbed grids (story, EX,
 * event), shows star reward counts, and reports clicks back to its owner. Init stores the select
 * and close callbacks, then InitCoroutine loads an atlas asset bundle, instantiates a ButtonArea
 * under the grid matching each area's type, and sizes each tab's drag collider to the buttons it
 * holds. Each ButtonArea keeps its position in the input array and returns it through
 * AreaSelected, which forwards it with the shared atlas. Event-area buttons count down their
 * remaining time every frame. The loaded bundle belongs to AreaSelect until OnDestroy unloads it.
 */
using System;
using System.Collections;
using System.Collections.Generic;


using UnityEngine;

/// <summary>
/// エリア選択UI処理
/// </summary>
public class AreaSelect : MonoBehaviour {
	
	/// <summary>
	/// Cloned once per area in InitCoroutine, and every clone is parented under one of the three
	/// grids.
	/// </summary>
	[SerializeField]
	private ButtonArea prefabAreaButton;	// エリア表示ボタンプレハブ
	
	[SerializeField] 
	private UIGrid gridStory;				// ストーリーエリア表示用グリッド
	
	[SerializeField] 
	private UIGrid gridEx;					// EXエリア表示用グリッド

	[SerializeField] 
	private UIGrid gridEvent;				// イベントエリア表示用グリッド
	
	[SerializeField] 
	private UILabel totalStarLabel;			// 最大報酬表示ラベル
	
	[SerializeField] 
	private UILabel tagetStarLabel;			// 次の報酬基準値表示ラベル
	
	[SerializeField]
	private GameObject window;				// 本ウィンドウ
	 
	[SerializeField]
	private Animation windowAnime;			// ウィンドウアニメーション

	/// <summary>
	/// Enabled only while the open or close animation plays, so input is blocked until the window
	/// settles.
	/// </summary>
	[SerializeField]
	private BoxCollider touchGardCollider;	// タッチガード
	
	[SerializeField]
	private GameObject starNumsObj;		// 星数字表示オブジェクト
	
	[SerializeField]
	private DialogBase noEventMessage;		// イベントエリアが１つもないときに表示するメッセージ
	
	/// <summary>
	/// Storyタブボタン
	/// </summary>
	[SerializeField]
	private GameObject tabStoryOn;
	[SerializeField]
	private GameObject tabStoryOff;
	/// <summary>
	/// Its enabled flag also records whether any story area is new, and IsNewArea reads it back.
	/// </summary>
	[SerializeField]
	private UISprite tabStoryNewSprite;
	/// <summary>
	/// Resized by SetGridCollider so it covers exactly the rows of the story grid.
	/// </summary>
	[SerializeField]
	private BoxCollider tabStoryDragCollider;
	[SerializeField]
	private UIDraggablePanel tabStoryDragPanel;

	/// <summary>
	/// EXタブボタン
	/// </summary>
	[SerializeField]
	private GameObject tabExOn;
	[SerializeField]
	private GameObject tabExOff;
	[SerializeField]
	private BoxCollider tabExDragCollider;


	/// <summary>
	/// イベントタブボタン
	/// </summary>
	[SerializeField]
	private GameObject tabEventOn;
	[SerializeField]
	private GameObject tabEventOff;
	[SerializeField]
	private BoxCollider tabEventDragCollider;


	/// <summary>
	/// Indexed by each AreaStatus's position in the array passed to Init. Each button reports the
	/// same index on click, and UnLockArea expects it.
	/// </summary>
	private ButtonArea[] m_AreaButtonList;
	/// <summary>
	/// Receives the clicked area's index, the shared area atlas and the button's background sprite
	/// name. It may be null, and a click then only plays a sound.
	/// </summary>
	private Action<int, UIAtlas, string> m_OnClickAreaSelectCallback;
	private Action m_OnCloseCallback;
    
	/// <summary>
	/// Kept so that OnDestroy can unload it. m_AreaAtlas comes from this bundle's main asset.
	/// </summary>
	private AssetBundle m_StageSelectBundle = null;
	/// <summary>
	/// Stays null if the bundle or its main asset failed to load, and the buttons are then set up
	/// with a null atlas.
	/// </summary>
	private UIAtlas m_AreaAtlas = null;

	/// <summary>
	/// イベントエリアがあるかどうか
	/// </summary>
	public bool isHoldEvent
	{
		// Set in InitCoroutine when at least one area is neither Story nor EX. ButtonTabEvent uses
		// it to choose between switching tabs and showing the no-event message.
		get;
		private set;
	}
	
	/// <summary>
	/// Raises the destroy event.
	/// </summary>
	void OnDestroy () 
	{
		// Releases the bundle loaded in InitCoroutine and clears the field, so a second pass does
		// nothing.
		if(null != m_StageSelectBundle){
			AssetBundleManager.Unload(m_StageSelectBundle, true);
			m_StageSelectBundle = null;
		}
	}
	
	/// <summary>
	/// Init
	/// </summary>
	/// <param name="areaStatusList">Area status list.</param>
	/// <param name="totalReward">Total reward.</param>
	/// <param name="nextReward">Next reward.</param>
	public YieldInstruction Init(AreaStatus[] areaStatusList, int totalReward, int nextReward, Action<int, UIAtlas, string> areaSelectCallback, Action closeCallback)
	{
		m_OnClickAreaSelectCallback = areaSelectCallback;
		m_OnCloseCallback = closeCallback;
		
		// The returned instruction lets a caller yield until every button is built and the reward
		// labels are set.
		return StartCoroutine(InitCoroutine(areaStatusList, totalReward, nextReward));
	}
	
	/// <summary>
	/// InitCoroutine
	/// </summary>
	/// <returns>The coroutine.</returns>
	/// <param name="areaStatusList">Area status list.</param>
	/// <param name="totalReward">Total reward.</param>
	/// <param name="nextReward">Next reward.</param>
	public IEnumerator InitCoroutine(AreaStatus[] areaStatusList, int totalReward, int nextReward) 
	{
		m_StageSelectBundle = null;

		isHoldEvent = false;
		// The array and the loop bound share one length, so every status gets exactly one slot. An
		// empty array creates no buttons and gives zero-height colliders.
		m_AreaButtonList = new ButtonArea[areaStatusList.Length];
		int areaCount = areaStatusList.Length;
		
		// アトラス取得
		yield return AssetBundleManager.GetAssetBundle("stageselect/stageselect_atlas.unity3d"
		                                 , (AssetBundle bundle) => { m_StageSelectBundle = bundle; });
		// A missing bundle, or a main asset that is not a GameObject, leaves the atlas null
		// instead of throwing.
		GameObject mainAsset = (null == m_StageSelectBundle) ? null : m_StageSelectBundle.mainAsset as GameObject;
		m_AreaAtlas = (null == mainAsset) ? null : mainAsset.GetComponent<UIAtlas>();

		// Cleared before the loop, which ORs in each story area's isNewArea. The badge therefore
		// ends up on if any story area is new.
		tabStoryNewSprite.enabled = false;

		//エリアボタンの作成
		int index = 0;
		while(index < areaCount)
		{
			// Area type decides the parent grid and whether a countdown is shown. Any type other
			// than Story or EX is treated as an event area and passes its real appear and
			// disappear dates.
			UIGrid grid;
			ButtonArea.EventTime eventTimeInfo;
			
			// 格納先と、イベント残り時間表示の仕様
			if(areaStatusList[index].areaType == AreaStatus.AreaType.Story)
			{
				grid = gridStory;
				tabStoryNewSprite.enabled |= areaStatusList[index].isNewArea;
				
				eventTimeInfo.dispEventTime = false;
				eventTimeInfo.appear_date = string.Empty;
				eventTimeInfo.disappear_date = string.Empty;
			}
			else if (areaStatusList[index].areaType == AreaStatus.AreaType.EX){
				grid = gridEx;

				eventTimeInfo.dispEventTime = false;
				eventTimeInfo.appear_date = string.Empty;
				eventTimeInfo.disappear_date = string.Empty;
			}
			else
			{
				grid = gridEvent;
				
				// ButtonArea.Setup parses disappear_date, so every event area's date must use the
				// yyyy-MM-dd HH:mm:ss form.
				eventTimeInfo.dispEventTime = true;
				eventTimeInfo.appear_date = areaStatusList[index].areaAppearDate;
				eventTimeInfo.disappear_date = areaStatusList[index].areaDisappearDate;
				
				isHoldEvent = true;
			}
			
			// エリアボタン生成
			ButtonArea button = Instantiate(prefabAreaButton) as ButtonArea;
			// Position and scale are reset after reparenting, so the clone sits at the grid origin
			// at unit scale until the grid lays it out.
			button.gameObject.transform.parent = grid.transform;
			button.gameObject.transform.localPosition = Vector3.zero;
			button.gameObject.transform.localScale = Vector3.one;
			button.gameObject.name = areaStatusList[index].sortId.ToString();
			
			string areaSpriteName = areaStatusList[index].areaButtonImagePath;
			bool isLock = areaStatusList[index].isLocked;
			ButtonArea.Status iconType = ButtonArea.Status.None;
			// Icon priority is star completion, then area clear, then new. For example, an area
			// that is both cleared and star-complete shows Master. New appears only on story
			// areas, so a new EX or event area gets no icon.
			if(areaStatusList[index].isCompletedStar)
			{
				iconType = ButtonArea.Status.Master;
			}
			else if(areaStatusList[index].isCompletedArea)
			{
				iconType = ButtonArea.Status.Clear;
			}
			else if(areaStatusList[index].isNewArea && areaStatusList[index].areaType == AreaStatus.AreaType.Story)
			{
				iconType = ButtonArea.Status.New;
			}
			
			// Passes the loop index rather than sortId, so the callback index matches this array's
			// order.
			button.Setup(index, m_AreaAtlas, areaSpriteName, iconType, isLock, eventTimeInfo, AreaSelected);
			m_AreaButtonList[index] = button;
			index++;
		}
		
		// 初期表示エリアはストーリーエリア
		gridStory.gameObject.SetActive(true);
		
		// 表示しているグリッドのコライダー設定
		SetGridCollider(gridStory, tabStoryDragCollider);
		// Colliders are sized right after the buttons are added, so each tab can only be dragged
		// over the rows it actually holds.
		SetGridCollider(gridEx, tabExDragCollider);
		SetGridCollider(gridEvent, tabEventDragCollider);
		
		// 報酬表示
		totalStarLabel.text = string.Format("{0:#,0}", totalReward);
		// Zero shows "--" rather than a number.
		if(nextReward != 0)
		{
			tagetStarLabel.text = string.Format("{0:#,0}", nextReward);
		}
		else
		{
			tagetStarLabel.text = "--";
		}
	}
	
	/// <summary>
	/// 表示しているグリッドをドラッグできる範囲をボタンのすぐ近くに設定する
	/// </summary>
	/// <param name="grid">Grid.</param>
	/// <param name="collider">Collider.</param>
	private void SetGridCollider(UIGrid grid, BoxCollider collider)
	{
		// The height becomes one cell per child: cellHeight 120 with 5 buttons gives 600. The x
		// and z values are kept from the scene.
		collider.size = new Vector3(collider.size.x
		                              , grid.cellHeight * grid.transform.childCount
		                              , collider.size.z);
		
		// Moves the box so its top matches the first cell for cells laid out downward from the
		// origin. With height 600 and cell 120, the centre is -300 + 60 = -240, so the box spans
		// +60 to -540, covering cells centred at 0 through -480.
		collider.center = new Vector3(collider.center.x
		                                , -(collider.size.y / 2) + (grid.cellHeight / 2)
		                                , collider.center.z);
	}
	
	
	/// <summary>
	/// エリア選択時コールバック
	/// </summary>
	/// <param name="index">Index.</param>
	/// <param name="spriteName">Sprite name.</param>
	private void AreaSelected(int index, string spriteName)
	{
		// Reached from each ButtonArea through the delegate given to Setup. The sound plays even
		// when no select callback was supplied.
		SoundManager.PlaySE(SoundManager.eSeResource.Decide);

		if(m_OnClickAreaSelectCallback != null)
		{
			m_OnClickAreaSelectCallback(index, m_AreaAtlas, spriteName);
		}
	}
	
	/// <summary>
	/// 閉じる
	/// </summary>
	private void OnClickClose()
	{
		// Plays the back sound and leaves closing to the owner. The window itself is hidden only
		// through Close.
		SoundManager.PlaySE(SoundManager.eSeResource.Back);

		if(m_OnCloseCallback != null)
		{
			m_OnCloseCallback();
		}
	}
	
	/// <summary>
	/// エリアのロックを解除する
	/// </summary>
	/// <param name="index">Index.</param>
	public YieldInstruction UnLockArea(int index)
	{
		// index must be a position in the array given to Init. The returned instruction ends when
		// that button's unlock animation finishes.
		return m_AreaButtonList[index].UnLock();
	}
	
	/// <summary>
	/// 新エリアが追加されているかどうかを判定する
	/// </summary>
	/// <returns><c>true</c> if this instance is new area; otherwise, <c>false</c>.</returns>
	public bool IsNewArea()
	{
		// True when any story area had isNewArea during InitCoroutine.
		return tabStoryNewSprite.enabled;
	}
	
	/// <summary>
	/// Storyタブボタン
	/// </summary>
	private void ButtonTabStory()
	{
		// The tab button handlers add a sound on top of the public Switch methods, which callers
		// can also invoke silently.
		SoundManager.PlaySE(SoundManager.eSeResource.Select);
		SwitchTabStory();
	}
	
	/// <summary>
	/// Storyタブに切り替え
	/// </summary>
	public void SwitchTabStory()
	{
		// Exactly one grid is left active. Reposition runs after activation so the visible grid
		// lays out its children.
		gridStory.gameObject.SetActive(true);
		gridEx.gameObject.SetActive(false);
		gridEvent.gameObject.SetActive(false);
		gridStory.Reposition();
		
		tabStoryOn.SetActive(true);
		tabStoryOff.SetActive(false);
		tabExOn.SetActive(false);
		tabExOff.SetActive(true);
		tabEventOn.SetActive(false);
		tabEventOff.SetActive(true);

		// Star counts belong to the story tab only, and the EX and event switches hide them.
		starNumsObj.SetActive(true);
		totalStarLabel.gameObject.SetActive(true);
		tagetStarLabel.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// EXタブボタン
	/// </summary>
	private void ButtonTabEX()
	{
		SoundManager.PlaySE(SoundManager.eSeResource.Select);
		SwitchTabEX();
	}
	
	/// <summary>
	/// EXタブに切り替え
	/// </summary>
	public void SwitchTabEX()
	{
		gridStory.gameObject.SetActive(false);
		gridEx.gameObject.SetActive(true);
		gridEvent.gameObject.SetActive(false);
		gridEx.Reposition();
		
		tabStoryOn.SetActive(false);
		tabStoryOff.SetActive(true);
		tabExOn.SetActive(true);
		tabExOff.SetActive(false);
		tabEventOn.SetActive(false);
		tabEventOff.SetActive(true);
		
		starNumsObj.SetActive(false);
		totalStarLabel.gameObject.SetActive(false);
		tagetStarLabel.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Eventタブボタン
	/// </summary>
	private void ButtonTabEvent()
	{
		SoundManager.PlaySE(SoundManager.eSeResource.Select);
		
		// Without event areas the event grid never opens, and the player gets the message dialog
		// instead.
		if(isHoldEvent)
		{
			SwitchTabEvent();
		}
		else
		{
			OpenNoEventMessage();
		}
	}

	/// <summary>
	/// Eventタブに切り替え
	/// </summary>
	public void SwitchTabEvent()
	{
		gridStory.gameObject.SetActive(false);
		gridEx.gameObject.SetActive(false);
		gridEvent.gameObject.SetActive(true);
		gridEvent.Reposition();
		
		tabStoryOn.SetActive(false);
		tabStoryOff.SetActive(true);
		tabExOn.SetActive(false);
		tabExOff.SetActive(true);
		tabEventOn.SetActive(true);
		tabEventOff.SetActive(false);
		
		starNumsObj.SetActive(false);
		totalStarLabel.gameObject.SetActive(false);
		tagetStarLabel.gameObject.SetActive(false);
	}
	

	/// <summary>
	/// ウインドウを開く
	/// </summary>
	public YieldInstruction Open(Action callBack = null)
	{
		// The returned instruction lets a caller yield until the opening animation and the
		// callback have finished.
		return StartCoroutine(OpenWindow(callBack));
	}
	
	/// <summary>
	/// ウインドウを開く
	/// </summary>
	/// <returns>The window.</returns>
	private IEnumerator OpenWindow(Action callBack = null)
	{
		window.SetActive(true);
		touchGardCollider.enabled = true;
		// The window is activated first so its Animation can play. The loop then polls isPlaying
		// once per frame.
		windowAnime.Play("Popup_In");
		while(windowAnime.isPlaying)
		{
			yield return null;
		}
		
		// The callback runs while the touch guard is still on, so it completes before input is
		// accepted again.
		if(callBack != null)
		{
			callBack();
		}

		touchGardCollider.enabled = false;
	}
	
	/// <summary>
	/// ウインドウを閉じる
	/// </summary>
	public YieldInstruction Close(Action callBack = null)
	{
		return StartCoroutine(CloseWindow(callBack));
	}
	
	/// <summary>
	/// ウインドウを閉じる
	/// </summary>
	/// <returns>The window.</returns>
	private IEnumerator CloseWindow(Action callBack = null)
	{
		touchGardCollider.enabled = true;
		windowAnime.Play("Popup_Out");
		while(windowAnime.isPlaying)
		{
			yield return null;
		}
		
		// Deactivated only after the out animation has played fully, so the callback sees the
		// window already hidden.
		window.SetActive(false);

		if(callBack != null)
		{
			callBack();
		}
		
		touchGardCollider.enabled = false;
	}
	
	//イベントエリアがないときのメッセージを開く
	private void OpenNoEventMessage()
	{
		// The dialog's result argument is ignored, so any button closes it.
		noEventMessage.Open((n) =>
		{
			SoundManager.PlaySE(SoundManager.eSeResource.Decide);
			
			noEventMessage.Close();
		});
	}
}

/// <summary>
/// One area button that shows the area image, a status icon and a lock. For event areas it also
/// shows a remaining-time label refreshed from Update.
/// </summary>
public class ButtonArea : MonoBehaviour {
	public enum Status{
		None = 0,					//アイコン表示なし
		Clear = 1,					//クリア
		New = 2,					//新規
		Master = 3,					//コンプリート
	};
	
	/// <summary>
	/// Stores the unit and value last written to the label, so that Update redraws only when that
	/// value changes.
	/// </summary>
	private struct DispEventTimeState
	{
		public ButtonArea.DispEventTimeType type;
		public int time;
		public DateTime disappearTime;
		public bool dispEventTime;
	};
	
	/// <summary>
	/// NotSet forces the first redraw. After EndEvent, CheckRedrawEventTime leaves nowTime at 0,
	/// which matches the stored 0, so redrawing stops.
	/// </summary>
	private enum DispEventTimeType
	{
		NotSet = 0,
		Days = 1,
		Hours = 2,
		Minutes = 3,
		Seconds = 4,
		EndEvent = 5,
	}
	
	/// <summary>
	/// イベントエリア用残り時間表示情報
	/// </summary>
	public struct EventTime
	{
		public bool dispEventTime;
		public string appear_date;
		public string disappear_date;
	};
	
	private ButtonArea.DispEventTimeState dispState;
	
	[SerializeField]
	private GameObject eventTimeSprite;
	[SerializeField]
	private UILabel eventTimeLabel;
	[SerializeField]
    private BoxCollider clickCollider;
	
    [SerializeField]
    private UISprite spriteBackGround;                  // エリア画像
	[SerializeField]
	private UISprite statusIcon;						// 状態アイコン(new/clear/complete/unbgn)
	[SerializeField]
	private UISprite lockSprite;						// ロック画像
	[SerializeField]
	private Animation lockAnime;						// エリアアンロックアニメーション
	
	private readonly string NEW_ICON_NAME = "stageselect001_0201";		// StagalSelectAtlasの『Newのアイコン』のスプライト名
	private readonly string CLEAR_ICON_NAME = "stageselect001_0202";	// StagalSelectAtlasの『Clearのアイコン』のスプライト名
	private readonly string MASTER_ICON_NAME = "stageselect001_0203";	// StagalSelectAtlasの『Masterのアイコン』のスプライト名

	
	/// <summary>
	/// The position of this button's area in the array AreaSelect received, sent back unchanged on
	/// click.
	/// </summary>
	private int index { get; set; }		// このボタンに対応するエリアのID
	private Action<int, string> clickCallBack;
	
	void Awake(){
		// Runs before Setup, so a button that is never set up shows no countdown. NotSet makes the
		// first Update after Setup draw the label.
		dispState.dispEventTime = false;
		dispState.type = DispEventTimeType.NotSet;
		dispState.time = 0;
	}
	
	void Update(){
		// Redrawing only when the shown value changes avoids rebuilding the label text every
		// frame.
		if(dispState.dispEventTime && CheckRedrawEventTime()){
			RedrawRestTime();
		}
	}

	
	/// <summary>
	/// エリアが選択されたとき
	/// </summary>
	private void Selected()
	{
		if(clickCallBack != null)
		{
            // Sends the sprite name currently on the background, which Setup set from the area's
            // image path.
            clickCallBack(index, spriteBackGround.spriteName);
		}
	}

	/// <summary>
	/// Setup
	/// </summary>
    public void Setup(int index, UIAtlas atlas, string spriteName, Status status, bool isLock, EventTime eventTimeInfo, Action<int, string> clickCallBack)
	{
		const bool LOCK = true;
		
		this.index = index;
		this.clickCallBack = clickCallBack;

        spriteBackGround.atlas = atlas;
        spriteBackGround.spriteName = spriteName;
		
		lockSprite.enabled = (isLock == LOCK);
		
		dispState.dispEventTime = eventTimeInfo.dispEventTime;
		if(dispState.dispEventTime)
		{
			// 表示している時刻は日本時間なのでそのように処理
			string format = "yyyy-MM-dd HH:mm:ss";
			// ParseExact throws a FormatException on a missing or differently shaped date. The
			// null provider means the current culture is used.
			dispState.disappearTime = DateTime.ParseExact(eventTimeInfo.disappear_date, format, null);
		}
		
		eventTimeSprite.SetActive(dispState.dispEventTime);
		
		switch(status)
		{
		case Status.Clear:
			statusIcon.spriteName = CLEAR_ICON_NAME;
			break;
			
		case Status.Master:
			statusIcon.spriteName = MASTER_ICON_NAME;
			break;
			
		case Status.New:
			statusIcon.spriteName = NEW_ICON_NAME;
			break;
			
		case Status.None:
			// None hides the icon object instead of changing its sprite. The other cases never
			// reactivate it, so they rely on the prefab starting with the icon active.
			statusIcon.gameObject.SetActive(false);
			break;
		}

		statusIcon.transform.localScale = Global.GetSpriteDefaultScale(statusIcon);
	}
	
	/// <summary>
	/// ボタンを押せるようにする
	/// </summary>
	/// <returns>The lock.</returns>
	public YieldInstruction UnLock()
	{
		return StartCoroutine(UnLockCoroutine());
	}
	
	/// <summary>
	/// アンロックコルーチン
	/// </summary>
	/// <returns>The lock coroutine.</returns>
	private IEnumerator UnLockCoroutine()
	{
		// The lock sprite is turned off only after the animation, so it stays visible through the
		// whole unlock effect.
		lockAnime.Play("AreaUnLock");
		while(lockAnime.isPlaying)
		{
			yield return null;
		}
		lockSprite.enabled = false;
	}
	
	/// <summary>
	/// 残り時間更新
	/// </summary>
	private void RedrawRestTime(){
		string str = string.Empty;
		// Compared against local DateTime.Now, and the largest non-zero unit is the one displayed.
		TimeSpan span = dispState.disappearTime - DateTime.Now;
		if(span.Days > 0){
			int time = span.Days;
			// Partial days round up: 2 days 3 hours left shows 3 days, while exactly 2 days
			// 0:00:00 shows 2.
			if(span.Hours > 0 || span.Minutes > 0 || span.Seconds > 0){
				time += 1;
			}
			str = "あと" + time.ToString() + "日";
			dispState.type = DispEventTimeType.Days;
			dispState.time = time;
		}
		else if(span.Hours > 0) {
			str = "あと" + span.Hours.ToString() + "時間";
			dispState.type = DispEventTimeType.Hours;
			dispState.time = span.Hours;
		}
		else if(span.Minutes > 0){
			str = "あと" + span.Minutes.ToString() + "分";
			dispState.type = DispEventTimeType.Minutes;
			dispState.time = span.Minutes;
		}
		else if(span.Seconds > 0){
			// Less than a minute left still reads as one minute.
			str = "あと1分";
			dispState.type = DispEventTimeType.Seconds;
			dispState.time = 1;
		}
		else{
			str = "終了しました";
			// Once the end time passes, clicks stop because the collider is turned off. Nothing in
			// this class turns it back on.
			clickCollider.enabled = false;
			dispState.type = DispEventTimeType.EndEvent;
			dispState.time = 0;
		}

		eventTimeLabel.text = str;
	}
	
	private bool CheckRedrawEventTime(){
		bool redraw = false;
		// Reads the same TimeSpan component the last redraw stored. For example, a Hours state
		// holding 5 redraws when Hours drops to 4.
		TimeSpan span = dispState.disappearTime - DateTime.Now;
		int nowTime = 0;
		switch(dispState.type)
		{
		case DispEventTimeType.Days:
			nowTime = span.Days;
			break;
		case DispEventTimeType.Hours:
			nowTime = span.Hours;
			break;
		case DispEventTimeType.Minutes:
			nowTime = span.Minutes;
			break;
		case DispEventTimeType.Seconds:
			nowTime = span.Seconds;
			break;
		default:
			break;
		}
		if(dispState.time != nowTime){
			redraw = true;
		}
		// NotSet always redraws, so the label is drawn on the first Update after Setup.
		if(dispState.type == DispEventTimeType.NotSet){
			redraw = true;
		}

		return redraw;
	}

}
