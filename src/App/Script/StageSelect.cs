/*
 * Drives the stage-select scene. On start it builds a fixed pool of stage buttons, loads the icon
 * atlas and item master, and fetches the player's progress and the area and stage lists from the
 * server; then it loads sounds and opens one of three screens: the area picker, the stage grid of
 * the restored area, or a stage's info window on retry. The chosen area and stage live in
 * areaIndex and stageIndex, which ChangeArea, the button callbacks and StartGame read to fill
 * Global before loading the Story or Game scene. Static fields (lastSelectAreaIndex, isBackStage,
 * isPlayLastStage, command) outlive the scene, so the next visit can restore or advance the area.
 * Window changes are coroutines that switch touchGardCollider on while animations run, and any
 * server error stops every coroutine here and returns to the title.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using static Data;

public class StageSelect : MonoBehaviour
{
    // ステージの最大数
    public const int MAX_STAGE = 15;

    public const string STAGE_DATA_URL = "area/";
    // エリア未選択状態を表す値
    public const int NONE_SELECT_AREA_INDEX = -1;
    // ステージ情報のjsonファイルのパス、ワイルドカードを含み完全一致では検索しない
    public const string STAGE_INFO_PATH_FORMAT = "StageInfo_A{0:D3}_S{1:D3}*";

    // エリアの背景画像ファイルのパス
    public const string AREA_BACKGROUND_PATH_FORMAT = "stageselect/{0}.unity3d";

    [SerializeField]
    private RewardWindow getRewardWindowPrefab;

    [SerializeField]
    private UILabel labelAreaName;

    [SerializeField]
    private Animation bottomAnimalsAnime;

    [SerializeField]
    private UITexture backGround;

    [SerializeField]
    private GameObject window;

    [SerializeField]
    private Animation windowAnimation;

    [SerializeField]
    private Shop shopPrefab;

    [SerializeField]
    private ItemSelect itemSelectPrefab;

    /// <summary>
    /// Switched on for initialization, window open and close animations, the unlock sequence and
    /// the move to the title, and switched back off when each of these finishes.
    /// </summary>
    [SerializeField]
    private BoxCollider touchGardCollider;

    [SerializeField]
    private AreaSelect areaSelectWindow;

    [SerializeField]
    private StageInfo stageInfoWindow;

    [SerializeField]
    private UnLockWindow unLockWindow;

    /// <summary>
    /// Cloned MAX_STAGE times in InitCoroutine into buttonStageGrid; ButtonStageSetting
    /// reconfigures the same instances for every area.
    /// </summary>
    [SerializeField]
    private ButtonStage buttonStagePrefab;

    [SerializeField]
    private UIGrid buttonStageGrid;

    [SerializeField]
    private AdviseLoginFacebook adviseLoginDialog;

    // 選択したエリアの概要
    [SerializeField]
    private UILabel areaOverviewLabel;

    // スクロールする停止報酬文章
    [SerializeField]
    private GameObject nextRewardObj;
    /// <summary>
    /// Scrolled horizontally by LoopNextRewardCoroutine; its text is set once in
    /// OpenWindowsCoroutine.
    /// </summary>
    [SerializeField]
    private UILabel nextRewardLabel;
    /// <summary>
    /// Its clipRange gives the left and right limits of the scrolling reward text.
    /// </summary>
    [SerializeField]
    private UIPanel nextRewardZone;

    // ヘルプ表示用
    [SerializeField]
    private Camera helpDispCamera;
    [SerializeField]
    private UITexture helpDispTexture;
    [SerializeField]
    private Texture stageSelectHelpTexture;
    [SerializeField]
    private Texture stageInfoHelpTexture;
    [SerializeField]
    private Texture areaSelectHelpTexture;

    // フェード対策
    [SerializeField]
    private UISprite shipFrontSprite;

    /// <summary>
    /// An area id, not a list index; OpenWindowsCoroutine compares it with areaStatusList entries
    /// to decide whether the login prompt may appear.
    /// </summary>
    private readonly int adviseLoginAreaId = 1;

    // 選択したエリアのインデックス

    public int areaIndex
    {
        // Zero-based position in areaStatusList, not an area id; StartGame converts it to the id
        // stored in Global.selectAreaId.
        get;
        private set;
    }

    /// <summary>
    /// Bundle behind the current background texture; SetBackgroundCoroutine replaces it on each
    /// area change and OnDestroy releases it.
    /// </summary>
    private AssetBundle backgroundBundle = null;
    private UIAtlas iconAtlas = null;
    /// <summary>
    /// Bundle behind iconAtlas, kept loaded for the whole scene and released in OnDestroy.
    /// </summary>
    private AssetBundle iconAtlasBundle = null;

    /// <summary>
    /// Item master list handed to the reward, stage info and item select windows.
    /// </summary>
    private List<mst_item> mstItem = null;

    // エリアのステータスリスト
    private AreaStatus[] areaStatusList;

    // 選択したステージのインデックス
    private int stageIndex;

    /// <summary>
    /// Created anew by each OpenItemSelect call and destroyed when that window's back action
    /// finishes.
    /// </summary>
    private ItemSelect itemSelect;

    // ステージボタンリスト
    private ButtonStage[] buttonStageList;

    /// <summary>
    /// Created on the first shop visit and afterwards only deactivated and reactivated, so
    /// Shop.Init runs at most once per scene.
    /// </summary>
    private Shop shopInstance;

    /// <summary>
    /// Semicolon-separated commands read and consumed by TryGetCommandElements; being static, a
    /// value set outside this scene stays until it is consumed here.
    /// </summary>
    public static string command
    {
        get;
        set;
    }

    /// <summary>
    /// Handles of sounds requested in LoadSoundCoroutine; StartGame asks each to unload and empties
    /// the list before leaving the scene.
    /// </summary>
    private List<SoundManager.ISoundHandle> soundList = new List<SoundManager.ISoundHandle>();

    // 最優先報酬情報
    private int nextRewardStar; // 勲章数

    #region 前回プレイしたエリア情報
    /// <summary>
    /// Position of the furthest unlocked Story area, computed in InitAreaDataCoroutine.
    /// </summary>
    private int frontAreaIndex;
    /// <summary>
    /// Static, so it survives leaving and re-entering this scene; ChangeAreaCoroutine writes it,
    /// InitAreaDataCoroutine reads it to restore the area, and ResetLastSelectArea returns it to
    /// NONE_SELECT_AREA_INDEX.
    /// </summary>
    private static int lastSelectAreaIndex = NONE_SELECT_AREA_INDEX;
    /// <summary>
    /// Set by PlayMain when a stage is started and cleared by MoveTitleCoroutine; when true,
    /// OpenWindowsCoroutine reopens the stage grid instead of the area picker.
    /// </summary>
    private static bool isBackStage = false;
    /// <summary>
    /// True only after StartGame launched the final stage of an area not yet completed;
    /// InitAreaDataCoroutine and the login prompt check read it, and InitCoroutine clears it at the
    /// end.
    /// </summary>
    private static bool isPlayLastStage = false;
    #endregion

    /// <summary>
    /// Per-stage records for every area, searched by area_id and 1-based stage_id in
    /// ButtonStageSetting and OpenStageInfoCoroutine.
    /// </summary>
    private Data_getAreaInfo[] areaInfoList = null;

    private static Dictionary<string, int> tm;

    void Start()
    {
        // Setup is a coroutine because it waits on server requests, asset loading and the fade-in.
        StartCoroutine(InitCoroutine());
    }

    private void OnDestroy()
    {
        // Both bundles are released when this object is destroyed, and the fields are nulled
        // afterwards.
        if (null != backgroundBundle)
        {
            AssetBundleManager.Unload(backgroundBundle, true);
            backgroundBundle = null;
        }

        if (null != iconAtlasBundle)
        {
            AssetBundleManager.Unload(iconAtlasBundle, true);
            iconAtlasBundle = null;
        }
    }

    /// <summary>
    /// Finds the first occurrence of com in the static command string, returns the text after it up
    /// to the next ';' split on ':', and removes that command so it is handled only once. Returns
    /// false with an empty result when command is null or empty or does not contain com.
    /// </summary>
    private bool TryGetCommandElements(string com, out string[] result)
    {
        if (string.IsNullOrEmpty(command))
        {
            result = new string[0];
            return false;
        }

        var comIndex = command.IndexOf(com);
        if (comIndex == -1)
        {
            result = new string[0];
            return false;
        }

        var comEndIndex = command.IndexOf(';', comIndex);
        if (comEndIndex == -1)
        {
            comEndIndex = command.Length;
        }

        // Skips the name plus one separator character. Example: command "AREA_TAB=EX;X" and com
        // "AREA_TAB" give comIndex 0, comEndIndex 11, eleIndex 9, result ["EX"], and command
        // becomes ";X".
        var eleIndex = comIndex + com.Length + 1;
        // When nothing follows the name, the command still counts as found and is removed, but
        // result is empty.
        if (eleIndex < comEndIndex)
        {
            result = command.Substring(eleIndex, comEndIndex - eleIndex).Split(':');
        }
        else
        {
            result = new string[0];
        }

        // The removed span stops before the ';', so that separator stays in command.
        command = command.Remove(comIndex, comEndIndex - comIndex);

        return true;
    }

    /// <summary>
    /// Runs setup in a fixed order because each step feeds the next: progress supplies the star
    /// totals, area data feeds the area picker and windows, and the sounds must be loaded before
    /// the BGM plays.
    /// </summary>
    private IEnumerator InitCoroutine()
    {
        areaIndex = 0;
        stageIndex = 0;

        // Fixed pool of MAX_STAGE buttons; areas with fewer stages hide the extra buttons in
        // ButtonStageSetting.
        buttonStageList = new ButtonStage[MAX_STAGE];
        for (int i = 0; i < MAX_STAGE; ++i)
        {
            ButtonStage button = Instantiate(buttonStagePrefab) as ButtonStage;
            button.transform.parent = buttonStageGrid.transform;
            button.transform.localScale = Vector3.one;

            buttonStageList[i] = button;
        }
        // Lays out the new children; ButtonStageSetting later moves the button at index 14 away
        // from this layout.
        buttonStageGrid.Reposition();

        backgroundBundle = null;

        // The guard stays on until the area picker is initialized and any tab command is applied.
        touchGardCollider.enabled = true;

        Data_getMyProgress dataMyProgress = null;

        yield return AppConfig.LoadIconAtlas((b, a) => { iconAtlasBundle = b; iconAtlas = a; });
        yield return AppConfig.LoadMasterItem((list) => { mstItem = list; });

        // If the request fails, Failed stops this coroutine, so on the lines below dataMyProgress
        // has been set by the callback.
        yield return StartCoroutine(RequestGetMyProgressCoroutine((d) => { dataMyProgress = d; }));

        // Stored in Status so the area picker and unlock window read the same total.
        Status.instance.totalStar = dataMyProgress.total_star;
        nextRewardStar = dataMyProgress.next_reward;
        // ステージデータ取得
        yield return StartCoroutine(InitAreaDataCoroutine());

        // サウンド
        yield return StartCoroutine(LoadSoundCoroutine());
        SoundManager.PlayBGM(SoundManager.eBgmResource.RankAndStage);

        window.SetActive(false);

        // フェードイン開始
        {
            bool waitFlag = true;
            // The flag is cleared by the fade-in callback; the loop holds the area picker back
            // until the fade ends.
            LoadingManager.StartFadeIn(() => { waitFlag = false; });
            while (waitFlag) yield return null;
        }

        yield return areaSelectWindow.Init(areaStatusList, Status.instance.totalStar, nextRewardStar, OnAreaSelected, OnClickAreaSelectBack);

        // コマンドで指定されたエリアタブに切り替える。
        string[] areaTab;
        // An AREA_TAB command selects the starting tab; EVENT is honored only while an event is
        // held, and unknown values are ignored.
        if (TryGetCommandElements("AREA_TAB", out areaTab))
        {
            switch (areaTab[0])
            {
                case "STORY":
                    areaSelectWindow.SwitchTabStory();
                    break;

                case "EX":
                    areaSelectWindow.SwitchTabEX();
                    break;

                case "EVENT":
                    if (areaSelectWindow.isHoldEvent)
                    {
                        areaSelectWindow.SwitchTabEvent();
                    }
                    break;

                default:
                    break;
            }
        }

        touchGardCollider.enabled = false;

        // 画面を開く準備
        yield return StartCoroutine(OpenWindowsCoroutine(dataMyProgress));

        // Cleared after OpenWindowsCoroutine has used it for the login prompt, so it affects only
        // the first visit after that stage.
        isPlayLastStage = false;
    }

    /// <summary>
    /// Chooses the first screen: a retry reopens the replayed stage's info window, a return from a
    /// stage reopens the stage grid of the restored area, and otherwise the area picker opens.
    /// Afterwards it shows pending reward windows and, when its conditions hold, the login prompt.
    /// </summary>
    private IEnumerator OpenWindowsCoroutine(Data_getMyProgress dataMyProgress)
    {
        bool isRetry = Global.isStageRetry;

        // A next_reward of zero means no star reward remains. Example: next_reward 30 and
        // total_star 25 show 30 stars with 5 remaining.
        if (dataMyProgress.next_reward != 0)
        {
            nextRewardLabel.text = string.Format("勲章{0}個（残り{1}個）で{2}×{3}をGET！！",
                dataMyProgress.next_reward, dataMyProgress.next_reward - dataMyProgress.total_star,
                dataMyProgress.next_reward_item_name, dataMyProgress.next_reward_item_num);
        }
        else
        {
            nextRewardLabel.text = string.Format("勲章報酬コンプリート！！");
        }

        // エリアID ⇒ エリア番号（連番）
        int lastPlayAreaIndex = 0;
        // Converts the area id in Global.selectAreaId to its list position; if no entry matches,
        // position 0 is used.
        for (int i = 0; i < areaStatusList.Length; ++i)
        {
            if (areaStatusList[i].id == Global.selectAreaId)
            {
                lastPlayAreaIndex = i;
                break;
            }
        }

        // StartGame stores stageIndex + 1 as the stage id, so subtracting 1 restores the index; a
        // stored id of 3 gives index 2.
        if (isRetry && Global.selectStageId > 0)
        {
            areaIndex = lastPlayAreaIndex;
            stageIndex = Global.selectStageId - 1;

            // Cleared so the next visit does not retry again.
            Global.isStageRetry = false;

            yield return ChangeArea(areaIndex);

            yield return StartCoroutine(OpenStageInfoCoroutine());
        }
        else
        {
            // The scrolling reward text starts only on these paths; the retry path opens stage
            // info, which hides it.
            DispNextReward();

            // 通常遷移時
            if (isBackStage)
            {
                // areaIndex was already chosen by InitAreaDataCoroutine from the last selected or
                // the furthest area.
                yield return ChangeArea(areaIndex);

                yield return StartCoroutine(OpenWindow());
            }
            else
            {
                yield return areaSelectWindow.Open();
            }
        }

        StatusBar.Access(sb => sb.PlayIn());
        bottomAnimalsAnime.Play("BottomAnimalsIn");

        // Rewards granted since the last visit are shown after the screen is up, star rewards and
        // area rewards alike.
        if (dataMyProgress.rewards.Length > 0 || dataMyProgress.area_rewards.Length > 0)
        {
            yield return StartCoroutine(ShowRewardWindows(dataMyProgress));
        }

        // 無料の『はじまり』ステージを報酬時だけ解放時とクリア時にログイン促進ダイアログを表示する。

        if (areaStatusList[lastPlayAreaIndex].id == adviseLoginAreaId
            && isPlayLastStage && areaStatusList[lastPlayAreaIndex].isCompletedArea
            && !Status.instance.IsConnectFacebook())
        {
            // Reached only when the player just played the last stage of the area whose id is
            // adviseLoginAreaId, that area now counts as completed, and Facebook is not connected.
            yield return StartCoroutine(OpenAdviseLoginDialogCoroutine());
        }
    }

    private IEnumerator OpenAdviseLoginDialogCoroutine()
    {
        // アドバイス時のログイン促進ダイアログのカスタマイズ用
        using (AdviseLoginFacebookState state = new AdviseLoginFacebookState(AdviseLoginFacebookState.Keys.AdviceTo7))
        {
            // The state object is disposed when this coroutine leaves the using block, after the
            // dialog has closed and its callback has added any keys.
            yield return adviseLoginDialog.Open(r =>
            {
                // 通知したくないキーを設定する。
                if (adviseLoginDialog.noDispAll)
                {
                    state.AddKey(AdviseLoginFacebookState.Keys.NoDispAll);
                }

                // Keys are added before the result is handled, so they are in the state even when
                // the result moves the player to the title.
                OnFacebookAccessResult(r);
            }, state);
        }
        // StageSelectにもどる
    }

    /// <summary>
    /// Only an Inherited result leaves the scene; every other result keeps the player here.
    /// </summary>
    private void OnFacebookAccessResult(FacebookAccess.Result result)
    {
        // ニックネーム引きつぎ時はタイトルにもどる
        if (result == FacebookAccess.Result.Inherited)
        {
            StartCoroutine(MoveTitleCoroutine());
        }
    }

    /// <summary>
    /// Plays the out animations and fades out over 0.25. The fade callback stops the BGM, clears
    /// isBackStage so the next visit opens the area picker, and loads the Title scene.
    /// </summary>
    private IEnumerator MoveTitleCoroutine()
    {
        bool waitFlag = true;

        touchGardCollider.enabled = true;

        StatusBar.Access(sb => sb.PlayOut());
        bottomAnimalsAnime.Play("BottomAnimalsOut");

        DralaVanFade.StartFadeOut(() =>
        {
            SoundManager.StopBGM(DralaVanFade.GetFadeSpeed());
            isBackStage = false;
            LoadingManager.LoadLevel(Scene.Title);
            waitFlag = false;
        }, 0.25f);

        while (waitFlag) yield return null;

        touchGardCollider.enabled = false;
    }

    /// <summary>
    /// Posts the user id to star/getMyProgress and checks a flag each frame until one of the
    /// callbacks runs; on success the parsed progress goes to callBack.
    /// </summary>
    private IEnumerator RequestGetMyProgressCoroutine(System.Action<Data_getMyProgress> callBack)
    {
        bool waitFlag = true;

        int userID = Status.instance.userId;

        string url = "star/getMyProgress";
        var progressReq = new Dictionary<string, object>();
        progressReq["user_id"] = userID;

        ServerAccess.Request(url, progressReq, (result) =>
        {
            var ret = new Data_getMyProgress(result);

            // 通信の成功
            if (callBack != null)
            {
                callBack(ret);
            }

            waitFlag = false;

        }, (error) =>
        {
            // Failed stops all coroutines on this component, including this one and its caller,
            // then heads to the title.
            Failed(error);
            waitFlag = false;
        });

        while (waitFlag) yield return null;
    }

    /// <summary>
    /// One window instance shows both lists in turn, star rewards first and area rewards second;
    /// the player's item list is refreshed from the progress data before either is shown.
    /// </summary>
    private IEnumerator ShowRewardWindows(Data_getMyProgress dataMyProgress)
    {
        RewardWindow presentWindow = (RewardWindow)Instantiate(getRewardWindowPrefab);
        presentWindow.transform.parent = transform.parent;
        presentWindow.transform.localScale = Vector3.one;
        presentWindow.transform.position = Vector3.zero;

        Status.instance.itemList = dataMyProgress.item_list;
        Status.instance.ApplyParameter();

        yield return presentWindow.ShowRewardWindows(dataMyProgress.rewards, this.iconAtlas, this.mstItem);

        yield return presentWindow.ShowRewardWindows(dataMyProgress.area_rewards, this.iconAtlas, this.mstItem);
    }

    private IEnumerator SetBackgroundCoroutine()
    {
        AssetBundle tmpBundle = null;
        // The bundle name comes from the area's background path; a path "a01" gives
        // "stageselect/a01.unity3d", and the name is also recorded in Global.
        string texname = string.Format(AREA_BACKGROUND_PATH_FORMAT, areaStatusList[areaIndex].backGroundImagePath);
        Global.areaBackGroundImagePath = texname;

        yield return AssetBundleManager.GetAssetBundle(texname, bundle =>
        {
            tmpBundle = bundle;
        });

        if (null != tmpBundle)
        {
            backGround.mainTexture = tmpBundle.mainAsset as Texture2D;
        }

        // The previous bundle is released after the new texture has been assigned; the new bundle
        // then takes its place for the next swap or OnDestroy.
        if (null != backgroundBundle)
        {
            AssetBundleManager.Unload(backgroundBundle, true);
        }

        backgroundBundle = tmpBundle;
    }

    /// <summary>
    /// Fetches the area list and then the per-stage info, wraps each area in an AreaStatus, and
    /// chooses the starting areaIndex.
    /// </summary>
    private IEnumerator InitAreaDataCoroutine()
    {
        Data_getAreaList[] areaList = null;

        // エリア情報の取得
        yield return StartCoroutine(RequestGetAreaListCoroutine((r) => { areaList = r; }));
        yield return StartCoroutine(RequestGetAreaInfoCoroutine((r) => { areaInfoList = r; }));

        areaIndex = 0;

        areaStatusList = new AreaStatus[areaList.Length];
        for (int i = 0; i < areaStatusList.Length; ++i)
        {
            areaStatusList[i] = new AreaStatus(areaList[i]);
        }

        // 直前のエリアが開放済みかを確認
        frontAreaIndex = 0;
        // Starts at 1, so area 0 is the default. It takes the last unlocked Story area and stops
        // at the first unlocked Story area not yet completed. Example: areas 1 and 2 unlocked and
        // completed, area 3 unlocked but not completed give 3; locked and non-Story areas are
        // skipped.
        for (int i = 1; i < areaStatusList.Length; ++i)
        {
            // 開放済み
            if (areaStatusList[i].isUnlocked)
            {
                // 次のインデックスにすすむとき
                if (areaStatusList[i].areaType == AreaStatus.AreaType.Story)
                {
                    frontAreaIndex = i;

                    // クリアしていない場所が現在、最終プレイエリア
                    {
                        if (!areaStatusList[i].isCompletedArea)
                        {
                            break;
                        }
                    }
                }
            }
        }

        // ステージクリア後なので「進んだ位置」
        if (isPlayLastStage && frontAreaIndex != lastSelectAreaIndex)
        {
            // After the final stage of an uncompleted area was played, move to the furthest area
            // when it differs from the one last selected.
            areaIndex = frontAreaIndex;
        }
        // 初めて遊んだ場合
        else if (lastSelectAreaIndex == NONE_SELECT_AREA_INDEX)
        {
            // No area has been selected yet, so the furthest area is used.
            areaIndex = frontAreaIndex;
        }
        // 前回からの戻り
        else
        {
            // Otherwise the area selected on the previous visit is restored.
            areaIndex = lastSelectAreaIndex;
        }
    }

    /// <summary>
    /// Static, so it can be called without a StageSelect instance. It matches files by prefix in
    /// the base path's Assets/stage_info folder and parses the match as JSON; area 2 and stage 5
    /// give the pattern StageInfo_A002_S005*. With no match, callBack receives null.
    /// </summary>
    public static IEnumerator LoadStageInfoCoroutine(int areaID, int stageID, Action<Data_stageInfo> callBack)
    {
        Data_stageInfo info = null;

        string formatted = string.Format(STAGE_INFO_PATH_FORMAT, areaID, stageID);
        string[] fileList = Directory.GetFileSystemEntries(DralaVanFile.GetBasePath() + "Assets/stage_info", formatted);

        // 該当するファイルがあれば読み込む
        if (fileList.Length > 0)
        {
            // When several files match, only the first returned entry is read.
            string fileName = Path.GetFileName(fileList[0]);

            yield return DralaVanFile.Start((file) =>
            {
                string json = file.LoadText(1, "Assets/stage_info/" + fileName);

                object obj = MiniJSON.Json.Deserialize(json);
                info = new Data_stageInfo(obj);
            });
        }

        if (callBack != null) callBack(info);
    }

    /// <summary>
    /// Posts the user id to area/getAreaList, keeps the "area_list" field, and after the wait
    /// converts each element into a Data_getAreaList for callBack.
    /// </summary>
    private IEnumerator RequestGetAreaListCoroutine(Action<Data_getAreaList[]> callBack)
    {
        bool waitFlag = true;

        object result = null;

        string url = "area/getAreaList";
        var areaReq = new Dictionary<string, object>();
        areaReq["user_id"] = Status.instance.userId;

        ServerAccess.Request(url, areaReq, (o) =>
        {
            var areaData = new Data_base(o);
            result = areaData.getData("area_list");

            waitFlag = false;
        }, (error) =>
        {
            Failed(error);
            waitFlag = false;
        });

        while (waitFlag) yield return null;

        if (callBack != null)
        {
            // Reached only on success, since Failed stops this coroutine on error.
            callBack((result as List<object>).Select(o => new Data_getAreaList(o)).ToArray());
        }
    }

    /// <summary>
    /// Same pattern as RequestGetAreaListCoroutine, but for the "stage_list" field of
    /// area/newGetAreaInfo.
    /// </summary>
    private IEnumerator RequestGetAreaInfoCoroutine(Action<Data_getAreaInfo[]> callBack)
    {
        bool waitFlag = true;

        object result = null;

        string url = "area/newGetAreaInfo";
        var areaReq = new Dictionary<string, object>();
        areaReq["user_id"] = Status.instance.userId;

        ServerAccess.Request(url, areaReq, (o) =>
        {
            var areaData = new Data_base(o);
            result = areaData.getData("stage_list");

            waitFlag = false;
        }, (error) =>
        {
            Failed(error);
            waitFlag = false;
        });

        while (waitFlag) yield return null;

        if (callBack != null)
        {
            callBack((result as List<object>).Select(o => new Data_getAreaInfo(o)).ToArray());
        }
    }

    /// <summary>
    /// Queues the SE, jingle and BGM loads this scene uses, keeps every handle in soundList for
    /// StartGame to unload, and waits until ApplyRequest finishes them.
    /// </summary>
    private IEnumerator LoadSoundCoroutine()
    {
        SoundManager.eSeResource[] seList = new SoundManager.eSeResource[]
        {
            SoundManager.eSeResource.Decide,
            SoundManager.eSeResource.Cancel,
            SoundManager.eSeResource.Select,
            SoundManager.eSeResource.Dog,
            SoundManager.eSeResource.Back,
            SoundManager.eSeResource.Brilliant,
        };

        SoundManager.eJingleResource[] jingleList = new SoundManager.eJingleResource[]{
            SoundManager.eJingleResource.ItemGet
        };

        SoundManager.eBgmResource[] bgmList = new SoundManager.eBgmResource[]{
            SoundManager.eBgmResource.RankAndStage,
        };

        Array.ForEach(seList, (se) => { soundList.Add(SoundManager.RequestLoadSE(se)); });
        Array.ForEach(jingleList, (jingle) => { soundList.Add(SoundManager.RequestLoadJINGLE(jingle)); });
        Array.ForEach(bgmList, (bgm) => { soundList.Add(SoundManager.RequestLoadBGM(bgm)); });

        yield return SoundManager.ApplyRequest();
    }

    /// <summary>
    /// Logs the error, stops every coroutine started on this component, including the waiting
    /// request and whatever awaited it, then starts the move to the title.
    /// </summary>
    private void Failed(string error)
    {
        Debug.Log("error :: " + error);
        StopAllCoroutines();
        StartCoroutine(MoveTitleCoroutine());
    }

    /// <summary>
    /// Runs as the fade-out callback of PlayMain. It copies the selection into Global as an area id
    /// and a 1-based stage id, unloads this scene's sounds, and loads either the Story or the Game
    /// scene.
    /// </summary>
    private void StartGame()
    {
        Global.gameMode = Global.GameMode.Story;

        //ステージインデックスをマスターを参照するインデックスに変更
        Global.selectAreaId = areaStatusList[areaIndex].id;
        Global.selectStageId = stageIndex + 1;
        isPlayLastStage = false;

        // 未クリアのエリアの場合
        if (!areaStatusList[areaIndex].isCompletedArea)
        {
            StageInfoStatus[] workList = areaStatusList[areaIndex].stageStatusList;
            // Flags the final stage of an uncompleted area; with 10 stages that is index 9.
            if (stageIndex == workList.Length - 1) // 最終ステージならば
            {
                isPlayLastStage = true;
            }
        }

        foreach (SoundManager.ISoundHandle value in soundList)
        {
            value.RequestUnload();
        }

        soundList.Clear();

        // ストーリーの有無

        if (Global.stageInfoStatus.isExistStory)
        {
            // Global.stageInfoStatus decides whether the Story scene plays before the game, and
            // storyBeforeTheStartGame records that choice.
            Global.storyBeforeTheStartGame = true;
            LoadingManager.LoadLevel(Scene.Story);
        }
        else
        {
            Global.storyBeforeTheStartGame = false;
            LoadingManager.LoadLevel(Scene.Game);
        }
    }

    /// <summary>
    /// Makes the next InitAreaDataCoroutine fall back to the furthest unlocked area.
    /// </summary>
    public static void ResetLastSelectArea()
    {
        lastSelectAreaIndex = NONE_SELECT_AREA_INDEX;
    }

    /// <summary>
    /// ヘルプ処理
    /// </summary>
    private void OnClickStageSelectHelp()
    {
        SoundManager.PlaySE(SoundManager.eSeResource.Decide);
        DispHelp(stageSelectHelpTexture);
    }
    private void OnClickStageInfoHelp()
    {
        SoundManager.PlaySE(SoundManager.eSeResource.Decide);
        DispHelp(stageInfoHelpTexture);
    }
    private void OnClickAreaSelectHelp()
    {
        SoundManager.PlaySE(SoundManager.eSeResource.Decide);
        DispHelp(areaSelectHelpTexture);
    }
    /// <summary>
    /// Shows the help camera with the given image; OnClickHelpScreen hides it again.
    /// </summary>
    private void DispHelp(Texture texture)
    {
        helpDispCamera.gameObject.SetActive(true);
        helpDispTexture.mainTexture = texture;
    }
    private void OnClickHelpScreen()
    {
        SoundManager.PlaySE(SoundManager.eSeResource.Decide);
        helpDispCamera.gameObject.SetActive(false);
    }

    /// <summary>
    /// 戻るボタン押下
    /// </summary>
    private void OnClickBack()
    {
        SoundManager.PlaySE(SoundManager.eSeResource.Back);
        // The callback starts opening the area picker before CloseWindow deactivates the stage
        // grid window.
        StartCoroutine(CloseWindow(() =>
        {
            areaSelectWindow.Open(null);
        }));
    }

    /// <summary>
    /// エリア選択時
    /// </summary>
    private void OnAreaSelected(int index, UIAtlas areaAtlas, string spriteName)
    {
        StartCoroutine(AreaSelectedCoroutine(index, areaAtlas, spriteName));
    }

    /// <summary>
    /// A locked area closes the picker and opens the unlock window. An unlocked area closes the
    /// picker, waits for the area change, then opens the stage grid.
    /// </summary>
    private IEnumerator AreaSelectedCoroutine(int index, UIAtlas areaAtlas, string spriteName)
    {
        // 未解放の場合
        if (areaStatusList[index].isLocked)
        {
            // アンロックウィンドウを開く
            yield return areaSelectWindow.Close(null);
            OpenUnLockWindow(index, areaAtlas, spriteName);
        }
        // 解放済みの場合
        else
        {
            yield return areaSelectWindow.Close(null);

            // エリア変更
            yield return ChangeArea(index);

            // ステージ選択を開く
            StartCoroutine(OpenWindow());
        }
    }

    /// <summary>
    /// Reads the current star totals on every call. The shop button closes this window, runs the
    /// shop, and then reopens the window by calling this method again, so totals reflect any
    /// purchase.
    /// </summary>
    private YieldInstruction OpenUnLockWindow(int index, UIAtlas areaAtlas, string spriteName)
    {
        HideNextReward();

        return unLockWindow.Open(
                areaStatusList[index],
                index,
                areaAtlas,
                spriteName,
                Status.instance.totalStar,
                nextRewardStar,
                OnUnLockArea,
                OnBackUnLockWindow,
                () =>
                {
                    StartCoroutine(ShowShopCoroutine(() =>
                    {
                        return unLockWindow.Close(null);
                    }, () =>
                    {
                        // アンロック端末から購入し、戻ると開く
                        return OpenUnLockWindow(index, areaAtlas, spriteName);
                    }));
                });
    }

    /// <summary>
    /// Sets areaIndex at once, so code after the call sees the new area before the coroutine
    /// finishes; the returned coroutine lets callers wait for it.
    /// </summary>
    private YieldInstruction ChangeArea(int index)
    {
        areaIndex = index;
        return StartCoroutine(ChangeAreaCoroutine(index));
    }

    private IEnumerator ChangeAreaCoroutine(int index)
    {
        // Buttons and labels update before the background bundle loads.
        ButtonStageSetting(index);

        labelAreaName.text = areaStatusList[index].name;

        // エリアの概要
        areaOverviewLabel.text = areaStatusList[index].areaOverview;

        // The area is recorded as last selected only after the background has loaded.
        yield return StartCoroutine(SetBackgroundCoroutine());

        //最後に選択したエリアを記録
        lastSelectAreaIndex = index;

        Global.selectAreaType = areaStatusList[index].areaType;
    }

    public void OnClickAreaSelectBack()
    {
        // The area picker's back action leads to the title once the picker has closed.
        areaSelectWindow.Close(() =>
        {
            StartCoroutine(MoveTitleCoroutine());
        });
    }

    private void OnUnLockArea(int areaIndex)
    {
        StartCoroutine(AreaUnLockCoroutine(areaIndex));
    }

    /// <summary>
    /// Keeps the guard on while the unlock window closes, the area picker reopens and its unlock
    /// animation plays for the given area.
    /// </summary>
    private IEnumerator AreaUnLockCoroutine(int areaIndex)
    {
        touchGardCollider.enabled = true;

        yield return unLockWindow.Close(null);

        DispNextReward();

        yield return areaSelectWindow.Open(null);

        yield return areaSelectWindow.UnLockArea(areaIndex);

        touchGardCollider.enabled = false;
    }

    private void OnBackUnLockWindow()
    {
        // After the unlock window closes, the reward text restarts and the area picker reopens.
        unLockWindow.Close(() =>
        {
            DispNextReward();
            areaSelectWindow.Open(null);
        });
    }

    /// <summary>
    /// Sets up the button pool for one area. Buttons past its stage count are hidden; the others
    /// get their 1-based number, star count and last-stage flag. Among uncleared stages only the
    /// first stays selectable: clear_cd values 1,1,0,0 leave stage 3 as the uncleared stage to play
    /// and call DisableSelect on stage 4.
    /// </summary>
    private void ButtonStageSetting(int areaIndex)
    {
        bool wasClear = false;

        // 初期化
        for (int i = 0; i < MAX_STAGE; ++i)
        {
            // 存在しないステージの場合
            if (i >= areaStatusList[areaIndex].stageStatusList.Length)
            {
                buttonStageList[i].gameObject.SetActive(false);
            }
            else
            {
                int iStage = i; // index変わったら不味いのでここで避けておく
                // Matches the area id and the 1-based stage id.
                Data_getAreaInfo areaInfo = areaInfoList.FirstOrDefault(a => a.area_id == areaStatusList[areaIndex].id && a.stage_id == iStage + 1);
                buttonStageList[i].gameObject.SetActive(true);
                buttonStageList[i].Init(OnClickStage, i + 1, areaStatusList[areaIndex].areaType, areaInfo.stageStar, i == areaStatusList[areaIndex].stageStatusList.Length - 1);
                // Index 14 is the fifteenth and last pool button; it is placed 1.5 cell widths
                // right of the fourteenth instead of where the grid put it.
                if (i == 14)
                {
                    buttonStageList[i].transform.localPosition = buttonStageList[i - 1].transform.localPosition + (Vector3.right * buttonStageGrid.cellWidth * 1.5f);
                }
                // 次に遊べるステージのボタンのみ選択可能とする
                bool isPlayIdeal = (areaInfo.clear_cd != 1);
                if (isPlayIdeal)
                {
                    if (wasClear)
                    {
                        buttonStageList[i].DisableSelect();
                    }
                    else
                    {
                        // The first uncleared stage is left selectable, and this flag marks every
                        // later uncleared stage for DisableSelect.
                        wasClear = true;
                    }
                }
            }
        }
    }

    private void OnClickStage(ButtonStage button)
    {
        // Button stage ids are 1-based; stageIndex is zero-based.
        stageIndex = button.stageID - 1;

        StartCoroutine(CloseWindow(() =>
        {
            StartCoroutine(OpenStageInfoCoroutine());
        }));
    }

    /// <summary>
    /// Loads stage data lazily: a null entry in stageStatusList means not yet loaded, so the JSON
    /// and area info are fetched and stored with SetStageData; later opens reuse them.
    /// </summary>
    private IEnumerator OpenStageInfoCoroutine()
    {
        HideNextReward();

        AreaStatus areaStatus = areaStatusList[areaIndex];

        // エリア毎のステージ情報を読み込んでいない場合
        if (areaStatus.stageStatusList[stageIndex] == null)
        {
            Data_stageInfo stageInfo = null;
            yield return StartCoroutine(LoadStageInfoCoroutine(areaStatus.id, stageIndex + 1, (r) => { stageInfo = r; }));

            Data_getAreaInfo areaInfo = areaInfoList.FirstOrDefault(a => a.area_id == areaStatus.id && a.stage_id == stageIndex + 1);

            areaStatus.SetStageData(stageIndex, stageInfo, areaInfo);
        }

        // ステージ確認ウィンドウを開く
        stageInfoWindow.Init(
            areaStatus,
            areaStatus.stageStatusList[stageIndex],
            stageIndex,
            mstItem, iconAtlas,
            MoveShopForStageInfo,
            OpenItemSelect,
            PlayMain,
            () =>
            {
                // Back action: closes the window, discards held item choices, restarts the reward
                // text and reopens the stage grid.
                stageInfoWindow.Close(() =>
                {
                    // 保留してたアイテム情報の破棄
                    ItemManager.ClearItem();

                    // ステージ選択に戻る
                    DispNextReward();
                    StartCoroutine(OpenWindow());
                });
            }
        );

        yield return stageInfoWindow.Open(null);
    }

    private void MoveShopForStageInfo()
    {
        // The shop opens on the Cube tab when entered from stage info.
        Shop.firstTab = Shop.Tab.Cube;
        StartCoroutine(ShowShopCoroutine(() =>
        {
            return stageInfoWindow.Close(null);
        }, () =>
        {
            return stageInfoWindow.Open(null);
        }));
    }

    /// <summary>
    /// Stage info closes first, then a new item select window is created. Its back action reopens
    /// stage info and destroys that window.
    /// </summary>
    private void OpenItemSelect()
    {
        stageInfoWindow.Close(() =>
        {
            itemSelect = Instantiate(itemSelectPrefab) as ItemSelect;
            itemSelect.Init(
                    areaStatusList[areaIndex].stageStatusList[stageIndex],
                    mstItem, iconAtlas,
                    OnPushShopButtonItemSelect,
                    () =>
                    {
                        itemSelect.Close(() =>
                        {
                            stageInfoWindow.Open(null);
                            Destroy(itemSelect.gameObject);
                        });
                    }
                 );

            itemSelect.transform.parent = transform.parent;
            itemSelect.transform.localScale = Vector3.one;
            itemSelect.transform.position = Vector3.zero;
            itemSelect.Open(null);
        });
    }

    private void OnPushShopButtonItemSelect()
    {
        StartCoroutine(ShowShopCoroutine(() =>
        {
            return itemSelect.Close(null);
        }, () =>
        {
            return itemSelect.Open(null);
        }));
    }

    /// <summary>
    /// Closes the current window, plays the out animations and fades out, then opens the shop and
    /// waits until it reports exit. It then closes and deactivates the shop, fades back in, reopens
    /// the window and replays the in animations.
    /// </summary>
    private IEnumerator ShowShopCoroutine(Func<YieldInstruction> windowClose, Func<YieldInstruction> windowOpen)
    {
        if (windowClose != null)
        {
            yield return windowClose();
        }

        StatusBar.Access(sb => sb.PlayOut());
        bottomAnimalsAnime.Play("BottomAnimalsOut");

        // フェードアウト
        yield return DralaVanFade.StartFadeOut(null);

        // The bottom animals and ship sprite stay hidden while the shop is shown.
        bottomAnimalsAnime.gameObject.SetActive(false);
        shipFrontSprite.enabled = false;

        bool waitFlag = true;
        // The flag is cleared through backFromShopCallBack when the shop calls BackFromShop.
        OpenShop(() => { waitFlag = false; });
        while (waitFlag) yield return null;

        yield return shopInstance.Close(null);

        // フェードアウト
        yield return DralaVanFade.StartFadeOut(null);

        // Deactivated rather than destroyed, so OpenShopCoroutine reuses the same instance.
        shopInstance.gameObject.SetActive(false);

        bottomAnimalsAnime.gameObject.SetActive(true);
        shipFrontSprite.enabled = true;

        // フェードイン
        yield return DralaVanFade.StartFadeIn(null);

        if (windowOpen != null)
        {
            yield return windowOpen();
        }

        StatusBar.Access(sb => sb.PlayIn());
        bottomAnimalsAnime.Play("BottomAnimalsIn");
    }

    private void OpenShop(Action exitShopCallBack = null)
    {
        StartCoroutine(OpenShopCoroutine(exitShopCallBack));
    }

    private Action backFromShopCallBack;

    /// <summary>
    /// Stores the exit callback in a field, replacing any earlier one, then creates and initializes
    /// the shop on the first visit or reactivates it later.
    /// </summary>
    private IEnumerator OpenShopCoroutine(Action exitShopCallBack)
    {
        backFromShopCallBack = exitShopCallBack;

        LoadingManager.ShowLoading();

        if (shopInstance == null)
        {
            shopInstance = (Shop)Instantiate(shopPrefab, Vector3.zero, Quaternion.identity);

            shopInstance.transform.parent = transform.parent;
            shopInstance.transform.localScale = Vector3.one;
            yield return shopInstance.Init(BackFromShop);
        }
        else
        {
            shopInstance.gameObject.SetActive(true);
        }

        // Shop data is reloaded on every visit, not only on creation.
        yield return shopInstance.LoadData();

        // Shop.Open runs when the loading fade-in completes.
        LoadingManager.StartFadeIn(() =>
        {
            shopInstance.Open();
        });
    }

    private void BackFromShop()
    {
        if (backFromShopCallBack != null)
        {
            backFromShopCallBack();
        }
    }

    /// <summary>
    /// isBackStage makes the next visit reopen the stage grid; StartGame runs when the 0.25
    /// fade-out ends, while the BGM stops at the fade's speed.
    /// </summary>
    private void PlayMain()
    {
        isBackStage = true;

        // フェードアウト
        DralaVanFade.StartFadeOut(StartGame, 0.25f);
        SoundManager.StopBGM(DralaVanFade.GetFadeSpeed());
    }

    /// <summary>
    /// Plays the out animation with the guard on, runs the callback, then deactivates the window
    /// and releases the guard.
    /// </summary>
    private IEnumerator CloseWindow(Action callBack = null)
    {
        touchGardCollider.enabled = true;

        windowAnimation.Play("Popup_Out");
        while (windowAnimation.isPlaying) yield return null;

        if (callBack != null) callBack();

        window.SetActive(false);

        touchGardCollider.enabled = false;
    }

    /// <summary>
    /// Activates the window before its in animation and keeps the guard on until the animation and
    /// callback are done.
    /// </summary>
    private IEnumerator OpenWindow(Action callBack = null)
    {
        window.SetActive(true);
        windowAnimation.Play("Popup_In");

        touchGardCollider.enabled = true;

        while (windowAnimation.isPlaying) yield return null;

        if (callBack != null) callBack();

        touchGardCollider.enabled = false;
    }

    private void DispNextReward()
    {
        nextRewardObj.SetActive(true);
        // Started by name so that HideNextReward can stop it by name; Unity stops by name only
        // coroutines that were started by name.
        StartCoroutine("LoopNextRewardCoroutine");
    }

    private void HideNextReward()
    {
        StopCoroutine("LoopNextRewardCoroutine");
        nextRewardObj.SetActive(false);
    }

    #region テロップ
    /// <summary>
    /// Moves the reward label leftward forever from the zone's right edge and wraps it back once it
    /// has fully left the zone; HideNextReward stops it.
    /// </summary>
    private IEnumerator LoopNextRewardCoroutine()
    {
        // Label width in its parent's space: x scale times relative size.
        float labelWidth = nextRewardLabel.transform.localScale.x * nextRewardLabel.relativeSize.x;

        // ZoneのRectは GameObject.transform.localPositionを差っ引いて値が設定されている。
        float zoneLeft = nextRewardZone.transform.localPosition.x + nextRewardZone.clipRange.x - nextRewardZone.clipRange.z / 2;
        // Example: a zone at x 0 with clipRange x 0 and width 400 gives zoneLeft -200 and
        // zoneRight 200.
        float zoneRight = zoneLeft + nextRewardZone.clipRange.z;

        Vector3 startPos = new Vector3(zoneRight, nextRewardLabel.transform.localPosition.y, nextRewardLabel.transform.localPosition.z);
        nextRewardLabel.transform.localPosition = startPos;

        while (true)
        {
            // 120 units per second, independent of frame rate.
            float speed = Time.deltaTime * 120;
            nextRewardLabel.transform.localPosition += Vector3.left * speed;

            float labelRight = nextRewardLabel.transform.localPosition.x + labelWidth;
            // Treating localPosition as the label's left edge, once its right edge passes zoneLeft
            // it restarts at zoneRight.
            if (labelRight < zoneLeft)
            {
                nextRewardLabel.transform.localPosition = startPos;
            }

            yield return null;
        }
    }
    #endregion
}
