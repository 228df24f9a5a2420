/*
 * Drives the ranking scene: it loads stage data, icon atlas, item master, sounds and the current
 * week number, then starts the current-week ranking tab and opens the main window. From that
 * window the player can switch ranking tabs, open public player profiles, go to the item-select
 * window or the shop, return to the title, or press play. Pressing play reports the start to the
 * server; on success it stores life, items and animal stats, then runs the how-to-play screen or
 * the life animation before fading into the game scene. Open and Close share a touch guard and the
 * item-icon cycling coroutine, and the shop and item-select windows are created once and reused.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static Data;

public class Ranking : MonoBehaviour
{
    /// <summary>
    /// Values stored under the ranking tutorial key; a missing key reads as TUTORIAL_OPEN, so the
    /// how-to-play screen shows on the first successful start.
    /// </summary>
    private readonly int TUTORIAL_NOT_OPEN = 0;
    private readonly int TUTORIAL_OPEN = 1;

    /// <summary>
    /// Handles of every sound loaded in LoadSoundFilesCoroutine; both scene exits unload them and
    /// clear the list.
    /// </summary>
    private List<SoundManager.ISoundHandle> soundList = new List<SoundManager.ISoundHandle>();

    [SerializeField] private LastRankingTab lastRankingTab;           // 先週ランキングタブ
    [SerializeField] private NowRankingTab nowRankingTab;             // 今週ランキングタブ
    [SerializeField] private SpaceRankingTab spaceRankingTab;         // いるかランキングタブ

    [SerializeField] private UILabel weekScoreLabel;            // 今週の最高記録ラベル
    [SerializeField] private UILabel highScoreLabel;            // 今までの最高記録ラベル

    [SerializeField] private GameObject lastRankingObject;      // 先週ランキングページのゲームオブジェクト
    [SerializeField] private GameObject nowRankingObject;       // 今週ランキングページのゲームオブジェクト
    [SerializeField] private GameObject spaceRankingObject;     // いるかランキングページのゲームオブジェクト
    [SerializeField] private GameObject lastRankingEmptyTablabel;       // 先週ランキングページが表示されていない時に切り替わっているラベル
    [SerializeField] private GameObject nowRankingEmptyTablabel;        // 今週ランキングページが表示されていない時に切り替わっているラベル
    [SerializeField] private GameObject spaceRankingEmptyTablabel;      // いるかランキングページが表示されていない時に切り替わっているラベル
    [SerializeField] private GameObject nowRankingBackGround;          // 先週ランキングページが表示されていない時に切り替わっている黄土色の背景
    [SerializeField] private GameObject spaceRankingBackGround;        // いるかランキングページが表示されていない時に切り替わっている白い背景
    [SerializeField] private StatusBar statusBar;               // ステータスバー
    [SerializeField] private Animation bottomAnimalsAnime;      // 下の動物たちのアニメーション
    [SerializeField] private UISprite shipFrontSprite;          // 船の淵の絵
    [SerializeField] private GameObject touchGard;              // タッチガード
    [SerializeField] private ItemCheckWindow itemCheckWindow;   // アイテムを選択する前のチェック画面

    [SerializeField] private GameObject window;                 // ウインドウ
    [SerializeField] private Animation windowAnimation;         // ウインドウが開いたり閉じたりするアニメーション
    [SerializeField] private Shop shopPrefab;                   // ショップのプレハブ
    private Shop shopInstance;                                  // ショップのインスタンス
    [SerializeField] private ItemSelect itemSelectPrefab;       // アイテム選択ウインドウのプレハブ
    private ItemSelect itemSelect;                              // アイテム選択ウインドウのインスタンス
    [SerializeField] private UISprite selectItemIcon;           // 持っているアイテムの数を変更するスプライト
    [SerializeField] private UISprite emptyItemIcon;            // 持っているアイテムの数が 0 の時に出すスプライト
    /// <summary>
    /// Set by RequestGetWeekNo and passed to each ranking tab's Init, so it must be fetched before
    /// nowRankingTab.Init runs.
    /// </summary>
    Data_getWeekNo weekData;
    
    [SerializeField] private OfficialPlayerProfileWindow officialPlayerProfileWindow;   // プロフィールを開いた時に表示させるウインドウ

    [SerializeField] private UILabel selectItemNumLabel;    // 選択しているアイテムの数を表示させるスプライト
    UIAtlas iconAtlas;                                      // アイコンのテクスチャをまとめたアトラス
    AssetBundle iconAtlasBundle;                                 // アイコンのテクスチャをまとめたアトラスのAssetBundle
    List<mst_item> mstItem;                                 // アイテムマスター
    [SerializeField] private AnimalSelectWindow animalSelectWindow; // 動物選択ウインドウ
    /// <summary>
    /// Built from the app config in LoadStageDataCoroutine and copied to Global when a game starts.
    /// </summary>
    StageInfoStatus stageInfoStatus;
    Data.GetStageType stageTypeData;
    System.Action backFromShopCallBack;                     // ショップから戻ってきた時に呼ばれるコールバック

    // 遊び方画面関連
    [SerializeField] private HowToPlay howToPlay;
    [SerializeField] private GameObject helpDispObj;                // ヘルプの表示

    [SerializeField] private GameObject howToPlayButtonStart;
    [SerializeField] private UISprite campaignIcon;

    /// <summary>
    /// Blocks repeated play presses while a start request is in flight; cleared on request failure
    /// or any non-success result, and left set after a success.
    /// </summary>
    bool isPressPlayButton = false;

    void Start()
    {
        // All setup runs as one coroutine so each load can finish before the next step.
        StartCoroutine( InitCoroutine() );
    }

    /// <summary>
    /// 破棄される時
    /// </summary>
    void OnDestroy()
    {
        if (null != iconAtlasBundle)
        {
            // The true argument also unloads objects loaded from the bundle, including the icon
            // atlas.
            AssetBundleManager.Unload(iconAtlasBundle, true);
            iconAtlasBundle = null;
        }
    }

    /// <summary>
    /// Shows the selected item count and, with two or more items, swaps the icon to the next item
    /// every 0.5 s; with itemCount 3 the shown index goes 0, 1, 2, 0 and so on until CloseWindow
    /// stops it by name.
    /// </summary>
    IEnumerator ItemIconSwitchingCoroutine()
    {
        selectItemNumLabel.text = ItemManager.itemCount.ToString();
        selectItemIcon.gameObject.SetActive(0 < ItemManager.itemCount);
        emptyItemIcon.gameObject.SetActive(ItemManager.itemCount == 0);
        if (ItemManager.itemCount <= 0) yield break;

        int dispIndex = 0;
        while (true)
        {
            var nowType = ItemManager.GetItem(dispIndex);
            // Items with no master entry keep whatever sprite was last set.
            var mst = mstItem.FirstOrDefault(i => i.mst_item_id == (ulong) nowType);
            if (mst != null)
            {
                selectItemIcon.spriteName = mst.image_name + "_0005";
            }

            dispIndex++;
            if (ItemManager.itemCount <= dispIndex)
            {
                dispIndex = 0;
            }

            // With exactly one item the icon is set once and the loop ends, since there is nothing
            // to cycle.
            if (ItemManager.itemCount == 1)
            {
                yield break;
            }

            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// BGM、SE、JINGLE読み込み
    /// </summary>
    IEnumerator LoadSoundFilesCoroutine()
    {
        // SEを読み込む
        var seList = new SoundManager.eSeResource[] {
            SoundManager.eSeResource.Decide,
            SoundManager.eSeResource.Cancel,
            SoundManager.eSeResource.Select,
            SoundManager.eSeResource.Dog,
            SoundManager.eSeResource.Back,
            SoundManager.eSeResource.Brilliant,
        };

        // Each load request's handle is kept so it can be unloaded when the scene is left.
        System.Array.ForEach(seList, se => soundList.Add(SoundManager.RequestLoadSE(se)));


        soundList.Add(SoundManager.RequestLoadBGM(SoundManager.eBgmResource.RankAndStage));

        soundList.Add(SoundManager.RequestLoadJINGLE(SoundManager.eJingleResource.ItemGet));

        // Load requests are queued above and run together here.
        yield return SoundManager.ApplyRequest();
    }

    /// <summary>
    /// The order matters: the atlas is loaded before it is given to the item icon, the item master
    /// before the icon coroutine looks items up, and weekData before the ranking tab uses it;
    /// EndInitialize runs when the tab is ready.
    /// </summary>
    IEnumerator InitCoroutine()
    {
        campaignIcon.enabled = Global.IsOpeningScoreattackEvent();
        yield return StartCoroutine( LoadStageDataCoroutine() );

        yield return AppConfig.LoadIconAtlas((b, a) => { iconAtlasBundle = b; iconAtlas = a; });
        selectItemIcon.atlas = iconAtlas;
        
        yield return AppConfig.LoadMasterItem(list => mstItem = list);
        
        yield return StartCoroutine(LoadSoundFilesCoroutine());

        yield return StartCoroutine( RequestGetWeekNo() );

        yield return nowRankingTab.Init( OnClickProfile, weekData, EndInitialize );
    }

    IEnumerator LoadStageDataCoroutine()
    {
        string json = string.Empty;
        yield return AppConfig.LoadAppConfigData(s => json = s);
        // The config JSON must contain "stage_info" and "stage_data" keys; both are read directly
        // from the dictionary.
        var dec = MiniJSON.Json.Deserialize( json ) as Dictionary<string, object>;

        var stageInfo = new Data.Data_stageInfo( dec[ "stage_info" ] );
        stageInfoStatus = new StageInfoStatus( stageInfo, new Data.Data_getAreaInfo( null ), string.Empty );
        stageTypeData = new Data.GetStageType( dec[ "stage_data" ] );
    }

    IEnumerator RequestGetWeekNo()
    {
        bool waitFlag = true;

        string url = "weekdata/getWeekNo";
        ServerAccess.Request( url, null, obj => {
            weekData = new Data_getWeekNo( obj );
            int dataWeekNo = weekData.week_no;
            // When the server week number is above the stored one, the weekly score and rank are
            // reset and saved, and the new week number is stored so the reset happens once per
            // week.
            if( PlayerPrefs.GetInt(Global.PlayerPrefsKey.weekID) < dataWeekNo )
            {
                Status.instance.weekScore = 0;
                Status.instance.rankNo = 0;
                Status.instance.SaveUserData();

                PlayerPrefs.SetInt(Global.PlayerPrefsKey.weekID, dataWeekNo);
                PlayerPrefs.Save();
                weekScoreLabel.text = "0";
            }

            waitFlag = false;
        }, s => waitFlag = false );

        // Polls each frame until either the success or the failure callback clears the flag.
        while( waitFlag )
        {
            yield return null;
        }
    }

    void EndInitialize()
    {
        // The "#,0" format adds group separators, so 1234567 shows as "1,234,567".
        weekScoreLabel.text = Status.instance.weekScore.ToString("#,0");
        highScoreLabel.text = Status.instance.highScore.ToString("#,0");
        
        SoundManager.PlayBGM( SoundManager.eBgmResource.RankAndStage );
        
        // The window stays hidden during the fade-in and only then plays its popup animation; the
        // status bar and bottom animals come in after that animation.
        window.SetActive(false);

        LoadingManager.StartFadeIn(
            () => {
                window.SetActive(true);
                StartCoroutine( OpenWindow(
                    () => {
                        StatusBar.Access( bar => bar.PlayIn() );
                        bottomAnimalsAnime.Play("BottomAnimalsIn");
                    }
                ) );
            }
        );
    }

    /// <summary>
    /// Publishes the stage data to Global for the game scene, runs the animal choice when the
    /// EliteForce item is selected, then fades out and changes scene.
    /// </summary>
    IEnumerator StartGameCoroutine()
    {
        // stageInfoを変数に登録
        Global.gameMode = Global.GameMode.ScoreAttack;
        Global.stageInfoStatus = stageInfoStatus;
        Global.stageTypeData = stageTypeData;

        var animals = Global.ExtractContainedAnimals( stageTypeData ).ToArray();
        // The chosen animal is stored in ItemManager.restAnimalType before the scene change.
        if( ItemManager.CheckItem( ItemManager.ItemType.EliteForce ) )
        {
            yield return StartCoroutine( AnimalSelectCoroutine( animals ) );
        }
        
        SoundManager.StopBGM( 0 );

        // The touch guard stays on until the fade-out completes so no button can be pressed
        // mid-transition.
        touchGard.SetActive( true );
        DralaVanFade.StartFadeOut( () => {
            touchGard.SetActive( false );
            MoveMainGameScene();
        }, 0.25f );
    }

    IEnumerator AnimalSelectCoroutine( Global.AnimalType[] animals )
    {
        bool waitFlag = true;
        // The flag clears only after the window has finished closing, so the game start waits for
        // it.
        animalSelectWindow.Open( animals, a => {
            ItemManager.restAnimalType = a;
            animalSelectWindow.Close( () => waitFlag = false );
        });

        while( waitFlag ) { yield return null; }
    }

    void OpenShop( System.Action exitShopCallBack = null )
    {
        StartCoroutine( OpenShopCoroutine( exitShopCallBack ) );
    }

    /// <summary>
    /// The exit callback is stored in a field on every call, so BackFromShop always runs the
    /// callback of the most recent opening.
    /// </summary>
    IEnumerator OpenShopCoroutine( System.Action exitShopCallBack )
    {
        backFromShopCallBack = exitShopCallBack;

        // ショップを開く
        LoadingManager.ShowLoading();

        // The shop is instantiated and initialized once under this object's parent; later openings
        // only reactivate it.
        if( shopInstance == null )
        {
            shopInstance = Instantiate( shopPrefab, Vector3.zero, Quaternion.identity ) as Shop;
            shopInstance.transform.parent = this.transform.parent;
            shopInstance.transform.localScale = Vector3.one;
            yield return shopInstance.Init( BackFromShop );
        }
        else
        {
            shopInstance.gameObject.SetActive(true);
        }

        // Shop data is reloaded on every opening, before the fade-in reveals the shop.
        yield return shopInstance.LoadData();

        LoadingManager.StartFadeIn (() => shopInstance.Open() );
    }

    /// <summary>
    /// The shop calls this when the player leaves it.
    /// </summary>
    void BackFromShop()
    {
        // ショップから戻ってきた時に呼ばれるコールバックを呼ぶ
        if( backFromShopCallBack != null )
        {
            backFromShopCallBack();
        }
    }

    /// <summary>
    /// Sounds are unloaded before leaving the scene so this scene's handles do not stay loaded.
    /// </summary>
    void MoveMainGameScene()
    {
        foreach (var sound in soundList)
        {
            sound.RequestUnload();
        }
        soundList.Clear();

        Global.storyBeforeTheStartGame = false;

        // ゲームメインシーンに移行
        LoadingManager.LoadLevel( Scene.Game );
    }

    /// <summary>
    /// 遊び方画面表示
    /// </summary>
    void HowToPlay()
    {
        howToPlay.gameObject.SetActive( true );
        // The first two callbacks show and hide the start button inside the how-to-play screen.
        howToPlay.Init( () => { howToPlayButtonStart.SetActive( true ); } , () => { howToPlayButtonStart.SetActive( false ) ;}, null);
        howToPlay.Open();
    }

    /// <summary>
    /// 遊び方画面「スタート」タップ
    /// </summary>
    void OnHowToPlayButtonStart()
    {
        SoundManager.PlaySE( SoundManager.eSeResource.Dog );

        howToPlay.Close( () =>
                        {
                            howToPlay.gameObject.SetActive(false);
                            // A life is consumed through the status bar, and the game only starts
                            // when that call completes.
                            statusBar.UseLife( () => StartCoroutine(StartGameCoroutine()));
        } );
    }

    /// <summary>
    /// タイトルシーンに移行
    /// </summary>
    void BackToTitle()
    {
        foreach (var sound in soundList)
        {
            sound.RequestUnload();
        }
        soundList.Clear();

        LoadingManager.LoadLevel( Scene.Title );
    }

    //==== ボタン

    void ButtonPlay( GameObject btn )
    {
        // Ignores presses while a start request is pending or after a successful start.
        if (this.isPressPlayButton)
        {
            return;
        }

        SoundManager.PlaySE(SoundManager.eSeResource.Decide);

        this.isPressPlayButton = true;
        RequestGameStart();
    }

    /// <summary>
    /// サーバーにゲーム開始の報告
    /// </summary>
    void RequestGameStart()
    {
        var hash = new Dictionary<string, object>();
        hash[ "user_id" ] = Status.instance.userId;

        // 選択されているアイテムの取得
        string selectItems = string.Empty;
        // Builds a comma-separated list of item ids with a trailing comma, so items 3 and 5 give
        // "3,5,".
        for( int i = 0; i < ItemManager.itemCount; i++ )
        {
            selectItems += (int)ItemManager.GetItem(i) + ",";
        }
        hash[ "item_id" ] = selectItems;

        // On success the result is handled by SuccessGameStartRequest; on a network failure only
        // the press guard is cleared.
        ServerAccess.Request( "game/scoreattack_start", hash, SuccessGameStartRequest, s => isPressPlayButton = false );
    }

    /// <summary>
    /// サーバーに報告したゲーム開始が成功した時
    /// </summary>
    void SuccessGameStartRequest( object obj )
    {
        var data = new Data.ScoreAttackStart( obj );
        // The guard is cleared first so any non-success result allows another press; with
        // FAILED_USE_LIFE the check window can retry RequestGameStart or open the shop.
        isPressPlayButton = false;

        if( data.result == Data.ScoreAttackStart.SUCCESS )        // ゲームスタートシーンに移行
        {
            // Set again on success so no second start can begin during the transition.
            isPressPlayButton = true;

            // ゲームステータスを更新
            Status.instance.SetLife( data.life_data.stored_life );
            Status.instance.SetLifeRegainTime( data.life_data.regain_time );

            // 使用アイテムの情報を登録しておく（この情報をゲーム終了時にサーバーに送信するため）
            Status.instance.itemList = data.item_list;

            for( int i = 0; i < data.animal_list.Length; i++ )
            {
                // The server's attack and level values are written onto the animal data held by
                // Global for the game.
                var animal = Global.GetAnimalData( (Global.AnimalType)data.animal_list[ i ].mst_animal_id );
                animal.atk = data.animal_list[ i ].user_animal_atk;
                animal.level = data.animal_list[ i ].user_animal_lv;
            }
            
            // ゲーム時のみ使用するものの使用許可
            Global.gameImage = data.game_image;

            Status.instance.ApplyParameter();
            // The flag is switched before showing the screen, so later starts skip straight to
            // using a life.
            if (PlayerPrefs.GetInt(Global.PlayerPrefsKey.rankingTutorialFlag, TUTORIAL_OPEN) == TUTORIAL_OPEN) // チュートリアルが未完了の場合
            {
                PlayerPrefs.SetInt(Global.PlayerPrefsKey.rankingTutorialFlag, TUTORIAL_NOT_OPEN);
                HowToPlay();
            }
            else
            {
                SoundManager.PlaySE( SoundManager.eSeResource.Dog );
                statusBar.UseLife(() => StartCoroutine(StartGameCoroutine()));
            }
        }
        else if( data.result == Data.ScoreAttackStart.FAILED_USE_LIFE )   // ライフを使用できない
        {
            // ライフが足りないのでアイテムを選択できないことをお知らせするウインドウを表示する
            itemCheckWindow.Open(RequestGameStart, () => StartCoroutine( ShowShopCoroutine() ));                   
        }
    }

    /// <summary>
    /// Hides this window, the status bar and the bottom animals, opens the shop on its cube tab,
    /// waits for the player to leave it, then restores everything in reverse order.
    /// </summary>
    IEnumerator ShowShopCoroutine()
    {
        yield return this.Close();  // 自ウインドウを閉じる

        StatusBar.Access( bar => bar.PlayOut() );
        bottomAnimalsAnime.Play( "BottomAnimalsOut" );

        // The ship front and animals are hidden only after the screen has faded out.
        yield return DralaVanFade.StartFadeOut( null, 0.25f );

        // ショップの初期表示をダイヤにする
        Shop.firstTab = Shop.Tab.Cube;

        bottomAnimalsAnime.gameObject.SetActive( false );
        shipFrontSprite.enabled = false;

        bool waitFlag = true;
        OpenShop(
            () => waitFlag = false
        );
        // Waits until BackFromShop runs the callback passed to OpenShop.
        while( waitFlag ){ yield return null; }
        yield return shopInstance.Close();

        yield return DralaVanFade.StartFadeOut( null, 0.25f );

        bottomAnimalsAnime.gameObject.SetActive( true );
        shipFrontSprite.enabled = true;

        yield return DralaVanFade.StartFadeIn( null, 0.25f );
        yield return Open();    // 自ウインドウを開く

        StatusBar.Access( bar => bar.PlayIn() );
        bottomAnimalsAnime.Play( "BottomAnimalsIn" );
    }

    void ButtonBack()
    {
        SoundManager.PlaySE( SoundManager.eSeResource.Back );

        // Selected items are cleared when leaving to the title.
        ItemManager.ClearItem();

        StartCoroutine(CloseWindow(
            () => {
                StatusBar.Access( bar => bar.PlayOut() );
                bottomAnimalsAnime.Play( "BottomAnimalsOut" );
                DralaVanFade.StartFadeOut( BackToTitle, 0.25f );
				// The BGM fade uses the same speed as the screen fade.
				SoundManager.StopBGM( DralaVanFade.GetFadeSpeed() );
            }
        ));
    }

    void ButtonItem()
    {
        SoundManager.PlaySE( SoundManager.eSeResource.Decide );

        StartCoroutine( CloseWindow(
            () => {
                ShowItemSelect();
            }
        ) );
    }

    void ShowItemSelect()
    {
        // The item-select window is created and initialized once; its callbacks open the shop or
        // close it and reopen this window.
        if( itemSelect == null )
        {
            itemSelect = Instantiate( itemSelectPrefab ) as ItemSelect;
            itemSelect.Init( stageInfoStatus, mstItem, iconAtlas, 
                ()=>
                {
                    StartCoroutine( ShowShopForItemSelectCoroutine() );
                },
                () =>
                {
                    itemSelect.Close(
                        () => StartCoroutine( OpenWindow() )
                    );
                }
            );
        }

        // The transform is reset on every opening, not only on creation.
        itemSelect.transform.parent = this.transform.parent;
        itemSelect.transform.localScale = Vector3.one;
        itemSelect.transform.position = Vector3.zero;
        itemSelect.Open();
    }

    /// <summary>
    /// Same shop round trip as ShowShopCoroutine, but starting from and returning to the
    /// item-select window, and the shop is deactivated once it has closed.
    /// </summary>
    IEnumerator ShowShopForItemSelectCoroutine()
    {
        yield return itemSelect.Close();
        
        StatusBar.Access( bar => bar.PlayOut() );
        bottomAnimalsAnime.Play( "BottomAnimalsOut" );

        yield return DralaVanFade.StartFadeOut( null, 0.25f );

        bottomAnimalsAnime.gameObject.SetActive( false );
        shipFrontSprite.enabled = false;

        bool waitFlag = true;
        OpenShop( () => { waitFlag = false; } );
        while( waitFlag ){ yield return null; }

        yield return shopInstance.Close();

        yield return DralaVanFade.StartFadeOut( null, 0.25f );

        shopInstance.gameObject.SetActive( false );

        bottomAnimalsAnime.gameObject.SetActive( true );
        shipFrontSprite.enabled = true;

        yield return DralaVanFade.StartFadeIn( null, 0.25f );
        yield return itemSelect.Open();

        StatusBar.Access( bar => bar.PlayIn() );
        bottomAnimalsAnime.Play( "BottomAnimalsIn" );
    }

    // 公式プレイヤーのプロフィールボタンが押された時の処理
    void OnClickProfile(RankingItemOfficial item)
    {
        SoundManager.PlaySE( SoundManager.eSeResource.Decide );

        StartCoroutine(OpenProfileCoroutine(item));
    }

    IEnumerator OpenProfileCoroutine(RankingItemOfficial item)
    {
        Data_getPublicPlayer playerData = null;
        yield return StartCoroutine(RequestGetPublicPlayer(item.rankingData.user_id, p => playerData = p));
        // A failed profile request leaves this window open and does nothing more.
        if (playerData == null) yield break;

        yield return Close();

        // Back from the profile window closes it and reopens this window.
        officialPlayerProfileWindow.Open(playerData, item.playerIconTexture, OnClickProfileWindowBack);
    }

    IEnumerator RequestGetPublicPlayer(int playerID, System.Action<Data_getPublicPlayer> callBack)
    {
        bool waitFlag = true;

        var hash = new Dictionary<string, object>();
        hash["user_id"] = Status.instance.userId;  // ユーザーＩＤ
        hash["public_player_id"] = playerID;      // プレイヤーＩＤ
        ServerAccess.Request("user/getPublicPlayer", hash,
            o =>
            {
                var data = new Data_base(o);
                var playerData = new Data_getPublicPlayer(data.getData("public_player"));
                // The callback runs only on success; on failure the caller's value stays null.
                if (callBack != null) callBack(playerData);
                waitFlag = false;
            },
            s => waitFlag = false
            );
        while (waitFlag) yield return null;
    }

    // リーダーステータスウインドウが閉じられた時の処理
    void OnClickProfileWindowBack()
    {
        // Open starts the coroutine itself, so no yield is needed here.
        officialPlayerProfileWindow.Close(() => Open());
    }

    /// <summary>
    /// ライフの残量確認用
    /// </summary>
    bool CheckLife()
    { 
        // Only values above zero count; zero or negative returns false.
        return ( 0 < Status.instance.life );
    }

    /// <summary>
    /// アイテムの残量確認用
    /// </summary>
    bool CheckHealItem()
    {
        return ( 0 < Status.instance.healItem );
    }

    /// <summary>
    /// キューブの残量確認用
    /// </summary>
    bool CheckCube()
    {
        return ( 0 < Status.instance.cube );
    }

    /// <summary>
    /// 先タブのボタンが押された時の処理
    /// </summary>
    void OnClickLastRankingTab()
    {
        // Returns early if this tab is already shown, so the sound does not replay.
        if (lastRankingObject.activeInHierarchy) return;

        SoundManager.PlaySE(SoundManager.eSeResource.Select);

        lastRankingObject.SetActive(true);
        nowRankingObject.SetActive(false);
        spaceRankingObject.SetActive(false);
        lastRankingEmptyTablabel.SetActive(false);
        nowRankingEmptyTablabel.SetActive(true);
        spaceRankingEmptyTablabel.SetActive(true);
        nowRankingBackGround.SetActive(true);
        spaceRankingBackGround.SetActive(false);

        // This tab is initialized lazily on its first opening; the current-week tab is initialized
        // during scene setup.
        if (!lastRankingTab.isInit) lastRankingTab.Init(OnClickProfile, weekData);
    }

    /// <summary>
    /// 今週タブのボタンが押された時の処理
    /// </summary>
    void OnClickNowRankingTab()
    {
        // Shows only the current-week page; the other two tabs show their empty labels.
        if (nowRankingObject.activeInHierarchy) return;

        SoundManager.PlaySE(SoundManager.eSeResource.Select);

        lastRankingObject.SetActive(false);
        nowRankingObject.SetActive(true);
        spaceRankingObject.SetActive(false);
        lastRankingEmptyTablabel.SetActive(true);
        nowRankingEmptyTablabel.SetActive(false);
        spaceRankingEmptyTablabel.SetActive(true);
        nowRankingBackGround.SetActive(true);
        spaceRankingBackGround.SetActive(false);
    }

    /// <summary>
    /// いるかタブのボタンが押された時の処理
    /// </summary>
    void OnClickSpaceRankingTab()
    {
        // The space tab also switches the backgrounds: white instead of ochre.
        if (spaceRankingObject.activeInHierarchy) return;

        SoundManager.PlaySE(SoundManager.eSeResource.Select);

        lastRankingObject.SetActive(false);
        nowRankingObject.SetActive(false);
        spaceRankingObject.SetActive(true);
        lastRankingEmptyTablabel.SetActive(true);
        nowRankingEmptyTablabel.SetActive(true);
        spaceRankingEmptyTablabel.SetActive(false);
        nowRankingBackGround.SetActive(false);
        spaceRankingBackGround.SetActive(true);

        // 開かれた時に未初期化だったらする
        if (!spaceRankingTab.isInit)
            spaceRankingTab.Init(
                // プロフィールボタンが押された時
                OnClickProfile,
                weekData
                );
    }

    /// <summary>
    /// ヘルプボタンが押された時の処理
    /// </summary>
    void OnClickHelp()
    {
        SoundManager.PlaySE(SoundManager.eSeResource.Decide);
        helpDispObj.SetActive(true);
    }

    void OnClickHelpScreen()
    {
        SoundManager.PlaySE(SoundManager.eSeResource.Decide);
        helpDispObj.SetActive(false);
    }


    YieldInstruction Close( System.Action callBack = null )
    {
        return StartCoroutine( CloseWindow( callBack ) );
    }

    IEnumerator CloseWindow( System.Action callBack = null )
    {
        // Stopped by name because OpenWindow starts it by name.
        StopCoroutine( "ItemIconSwitchingCoroutine" );
        touchGard.SetActive( true );
        windowAnimation.Play("Popup_Out");
        while( windowAnimation.isPlaying )
        {
            yield return null;
        }

        // The callback runs before the window is deactivated, while the touch guard is still on.
        if( callBack != null )
        {
            callBack();
        }

        touchGard.SetActive( false );
        window.SetActive( false );
    }

    YieldInstruction Open( System.Action callBack = null )
    {
        return StartCoroutine( OpenWindow( callBack ) );
    }

    IEnumerator OpenWindow( System.Action callBack = null )
    {
        // Restarts the icon cycle each time the window opens, so the icon reflects the current
        // item selection.
        StartCoroutine( "ItemIconSwitchingCoroutine" );
        touchGard.SetActive( true );
        window.SetActive( true );
        windowAnimation.Play("Popup_In");
        while( windowAnimation.isPlaying )
        {
            yield return null;
        }

        if( callBack != null )
        {
            callBack();
        }

        // Input is blocked until the popup animation and the callback have finished.
        touchGard.SetActive( false );
    }
}
