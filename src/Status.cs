/*
 * Holds the player's state in one PlayerParameter, reached through a lazily created Status
 * singleton that persists under a shared System object. The property wrappers read and write that
 * parameter object. Update restores life over time. ApplyParameter sends old and new snapshots to
 * registered receivers and drops those that ask to be removed. Only the user ID, login hash,
 * master version and Facebook ID are saved to, or loaded from, the user file.
 */
using UnityEngine;
using MiniJSON;
using System;
using System.Collections.Generic;
using System.Linq;

public class Status : MonoBehaviour {
	public const int NULL_MASTER_VERSION = -1;

	private static readonly string userFilePath = "user";
	private static readonly string userIdKey = "UserID";
	private static readonly string loginHashKey = "LoginHash";
	private static readonly string masterVersionKey = "MasterVersion";
	private static readonly string facebookUserIdKey = "FacebookUserID";

	/// <summary>
	/// Mode value passed to both LoadText and SaveText for the user file.
	/// </summary>
	private static readonly int cryptMode = 1;

	public int lifeMax;

	/// <summary>
	/// Seconds per life point. Zero or less turns off regain in Update.
	/// </summary>
	public int regainTimeSchedule {get; set;}
	public int life {get {return playerParameter.life;}
		private set {
			playerParameter.life = value;
		}
	}
	public DateTime lifeRegainTime {
		get { return playerParameter.lifeRegainTime;}
		set { playerParameter.lifeRegainTime = value;}
	}
	public int healItem {
		get {return playerParameter.healItem;}
		set { playerParameter.healItem = value;}
	}
	public int chip {
		get { return playerParameter.chip;}
		set { playerParameter.chip = value;}
	}
	public int cube {
		get { return playerParameter.cube;}
		set { playerParameter.cube = value;}
	}
	public string playerName {
		get { return playerParameter.playerName;}
		set { playerParameter.playerName = value;}
	}
	public int highScore {
		get { return playerParameter.highScore;}
		set { playerParameter.highScore = value;}
	}
	public int weekScore {
		get { return playerParameter.weekScore;}
		set { playerParameter.weekScore = value;}
	}
	public string facebookUserId {
		get { return playerParameter.facebookUserId;}
		private set { playerParameter.facebookUserId = value;}
	}
	public int userId {
		get { return playerParameter.userId;}
		set { playerParameter.userId = value;}
	}
	public int userUniqueId {
		get { return playerParameter.userUniqueId;}
		set { playerParameter.userUniqueId = value;}
	}
	public string loginHash {
		get { return playerParameter.loginHash;}
		set { playerParameter.loginHash = value;}
	}
	public int masterVersion {
		get { return playerParameter.masterVersion;}
		set { playerParameter.masterVersion = value;}
	}
	public int rankNo {
		get { return playerParameter.rankNo;}
		set { playerParameter.rankNo = value;}
	}
	public List<Data_user_item> itemList {
		get { return playerParameter.itemList;}
		set { playerParameter.itemList = value;}
	}
	public int totalStar {
		get {
			return playerParameter.totalStar;
		}
		set {
			playerParameter.totalStar = value;
		}
	}
	/// <summary>
	/// Returns null when the file is absent. Otherwise it returns the file operation, which a
	/// coroutine can yield. Empty text leaves the fields unchanged, and absent numeric keys default
	/// to 0.
	/// </summary>
	public YieldInstruction LoadUserData() {
		if (!DralaVanFile.Exists (userFilePath)) {
			return null;
		}

		return DralaVanFile.Start ((file) => {
			var text = file.LoadText (cryptMode, userFilePath);
			if (!string.IsNullOrEmpty (text)) {
				var data = new Data_base (Json.Deserialize (text));
				userId = Data.GetInt (data, userIdKey, 0);
				loginHash = Data.GetString (data, loginHashKey);
				masterVersion = Data.GetInt (data, masterVersionKey, 0);
				facebookUserId = Data.GetString (data, facebookUserIdKey);
			}
		});
	}

	/// <summary>
	/// Writes only the four identity fields. Life, items and scores are not saved here.
	/// </summary>
	public YieldInstruction SaveUserData() {

		return DralaVanFile.Start ((file) => {
			var data = new Dictionary<string, object>();
			data [userIdKey] = userId;
			data [loginHashKey] = loginHash;
			data [masterVersionKey] = masterVersion;
			data [facebookUserIdKey] = facebookUserId;
			string json = Json.Serialize (data);
			file.SaveText(cryptMode, userFilePath, json, false);
		});
	}

	private PlayerParameter playerParameter = new PlayerParameter();
	private PlayerParameter oldPlayerParameter;
	private List<IStatusEvent> eventReceiverList = new List<IStatusEvent>();

	private static Status _instance;
	public static Status instance	{
		get	{
			if (_instance == null) {
				GameObject obj = new GameObject("Status");
				DontDestroyOnLoad(obj);
				_instance =  obj.AddComponent<Status>();
				// _instance is assigned before Initialize because the life setter in
				// PlayerParameter reads Status.instance; otherwise each access would create
				// another Status.
				_instance.Initialize();
				obj.transform.parent = system.transform;
			}
			return _instance;
		}
	}

	private static GameObject _system;
	public static GameObject system {
		get {
			if (_system == null) {
				// Reuses a scene object named "System" if there is one. It is kept across scene
				// loads either way.
				_system = GameObject.Find("System");
				if (_system == null) {
					_system = new GameObject("System");
				}
				GameObject.DontDestroyOnLoad(_system);
			}
			return _system;
		}
	}
	
	public void AddEventReceiver(IStatusEvent receiver) {
		eventReceiverList.Add(receiver);
	}

	public void RemoveEventReceiver(IStatusEvent receiver) {
		eventReceiverList.Remove(receiver);
	}

	public void Initialize() {
		life = 0;
		lifeRegainTime  = DateTime.Now;
		healItem = 0;
		cube = 0;
		playerName = "[FFFF00]Empty_Name";
		// The snapshot becomes the first "old" state sent to receivers.
		oldPlayerParameter = new PlayerParameter(playerParameter);
	}
	
	void Update() {
		// Regain needs a positive schedule, life below lifeMax, a non-zero userId and a due time.
		// Example with schedule 300 and 700 s overdue: life rises by 1 + 700/300 = 3, clamped to
		// lifeMax. The next point is due in 300 - 700 % 300 = 200 s.
		if (regainTimeSchedule > 0) {
			if (life < lifeMax) {
				if (userId != 0) {
					DateTime nowDateTime = DateTime.Now;
					if (nowDateTime.Ticks >= lifeRegainTime.Ticks) {
						TimeSpan timeSpan = nowDateTime.Subtract(lifeRegainTime);
						int regainValue = 1 + (int)timeSpan.TotalSeconds / regainTimeSchedule;
						SetLife(life + regainValue);
						SetLifeRegainTime(regainTimeSchedule - (int)timeSpan.TotalSeconds % regainTimeSchedule);
						ApplyParameter();
					}
				}
			}
		}
	}

	void OnDestroy() {
		if (disposable != null) {
			disposable.Dispose();
		}
	}

	private IDisposable disposable;
	/// <summary>
	/// Registers a notification callback. The returned handle is disposed in OnDestroy; a second
	/// call overwrites the stored handle.
	/// </summary>
	public void ReserveNotify() {
		LocalNotificationManager manager = LocalNotificationManager.GetInstance();
		this.disposable = manager.AddDelegate((register) => {
			if ((life < lifeMax) && (PlayerPrefs.GetInt(Global.PlayerPrefsKey.noSendPushNotify) != 1)) {
				// Time of full life: the next point arrives at lifeRegainTime, and each of the
				// remaining points takes one schedule. With lifeMax 5, life 2 and 300 s, that is
				// 600 s after lifeRegainTime.
				DateTime t = lifeRegainTime.AddSeconds(((lifeMax - life - 1) * regainTimeSchedule));
				register.Regist(t, "宇宙海賊ポップイ", "☆ライフが全回復したよ！ゴーポップイ！☆", 0);
			}
		});
	}
	
	public bool IsConnectFacebook() {
		return !string.IsNullOrEmpty (facebookUserId);
	}

	public void ConnectFacebook(string id) {
		facebookUserId = id;
		SaveUserData();
	}

	public void DisConnectFacebook() {
		facebookUserId = string.Empty;
		SaveUserData();
	}
	
	/// <summary>
	/// The value is clamped to 0..lifeMax by PlayerParameter; receivers hear of it only after
	/// ApplyParameter.
	/// </summary>
	public void SetLife(int num) { 
		life = num; 
	}

	public void SetLifeRegainTime(int seconds) { 
		lifeRegainTime = DateTime.Now + new TimeSpan(0, 0, seconds);
	}

	public void ApplyParameter() {
		// A single pass drops receivers that report removal and notifies the rest with the old and
		// current parameters.
		eventReceiverList.RemoveAll((o) => {
			if (o.IsRemoveEvent()) {
				return true;
			} else {
				o.OnApplyStatus(oldPlayerParameter, playerParameter);
				return false;
			}
		});
		// A new copy is taken so that later changes are compared with what receivers last saw.
		oldPlayerParameter = new PlayerParameter(playerParameter);
	}

}

public class PlayerParameter {
	public string facebookUserId = string.Empty;
	private int _life;
	public int life {
		get {
			return _life;
		}
		set {
			// Clamps to 0..lifeMax. On a new Status, lifeMax is still 0 during Initialize, so life
			// starts at 0.
			_life = Mathf.Clamp(value, 0, Status.instance.lifeMax);
		}
	}
	public DateTime lifeRegainTime;
	public int healItem;
	public int chip;
	public int cube;
	public string playerName;
	public int highScore;
	public int weekScore;
	public int userId;
	public int userUniqueId;
	public string loginHash;
	public int masterVersion = Status.NULL_MASTER_VERSION;
	public int rankNo;
	public List<Data_user_item> itemList;
	public int totalStar;

	public PlayerParameter() {

	}

	public PlayerParameter(PlayerParameter param) {
		life = param.life;
		lifeRegainTime = param.lifeRegainTime;
		healItem = param.healItem;
		chip = param.chip;
		cube = param.cube;
		playerName = param.playerName;
		highScore = param.highScore;
		weekScore = param.weekScore;
		facebookUserId = param.facebookUserId;
		userId = param.userId;
		userUniqueId = param.userUniqueId;
		loginHash = param.loginHash;
		masterVersion = param.masterVersion;
		rankNo = param.rankNo;
		// A new list is built with each item passed through the Data_user_item constructor. A null
		// list stays null.
		if (param.itemList != null) {
			itemList = param.itemList.Select((itm) => {
				return new Data_user_item(itm);
			}).ToList();
		}
		totalStar = param.totalStar;
	}
}
