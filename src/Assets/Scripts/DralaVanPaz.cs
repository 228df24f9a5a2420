using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ISoundHandle = SoundManager.ISoundHandle;

public partial class DralaVanPaz : MonoBehaviour
{
	#region 定数パラメータ
	/// <summary>
	/// 表示するスコアの上限
	/// </summary>
	private const int CONST_DISP_SCORE_MAX = 999999999;
	/// <summary>
	/// 盤の横のパネル数
	/// </summary>
	public const int CONST_NUM_X = 7;
	/// <summary>
	/// 盤の縦のパネル数
	/// </summary>
	public const int CONST_NUM_Y = 6;
	/// <summary>
	/// 消去に必要な最小パネル数
	/// </summary>
	private const int CONST_MIN_LIMIT_DEL_BLOCK = 3;
	/// <summary>
	/// パネル品の横幅の半分
	/// </summary>
	private const float CONST_BLOCK_WIDTH_HALF = 45f;
	private const float CONST_POS_X_LEFT_LIMIT_COUNT_TEXT = -270f;
	private const float CONST_POS_X_RIGHT_LIMIT_COUNT_TEXT = 270f;
	private const int CONST_NUM_LONG_DELETE_CHIP_GET = 20;	//ロングタップな消しの獲得チップ
	private const int CONST_NUM_GET_CHIP_LONG_DELETE = 5;	//ロングタップな消しの獲得チップ
	private const int CONST_NUM_GET_CHIP_FEVER = 1;	//フィーディング配置獲得チップ

	private const float CONST_CURE_TIME = 3.0f;		// 全回復時間
	private const float CONST_CURE_TURN = 1.0f;		// 行動数での全回復数
	public const int CONST_STOP_TURN_NUM = 1;

	/// <summary>
	/// スパーク変化を起こす必要な数のきき
	/// </summary>
	private const int CONST_CHANGE_SPARK_NUM = 5;

	/// <summary>
	/// Left empty because Unity creates this component itself, and Unity API calls are not allowed
	/// from a MonoBehaviour constructor.
	/// </summary>
	public DralaVanPaz()
	{
	}

	/// <summary>
	/// Scans the thresholds from the highest down and returns the index of the largest limit not
	/// above createPanelCount. For example, 15 gives level 2, because 14 &lt;= 15 &lt; 21, and 21
	/// or more gives level 3. The index is cast straight to ePanelDownLevel, so the enum's numeric
	/// values must follow the order of limits.
	/// </summary>
	private ePanelDownLevel CalcPanelDownLevel(int createPanelCount)
	{
		int[] limits = new int[] { 0, 7, 14, 21 };
		for (int i = limits.Length - 1; i >= 0; i--)
		{
			if (limits[i] <= createPanelCount)
			{
				return (ePanelDownLevel)i;
			}
		}
		// Reached only for a negative count, since limits[0] is 0 and every count from 0 up
		// matches some entry.
		throw new ArgumentOutOfRangeException("createPanelCount", "createPanelCount are in need of more than " + limits[0]);
	}

	/// <summary>
	/// パネルが消える時のイージング
	/// </summary>
	private float PanelHideEasing(float rate)
	{
		return Piyo.Easing.easeOutBack(rate);
	}

	/// <summary>
	/// スパーク変化を登録する
	/// </summary>
	private void AddChangeSpark(int x, int y, Global.AnimalId animal, Global.ColorId color)
	{
		// The list is created on the first registration, so changeSparkList stays null until a
		// spark change is added.
		if (this.changeSparkList == null)
		{
			this.changeSparkList = new List<ChangeSparkData>();
		}
		this.changeSparkList.Add(new ChangeSparkData(x, y, animal, color));
	}

	/// <summary>
	/// 「special」指定時のキー
	/// </summary>
	public const string CONST_SPECIAL_KEY = "special";

	/// <summary>
	/// 「change_color」指定時のキー
	/// </summary>
	public const string CONST_CHANGE_COLOR_KEY = "change_color";

	/// <summary>
	/// 「sand_grass」指定時のキー
	/// </summary>
	public const string CONST_SAND_GRASS_KEY = "sand_grass";

	/// <summary>
	/// 「time_panel」指定時のキー
	/// </summary>
	public const string CONST_TIME_PANEL_KEY = "time_panel";

	/// <summary>
	/// 「score_up」指定時のキー
	/// </summary>
	public const string CONST_SCORE_UP_PANEL_KEY = "score_up";

	/// <summary>
	/// 「okawari」指定時のキー
	/// </summary>
	public const string CONST_OKAWARI_PANEL_KEY = "okawari";

	/// <summary>
	/// フィーバーを始める縦ブロック数
	/// </summary>
	private const int CONST_START_FEVER_COUNT = 5;

	/// <summary>
	/// おかわりパネルで戻せる回数
	/// </summary>
	private const int CONST_CAN_BACK_PANEL_NUM = 5;

	/// <summary>フィーバーの帯が動く範囲</summary>
	private const float CONST_FEVER_TEXT_MOVE_SIZE = 144f;
	#endregion

	#region シリアルデータパラメータ
	/// <summary>
	/// パネルが降ってくる時のエフェクト
	/// </summary>
	[SerializeField]
	private ParticlePool[] m_PanelDownEffects;

	///背景アトラス
	private UIAtlas m_BGCharaAtlas;

	///背景AssetBundle
	private AssetBundle m_BGCharaAssetBundle;

	int m_GetChipNum;

	[SerializeField]
	private BuyContinueCubeDialog m_BuyContinueCubeDialog;
	/// <summary>
	/// Null until AddChangeSpark first runs; readers must allow for that.
	/// </summary>
	List<ChangeSparkData> changeSparkList;

	DralaVanRandomPanelSetting<Global.SpecialPanel> comboBonusPanelSettingOriginal1;
	DralaVanRandomPanelSetting<Global.SpecialPanel> comboBonusPanelSetting1;
	DralaVanRandomPanelSetting<Global.SpecialPanel> comboBonusPanelSettingOriginal2;
	DralaVanRandomPanelSetting<Global.SpecialPanel> comboBonusPanelSetting2;
	int[] specialPanelLimitData;
	int[] specialPanelLimitCounts;
	private int continueNum;

	public float gameTime = -1;
	float gameTimeMax = -1;

	int oldDispTime = -1;
	/// <summary>
	/// Static, so the value is shared by every instance and outlives any single one.
	/// </summary>
	public static int area_id;		//ワールドID

	void SetSelectNumActive(bool active)
	{
		this.m_SelectPanelNumTrans.gameObject.SetActive(active);
	}

	#endregion

	#region チュートリアルパラメータ
	bool isFirstTutorial;				// 初めて遊んだチュートリアル
	#endregion

	#region クラスパラメータ
	static DralaVanPaz _instance;

	public ParticlePool[] panelHideEffects;
	[SerializeField] private ParticlePool animalFlyEffect;			//フィーバー用動物捕獲エフェクト
	
	[SerializeField] private ParticlePool createSparkPanelEffect;
	[SerializeField] private ParticlePool spark1Effect;
	[SerializeField] private ParticlePool spark2Effect;
	[SerializeField] private ParticlePool spark3Effect;
	[SerializeField] private ParticlePool sparkTargetPanelEffect;

	[SerializeField] private Collider lockCollider;					//!< あれかえさないロックコライダ
	[SerializeField] private Camera useCam;							//!< UIのカメラ
	[SerializeField] private Camera useCamEf;						//!< エフェクトのカメラ
	[SerializeField] private GameObject button;						//!< スポーンするボタン
	[SerializeField] private GameObject buttonRetry;				//!< リトライボタン
	[SerializeField] private GameObject resultPanel;				//!< リザルトパネル
	[SerializeField] private Animation resultPanelAnimation;		//!< リザルトパネルのアニメーション
	[SerializeField] private GameObject resultNewRecord;			//!< ニューレコードの文字
	[SerializeField] private UILabel resultChipScoreLabel;
	[SerializeField] private GetScoreNum getEatEndScoreNum;			//!< 全部食べるスコア
	[SerializeField] private UISprite moveArrow;					//!< 移動矢印
	[SerializeField] private UISprite moveLine;						//!< 移動線

	[SerializeField]
	private Transform m_SelectPanelNumTrans;						// 選択した数	
	[SerializeField]
	private UILabel m_SelectPanelNumLabel;							// 選択した数	
	[SerializeField]
	private Transform m_SelectPanelNumFlashTrans;					// 選択した数	
	Transform m_SelectNumToFeverGaugeEffect;						// 選択した数のフィーバーゲージへのエフェクト

	public Transform top;											//!< 動くものの限界
	public Transform center;										//!< ゲームオーバー
	public Transform bottom;										//!< 下の限界

	[SerializeField] private DralaVanFood[] foods;					//!< 種
	private int currentFoodIndex;

	public Transform panelRoot;										//!< パネルの親
	public Transform panelRootDmy;									//!< アニメーション終了時にぴったり合わせるパネルの親
	[SerializeField] private Transform panelTop;					//!< アニメーション終了時にぴったり合わせるパネルの親
	[SerializeField] private DralaVanPanel panelPrefab;				//!< パネル
	[SerializeField] private DralaVanAnimal animalPrefab;			//!< アニマル	
	[SerializeField] private DralaVanLine linePrefab;				//!< ライン
	[SerializeField] private Transform timeBarMask;					//!< 残り時間を表すマスク
	[SerializeField] private EpitafScoreNum epitafScoreNum;			//!< 墓標のスコア
	[SerializeField] private ChipGet chipGetPrefab;					//!< チップ獲得表示

	[SerializeField] private GameObject objEatAll;					//!< エサ全部食べる
	[SerializeField] private GameObject stickScreenEffect;			//!< spark演出のスクリーン
	[SerializeField] private GameObject stickPositionEffect;		//!< spark演出位置設置
	[SerializeField] private GameObject resultSuccessEffect;		//!< クリアリザルト時エフェクト
	[SerializeField] private GameObject resultSuccessUfoEffect;		//!< クリアリザルト時エフェクト
	[SerializeField] private GameObject resultFailedEffect;			//!< 失敗リザルト時エフェクト
	[SerializeField] private GameObject item26EffectPrefab;			//!< アイテム26獲得時演出エフェクト
	[SerializeField] private ParticleSystem[] item27ParticleList;	//!< アイテム27獲得しパーティクル演出オブジェクトリスト
	[SerializeField] private ParticleSystem[] item27UFOParticleList;	//!< アイテム27獲得しパーティクル演出オブジェクトリスト
	[SerializeField] private Animation item27Anim;	                //!< アイテム27獲得しパーティクル演出オブジェクトリスト
	[SerializeField] private GameObject lastBonusObject;			//!< ラストボーナス演出オブジェクト

	[SerializeField] private GameObject feverPrefab;				//!< フィーバー
	[SerializeField] private Animator feverCountDogs;				//!< 犬コンボ
	[SerializeField] private Animator feverExecDogs;				//!< 犬フィーバー
	private int animatorLineLengthID;			//!< アニメーションの座標制御用ID
	private int animatorReleaseTriggerID;		//!< アニメーションのパネルの帰還用ID
	private int animatorStartFeverID;			//!< アニメーションのフィーバー制御用ID
	public float panelSlideTargetTime;			//!< アニメーションのスライド終了時間
	[SerializeField] private UISprite feverWhite;				//!< フィーバーの白幕
	/// <summary>
	/// Starts true, so play begins as if a turn has just ended.
	/// </summary>
	private bool isTurnEnd = true;
	[SerializeField] private FeverShortSwitch[] feverShortSwitchList;	//!< フィーバーの短縮
	[SerializeField] private Transform feverContinueNode;				//!< フィーバーの継続図形
	[SerializeField] private Transform feverTextNode;					//!< フィーバー中の図形
	public bool isGameEnd;								//!< ゲームモードを終了させる
	[SerializeField] private Animation clearBonus;					//!< クリアボーナスアニメーションオブジェクト
	[SerializeField] private Transform clearBonusScaleTarget;		//!< クリアのスケールターゲット

	[SerializeField] private Animation countDownReady;				//!< ゲームモード開始時の「Ready」アニメーション
	[SerializeField] private Animation countDownReadyTime;			//!< ゲームモード開始時の「Ready」or「Time」アニメーション
	[SerializeField] private Animation countDownGo;					//!< ゲームモード開始時の「Go」アニメーション
	[SerializeField] private GameObject countDownBack;				//!< ゲームモード開始時の「Go」アニメーション
	[SerializeField] private Animation objLastBonus;				//!< ラストボーナスオブジェクト
	[SerializeField] private Animation pauseBackButton;				//!< 一時停止時の戻るボタンのアニメーション
	[SerializeField] private Animation giveUpButton;				//!< 一時停止時の最初から遊ぶボタンのアニメーション
	[SerializeField] private Animation checkMateObject;				//!< チェックメイトのアニメーション
	[SerializeField] private Animation objPanel;					//!< パネルの表示
	[SerializeField] private GameObject pauseLockCollider;			//!< スローの方をクリックさせない
	[SerializeField] private Animation getScorePrefab;				//!< スコア獲得時のアニメーション
	[SerializeField] private Animation getScoreEatEndBase;				//!< スコア獲得時のアニメーション
	[SerializeField] private GameObject EatEndObject;			//!< 全部食べた時のオブジェクト
	[SerializeField] private DralaVanCharacter charaPrefab;			//!< キャラクター
	private DralaVanCharacter[] noFeverCharaList;					//!< キャラクター:非フィーバー用リスト
	[SerializeField] private Transform noFeverCharaRoot;			//!< キャラクター:非フィーバー用親
	[SerializeField] private DralaVanCharacter feverCharaLeft;		//!< キャラクター:非フィーバーパターン左
	[SerializeField] private DralaVanCharacter feverCharaRight;		//!< キャラクター:非フィーバーパターン右
	#endregion

	#region プライベートパラメータ
	private DralaVanPanel[,] panels;						//!< 盤
	private List<DralaVanPanel> usePanels;				//!< 盤に置いてあるパネル
	private List<DralaVanPanel> feverUsePanels;			//!< フィーバー退避用のパネル
	[SerializeField]
	private UISprite m_PanelBackLightPrefab;		//<! パネル背後の光
	[SerializeField]
	private Transform m_PanelBackLightRoot;			//<! パネル背後の光の親
	UISprite[,] m_PanelBackLights;					//<! パネル背後の光
	private List<DralaVanLine> useLines;					//!< 盤に引いてある線
	private Stack<DralaVanLine> lineBuffer;				//!< ラインのプール
	private GameObject fever;							//!< フィーバーオブジェクト
	private int feverCount;								//!< フィーバーのカウント数
	private Global.ColorId feverColorFrom;				//!< 処理前のパネルの色
	private Global.ColorId feverColorTo;				//!< 処理後のパネルの色
	#endregion
	#region 定数プライベートパラメータ
	/// <summary>
	/// パネルが落ちるスピード。
	/// </summary>
	[SerializeField]
	private float panelHideTime = 0.25f;
	/// <summary>
	/// パネルが落ちるスピード。
	/// </summary>
	[SerializeField]
	private float panelMoveTime = 0.5f;

	/// <summary>
	/// パネルが消えるスピード。
	/// </summary>
	[SerializeField]
	private float panelDelTime = 0.1f;
	/// <summary>
	/// フィーバー時のパネルが消えるスピード。
	/// </summary>
	[SerializeField]
	private float panelFevTime = 0.02f;

	/// <summary>
	/// 待ち時間。
	/// </summary>
	private float panelSlideWaitTime;
	int m_WorkScore;
	#endregion
	#region その他パラメータ
	private int maxFeverCount = 3;									//!< 判定するフィーバー数
	/// <summary>
	/// Three thresholds, one for each of the maxFeverCount fever levels. They are the same panel
	/// counts used as panel-down limits in CalcPanelDownLevel.
	/// </summary>
	int[] feverJudgePanelCountList = new int[] { 7, 14, 21 };		//<! フィーバーに必要なパネル数リスト
	int continueFeverCount;											//!< 継続中のフィーバーカウント
	public bool endFlag;											//!< ゲームを終了させる
	DralaVanAnimal animal;											//!< 元のパネルに配置されている動物
	int m_Combo;
	Color[] comboNumColors = new Color[]
	{
		Color.white,
		new Color(0.16f, 0.9f, 0.75f),
		Color.yellow,
		Color.red
	};
	/// <summary>
	/// Panel-deletion counts at which special panels are created; they match the two upper fever
	/// thresholds.
	/// </summary>
	int[] createSpecialPanelDeleteNumList = new int[]{14, 21}; 
	Color defaultPanelColor = Color.white;							//!< パネルの標準色

	public GameObject focusPauseSprite;											//!< ポーズ
	[SerializeField] private DralaVanBackGround stageBackGround;	//!< 背景

	public ParticleSystem attackEffect;							//!< これを蛙が食べます
	public ParticleSystem eatEffect;							//!< これを蛙が食べます

	[SerializeField] private GameObject m_FeverRoot;					// <! フィーバー演出用のルート

	public UISprite[] sprFeverLeftText;
	public UISprite[] sprFeverRightText;

	float feverAnimeCount;

	public UILabel lbScoreNum; //スコア
	public UILabel lbTimeNum; //時間

	[SerializeField] private Animation timeOverSprite;
	[SerializeField] private Animation gameClearAnimation;
	[SerializeField] private Animation gameOverSprite;

	//花火用
	float fCountTimeOverText;

	//フィーバー背景
	[SerializeField]
	private UISprite[] sprFeverBack;
	int m_FeverBackCount;

	//ポーズ画面（~0219_進化演出_星ナシ).psdから）
	[SerializeField] GameObject pauseAdviceRoot;
	[SerializeField] UISprite  pauseAdviceAnimal;
	[SerializeField] Animation pauseBase;
	[SerializeField] GameObject pauseBaseBase;
	[SerializeField] GameObject pauseButtonNormal;
	[SerializeField] GameObject pauseButtonFirstTutorial;
	[SerializeField] Animation pauseBack;
	[SerializeField] BoxCollider pauseTouchGard;

	public UILabel lbResultScoreNum;
	public bool isPause { get; private set; }
	List<IPauseable> pauseObjectList = new List<IPauseable>();		//!< ポーズ対象のオブジェクト

	[SerializeField] public UIRoot uiRoot;

	int score;

	public List<int> aLogPanelDeleteNum = new List<int>();
	List<int> aLogGetScore = new List<int>();
	List<int> aLogLastBonusFlag = new List<int>();
	List<float> aLogMatagiMulti = new List<float>();
	List<int> aLogEatBonus = new List<int>();
	List<int> aLogAllDeleteBonus = new List<int>();
	#endregion

	#region 未使用パラメータ
	[SerializeField] GameObject ObjResultBase;		//!< 未使用
	[SerializeField] private Animation allEraceAnim;	//!< 全消しアイテムのアニメーション
	public DralaVanNumCount numCount; //コンボ表示
	[SerializeField] private CompleteDisplay completeDisplay;

	Vector3 tempPressPos = new Vector3();
	Vector2 oldTouchPos = Vector2.zero;
	#endregion

	/// <summary>
	/// One more than the combo count; for example, m_Combo of 2 gives 3 selected panels.
	/// </summary>
	private int selectPanelNum
	{
		get
		{
			return m_Combo + 1;
		}
	}

	int m_WorkGetChip;

	bool isLastBonus;
	AppConfig.AppConfigData appConfigData;

	float scoreMultiColorCross = 1f;

	/// <summary>
	/// These properties read appConfigData on every access, so they throw until appConfigData has
	/// been assigned.
	/// </summary>
	float addScoreMultiColor
	{
		get
		{
			return this.appConfigData.add_score_multi_color;
		}
	}

	AppConfig.AllDeleteBonusScoreData allDeleteBonusData
	{
		get
		{
			return this.appConfigData.all_delete_bonus_score;
		}
	}

	/// <summary>
	/// ラインが増える毎にかかるスコア増加量。パーセント表記。
	/// </summary>
	float addLineScoreUp
	{
		get
		{
			return this.appConfigData.add_line_score_up;
		}
	}
	#region インスタンス化
	/// <summary>
	/// Returns the static _instance, which is null until it is assigned.
	/// </summary>
	public static DralaVanPaz instance		//データを返すアクセッサ
	{
		get { return _instance; }
	}
	#endregion

	/// <summary>
	/// Indexes foods directly, so currentFoodIndex must stay within 0 to foods.Length - 1.
	/// </summary>
	public DralaVanFood currentFood
	{
		get
		{
			return this.foods[currentFoodIndex];
		}
	}

	public GameObject resultClear;			//!< リザルトクリア
	public GameObject[] resultClearStars;			//!< リザルトクリア
	public GameObject resultGameOver;		//!< リザルトゲームオーバー
	public UILabel lbGameOverScoreNum;	//!< リザルトスコア
	public UILabel lbClearScoreNum;	    //!< リザルトスコア
	public UILabel gameoverChipLabel;
	public UILabel clearChipLabel;

	[SerializeField] GameObject gameOverButtonsContinue;
	[SerializeField] GameObject gameOverButtonsNoContinue;
	[SerializeField] UIButton continueButton;
	[SerializeField] GameObject continueButtonDisableSprite;		// Continue回数が0の場合に表示される
	[SerializeField] UILabel continueCubeNumLabel;

	#region アイテム
	#region ラスボスアイテム
	[SerializeField]
	UISprite useItemBlackBoard;	///!< 使用アイテムの背景・黒板

	[SerializeField]
	DralaVanUseItem useItem;

	[SerializeField]
	GameObject useItemInfoRoot;
	[SerializeField]
	UISprite useItemInfoIcon;
	[SerializeField]
	UILabel useItemInfoText;

	Action<DralaVanPanel> useItemSelectPanelDelegate;		//!< アイテムの対象のパネルをクリックした際に呼ばれるデリゲートメソッド
	Action useItemCancelDelegate;							//!< アイテムの使用をキャンセルした際に呼ばれるデリゲートメソッド

	bool canCancelUseItem;											// キャンセル可能かどうかのフラグ
	DralaVanUseItemButton useItemButton;
	int useItemId;													// アイテムＩＤ 未使用ならば0
	List<int> useItemIdLog = new List<int>();						// 消費したアイテムＩＤの記録

	/// <summary>
	/// Item id 0 means no item, so an item can never use 0 as its id.
	/// </summary>
	bool isUseItem
	{
		get
		{
			return this.useItemId != 0;
		}
	}

	/// <summary>
	/// True once an item is chosen and can no longer be cancelled, meaning its effect is in
	/// progress.
	/// </summary>
	bool isExecItem
	{
		get
		{
			return this.isUseItem && !this.canCancelUseItem;
		}
	}

	/// <summary>
	/// アイテムを選択した時に呼ばれるメソッド
	/// </summary>
	void OnClickItemSwitch(DralaVanUseItem useItem)
	{
		this.seDecideData.Play();
		// Cancelling happens before the flip, so it keys off the old checked state: clearing a
		// checked switch also cancels the item in use.
		if (useItem.isChecked)
		{
			this.CancelUseItem();
		}
		useItem.SetChecked(!useItem.isChecked);
	}

	/// <summary>
	/// アイテムボタンを押したときに呼び出されるメソッド
	/// </summary>
	/// <param name="itemButton"></param>
	public void OnClickItemButton(DralaVanUseItemButton itemButton)
	{
		// With no item active, any button starts its item. With an item active, the same button
		// cancels it and another button switches to its item, but only while canCancelUseItem is
		// set. Otherwise the press is ignored with no sound.
		if (this.useItemButton == null)
		{
			this.seDecideData.Play();
			UseItem(itemButton);
		}
		else
		{
			if (this.useItemButton == itemButton)
			{
				if (this.canCancelUseItem)
				{
					this.seCancelData.Play();
					CancelUseItem();
				}
			}
			else
			{
				if (this.canCancelUseItem)
				{
					this.seDecideData.Play();
					UseItem(itemButton);
				}
			}
		}
	}

	/// <summary>
	/// アイテムを使用する
	/// </summary>
	void UseItem(DralaVanUseItemButton itemButton)
	{
		// Pending panel presses are dropped before the item takes over input.
		CancelPressPanels();
		// StopUseItem names the coroutine from useItemId, so the previous item must be stopped
		// here, before useItemId is overwritten below. Otherwise the old coroutine keeps running.
		if (this.useItemId != 0)
		{
			this.StopUseItem();
		}
		this.useItemButton = itemButton;
		itemButton.SetUseActive(true);
		itemButton.UpdateView();
		// This must be set before the coroutine name is built just below.
		this.useItemId = (int)itemButton.masterData.mst_item_id;
		this.useItemBlackBoard.enabled = true;
		// The coroutine is started by name, "UseItemCoroutine" plus the item id, so a method with
		// that exact name must exist for every usable item id. Starting it by string is what lets
		// StopUseItem stop it with the same string.
		StartCoroutine("UseItemCoroutine" + this.useItemId, itemButton);
		this.useItemInfoRoot.SetActive(true);
		this.useItemInfoIcon.spriteName = itemButton.masterData.image_name + "_0008";
		this.useItemInfoText.text = itemButton.masterData.item_description;
	}

	/// <summary>
	/// アイテムを消費する
	/// </summary>
	void SubItem(int itemId)
	{
		this.useItemIdLog.Add(itemId);
	}

	/// <summary>
	/// Runs the cancel callback, resets the button and stops the coroutine. It leaves useItemId
	/// set, so callers either overwrite it (UseItem) or clear it through EndUseItem
	/// (CancelUseItem).
	/// </summary>
	void StopUseItem()
	{
		if (this.useItemCancelDelegate != null)
		{
			this.useItemCancelDelegate();
		}

		if (this.useItemButton != null)
		{
			this.useItemButton.SetUseActive(false);
			this.useItemButton.UpdateView();
			this.useItemButton = null;
		}

		// Must still see the id of the item being stopped; StopCoroutine by string only matches
		// coroutines started by the same string.
		StopCoroutine("UseItemCoroutine" + this.useItemId);
	}

	void CancelUseItem()
	{
		this.StopUseItem();
		this.EndUseItem();
	}

	/// <summary>
	/// Used when the item actually takes effect. It records the id, takes one off the button's
	/// count, and keeps the button marked in use while it is still waiting for recast.
	/// </summary>
	void ExecEndUseItem()
	{
		this.SubItem(this.useItemId);	// アイテム消費

		if (this.useItemButton != null)
		{
			this.useItemButton.SetItemNum(this.useItemButton.itemNum - 1);
			if (!this.useItemButton.IsRecastWait())
			{
				this.useItemButton.SetUseActive(false);
			}
			this.useItemButton.UpdateView();
			this.useItemButton = null;
		}

		this.EndUseItem();
	}

	/// <summary>
	/// Clears every piece of item state. useItemId goes back to 0, so isUseItem and isExecItem both
	/// read false afterwards. The cancel callback is dropped so a later StopUseItem cannot call it
	/// again.
	/// </summary>
	void EndUseItem()
	{
		this.useItemInfoRoot.SetActive(false);
		this.canCancelUseItem = false;
		this.useItemCancelDelegate = null;
		this.useItemBlackBoard.enabled = false;
		this.useItemId = 0;
	}
	#endregion
	#region お気に入り

	bool isAllFavorite;								//!< ユーザーが所持しているアニマル
	#endregion
	#endregion

	private int countOkawariPanelDelete;

	bool checkDeleteSpecialPanel;

	int panelChangeX; //!<入替えの座標
	int panelChangeY; //!<入替えの座標

	bool panelChange = false;//!<入替えフラグ

	GameCheckBase successCheck;
	GameCheckBase endCheck;

	Tutorial tutorial;
	bool isTimeStop;
	int movePossibleCount;

	/// <summary>
	/// タイムストップしている時だけ表示するフェード
	/// </summary>
	public GameObject timeStopFade;

	/// <summary>
	/// 対応するストーリートークが含まれているか
	/// </summary>
	bool storyTalkExist = false;

	int dragCount;

	public EatFoodCount eatFoodCount;
	public int[] deleteAnimalNums;
	public int[] deleteColorNums;

	/// <summary>
	/// 種類別のスペシャルパネルの出現数
	/// </summary>
	int[] appearSpecialPanelNums;

	public UISprite sprTurnMark;
	public TurnBar uiTurnBar;

	#region サウンド
	private ISoundHandle bgmData;
	private ISoundHandle bgmFeverData;
	private ISoundHandle bgmTimeStopData;

	private ISoundHandle jingleResultData;
	private ISoundHandle jingleGameOverData;

	private ISoundHandle seDecideData;
	private ISoundHandle seCancelData;
	private ISoundHandle seTimeupData;
	private ISoundHandle seStartFeverData;

	private ISoundHandle seReadyData;
	private ISoundHandle seStartData;

	private ISoundHandle sePaintData;
	private ISoundHandle sePanelDownData;
	private ISoundHandle sePanelDownDataLight;
	private ISoundHandle sePanelDownDataHeavy;
	private ISoundHandle seNewRecordData;
	private ISoundHandle sePanelDeleteAllData;

	// 落下物出現/爆破
	private ISoundHandle seBombAppearData;
	private ISoundHandle seBombData;

	// パネル選択
	private ISoundHandle sePanelSelectData;
	// パネル戻す
	private ISoundHandle sePanelReturnData;

	// 落下物関連
	private ISoundHandle seHurryUpData;

	// チップ獲得/チップ消費
	private ISoundHandle seScoreMotionData;

	// チップ回復にのみ使用できないチップ消費演出
	private ISoundHandle seCanNoDamageData;

	// 落下物巣穴がキラーン！と光ってパネル再配置可能になるSE
	private ISoundHandle seCanOpenData;

	// ブザー/メッセージ表示オブジェクト
	private ISoundHandle seBuzzerData;

	// スパークパネル生成イベント
	private ISoundHandle seSparkCreateData;

	// スパークパネル生成の選択決定
	private ISoundHandle seSparkCreateConfirmData;

	// スパークパネル発光中/発光時
	private ISoundHandle[] seSparkDataList;
	// スパークパネル変化準備中
	private ISoundHandle[] seSparkToWaitDataList;

	// 堅いパネルを選択したとき
	private ISoundHandle seHardPanelSelectData;

	// ケージパネル壊れる
	private ISoundHandle seCagePanelData;

	// ダークマターパネルが周辺パネルを取り込む時
	private ISoundHandle seDarkMatterData;

	// 動かないパネル選択
	private ISoundHandle seWaterPanelData;

	// アイテム使用
	private ISoundHandle seUseItemData;

	// 全消し
	private ISoundHandle sePanelEasyDeleteAllData;

	// ゲーム中メダル獲得
	private ISoundHandle seMedalGetData;

	// ゲーム中メダル完成
	private ISoundHandle seMedalCompleteData;

	// 全部食べる
	private ISoundHandle seEatEndData;
	
	/// <summary>フィーバー予定ゲージ増加SE（段階ごと）</summary>
	private ISoundHandle[] seFeverGaugeUpPreviewList;
	
	/// <summary>フィーバー決定ゲージ増加SE（段階ごと）</summary>
	private ISoundHandle[] seFeverGaugeUpDecideList;
	
	/// <summary>フィーバーゲージ点滅SE（段階ごと）</summary>
	private ISoundHandle[] seFeverGaugeFlashList;
	
	// 経験値⇒チップ変換音
	private ISoundHandle m_SeFeverGetChip;

	private ISoundHandle[] sePanelDeleteData = new ISoundHandle[14];
	private ISoundHandle[] seHardPanelDeleteData = new ISoundHandle[14];

	// パネル消去SE再生するかどうかの情報（同時にAudioリソースリークを避けるために）
	List<PlayPanelDeleteSERequestData> playPanelDeleteSERequestList;
	#endregion

	#region ハードリミット
	float dangerAnimeTime;
	[SerializeField] Animation hurryUpAnim;
	[SerializeField] Animation dangerFrameAnim;
	[SerializeField] GameObject dangerFrameObject;
	bool isHurryUp;
	#endregion

	float screenRatio;

	#region ゲームスタート
	public bool isFirstFever = false;

	#region マスターベース
	/// <summary>
	/// 盤面にセット可能なパネル一覧
	/// </summary>
	List<Global.AnimalId> useAnimalList;
	
	/// <summary>
	/// 盤面にセット可能なパネル一覧
	/// </summary>
	Global.ColorId[] enableNormalColors;
	
	/// <summary>
	/// ステージに存在する色パネルの動物
	/// </summary>
	List<Global.AnimalType> containedAnimals;
	#endregion
	#endregion


	#region チェックパネル
	/// <summary>
	/// チェックパネルの動物となる
	/// </summary>
	int checkMateType;
	#endregion



	/// <summary>
	/// おかわりパネルで戻せる回数
	/// </summary>
	int canBackLineLimit;
	#region パネルランダムセットデータ
	/// <summary>
	/// 特殊パネルを出現させる用の設定
	/// </summary>
	public DralaVanRandomPanelSetting<string> rndopPanelCreate = new DralaVanRandomPanelSetting<string>();
	
	/// <summary>
	/// 特殊パネルを出現させるためのワークデータ
	/// </summary>
	public DralaVanRandomPanelSetting<string> rndopComboCreate = new DralaVanRandomPanelSetting<string>();
	
	/// <summary>
	/// コンボ系特殊パネルの出現タイプID対応辞書
	/// </summary>
	DralaVanPaz.IAppearPanelIds appearPanels;
	#endregion
	#region パネルセット節約化用パラメータ
	/// <summary>
	/// セット用パネル置き場のスタック：パネルオブジェクトを使いまわすことで破棄/生成を省略する
	/// </summary>
	Stack<DralaVanPanel> panelBuffer;
	
	/// <summary>
	/// 「出現しないはずのパネル」：回収済み判定対象外
	/// </summary>
	Dictionary<int, int> ignoreTargetNums;
	
	/// <summary>
	/// 生成失敗時にレイアウト崩れをさせない対策用
	/// </summary>
	StagePanelsOvers overPanels;

	int insertAppearIndex;
	int restorePanelCount;
	#endregion
	#region パネル出現演出
	/// <summary>
	/// 揺れるターゲット
	/// </summary>
	[SerializeField]
	Transform[] panelDownShakeTarget;

	/// <summary>
	/// 外部から参照しやすくするため遅延生成する
	/// </summary>
	Vector3[] m_PanelDownShakeStartPos = null;

	/// <summary>
	/// 移動先直下で行われる振動揺れサイズ
	/// </summary>
	[SerializeField]
	Vector3[] panelDownShakeSize;
	
	/// <summary>
	/// 移動先直下で行われる振動揺れ回数：再生が終わるまではアニメーション終了ではないので余裕持って
	/// </summary>
	[SerializeField]
	int[] panelDownShakeNum;
	
	/// <summary>
	/// 移動先直下で行われる振動揺れサイズ
	/// </summary>
	[SerializeField]
	float[] panelDownShakeTime;
	#endregion


	float panelRootMoveTime;

	#region パネル移動や消去など
	public Global.RestrictType restricType;

	public bool isGameStart;

	float playGameTime;

	[SerializeField]
	GameOverResult gameOverResult;

	[SerializeField]
	StageClearResult stageClearResult;

	int restoreLimit;	// パネルを戻すことのできる限界
	#region ドラッグパネル
	bool isRunningDeletePanel;
	#endregion
	

	float pressTime;

	DralaVanPanel pressPanel;

	#region 削除するパネル群
	DralaVanPanel lastPanel;
	
	DralaVanPanel firstPanel;
	
	DralaVanPanel overPanel;

	int insertReplaceIndex;
	#endregion
	#endregion
	#region パネル消去処理
	List<SoundManager.ISoundHandle> soundList;
	/// <summary>スコア加算ポップ</summary>
	Stack<Animation> getScoreBuffer;
	/// <summary>コンボポップ</summary>
	Stack<DralaVanNumCount> numCountBuffer;
	
	/// <summary>スコア加算ポップ</summary>
	Stack<EpitafScoreNum> epitafScoreBuffer;
	
	private Func<IEnumerator> stopLastBonusAfterFunc;
	#endregion

	#region コンボ発光勝利数
	int[] sparkAnimalCounts = new int[6];

	Dictionary<Global.AnimalId, List<DataSparkInfo>> sparkRangeData;	// スパークパネルの生成後のレンジに入るデータ
	#endregion
}
