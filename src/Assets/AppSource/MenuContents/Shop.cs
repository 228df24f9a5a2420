/*
 * Runs the shop menu: Init builds five tab views from prefabs under one anchor. A coroutine then
 * loads the icon atlas and item master data and requests four shop lists in turn, and each reply
 * sets up its own tab. Purchases follow two paths: cubes go through Billing, while chips, items
 * and levels go through server requests that report the new balances to Status. One confirmation
 * popup is shared by chip, cube and chip-shortage prompts through a single pair of stored yes/no
 * callbacks. Init must run before Open or any tab change, because tab switching uses the instances
 * it creates.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Shop : MenuContents
{
	/// <summary>
	/// Num matches no branch in SetTab or OnClickHelp.
	/// </summary>
	public enum Tab
	{
		Cube,
		Chip,
		Item,
		Level,
		Egg,
		Num
	}

    // プレハブ
    [SerializeField]
    private ShopCubeTab cubeTabPrefab;
    [SerializeField]
    private ShopChipTab chipShopPrefab;
    [SerializeField]
    private ShopItemTab itemShopPrefab;
    [SerializeField]
    private ShopLevelTab levelShopPrefab;
    [SerializeField]
    private EggShop eggShopPrefab;

    // プレハブ実体
    private ShopCubeTab cubeTabInstance;
    private ShopChipTab chipTabInstance;
    private ShopItemTab itemTabInstance;
    private ShopLevelTab levelTabInstance;
    private EggShop eggTabInstance;

    // タブの見た目
    [SerializeField]
    private UISprite cubeTabSprite;
    [SerializeField]
    private UISprite chipTabSprite;
    [SerializeField]
    private UISprite itemTabSprite;
    [SerializeField]
    private UISprite levelTabSprite;
    [SerializeField]
    private UISprite eggTabSprite;

    // 開閉用
    [SerializeField]
    private BoxCollider touchGardCollider;

    [SerializeField]
    private GameObject window;
    [SerializeField]
    private Animation windowAnimation;
    [SerializeField]
    private Transform anchor;

    [SerializeField]
    private Animation bottomAnimalsAnime;

    // 残りのキューブ数の表示とかに使うアトラス
    private UIAtlas iconAtlas;
    private AssetBundle iconAtlasBundle;

    // キューブショップのデータ
    private Data_cubeShop[] cubeDataList;

    // アイテムショップのデータ
    private List<mst_item> mstItemList;

    // 現在時刻
    private System.DateTime nowTime;

    // 確認ウィンドウ
    [SerializeField]
    private Animation checkWindowAnime;
    [SerializeField]
    private GameObject checkWindow;
    [SerializeField]
    private GameObject checkWindowBlackBoad;
    [SerializeField]
    private GameObject buyChipCheckItems;
    [SerializeField]
    private string buyChipCheckNumText;
    [SerializeField]
    private UILabel buyChipCheckNumLabel;
    [SerializeField]
    private GameObject cubeCheckItems;
    [SerializeField]
    private GameObject chipCheckItems;

    // ItemShopの購入処理用図
    [SerializeField]
    private ShopBuyItemWindow buyItemWindow;

    // レベルアップ結果表示用
    [SerializeField]
    private LevelUpResult levelUpResult;

    [SerializeField]
    private GameObject helpDispObj;
    [SerializeField]
    private UITexture helpDispTexture;
    [SerializeField]
    private Texture cubeHelpTexture;
    [SerializeField]
    private Texture itemHelpTexture;
    [SerializeField]
    private Texture levelHelpTexture;

    [SerializeField]
    private GameObject Law1Button;

    [SerializeField]
    private GameObject Law2Button;

    [SerializeField]
    private LevelTutorial m_LevelTutorial;

    /// <summary>
    /// Handles requested by LoadSoundCoroutine; they are released and cleared by
    /// UnloadResourceFiles when the shop is exited.
    /// </summary>
    private List<SoundManager.ISoundHandle> soundList = new List<SoundManager.ISoundHandle>();
    /// <summary>
    /// Set by LevelTutorial.CheckRun when the level list arrives, overwritten by the result that
    /// tutorial's Run reports, and cleared after the level-up result is dismissed during the
    /// tutorial.
    /// </summary>
    private bool m_RunLevelTutorial;

    /// <summary>
    /// Becomes true only after the atlas, the master data and all four shop list replies have been
    /// handled.
    /// </summary>
    public bool isInit { get; private set; }

    public static readonly string CHARA_SPRITE_NAME_FORMAT = "char10{0}_0101";
    /// <summary>
    /// Indexed by animal ID minus one, clamped to 0..4, so the five entries cover IDs 1 to 5.
    /// </summary>
    private static readonly string[] FOOD_SPRITE_NAMES = new string[] {
        "spanel901",
        "spanel906",
        "spanel902",
        "spanel905",
        "spanel904"
    };

    /// <summary>
    /// Null until the first SetTab call; after that it holds the highlighted tab sprite so the next
    /// switch can hide it.
    /// </summary>
    private UISprite nowTabSprite;
    /// <summary>
    /// Static, so it is shared by every Shop; Init and Open both select this tab.
    /// </summary>
    public static Tab firstTab = Tab.Cube;

    private System.Action exitShopCallBack;
    /// <summary>
    /// Has no backing field: reading it inspects which tab instance is active, and writing it calls
    /// SetTab.
    /// </summary>
    private Tab tab {
        get {
            return GetTab();
        }
        set {
            SetTab(value);
        }
    }

    /// <summary>
    /// One shared slot for the confirmation popup; each OpenCheckWindow call overwrites both, so
    /// only the most recently opened prompt's buttons take effect.
    /// </summary>
    private System.Action clickYesCallBack;
    private System.Action clickNoCallBack;

    [SerializeField]
    private Transform backBoard;

    /// <summary>
    /// ButtonLaw1 and ButtonLaw2 each close the other page first, so at most one of these flags is
    /// true.
    /// </summary>
    private bool isLaw1Open = false;
    private bool isLaw2Open = false;

    #region NGUI Impl
    /// <summary>
    /// Returns early when the requested tab already shows, which keeps scroll positions from being
    /// reset on repeated taps. Otherwise it hides every tab and resets the four scrollable ones,
    /// then shows one.
    /// </summary>
    private void SetTab(Tab tab)
    {
        if (tab == this.GetTab())
        {
            return;
        }

        this.cubeTabInstance.gameObject.SetActive(false);
        this.cubeTabInstance.ResetScrollBar();
        this.chipTabInstance.gameObject.SetActive(false);
        this.chipTabInstance.ResetScrollBar();
        this.itemTabInstance.gameObject.SetActive(false);
        this.itemTabInstance.ResetScrollBar();
        this.levelTabInstance.gameObject.SetActive(false);
        this.levelTabInstance.ResetScrollBar();
        this.eggTabInstance.gameObject.SetActive(false);

        // The Law buttons appear only on the Cube tab; every other tab leaves them hidden.
        this.Law1Button.SetActive(false);
        this.Law2Button.SetActive(false);
        
        // Null on the first call, since no tab has been highlighted yet.
        if (this.nowTabSprite != null)
        {
            this.nowTabSprite.enabled = false;
        }

        if (tab == Tab.Cube)
        {
            this.cubeTabInstance.gameObject.SetActive(true);
            this.nowTabSprite = this.cubeTabSprite;

            this.Law1Button.SetActive(true);
            this.Law2Button.SetActive(true);
        }
        else if (tab == Tab.Chip)
        {
            this.chipTabInstance.gameObject.SetActive(true);
            this.nowTabSprite = this.chipTabSprite;
        }
        else if (tab == Tab.Item)
        {
            this.itemTabInstance.gameObject.SetActive(true);
            this.nowTabSprite = this.itemTabSprite;
        }
        else if (tab == Tab.Level)
        {
            this.levelTabInstance.gameObject.SetActive(true);
            this.nowTabSprite = this.levelTabSprite;
        }
        else if (tab == Tab.Egg)
        {
            this.eggTabInstance.gameObject.SetActive(true);
            this.nowTabSprite = this.eggTabSprite;
        }

        // Each of the five real tabs assigns nowTabSprite above, so after any of them this
        // highlights the new tab.
        this.nowTabSprite.enabled = true;
    }

    /// <summary>
    /// Checks the instances in enum order and falls through to Egg when none is active. Uses
    /// activeInHierarchy, so while the anchor is hidden (a Law page is open) every instance reads
    /// inactive and Egg is returned.
    /// </summary>
    private Tab GetTab()
    {
        if (this.cubeTabInstance.gameObject.activeInHierarchy) {
			return Tab.Cube;
		}
        if (this.chipTabInstance.gameObject.activeInHierarchy) {
			return Tab.Chip;
		}
        if (this.itemTabInstance.gameObject.activeInHierarchy) {
			return Tab.Item;
		}
		if (this.levelTabInstance.gameObject.activeInHierarchy) {
			return Tab.Level;
		}
        return Tab.Egg;
    }
	#endregion

	#region MonoBehaviour
	/// <summary>
	/// Releases the icon atlas bundle that InitCoroutine loaded; clearing the field keeps a second
	/// call from unloading it again.
	/// </summary>
	private void OnDestroy() {
		if (null != this.iconAtlasBundle) {
			AssetBundleManager.Unload(this.iconAtlasBundle, true);
			this.iconAtlasBundle = null;
		}
	}
	#endregion

	#region Impl
	/// <summary>
	/// Returns the started coroutine so the caller can yield until all shop data has arrived and
	/// the tabs are filled.
	/// </summary>
	public YieldInstruction Init(System.Action exitShopCallBack) {
		this.nowTime = System.DateTime.Now;

		this.exitShopCallBack = exitShopCallBack;
		this.cubeTabInstance = this.InstantiatePrefab(this.cubeTabPrefab, this.anchor);
		this.chipTabInstance = this.InstantiatePrefab(this.chipShopPrefab, this.anchor);
		this.itemTabInstance = this.InstantiatePrefab(this.itemShopPrefab, this.anchor);
		this.levelTabInstance = this.InstantiatePrefab(this.levelShopPrefab, this.anchor);
        this.eggTabInstance = this.InstantiatePrefab(this.eggShopPrefab, this.anchor);
        // The egg tab gets a reference back to this Shop.
        this.eggTabInstance.setShopInstance(this);

		// All tabs start hidden, so the tab assignment below can show exactly one.
		this.cubeTabInstance.gameObject.SetActive(false);
		this.chipTabInstance.gameObject.SetActive(false);
		this.itemTabInstance.gameObject.SetActive(false);
		this.levelTabInstance.gameObject.SetActive(false);
        this.eggTabInstance.gameObject.SetActive(false);

        this.buyItemWindow.Init(this.OnClickBuyItemYes, this.OnClickBuyItemNo);

        this.levelUpResult.Init(this.OnClickLevelUpResultOK);
        

        // Selects the first tab before its data exists; the tab's contents are filled in later by
        // the list reply callbacks.
        this.tab = Shop.firstTab;
		return this.StartCoroutine(this.InitCoroutine());
	}

    /// <summary>
    /// Kept separate from Init; it loads the level-up jingle that OnBuyLevelSuccess plays.
    /// </summary>
    public UnityEngine.YieldInstruction LoadData()
    {
        return this.StartCoroutine(this.LoadDataCoroutine());
    }

    /// <summary>
    /// Unity's Transform.parent setter keeps the world transform. Scale and position are reset
    /// afterwards so the view sits at the anchor's origin at the anchor's scale. For example, under
    /// a parent scaled 0.5 the child would otherwise end up with local scale 2.
    /// </summary>
    private T InstantiatePrefab<T>(T prefab, Transform parent)
		where T : UnityEngine.Component
	{
		T result = (T)GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity);
		result.transform.parent = parent;
		result.transform.localScale = Vector3.one;
		result.transform.localPosition = Vector3.zero;
		return result;
	}
	#endregion

	#region Coroutine
	/// <summary>
	/// Runs its steps strictly one after another. The atlas and item master must be loaded before
	/// the item list reply, because OnItemShopListSuccess passes both to the item tab.
	/// </summary>
	private IEnumerator InitCoroutine() {

		// アイコン用アトラスロード
		yield return AppConfig.LoadIconAtlas(delegate (AssetBundle b, UIAtlas a) {
			this.iconAtlasBundle = b;
			this.iconAtlas = a;
		});

		// マスターデータロード
		yield return AppConfig.LoadMasterItem(delegate (List<mst_item> list) {
			this.mstItemList = list;
		});

		// サーバーリクエスト
		yield return this.StartCoroutine(this.RequestShopDataCoroutine("shop/cubeShopList", delegate (object o) {
			this.OnCubeShopListSuccess(o);
		}));
		yield return this.StartCoroutine(this.RequestShopDataCoroutine("shop/chipShopList", this.OnChipShopListSuccess));

		yield return this.StartCoroutine(this.RequestShopDataCoroutine("shop/itemShopList", delegate (object o) {
			this.OnItemShopListSuccess(o);
		}));

		yield return this.StartCoroutine(this.RequestShopDataCoroutine("shop/levelShopList", delegate (object o) {
			this.OnLevelShopListSuccess(o);
		}));

		this.isInit = true;
	}

	/// <summary>
	/// Sends only the user ID, then polls once per frame until the success callback clears
	/// waitFlag.
	/// </summary>
	private IEnumerator RequestShopDataCoroutine(string url, System.Action<object> onSuccess) {

		var waitFlag = true;

		// 送信用データ作成
		var shopDataReq = new Dictionary<string, object>();
		shopDataReq["usr_user_id"] = Status.instance.userId;
		ServerAccess.Request(url, shopDataReq, delegate (object obj) {
			onSuccess(obj);
			waitFlag = false;
		}, null);

		while(waitFlag) {
			yield return null;
		}
	}

	private IEnumerator LoadDataCoroutine()
	{
        yield return this.StartCoroutine(this.LoadSoundCoroutine());
	}

    /// <summary>
    /// Queues each jingle load, keeps its handle for later unloading, then yields while
    /// SoundManager applies the queued requests.
    /// </summary>
    private IEnumerator LoadSoundCoroutine()
	{
		SoundManager.eJingleResource[] jingleList = new SoundManager.eJingleResource[]
		{
			SoundManager.eJingleResource.LevelUp
		};
		System.Array.ForEach(jingleList, delegate(SoundManager.eJingleResource jng)
		{
			soundList.Add(SoundManager.RequestLoadJINGLE(jng));
		});
        yield return SoundManager.ApplyRequest();
	}

    /// <summary>
    /// Called only from the exit path of OnClickBack; clearing the list keeps a later call from
    /// unloading the same handles twice.
    /// </summary>
    private void UnloadResourceFiles()
	{
		foreach (SoundManager.ISoundHandle sound in soundList) {
			sound.RequestUnload();
		}
		soundList.Clear();
	}

    /// <summary>
    /// Wraps every raw entry of "cube_shop_list" as Data_cubeShop, keeps the array for billing, and
    /// hands it to the cube tab with the buy handler.
    /// </summary>
    private void OnCubeShopListSuccess(object obj)
    {
        var res = new Data_base(obj);

        var dataList = res.getData("cube_shop_list") as List<object>;
        this.cubeDataList = dataList.Select(o => new Data_cubeShop(o)).ToArray();
        this.cubeTabInstance.Init(this.nowTime, this.cubeDataList, this.OnClickBuyCube);
    }

    private void OnClickBuyCube(Data_cubeShop cubeData)
    {
		SoundManager.PlaySE(SoundManager.eSeResource.Decide);
        
        // 課金リクエストへ
        this.StartCoroutine(this.RequestBuyCubeCoroutine(cubeData));
    }

    /// <summary>
    /// The touch guard collider stays enabled from the start of the purchase until Billing reports
    /// back. Every cube product code is passed along with the selected code and price. The first
    /// callback overwrites the cube balance with the server total; the add count is not used.
    /// Either of the other two callbacks ends the wait.
    /// </summary>
    private IEnumerator RequestBuyCubeCoroutine(Data_cubeShop cubeData)
    {

        this.touchGardCollider.enabled = true;

        var waitFlag = true;

        // 課金Idを作成しとく
        var productIds = new string[this.cubeDataList.Length];
        for(int i = 0; i < this.cubeDataList.Length; ++i)
        {
            productIds[i] = this.cubeDataList[i].product_code;
        }

        // 購入処理を行います。
        Billing.BuyItem(productIds, cubeData.product_code, cubeData.product_price,

        delegate(uint usr_cube, uint add_cube)
        {
            Status.instance.cube = (int)usr_cube;
            Status.instance.ApplyParameter();
        },
        delegate()
        {
            waitFlag = false;
        },
        delegate()
        {
            waitFlag = false;
        });

        while(waitFlag)
        {
            yield return null;
        }
        this.touchGardCollider.enabled = false;
    }

    /// <summary>
    /// Overwrites the local cube balance with the "user_cube" value from a server reply and
    /// refreshes the displayed parameters.
    /// </summary>
    private void OnTestBuyCubeSuccess(object obj)
    {
        var res = new Data_base(obj);
        var userCube = Data.GetInt(res, "user_cube");

        Status.instance.cube = userCube;
        Status.instance.ApplyParameter();
    }

    private void OnChipShopListSuccess(object obj)
    {
        var res = new Data_base(obj);

        var dataList = (res.getData("chip_shop_list") as List<object>).Select(o => new Data_chipShop(o)).ToArray();
        this.chipTabInstance.Init(this.nowTime, dataList, this.OnClickBuyChip);
    }

    /// <summary>
    /// Shows the chip confirmation with the chip count. When either bonus date is missing, the
    /// bonus is taken off: add_chip 120 with bonus_chip 20 shows "100枚". On Yes the popup closes
    /// first and then the cube balance is checked locally. Enough cubes sends one buyChip request;
    /// too few opens the cube-shortage prompt. The black board stays up until one of these paths
    /// hides it.
    /// </summary>
    private void OnClickBuyChip(Data_chipShop chipData)
    {
		SoundManager.PlaySE(SoundManager.eSeResource.Decide);
		this.buyChipCheckItems.SetActive(true);
        this.checkWindowBlackBoad.SetActive(true);
        int addChip = chipData.add_chip;

        if (chipData.bonus_start_date == null || chipData.bonus_end_date == null)
        {
            addChip -= chipData.bonus_chip;
        }
        this.buyChipCheckNumLabel.text = addChip.ToString() + "枚";
        this.StartCoroutine(this.OpenCheckWindow(null,
        // Yesが押された際
        delegate()
        {
			SoundManager.PlaySE(SoundManager.eSeResource.Decide);
			this.StartCoroutine(this.CloseCheckWindow(delegate()
            {
                this.buyChipCheckItems.SetActive(false);
                // キューブを持ってたら
                if(Status.instance.cube >= chipData.price)
                {
                    var dic = new Dictionary<string, object>();
                    dic.Add("usr_user_id", Status.instance.userId);
                    dic.Add("mst_chip_shop_id", chipData.mst_chip_shop_id);
                    dic.Add("buy_count", 1);
                    this.StartCoroutine(this.RequestBuyCoroutine("shop/buyChip", dic, this.OnBuyChipSuccess));
                    this.checkWindowBlackBoad.SetActive(false);
                }
                else
                {
                    ShowCheckCube(delegate(){
                        this.checkWindowBlackBoad.SetActive(false);
                    }, delegate(){
                        this.checkWindowBlackBoad.SetActive(false);
                    });
                }
            }));
        }, delegate()
        {
			SoundManager.PlaySE(SoundManager.eSeResource.Back);
			this.StartCoroutine(this.CloseCheckWindow(delegate(){
                this.buyChipCheckItems.SetActive(false);
                this.checkWindowBlackBoad.SetActive(false);
            }));
        }));
    }

    /// <summary>
    /// Reuses the shared popup with the cube-shortage contents. On Yes the caller's callback runs
    /// and the shop switches to the Cube tab; on No only the caller's callback runs. Both callbacks
    /// are optional.
    /// </summary>
    private void ShowCheckCube(System.Action yesCallBack, System.Action noCallBack){

        this.cubeCheckItems.SetActive(true);
        this.StartCoroutine(this.OpenCheckWindow(null,
        // Yesが押された際
        delegate()
        {
			SoundManager.PlaySE(SoundManager.eSeResource.Decide);
			this.StartCoroutine(this.CloseCheckWindow(delegate()
            {
                if(yesCallBack != null){
                    yesCallBack();
                }
                this.tab = Tab.Cube;
                this.cubeCheckItems.SetActive(false);
            }));
        }, delegate()
        {
			SoundManager.PlaySE(SoundManager.eSeResource.Cancel);
			this.StartCoroutine(this.CloseCheckWindow(delegate(){
                if(noCallBack != null){
                    noCallBack();
                }
                this.cubeCheckItems.SetActive(false);
            }));
        }));
    }

    /// <summary>
    /// The buyChip reply carries both new balances, and both replace the local values.
    /// </summary>
    private void OnBuyChipSuccess(object obj)
    {
        var res = new Data_base(obj);
        var userCube = Data.GetInt(res, "user_cube");
        var userChip = Data.GetInt(res, "user_chip");
        Status.instance.cube = userCube;
        Status.instance.chip = userChip;
        Status.instance.ApplyParameter();
    }

    /// <summary>
    /// Builds Data_itemShop entries from "item_shop_list" and passes them to the item tab along
    /// with the master item list and icon atlas, which InitCoroutine loads before this reply.
    /// </summary>
    private void OnItemShopListSuccess(object obj)
    {
        var res = new Data_base(obj);
        var dataList = (res.getData("item_shop_list") as List<object>).Select(o => new Data_itemShop(o)).ToArray();
        this.itemTabInstance.Init(this.nowTime, this.mstItemList, this.iconAtlas, dataList, this.OnClickBuyItem);
    }

    private void OnClickBuyItem(ShopItemTabItem itemTabItem)
    {
		SoundManager.PlaySE(SoundManager.eSeResource.Decide);
        this.checkWindowBlackBoad.SetActive(true);
        this.buyItemWindow.Open(this.iconAtlas, itemTabItem);
    }

    /// <summary>
    /// Replaces the player's whole item list with the server's list before refreshing the tab, so
    /// owned counts come from the reply rather than being added locally.
    /// </summary>
    private void OnBuyItemSuccess(object obj)
    {
        var res = new Data_base(obj);
        var userCube = Data.GetInt(res, "user_cube");

        Status.instance.itemList = (res.getData("item_list") as List<object>).Select(o => new Data_user_item(o)).ToList();
        this.itemTabInstance.UpdateItems();

        Status.instance.cube = userCube;
        Status.instance.ApplyParameter();
    }

    /// <summary>
    /// A quantity of zero just closes the window. Otherwise the cost is price times quantity; price
    /// 30 and quantity 3 costs 90, which is compared with the cube balance. If it is affordable the
    /// window closes and a buyItem request is sent. If not, the window closes and the cube-shortage
    /// prompt opens after it.
    /// </summary>
    private void OnClickBuyItemYes(ShopItemTabItem itemTabItem, int buyNum)
    {
        if(buyNum == 0){
            this.buyItemWindow.Close(delegate(){
                this.checkWindowBlackBoad.SetActive(false);
            });
            return;
        }

        int useCube = itemTabItem.itemData.price * buyNum;
        if(useCube <= Status.instance.cube)
        {
            this.buyItemWindow.Close(delegate(){
                this.checkWindowBlackBoad.SetActive(false);
            });
            var dic = new Dictionary<string, object>();
            dic.Add("usr_user_id", Status.instance.userId);
            dic.Add("mst_item_shop_id", itemTabItem.itemData.mst_item_shop_id);
            dic.Add("buy_count", buyNum);
            this.StartCoroutine(this.RequestBuyCoroutine("shop/buyItem", dic, this.OnBuyItemSuccess));
        }else{
            this.buyItemWindow.Close(delegate(){
                this.ShowCheckCube(delegate(){
                    this.checkWindowBlackBoad.SetActive(false);
                    this.buyItemWindow.Close(delegate(){


                    });
                }, delegate(){
                    this.checkWindowBlackBoad.SetActive(false);
                });
            });
        }
    }

    private void OnClickBuyItemNo()
    {
        this.buyItemWindow.Close(delegate(){
            this.checkWindowBlackBoad.SetActive(false);
        });
    }

    /// <summary>
    /// Asks the level tutorial whether it should run for this list before the level tab is filled.
    /// </summary>
    private void OnLevelShopListSuccess(object obj)
    {
        var res = new Data_base(obj);
        var levelDataList = (res.getData("level_shop_list") as List<object>).Select(o => new Data_levelShop(o)).ToArray();

        m_RunLevelTutorial = m_LevelTutorial.CheckRun(levelDataList);
        levelTabInstance.Init(levelDataList, OnClickLevelUp);
    }

    /// <summary>
    /// Checks the chip balance against the price locally. If the server still rejects the request,
    /// the failure callback shows the same chip-shortage prompt as the local check.
    /// </summary>
    private void OnClickLevelUp(ShopLevelTabItem levelTabItem)
    {
		SoundManager.PlaySE(SoundManager.eSeResource.Decide);
        // チップがあれば
        if(Status.instance.chip >= levelTabItem.levelData.price)
        {
            // 送信データ作成
            var dic = new Dictionary<string, object>();
            dic.Add("usr_user_id", Status.instance.userId);
            dic.Add("usr_animal_id", levelTabItem.levelData.usr_animal_id);
            dic.Add("user_animal_lv", levelTabItem.levelData.after_user_animal_lv);
            this.StartCoroutine(this.RequestBuyCoroutine("shop/buyLevel", dic, delegate(object o){
                        this.OnBuyLevelSuccess(o, levelTabItem);
                        
                    }, delegate(string s){
                        this.checkWindowBlackBoad.SetActive(true);
                        this.ShowCheckChip(delegate(){
                            this.checkWindowBlackBoad.SetActive(false);
                        });
                    }));
        }
        else
        {
            this.checkWindowBlackBoad.SetActive(true);
            this.ShowCheckChip(delegate(){
                this.checkWindowBlackBoad.SetActive(false);
            });
        }
    }

    /// <summary>
    /// Passes no No callback, so the shared No slot is null and OnClickBuyCheckNo does nothing
    /// while this prompt is open.
    /// </summary>
    private void ShowCheckChip(System.Action yesCallBack){
        this.chipCheckItems.SetActive(true);
        this.StartCoroutine(this.OpenCheckWindow(null,
        // Yesが押された際
        delegate()
        {
			SoundManager.PlaySE(SoundManager.eSeResource.Decide);
			this.StartCoroutine(this.CloseCheckWindow(delegate()
            {
                if(yesCallBack != null){
                    yesCallBack();
                }
                this.chipCheckItems.SetActive(false);
            }));
        }, null));
    }

    /// <summary>
    /// During the tutorial it may let the tutorial advance and re-enable dragging on the level tab.
    /// It then plays the jingle loaded by LoadData, shows the result, rebuilds the level list from
    /// the reply, and stores the new chip balance.
    /// </summary>
    private void OnBuyLevelSuccess(object obj, ShopLevelTabItem levelTabItem)
    {
        // チュートリアル中
        if (m_RunLevelTutorial)
        {
            bool stopLevelTutorial = CheckStopLevelTutorial(levelTabItem.levelData);
            if (stopLevelTutorial)
            {
                m_LevelTutorial.WillLevelUp();
                levelTabInstance.StartDrag();
            }
        }

        SoundManager.PlayJINGLE(SoundManager.eJingleResource.LevelUp);
        this.levelUpResult.Open(levelTabItem);

        var res = new Data_base(obj);
        var dataList = (res.getData("level_shop_list") as List<object>).Select(o => new Data_levelShop(o)).ToArray();
        this.levelTabInstance.UpdateItems(dataList);

        var userChip = Data.GetInt(res, "user_chip");
        Status.instance.chip = userChip;
        Status.instance.ApplyParameter();
    }

    /// <summary>
    /// During the tutorial the flag is cleared only after the result window finishes closing and
    /// the tutorial has been told the level-up is finished.
    /// </summary>
    private void OnClickLevelUpResultOK()
    {
		SoundManager.PlaySE(SoundManager.eSeResource.Decide);
        
        // チュートリアル中
        if (m_RunLevelTutorial)
        {
            this.levelUpResult.Close(() =>
            {
                m_LevelTutorial.FinishLevelUp();
                m_RunLevelTutorial = false;
            });
        }
        else
        {
            this.levelUpResult.Close();
        }
    }

    /// <summary>
    /// Both callbacks are optional. Whichever response arrives ends the per-frame wait, so the
    /// coroutine finishes on success and on failure.
    /// </summary>
    private IEnumerator RequestBuyCoroutine(string url, Dictionary<string, object> param, System.Action<object> successCallBack, System.Action<string> failedCallBack = null)
    {
        var waitFlag = true;

        ServerAccess.Request(url, param, delegate (object obj) {
            if(successCallBack != null){
                successCallBack(obj);
            }
            waitFlag = false;
        }, delegate(string s){
            if(failedCallBack != null)
            {   
                failedCallBack(s);
            }
            waitFlag = false;
        });

        while(waitFlag) {
            yield return null;
        }
    }

    /// <summary>
    /// When a Law page is open, Back closes it and shows the shop again instead of leaving.
    /// Otherwise the loaded sounds are released and the exit callback runs.
    /// </summary>
    private void OnClickBack()
    {
        SoundManager.PlaySE(SoundManager.eSeResource.Back);
		if(this.isLaw1Open || this.isLaw2Open){
            WebView.Close();
            this.isLaw1Open = false;
            this.isLaw2Open = false;
            this.anchor.gameObject.SetActive(true);
        }else{
            this.UnloadResourceFiles();
            if(this.exitShopCallBack != null){
                this.exitShopCallBack();
            }
        }
    }

    public void OnClickCubeTab()
    {
        this.SwitchingTab(Tab.Cube);
    }
    public void OnClickChipTab()
    {
        this.SwitchingTab(Tab.Chip);
    }
    public void OnClickItemTab()
    {
        this.SwitchingTab(Tab.Item);
    }
    /// <summary>
    /// Switching to Level also tries to start the level tutorial, which only runs when that tab is
    /// showing and the flag is set.
    /// </summary>
    private void OnClickLevelTab()
    {
        this.SwitchingTab(Tab.Level);
        this.RunLevelTutorial();
    }
    private void OnClickEggTab()
    {
        this.SwitchingTab(Tab.Egg);
    }

    /// <summary>
    /// The select sound plays only for a real change, since SetTab ignores a tab that is already
    /// showing.
    /// </summary>
    private void SwitchingTab(Tab t)
    {
        if (this.tab != t)
        {
            SoundManager.PlaySE(SoundManager.eSeResource.Select);
        }
        this.tab = t;
    }

    /// <summary>
    /// Runs whichever callbacks the most recent OpenCheckWindow stored.
    /// </summary>
    private void OnClickBuyCheckYes()
    {
        if(this.clickYesCallBack != null){
            this.clickYesCallBack();
        }
    }
    private void OnClickBuyCheckNo()
    {
        if(this.clickNoCallBack != null){
            this.clickNoCallBack();
        }
    }
    #endregion

    #region Utility
    /// <summary>
    /// Formats as zero-padded month/day hour:minute with no year; in .NET the "/" is the current
    /// culture's date separator.
    /// </summary>
    public static string ConvertSaleScheduleText(System.DateTime dateTime) {
		return dateTime.ToString("MM/dd HH:mm");
    }

    /// <summary>
    /// Level 0 or below gets a fixed name. Otherwise each band of ten levels moves the number up
    /// one: lv 9 gives index 0, so "shop011_0203"; lv 25 gives index 2, so "shop013_0203".
    /// </summary>
    public static string GetBeforeEatPowerSpriteName(int lv)
    {
        if (lv <= 0)
        {
            return "shop010_0203";
        }

        int index = (lv/10);
        return string.Format("shop0{0}_0203", index + 11);
    }

    /// <summary>
    /// Same banding as GetBeforeEatPowerSpriteName with the other suffix: lv 25 gives
    /// "shop013_0202".
    /// </summary>
    public static string GetAfterEatPowerSpriteName(int lv)
    {
        if (lv <= 0)
        {
            return "shop010_0202";
        }

        int index = (lv/10);
        return string.Format("shop0{0}_0202", index + 11);
    }

	/// <summary>
	/// エサスプライト名取得
	/// </summary>
    public static string GetFoodSpriteName(int animalID)
    {
		// Clamping keeps out-of-range IDs inside the table: ID 3 uses index 2, ID 0 or below uses
		// index 0, and ID 7 uses index 4.
		var index = Mathf.Clamp(animalID - 1, 0, 4);
        return Shop.FOOD_SPRITE_NAMES[index] + "_0001";
    }

	/// <summary>
	/// 空のエサスプライト名取得
	/// </summary>
    public static string GetEmptyFoodSpriteName(int animalID)
    {
		// Same clamped lookup as GetFoodSpriteName, with a different suffix.
		var index = Mathf.Clamp(animalID - 1, 0, 4);
        return Shop.FOOD_SPRITE_NAMES[index] + "_0101";
    }

    




    // 確認ウィンドウ表示
    private IEnumerator OpenCheckWindow(System.Action endAnimCallBack, System.Action clickYesCallBack, System.Action clickNoCallBack)
    {
        // Stored before the animation starts; the buttons' colliders are enabled only after it
        // ends, so a tap during the pop-in cannot fire them.
        this.clickYesCallBack = clickYesCallBack;
        this.clickNoCallBack = clickNoCallBack;
        checkWindow.SetActive(true);
        this.checkWindowAnime.Play("Popup_In");
        while(true)
        {
            if (!checkWindowAnime.isPlaying)
            {
                break;
            }

            yield return null;
        }

        foreach(var child in checkWindow.GetComponentsInChildren<BoxCollider>())
        {
            child.enabled = true;
        }
        if(endAnimCallBack != null)
        {
            endAnimCallBack();
        }
    }

    /// <summary>
    /// Disables the popup's colliders before the pop-out animation so the buttons cannot fire while
    /// it plays. The popup is deactivated before the callback runs, so the callback may open it
    /// again.
    /// </summary>
    private IEnumerator CloseCheckWindow(System.Action endAnimCallBack = null)
    {
        foreach(var child in checkWindow.GetComponentsInChildren<BoxCollider>())
        {
            child.enabled = false;
        }
        this.checkWindowAnime.Play("Popup_Out");
        while(true)
        {
            if (!checkWindowAnime.isPlaying)
            {
                break;
            }

            yield return null;
        }
        checkWindow.SetActive(false);
        if(endAnimCallBack != null)
        {
            endAnimCallBack();
        }
    }
    #endregion

    
    #region 開閉UI

    /// <summary>
    /// Each opening goes back to firstTab, whichever tab was showing when the shop was closed.
    /// </summary>
    public YieldInstruction Open(System.Action callBack = null)
    {
        this.tab = Shop.firstTab;
        return this.StartCoroutine(this.OpenWindow(callBack));
    }

    /// <summary>
    /// Keeps the touch guard collider enabled while the window animates in. The status bar, bottom
    /// animals and level tutorial start only after the animation and callback finish.
    /// </summary>
    private IEnumerator OpenWindow(System.Action callBack = null)
    {
        this.window.SetActive(true);
        this.touchGardCollider.enabled = true;
        this.windowAnimation.Play("Popup_In");

        while(true)
        {
            if(!this.windowAnimation.isPlaying)
            {
                break;
            }

            yield return null;
        }
        if(callBack != null)
        {
            callBack();
        }

        this.touchGardCollider.enabled = false;
		StatusBar.Access(delegate(StatusBar bar) {
			bar.PlayIn();
		});
        this.bottomAnimalsAnime.Play("BottomAnimalsIn");

        RunLevelTutorial();   
    }

    /// <summary>
    /// Runs only when the Level tab is showing and the flag is set. Dragging is stopped first, and
    /// the tutorial's result then decides whether it keeps running.
    /// </summary>
    private void RunLevelTutorial()
    {
        // チュートリアル中
        if (tab == Tab.Level && m_RunLevelTutorial)
        {
            levelTabInstance.StopDrag();

            m_LevelTutorial.Run((result) =>
            {
                m_RunLevelTutorial = result;
            });
        }
    }

    public YieldInstruction Close(System.Action callBack = null)
    {
        return this.StartCoroutine(this.CloseWindow(callBack));
    }

    /// <summary>
    /// Mirrors OpenWindow: the guard stays enabled while the window animates out. The window is
    /// deactivated before the callback, and the status bar and bottom animals animate out
    /// afterwards.
    /// </summary>
    private IEnumerator CloseWindow(System.Action callBack = null)
    {
        this.touchGardCollider.enabled = true;
        this.windowAnimation.Play("Popup_Out");
        while(true)
        {
            if(!this.windowAnimation.isPlaying)
            {
                break;
            }

            yield return null;
        }

        this.window.SetActive(false);
        if(callBack != null)
        {
            callBack();
        }

        this.touchGardCollider.enabled = false;
		StatusBar.Access(delegate(StatusBar bar) {
			bar.PlayOut();
		});
        this.bottomAnimalsAnime.Play("BottomAnimalsOut");
    }
    #endregion

    #region ヘルプ

    void OnClickHelp()
    {
		SoundManager.PlaySE(SoundManager.eSeResource.Decide);
		this.helpDispObj.SetActive(true);
        // Chip and Egg match no case, so the help texture keeps whatever was last assigned.
        switch(this.tab){
            case Tab.Cube:
                this.helpDispTexture.mainTexture = this.cubeHelpTexture;
                break;
            case Tab.Item:
                this.helpDispTexture.mainTexture = this.itemHelpTexture;
                break;
            case Tab.Level:
                this.helpDispTexture.mainTexture = this.levelHelpTexture;
                break;
            default:
                break;
        }
    }
    void OnClickHelpScreen()
    {
		SoundManager.PlaySE(SoundManager.eSeResource.Decide);
		this.helpDispObj.SetActive(false);
    }

    #endregion

    #region レベルチュートリアル

    /// <summary>
    /// Returns true for any animal other than ID 1. For ID 1 it returns true only for the step from
    /// level 1 to 2, so a 2 to 3 step returns false.
    /// </summary>
    private bool CheckStopLevelTutorial(Data_levelShop data)
    {
        bool result = false;

        // 強化するのがおかあさんの場合
        if (data.mst_animal_id == 1)
        {
            // おかあさんのレベルが1からあげようとしていて、上げた後レベルが2になる場合
            if (data.user_animal_lv == 1 && data.after_user_animal_lv == 2)
            {
                result = true;
            }
        }
        else
        {
            result = true;
        }
        return result;
    }

    #endregion
    /// <summary>
    /// Closes the other Law page first. If this page is already open, a tap only plays the sound.
    /// Opening hides the anchor, and OnClickBack restores it.
    /// </summary>
    private void ButtonLaw1()
    {
		SoundManager.PlaySE(SoundManager.eSeResource.Decide);
		if(this.isLaw2Open){
            WebView.Close();
            this.isLaw2Open = false;
        }

        if(!this.isLaw1Open){
            this.isLaw1Open = true;
            WebView.Open(URL1, this.backBoard);
            this.anchor.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Mirror of ButtonLaw1 for the second page.
    /// </summary>
    private void ButtonLaw2()
    {
		SoundManager.PlaySE(SoundManager.eSeResource.Decide);
		if(this.isLaw1Open){
            WebView.Close();
            this.isLaw1Open = false;
        }

        if(!this.isLaw2Open){
            this.isLaw2Open = true;
            WebView.Open(URL2, this.backBoard);
            this.anchor.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Opened in the WebView by ButtonLaw1 and ButtonLaw2.
    /// </summary>
    private const string URL1 = "https://contract-info.example/contract/tokusyo";
    private const string URL2 = "https://contract-info.example/contract/shikin";
}
