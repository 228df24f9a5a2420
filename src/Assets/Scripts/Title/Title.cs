/*
 * Drives the title screen: it shows unread-notice counts, banners, campaign images and a sale
 * icon, then routes button presses to other menus, scenes, web-view dialogs or the mail app. Each
 * time the component is enabled, EnableCoroutine refreshes the screen in order: notice list,
 * banners, sale icon, campaign images, floating animations, sounds, then the first-run top info.
 * Start separately loads the app config, which only the contact web view reads. The flag fields
 * are waited on by polling: server callbacks and dialog-close callbacks clear a local flag, and
 * the coroutine yields a frame at a time until it is cleared. The sound handles gathered in
 * m_SoundList are released before every scene load.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

public class Title : MenuContents
{
    /// <summary> 選択肢タイプ </summary>
    private enum eOptionButton
    {
        /// <summary>
        /// The order of these members matches the button index that the option window passes to
        /// OnClickOptionContents, so reordering them changes which button does what.
        /// </summary>
        Back,
        Help,
        UserInfo,
        Forum,
        Credit,
        UserPolicy
    };
    
    /// <summary> 窓：オプション画面 </summary>
    [SerializeField]
    private DialogBase m_OptionWindow = null;
    /// <summary> ラベルオブジェクト：バージョン </summary>
    [SerializeField]
    private UILabel m_VersionLabel = null;
    /// <summary> 数字のスプライト名 </summary>
    [SerializeField]
    private string[] m_NumSpriteNames = null;
    /// <summary> 数字のスプライト </summary>
    [SerializeField]
    private UISprite[] m_NumSprites = null;
    /// <summary> 9を超えた時に表示する9＋画像 </summary>
    [SerializeField]
    private UISprite m_SpriteOver = null;
    /// <summary> おしらせ数を表示するフレーム </summary>
    [SerializeField]
    private GameObject m_NoticeCountObj = null;
    /// <summary> ユニークIDラベル </summary>
    [SerializeField]
    private UILabel m_UniqueIdLabel = null;
    /// <summary> 表示されているUIをまとめたオブジェクト </summary>
    [SerializeField]
    private GameObject m_Offset = null;
    /// <summary> タイトル画面お知らせ窓 </summary>
    [SerializeField]
    private DialogBase m_TitleNoticeDialog = null;
    /// <summary> WebViewの表示範囲 </summary>
    [SerializeField]
    private Transform m_NoticeWebViewRange = null;
    /// <summary> おしらせ画面 </summary>
    [SerializeField]
    private Notice m_NoticePrefab = null;
    /// <summary> facebookログインを促すメッセージ窓 </summary>
    [SerializeField]
    private AdviseLoginFacebook m_AdviseLoginDialog = null;
    /// <summary> タッチガードコライダ </summary>
    [SerializeField]
    private BoxCollider m_TouchGardCollider = null;
    /// <summary> Facebookアクセス </summary>
    [SerializeField]
    private FacebookAccess m_FacebookAccess = null;
    /// <summary> バナー </summary>
    [SerializeField]
    private Banner m_Banner = null;
    /// <summary> セールアイコン </summary>
    [SerializeField]
    private SaleIcon m_SaleIcon = null;
    /// <summary> キャンペーンパネル </summary>
    [SerializeField]
    private GameObject m_CampaignObj = null;
    /// <summary> キャンペーン画像テクスチャ </summary>
    [SerializeField]
    private UITexture m_CampaignTexture = null;
    /// <summary> UIカメラ </summary>
    [SerializeField]
    private UICamera m_UiCamera = null;
    /// <summary> お問い合わせウィンドウ </summary>
    [SerializeField]
    private DialogBase m_ContactWindow = null;
	/// <summary> お問い合わせWebViewの表示範囲 </summary>
	[SerializeField]
	private Transform m_ContactWebViewRange = null;
    /// <summary> スコア表示アニメーション </summary>
    [SerializeField]
    private Animation m_AnimationScore = null;
    /// <summary> ストーリー表示アニメーション </summary>
    [SerializeField]
    private Animation m_AnimationStory = null;
    /// <summary> キャンペーンアニメーション </summary>
    [SerializeField]
    private Animation m_AnimationCampaign = null;
    /// <summary> お知らせボタンアニメーション </summary>
    [SerializeField]
    private Animation m_AnimationNotice = null;
    /// <summary> エスケープ終了確認ウィンドウ </summary>
    [SerializeField]
    private DialogBase m_EscapeDialog = null;
    
    /// <summary> タイトルお知らせ情報 </summary>
    private Data_titleInfo m_TitleInfoData;
    /// <summary> キャンペーン画像テクスチャ </summary>
    private List<Texture2D> m_CampaignTextureList;
    /// <summary> アプリ設定情報 </summary>
    private AppConfig.AppConfigData m_AppConfigData;
    /// <summary> 未読のおしらせ件数 </summary>
    private int m_NoReadNoticeNum;
    
    /// <summary> リソース読み込みリスト </summary>
    private List<SoundManager.ISoundHandle> m_SoundList = new List<SoundManager.ISoundHandle>();
    
    /// <summary> 資材請求読み込み専用：問い合わせ先アドレス </summary>
    private readonly string READONLY_ADDRESS = "support@contact.example";
    /// <summary> 資材請求読み込み専用：件名 </summary>
    private readonly string READONLY_SUBJECT = "【お問い合わせ】宇宙海賊ポップイ";
    /// <summary> 資材請求読み込み専用：本文 </summary>
    private readonly string READONLY_BODY = "--------お問い合わせについて----------" +
                                            "■お問い合わせ状況によっては返信までにお時間を要する場合が" +
                                            "ございますが、　長期間返信のない場合は、メールフィルタ等の" +
                                            "設定をお確かめの上もう一度お問い合わせください。" +
                                            "■お客様の個人情報は、原因の特定以外の用途で使用することは" +
                                            "ございません。" +
                                            "■お問い合わせの内容（下記にご記入ください）" +
                                            "--------システム情報（削除しないでください）--------";

	/// <summary> 起動時演出フラグ </summary>
	private static bool s_IsAppBeginning = true;

    #region MenuContents
    public override IEnumerator LoadCoroutine()
    {
        return base.LoadCoroutine();
    }
    
    private void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// Runs before Start on the first enable, so the refresh can begin before InitCoroutine has
    /// loaded the app config. It is started by name.
    /// </summary>
    private void OnEnable()
    {
        StartCoroutine("EnableCoroutine");
    }

    private void Start()
    {
        // ユーザーIDラベルを設定
        m_UniqueIdLabel.text = "ID:" + Status.instance.userUniqueId;

        // The version text is fixed here rather than read from the build settings.
        m_VersionLabel.text = "version 1.1.9.1";

        StartCoroutine("InitCoroutine");
    }
    #endregion

    private void Update()
    {
        // The Escape key is the Android back button under Unity, so this handles both keyboard and
        // device back presses.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (CanShowEscapeDialog() == true)
            {
                SoundManager.PlaySE(SoundManager.eSeResource.Decide);
                ShowEscapeDialog();
            }
        }
    }

    private bool CanShowEscapeDialog()
    {
        // Refuses while the title UI is hidden (for example while the notice screen replaces it),
        // while a fade is still running, or while any dialog is open. This keeps a second escape
        // dialog from stacking on another dialog.
        if (m_Offset.activeInHierarchy == false
        || DralaVanFade.IsEndFadeIn() == false
        || m_OptionWindow.IsOpen() == true
        || m_TitleNoticeDialog.IsOpen() == true
        || m_AdviseLoginDialog.IsOpen() == true
        || m_ContactWindow.IsOpen() == true
        || m_EscapeDialog.IsOpen() == true)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    ///   エスケープ確認ダイアログの表示
    /// </summary>
    private void ShowEscapeDialog()
    {
        // Button index 0 quits the application. Any other index only plays the cancel sound, and
        // in both cases the dialog is closed afterwards.
        m_EscapeDialog.Open((int num) => {
            if (num == 0)
            {
                SoundManager.PlaySE(SoundManager.eSeResource.Decide);
                Application.Quit();
            }
            else
            {
                SoundManager.PlaySE(SoundManager.eSeResource.Cancel);
            }

            m_EscapeDialog.Close();
        });
    }

    private void SetNoReadNoticeNum(int num)
    {
        m_NoReadNoticeNum = num;

        // The count overflows when it needs more digits than there are sprites. With two sprites
        // the limit is 10^2 = 100, so 100 or more shows the over sprite and hides every digit
        // sprite.
        bool over = (m_NoReadNoticeNum >= Mathf.Pow(10, m_NumSprites.Length));
        if (over == true)
        {
            m_SpriteOver.gameObject.SetActive(true);

            foreach (UISprite numSprite in m_NumSprites)
            {
                numSprite.gameObject.SetActive(false);
            }
        }
        else
        {
            m_SpriteOver.gameObject.SetActive(false);

            int rest = m_NoReadNoticeNum;
            // Digits are written least significant first, so m_NumSprites[0] is the ones digit.
            // For 37 with two sprites, [0] gets name index 7 and [1] gets index 3. For 5, [1]
            // still shows index 0, so a leading zero appears. m_NumSpriteNames must therefore hold
            // ten entries, one for each digit 0 to 9.
            for (int i = 0; i < m_NumSprites.Length; ++i)
            {
                m_NumSprites[i].spriteName = m_NumSpriteNames[rest % 10];
                rest /= 10;
                m_NumSprites[i].gameObject.SetActive(true);
            }
        }

        // The frame is switched on first and then hidden again for a count of zero, so it ends up
        // visible only when there is at least one unread notice.
        m_NoticeCountObj.SetActive(true);
        if (m_NoReadNoticeNum == 0)
        {
            m_NoticeCountObj.SetActive(false);
        }
    }

    private IEnumerator RequestInformationCoroutine()
    {
        bool waitFlag = true;

        Dictionary<string, object> noticeReq = new Dictionary<string, object>();
        noticeReq["user_id"] = Status.instance.userId;

        // No error callback is passed, so only a successful response clears waitFlag and lets the
        // loop below finish.
        ServerAccess.Request("info/getInfoList", noticeReq,
            (object o) => {
                SuccessTitleInfo(o);

                waitFlag = false;
            },
            null
        );

        while (waitFlag)
        {
            yield return null;
        }
    }

    private void SuccessTitleInfo(object obj)
    {
        // The parsed data is kept because SetBannerCoroutine later reads its banner list and
        // ShowNoticeCoroutine passes its notice list to the notice screen.
        m_TitleInfoData = new Data_titleInfo(obj);

        // A notice counts as unread when its read_flag is 0.
        int cnt = m_TitleInfoData.infoDatas.Count(n => n.read_flag == 0);
        SetNoReadNoticeNum(cnt);
    }

    private IEnumerator LoadResourceFilesCoroutine()
    {
        SoundManager.eBgmResource[] bgmList = new SoundManager.eBgmResource[] {
            SoundManager.eBgmResource.Title,
            SoundManager.eBgmResource.TitleMenu
        };
        // Each handle is kept in m_SoundList so that UnloadResourceFiles can release it before a
        // scene change.
        Array.ForEach(bgmList, bgm => {
            m_SoundList.Add(SoundManager.RequestLoadBGM(bgm));
        });

        SoundManager.eJingleResource[] jingleList = new SoundManager.eJingleResource[] {
			SoundManager.eJingleResource.ItemGet
		};
		Array.ForEach(jingleList, jng => {
			m_SoundList.Add(SoundManager.RequestLoadJINGLE(jng));
		});

		// Waits until every queued load has been applied, so that the title BGM is loaded before
		// it is played.
		yield return SoundManager.ApplyRequest();

        SoundManager.PlayBGM(SoundManager.eBgmResource.Title);
    }

    private void UnloadResourceFiles(bool keepTitleBgm)
    {
        foreach (SoundManager.ISoundHandle snd in m_SoundList)
        {
            // After the handles are released the list is cleared, so a later load starts from an
            // empty list instead of releasing the same handles twice.
            snd.RequestUnload();
        }

		m_SoundList.Clear();
    }

	#region Button
	/// <summary>
	/// スコアボタンを押した時の処理
	/// </summary>
	private void ButtonScore()
    {
        SoundManager.PlaySE(SoundManager.eSeResource.Decide);
        // The BGM fades out over the same duration as the screen fade, so sound and picture end
        // together before the ranking scene loads.
        SoundManager.StopBGM(DralaVanFade.GetFadeSpeed());
        
        DralaVanFade.StartFadeOut(LoadLevelRanking, 0.25f);
    }

	/// <summary>
	/// ストーリーボタンを押した時の処理
	/// </summary>
	private void ButtonStory()
    {
        SoundManager.PlaySE(SoundManager.eSeResource.Decide);
        SoundManager.StopBGM(DralaVanFade.GetFadeSpeed());

		// A player who has not yet seen the opening goes to it first. Otherwise the player goes
		// straight to stage select.
		if(!Opening.alreadyPlayed)
		{
			DralaVanFade.StartFadeOut(LoadLevelOpening, 0.25f);
		}
		else
		{
			DralaVanFade.StartFadeOut(LoadLevelStageSelect, 0.25f);
		}
	}

	/// <summary>
	/// レベルアップボタンを押した時の処理
	/// </summary>
	private void ButtonLvUp()
    {
        SoundManager.PlaySE(SoundManager.eSeResource.Decide);

        // 初期タブ指定
        Shop.firstTab = Shop.Tab.Level;

        // レベルアップ画面に遷移
        StartCoroutine(DispShopCoroutine(true));
    }

	/// <summary>
	/// ショップボタンを押した時の処理
	/// </summary>
	private void ButtonShop()
    {
        SoundManager.PlaySE(SoundManager.eSeResource.Decide);

        // 初期タブ指定
        Shop.firstTab = Shop.Tab.Cube;

        // ショップ画面に遷移
        StartCoroutine(DispShopCoroutine(true));
    }

    private IEnumerator DispShopCoroutine(bool showAdviseLogin)
    {
        FacebookAccess.Result facebookAccessResult = FacebookAccess.Result.None;

        // ダイアログを隠す
        m_AdviseLoginDialog.Hide();

        // この画面がアクティブになっていないと動作しない
        while (isActiveAndEnabled == false)
        {
            yield return null;
        }

        // 引数に応じてダイアログによる勧誘処理を行う
        if (showAdviseLogin == true)
        {
            // 状態を初期化
            AdviseLoginFacebookState state = new AdviseLoginFacebookState();
            state.Init();

            // Shows the login advice dialog repeatedly while the player is not logged in and the
            // last login attempt failed. Choosing "do not show" adds a key to the state, and that
            // state is passed back into the next call.
            do
            {
                yield return StartCoroutine(m_AdviseLoginDialog.ShowResultCoroutine(state));

                if (m_AdviseLoginDialog.noDispAll)
                {
                    state.AddKey(AdviseLoginFacebookState.Keys.NoDispAll);
                }

                facebookAccessResult = m_FacebookAccess.result;

            } while (DralaVanFacebook.Status == false && facebookAccessResult == FacebookAccess.Result.LoginFailed);
            state.Dispose();
        }

        // The shop opens only when the final result is not a failed login. When showAdviseLogin is
        // false the result stays None, so the shop opens directly.
        if (facebookAccessResult == FacebookAccess.Result.LoginFailed)
        {
            yield break;
        }

        // ショップ画面の表示処理を開始
        MenuManager.instance.ChangeMenuShop(BackFromShop);
    }

    private IEnumerator MoveTitleCoroutine()
    {
        bool waitFlag = true;

        // The touch guard collider blocks input during the fade and is switched off again only
        // after the fade callback has started the scene load.
        m_TouchGardCollider.enabled = true;
        
        DralaVanFade.StartFadeOut(() => {
            SoundManager.StopBGM(DralaVanFade.GetFadeSpeed());
            LoadingManager.LoadLevel(LoadingManager.eLevelKind.Select);
            waitFlag = false;
        }, 0.25f);

        while (waitFlag)
        {
            yield return null;
        }
        
        m_TouchGardCollider.enabled = false;
    }
    #endregion
    
	#region Option
	private void ButtonOption()
	{
		SoundManager.PlaySE(SoundManager.eSeResource.Decide);

		m_OptionWindow.Open(OnClickOptionContents);
	}

	private void OnClickOptionContents(int num)
	{
		// An index that matches no member is ignored. Forum opens the contact window, not the
		// forum menu.
		switch ((eOptionButton)num)
		{
		case eOptionButton.Back:
			SoundManager.PlaySE(SoundManager.eSeResource.Back);
			m_OptionWindow.Close();
			break;
		case eOptionButton.Help:
			ButtonHelp();
			break;
		case eOptionButton.UserInfo:
			ButtonUserInfo();
			break;
		case eOptionButton.Forum:
			ButtonContact();
			break;
		case eOptionButton.Credit:
			ButtonCredit();
			break;
		case eOptionButton.UserPolicy:
			OnClickUserPolicy();
			break;
		}
	}

	private void ButtonHelp()
	{
		SoundManager.PlaySE(SoundManager.eSeResource.Decide);

		// The option window is hidden inside the fade-out callback, so it stays on screen until
		// the fade has covered it.
		DralaVanFade.StartFadeOut(ChangeMenuHelp, 0.25f);
		SoundManager.StopBGM(DralaVanFade.GetFadeSpeed());
	}
	
	private void ChangeMenuHelp()
	{
		m_OptionWindow.Hide();

		// ヘルプ画面へ
		MenuManager.instance.ChangeMenuHelp();
	}

	private void ButtonUserInfo()
	{
		SoundManager.PlaySE(SoundManager.eSeResource.Decide);
		
		DralaVanFade.StartFadeOut(ChangeMenuUserInfo, 0.25f);
		SoundManager.StopBGM(DralaVanFade.GetFadeSpeed());
	}

	private void ChangeMenuUserInfo()
	{
		m_OptionWindow.Hide();
		
		// ユーザー情報画面へ
		MenuManager.instance.ChangeMenuUserInfo();
	}

	private void ButtonContact()
	{
		SoundManager.PlaySE(SoundManager.eSeResource.Decide);

		StartCoroutine(OpenContactCoroutine());
	}

	private IEnumerator OpenContactCoroutine()
	{
		// Yields on the value returned by Close so that the option window has finished closing
		// before the contact window opens.
		yield return m_OptionWindow.Close();

		bool waitFlag = true;

		// お問い合わせ画面を開く。
		m_ContactWindow.Open((int r) => {
			// Button 0 hides the web view and closes the window, and then the waiting loop below
			// ends. Any other button composes a mail and leaves the window open, so the player can
			// send more than once.
			if (r == 0)
			{
				SoundManager.PlaySE(SoundManager.eSeResource.Back);
				
				DralaVanWebView.Hide();

				m_ContactWindow.Close(() => {
					waitFlag = false;
				});
			}
			else
			{
				OnClickSendMail();
			}
		}, () => {
			// The second callback runs once the window is open. The web view is placed over
			// m_ContactWebViewRange, converted to screen space through the UI camera, and it is
			// shown only when the app config supplied a contact path.
			if (string.IsNullOrEmpty(m_AppConfigData.contact_url) == false)
			{
				Rect rect = Global.TransformToScreenRect(m_ContactWebViewRange, m_UiCamera.camera);

				string url = "https://server.example/" + m_AppConfigData.contact_url;

				// WebViewを開く。
				DralaVanWebView.Show(url, rect, OnReceiveWebMessage);
			}
		});

		while (waitFlag)
		{
			yield return null;
		}
	}

	private void OnClickSendMail()
	{
		SoundManager.PlaySE(SoundManager.eSeResource.Decide);

		// 送信内容
		string contactUniqueId = Status.instance.userUniqueId.ToString();
		string contactUserName = Status.instance.playerName;
		string contactDeviceModel = SystemInfo.deviceModel;
		string contactDeviceVersion = SystemInfo.operatingSystem;
		// The system block appends the user's unique ID, player name, device model and OS version,
		// one per line, after the fixed body text.
		string contactMail = READONLY_BODY	+ "\n[uId]" + contactUniqueId
											+ "\n[uName]" + contactUserName
											+ "\n[devName]" + contactDeviceModel
											+ "\n[devVer]" + contactDeviceVersion;
		SendMail(READONLY_ADDRESS, READONLY_SUBJECT, contactMail);
	}

	private static void SendMail(string address, string subject, string body)
	{
		// プレーンテキストを渡す。
		string url = string.Format("mailto:{0}?subject={1}&body={2}", address, Uri.EscapeDataString(subject), Uri.EscapeDataString(body));

		// メーラー起動。
		Application.OpenURL(url);
	}
	
	private void ChangeMenuForum()
	{
		m_OptionWindow.Hide();

		// フォーラム画面へ
		MenuManager.instance.ChangeMenuForum();
	}

	private void ButtonCredit()
	{
		SoundManager.PlaySE(SoundManager.eSeResource.Decide);

		DralaVanFade.StartFadeOut(ChangeMenuCredit, 0.25f);
		SoundManager.StopBGM(DralaVanFade.GetFadeSpeed());
	}

	private void ChangeMenuCredit()
	{
		m_OptionWindow.Hide();

		// クレジット画面へ
		MenuManager.instance.ChangeMenuCredit();
	}

	private void OnClickUserPolicy()
	{
		Application.OpenURL("http://www.terms.example/kiyaku/");
	}
	#endregion

	#region Notice

	private void ButtonNotice()
	{
		SoundManager.PlaySE(SoundManager.eSeResource.Decide);

		StartCoroutine(ShowNoticeCoroutine());
	}

	private IEnumerator ShowNoticeCoroutine()
	{
		// フェードアウト。
		yield return DralaVanFade.StartFadeOut(null);
		
		// オブジェクトを隠す。
		m_Offset.SetActive(false);

		// プレハブから生成。
		Notice noticeInstance = Instantiate(m_NoticePrefab) as Notice;

		// 親をつける。
		noticeInstance.transform.SetParent(transform.parent, false);

		// 初期化コルーチン。
		yield return noticeInstance.Init(m_TitleInfoData.infoDatas);
		SoundManager.PlayBGM(SoundManager.eBgmResource.TitleMenu);
		
		// フェードイン。
		yield return DralaVanFade.StartFadeIn(null);

		bool waitFlag = true;
		
		// Web表示のコールバックを登録。
		noticeInstance.SetRequestWebViewCallback(ShowWebDialog);

		// おしらせ画面を開く。
		noticeInstance.Open(m_NoReadNoticeNum, (int n) => {
			// 未読の件数を再設定。
			SetNoReadNoticeNum(n);

			waitFlag = false;
		});

		while (waitFlag)
		{
			yield return null;
		}

		// おしらせ画面を閉じる。
		yield return noticeInstance.Close();
		SoundManager.StopBGM(DralaVanFade.GetFadeSpeed());

		// フェードアウト。
		yield return DralaVanFade.StartFadeOut(null);

		// オブジェクト削除。
		Destroy(noticeInstance.gameObject);
		
		// オブジェクトを表示。
		m_Offset.SetActive(true);

        // Re-runs the whole enable refresh after the title UI is shown again, so counts, banners
        // and campaign images are requested anew.
        yield return StartCoroutine(EnableCoroutine());
	}

	/// <summary>
	/// ショップから戻って来た時の処理
	/// </summary>
	private void BackFromShop()
	{
		MenuManager.instance.ChangeMenuTitle();
	}
	#endregion

    #region Coroutine

    private IEnumerator InitCoroutine()
    {
        // アプリ設定情報のダウンロード
        yield return AppConfig.LoadAppConfigData((string json) => {
            // MiniJSON turns the JSON text into a string-to-object dictionary, which the
            // AppConfigData constructor then unpacks.
            Dictionary<string, object> appConfig = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
            
            // データを展開する。
            m_AppConfigData = new AppConfig.AppConfigData(appConfig);
        });
    }

	private IEnumerator EnableCoroutine()
    {
        // Must finish first: SetBannerCoroutine reads m_TitleInfoData, and the speaker animation
        // below tests m_NoReadNoticeNum, both of which this request fills in.
        yield return StartCoroutine(RequestInformationCoroutine());

        // バナー設定
        yield return StartCoroutine("SetBannerCoroutine");

		// セールアイコン表示
		if (Global.IsOpeningShopEvent())
		{
			m_SaleIcon.Show(Global.shopEventList);
		}
		else
		{
			m_SaleIcon.Hide();
		}

		// 前回のキャンペーンバナー切り替えコルーチンを止める
		StopCoroutine("CampaignSwitchingCoroutine");

		// キャンペーン画像ダウンロード
		yield return StartCoroutine(DownloadCampaignImageCoroutine());

		if (m_CampaignTextureList != null && m_CampaignTextureList.Count > 0)
		{
			// キャンペーンバナー表示
			m_CampaignObj.SetActive(true);

			// キャンペーンバナー切り替えコルーチン開始
			StartCoroutine("CampaignSwitchingCoroutine");
		}
		else
		{
			// キャンペーンバナーを非表示にする。
			m_CampaignObj.SetActive(false);
		}
        
        // バナー上下アニメーションスタート
        m_AnimationScore.Play("Floating");
        m_AnimationStory.Play("Floating");
        {
            AnimationState state = m_AnimationStory["Floating"];
            // The clips start at different points so the panels float out of step. With a 2-second
            // clip, the story panel starts between 0.4 and 0.8 seconds and the campaign panel
            // between 1.2 and 1.6 seconds.
            state.time = UnityEngine.Random.Range(state.length * 0.2f, state.length * 0.4f);
        }
        m_AnimationCampaign.Play("Floating");
        {
            AnimationState state = m_AnimationCampaign["Floating"];
            state.time = UnityEngine.Random.Range(state.length * 0.6f, state.length * 0.8f);
        }

        // 未読のお知らせがあればスピーカーアニメーション開始
        if (m_NoReadNoticeNum > 0)
        {
            m_AnimationNotice.Play("Speaker");
        }

        // 音楽データのダウンロード
        yield return StartCoroutine("LoadResourceFilesCoroutine");

		Data_topinfo[] topInfoList = null;

		// The flag is static, so it outlives this object. The top info is therefore requested only
		// on the first title display of each app run, not after returning from other screens.
		if(s_IsAppBeginning)
		{
			s_IsAppBeginning = false;

			yield return StartCoroutine(RequestTopInfoCoroutine((Data_topinfo[] r) => {
				topInfoList = r;
			}));
		}

		// The top-info dialogs are shown only after the screen has faded in.
		yield return LoadingManager.StartFadeIn();

		if(topInfoList != null)
		{
			yield return StartCoroutine(ShowTitleNoticeCoroutine(topInfoList));
		}
    }

	private IEnumerator DownloadCampaignImageCoroutine()
	{
		if (Global.IsOpeningScoreattackEvent())
		{
			if (m_CampaignTextureList != null)
			{
				// The textures from the previous download are destroyed before the list is
				// replaced, so repeated refreshes do not keep old images in memory.
				m_CampaignTextureList.ForEach(Destroy);
			}
			m_CampaignTextureList = new List<Texture2D>();

			foreach (Data_login.ScoreattackEvent ev in Global.scoreattackEventList)
			{
				// Images are downloaded one after another. An image whose download reports an
				// error is left out, so the list can be shorter than the event list.
				WWW dl = new WWW(ev.event_image_path);

				yield return dl;

				if (string.IsNullOrEmpty(dl.error) == true)
				{
					m_CampaignTextureList.Add(dl.texture);
				}
				dl.Dispose();
			}
		}
	}
	
	private IEnumerator CampaignSwitchingCoroutine()
	{
		// With no textures nothing is shown. With exactly one texture it is shown once and there
		// is no rotation loop.
		if (m_CampaignTextureList.Count == 0) yield break;

		m_CampaignTexture.mainTexture = m_CampaignTextureList[0];

		if (m_CampaignTextureList.Count <= 1) yield break;
		
		int dispIndex = 0;

		while (true)
		{
			yield return new WaitForSeconds(5.0f);

			// The index wraps every 5 seconds. With three textures it shows 0, 1, 2, 0 and so on.
			dispIndex = (dispIndex + 1) % m_CampaignTextureList.Count;

			m_CampaignTexture.mainTexture = m_CampaignTextureList[dispIndex];
		}
	}

	/// <summary>
	/// トップインフォ取得
	/// </summary>
	private class Data_topinfo : Data_base
	{
		public Data_topinfo(object obj) : base(obj)
		{
			// When the url key is missing it is left null, and ShowTitleNoticeCoroutine then skips
			// that entry.
			url = Data.GetString(this, "url", null);
		}

		/// <summary> URL </summary>
		public string url { get; private set; }
	}
    
	private IEnumerator RequestTopInfoCoroutine(Action<Data_topinfo[]> result)
	{
		bool waitFlag = true;

		Dictionary<string, object> infoReq = new Dictionary<string, object>();
		infoReq["usr_user_id"] = Status.instance.userId;
		
		ServerAccess.Request("topinfo/getInfoList", infoReq,
		                     (object obj) => {
			// The flag is cleared before the callback runs. The waiting loop only checks it on the
			// next frame, so the result is already stored when the coroutine resumes.
			waitFlag = false;
			
			// The response is expected to be a list, and each element is wrapped as a Data_topinfo
			// in the order it was received.
			Data_topinfo[] wsResult = (obj as List<object>).Select(o => new Data_topinfo(o)).ToArray();
			
			if (result != null)
			{
				result(wsResult);
			}
		},
		                     null
		                     );
		
		while (waitFlag)
		{
			yield return null;
		}
	}

	private IEnumerator ShowTitleNoticeCoroutine(Data_topinfo[] infoList)
	{
		foreach(Data_topinfo info in infoList)
		{
			if(string.IsNullOrEmpty(info.url))
			{
				continue;
			}

			// Each dialog is waited for, so the top-info pages appear one at a time in list order.
			yield return ShowWebDialog(info.url);
		}
	}

	private YieldInstruction ShowWebDialog(string url)
	{
		// Returns the started coroutine so that callers can yield on it to wait until the dialog
		// closes. The banner and notice callbacks start it without waiting.
		return StartCoroutine(ShowWebDialogCoroutine(url));
	}

	private IEnumerator ShowWebDialogCoroutine(string url)
	{
		bool isWait = true;

		// ダイアログを開く。
		yield return m_TitleNoticeDialog.Open((int r) => {
			SoundManager.PlaySE(SoundManager.eSeResource.Back);

			// WebViewを隠す。
			DralaVanWebView.Hide();
			
			// 閉じる。
			m_TitleNoticeDialog.Close(() => {
				isWait = false;
			});
		}, () => {
			// WebViewの矩形を求める。
			Rect rect = Global.TransformToScreenRect(m_NoticeWebViewRange, m_UiCamera.camera);
			// WebViewを開く。
			DralaVanWebView.Show(url, rect, OnReceiveWebMessage);
		});

		while(isWait)
		{
			yield return null;
		}
	}

	private void OnReceiveWebMessage(WebMediatorMessage message)
	{
		// Routes messages sent from inside the web view by their path. A path that matches no case
		// is ignored.
		switch(message.path)
		{
		case "/a_market":
			if(message.args.ContainsKey("URL"))
			{
				// Opens the URL from the message outside the app. The web view and its dialog stay
				// open.
				Application.OpenURL(message.args["URL"].ToString());
			}
			break;

		case "/topinfo_to_levelshop":
			// 遷移先
			{
				// WebViewを隠す。
				DralaVanWebView.Hide();

				// ダイアログを閉じる。
				m_TitleNoticeDialog.Close(() => {
					// 初期タブ指定
					Shop.firstTab = Shop.Tab.Level;
					// ショップ画面に遷移
					StartCoroutine(DispShopCoroutine(false));
				});
			}
			break;

		case "/topinfo_to_notice":
			// 遷移先
			{
				// WebViewを隠す。
				DralaVanWebView.Hide();

				// ダイアログを閉じる。
				m_TitleNoticeDialog.Close(() => {
					// おしらせ画面へ
					StartCoroutine(ShowNoticeCoroutine());
				});
			}
			break;
		
		case "/move_areaselect":
			// WebViewを隠す。
			DralaVanWebView.Hide();

			// エリアステージ画面への遷移
			if(message.args.ContainsKey("TAB"))
			{
				// Passes the tab argument on to stage select as a command. A TAB value of 3 gives
				// "AREA_TAB:3".
				StageSelect.command = "AREA_TAB:" + message.args["TAB"];
			}

			// ダイアログを閉じる。
			m_TitleNoticeDialog.Close(() => {
				SoundManager.StopBGM(DralaVanFade.GetFadeSpeed());
				DralaVanFade.StartFadeOut(LoadLevelStageSelect, 0.25f);
			});
			break;
		}
	}

	IEnumerator SetBannerCoroutine()
	{
		// When there is no banner data the banner is hidden. Otherwise it is activated only after
		// it reports that all of its settings are finished.
		if(m_TitleInfoData.bannerDatas != null)
		{
			// バナーをクリックしたときの処理を設定。
			m_Banner.SetClickCallback((string url) => {
				ShowWebDialog(url);
			});

			StartCoroutine(m_Banner.InitCoroutine(m_TitleInfoData.bannerDatas));
			while(m_Banner.finishAllSetting == false)
			{
				yield return null;
			}

			m_Banner.gameObject.SetActive(true);
		}
		else
		{
			m_Banner.gameObject.SetActive(false);
		}
	}
	#endregion

    #region Level
    private void LoadLevelRanking()
    {
        // The sound handles are released before the scene load begins.
        UnloadResourceFiles(false);
        LoadingManager.LoadLevel(LoadingManager.eLevelKind.Ranking);
    }

    private void LoadLevelStageSelect()
    {
        UnloadResourceFiles(false);
		// The last selected area is reset, so stage select does not reopen on the area that was
		// last selected.
		StageSelect.ResetLastSelectArea();
        LoadingManager.LoadLevel(LoadingManager.eLevelKind.StageSelect);
    }

    private void LoadLevelOpening()
    {
        UnloadResourceFiles(true);
        LoadingManager.LoadLevel(LoadingManager.eLevelKind.Opening);
    }
    #endregion
}
