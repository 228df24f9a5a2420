/*
 * Notice screen that lists server notices as NoticePanel rows and handles each click by category.
 * Init loads the icon atlas and item master before creating one panel per entry. Open and Close
 * play the window animations with the touch guard up, and the back button either hides a visible
 * web view or reports the remaining unread count. Notice-type entries open a web view through the
 * callback set by SetRequestWebViewCallback, friend entries only mark themselves read, and present
 * entries claim rewards from the server and remove their panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;

public class Notice : MenuContents
{
    [SerializeField]
    private NoticePanel noticePanelPrefab;
    [SerializeField]
    private UIGrid grid;
    [SerializeField]
    private Transform webViewPos;
    [SerializeField]
    private GameObject window;
    [SerializeField]
    private GameObject anchor;
    [SerializeField]
    private Animation windowAnime;
    [SerializeField]
    private BoxCollider touchGard;
    [SerializeField]
    private RewardWindow presentWindowPrefab;

    private UIAtlas iconAtlas;
    private List<mst_item> mstItem;

    private UnityEngine.AssetBundle iconAtlasBundle;

    private List<NoticePanel> panelList;

    /// <summary>
    /// Unread count given to Open, lowered once per first click on an unread panel and handed to
    /// backCallBack; for example, Open(3, ...) followed by two unread clicks reports 1.
    /// </summary>
    private int noReadNum;
    private System.Action<int> backCallBack;

    private System.Func<string, UnityEngine.YieldInstruction> m_RequestWebViewCallback; // WebView要求コールバック

    [SerializeField]
    private BottomAnimals bottomAnimal;

    private UnityEngine.Camera uiCamera;

    private RewardWindow presentWindow;

    public void SetRequestWebViewCallback(System.Func<string, UnityEngine.YieldInstruction> urlCallback) { this.m_RequestWebViewCallback = urlCallback; }

    public YieldInstruction Init(Data_getInfo[] infoList) { return StartCoroutine(InitCoroutine(infoList)); }

    void OnDestroy()
    {
        // The bundle loaded in InitCoroutine is unloaded here, and the field is cleared so this
        // runs once.
        if (null != iconAtlasBundle) { AssetBundleManager.Unload(iconAtlasBundle, true); iconAtlasBundle = null; }
    }

    IEnumerator InitCoroutine(Data_getInfo[] infoList)
    {
        grid.gameObject.SetActive(true);

        this.panelList = new List<NoticePanel>();

        // 画像読み込み
        yield return AppConfig.LoadIconAtlas((bundle, atlas) =>
         {
             iconAtlasBundle = bundle;
             iconAtlas = atlas;
         });

        // mst_item取得
        yield return AppConfig.LoadMasterItem((list) =>
        {
            mstItem = list;
        });

        // 生成
        foreach (var info in infoList) { CreateNoticePanel(info); }
        grid.Reposition();
    }

    void CreateNoticePanel(Data_getInfo infoData)
    {
        // 生成
        NoticePanel panel = Instantiate(noticePanelPrefab) as NoticePanel;
        panel.transform.parent = grid.transform;
        panel.transform.localScale = Vector3.one;
        panel.Init(infoData, OnClickItem);

        // リストに登録
        this.panelList.Add(panel);
    }

    void ButtonBack()
    {
        SoundManager.PlaySE(SoundManager.eSeResource.Back);

        // While a web view is showing, back only hides it and shows the list again, and
        // backCallBack runs only when no web view is showing.
        if (DralaVanWebView.isShowing) {
            DralaVanWebView.Hide();
            grid.gameObject.SetActive(true);
        } else if (null != backCallBack) {
            backCallBack(noReadNum);
        }
    }

    void OnClickItem(NoticePanel item)
    {
        // 未読数を減らす
        if (!item.readFlg) {
            noReadNum--;
        }

        // cd is cast to Category, and a value outside the enum matches no case, so the click only
        // affects the unread count.
        switch ((NoticePanel.Category)item.infoData.cd)
        {
            case NoticePanel.Category.EVENT:
            case NoticePanel.Category.OFFICIAL_NOTICE:
            case NoticePanel.Category.CAMPAIGN:
                this.OnClickNoticeItem(item);
                break;
            case NoticePanel.Category.FRIEND:
                this.OnClickFriendItem(item);
                break;
            case NoticePanel.Category.PRESENT:
                this.OnClickPresentItem(item);
                break;
        }
    }

    //! お知らせ情報が押された時
    void OnClickNoticeItem(NoticePanel item) {
        SoundManager.PlaySE(SoundManager.eSeResource.Decide);

        // Without a web view callback nothing opens and the grid stays visible.
        if (this.m_RequestWebViewCallback != null) {
            // デフォルトでは WebView を表示する
            this.grid.gameObject.SetActive(false);
            this.StartCoroutine(this.ShowWebViewCoroutine(item));
        }
    }

    IEnumerator ShowWebViewCoroutine(NoticePanel item) {
        // 既読情報を送信
        if (!item.readFlg) {
            // This is awaited so the read is registered before the page opens.
            yield return this.RequestAlreadyReadRegist(
                item.infoData.mst_info_id,
                item.infoData.usr_user_message_id
            );
        }

        // InAppWebView 呼出
        var url = new DralaVanWebView.UrlBuilder(item.infoData.url)
                .AddParam("usr_user_id", Status.instance.userId)
                .AddParam("ulh", Status.instance.loginHash)
                .AddParam("mst_info_id", item.infoData.mst_info_id)
                .ToString();

        // Waits for the instruction the callback returns, then shows the list again.
        yield return this.m_RequestWebViewCallback(url);

        grid.gameObject.SetActive(true);
    }

    //! フレンド情報が押された時
    void OnClickFriendItem(NoticePanel item) {
        if (!item.readFlg) {
            // The request is started but not awaited.
            RequestAlreadyReadRegist(
                item.infoData.mst_info_id,
                item.infoData.usr_user_message_id
            );
        }
    }

    //! プレゼント情報が押された時
    void OnClickPresentItem(NoticePanel item) {
        SoundManager.PlaySE(SoundManager.eSeResource.Decide);

        // Clicking a present panel that is already read does nothing more, so each panel sends at
        // most one claim from this screen.
        if (item.readFlg) {
            return;
        }

        int userId = Status.instance.userId;

        var hash = new System.Collections.Generic.Dictionary<string, object>();
        hash["user_id"] = userId;
        hash["info_id"] = item.infoData.mst_info_id;
        hash["usr_user_message_id"] = item.infoData.usr_user_message_id;

        ServerAccess.Request("info/present", hash, (obj) =>
        {
            // 報酬ウィンドウ

            // ユーザ所持情報更新
            Data_base data = new Data_base(obj);

            System.Collections.Generic.List<
                object
            > rewards_object_list = data.getData("rewards") as System.Collections.Generic.List<object>;

            // Without a rewards list the panel stays, and only the read registration below runs.
            if (rewards_object_list != null)
            {
                Data_rewards[] rewards = rewards_object_list.Select(o => new Data_rewards(o)).ToArray();



                var itemList = ((System.Collections.Generic.List<object>)data.getData("item_list"))
                .Select(o => new Data_user_item(o)).ToList();

                int userCube = Data.GetInt(data, "user_cube", 0/*既定値*/);
                int userChip = Data.GetInt(data, "user_chip", 0/*既定値*/);

                // The user's item list is replaced with the returned one, and ApplyParameter runs
                // before the reward window opens.
                Status.instance.itemList = itemList;
                Status.instance.ApplyParameter();

                StartCoroutine(OpenPresentWindow(rewards, userCube, userChip));

                // リストから削除する
                this.panelList.Remove(item);

                Destroy(item.gameObject);

                // The grid repositions on its next update rather than at once, which closes the
                // gap left by the destroyed panel.
                this.grid.repositionNow = true; // グリッド更新
            }

            // This runs whether or not rewards were returned, and it is not awaited.
            RequestAlreadyReadRegist(
                item.infoData.mst_info_id,
                item.infoData.usr_user_message_id
            );
        }, null);
    }

    /*!
     *  @brief 既読情報送信
     */
    private YieldInstruction RequestAlreadyReadRegist(int mst_info_id, int usr_user_message_id) { return StartCoroutine(AlreadyReadRegistCoroutine(mst_info_id, usr_user_message_id)); }
    /// <summary>
    /// Ends only after the success or the error callback of info/regist clears waitFlag, so a
    /// caller that yields on it waits for either outcome; if neither callback runs, it keeps
    /// waiting.
    /// </summary>
    IEnumerator AlreadyReadRegistCoroutine(int mst_info_id, int usr_user_message_id) {
        // APIの仕様上同期的なのでここで待機させる
        bool waitFlag = true;

        var hash = new System.Collections.Generic.Dictionary<string, object>();
        hash["user_id"] = Status.instance.userId;
        hash["info_id"] = mst_info_id;
        hash["usr_user_message_id"] = usr_user_message_id;

        // APIへリクエスト
        ServerAccess.Request("info/regist", hash, (o) =>
        {
            waitFlag = false;
        }, (s) =>
        {
            waitFlag = false;
        });

        // 応答があるまで生きて待つ
        while (waitFlag) {
            yield return null;
        }
    }

    IEnumerator OpenPresentWindow(Data_rewards[] rewards, int user_cube, int user_chip)
    {
        if (rewards == null || rewards.Length == 0)
        {
            yield break;
        }

        // The reward window is created on first use under this object and reused for later
        // presents.
        if (presentWindow == null)
        {
            presentWindow = Instantiate(presentWindowPrefab) as RewardWindow;
            presentWindow.transform.parent = this.transform;
            presentWindow.transform.localPosition = Vector3.zero;
            presentWindow.transform.localScale = Vector3.one;
        }

        yield return presentWindow.ShowRewardWindows(rewards, iconAtlas, mstItem);
    }

    public YieldInstruction Close(Action callBack = null) { return StartCoroutine(CloseWindow(callBack)); }
    IEnumerator CloseWindow(Action callBack = null)
    {
        // touchGard stays enabled through the out animation and the callback, and is disabled only
        // just before the window is deactivated.
        touchGard.enabled = true;
        windowAnime.Play("Popup_Out");
        while (windowAnime.isPlaying)
        {
            yield return null;
        }

        StatusBar.Access(bar => bar.PlayOut());
        bottomAnimal.PlayOut();

        if (null != callBack)
        {
            callBack();
        }
        touchGard.enabled = false;
        window.SetActive(false);
    }

    public YieldInstruction Open(int noReadNum, Action<int> backCallBack, Action callBack = null)
    {
        // Both values are stored before the window opens, since ButtonBack and OnClickItem use
        // them.
        this.noReadNum = noReadNum;
        this.backCallBack = backCallBack;
        return StartCoroutine(OpenWindow(callBack));
    }
    IEnumerator OpenWindow(Action callBack = null)
    {
        window.SetActive(true);
        touchGard.enabled = true;
        windowAnime.Play("Popup_In");
        while (windowAnime.isPlaying)
        {
            yield return null;
        }

        if (null != callBack)
        {
            callBack();
        }
        touchGard.enabled = false;

        StatusBar.Access(
        bar =>
        {
            bar.gameObject.SetActive(true);
            bar.PlayIn();
        });
        bottomAnimal.PlayIn();
    }
}
