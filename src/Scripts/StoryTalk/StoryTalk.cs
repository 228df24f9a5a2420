/*
 * Plays a scripted dialogue scene for the selected area and stage. It loads that stage's story
 * rows from master data and builds one hidden talk line per row, stacked downward inside a
 * draggable panel, then reveals the lines one at a time. Update drives a small state machine: Init
 * while loading, InitEnd once loaded, then Wait and PanelMove alternating for each line, and
 * finally End, which enables free scrolling and the next button. Tapping the force collider cuts
 * short the current wait or scroll. The skip path shows an optional summary popup, logs the view
 * to the server and fades to the next scene.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MiniJSON;


public class StoryTalk : MonoBehaviour
{
    /// <summary>
    /// Delay in seconds before the first line appears; it is applied only once, from InitEnd.
    /// </summary>
    private const float CONST_START_WAIT_TIME = 1f;

    /// <summary>
    /// Vertical gap in panel units between consecutive talk lines, and between dragTop and the
    /// first line.
    /// </summary>
    private const float CONST_LINE_SPACE = 32f;

    private const SoundManager.eBgmResource CONST_USE_BGM = SoundManager.eBgmResource.RankAndStage;

    /// <summary>
    /// Steps of the reveal state machine; Init is also set again during skip, which freezes Update
    /// while the summary popup is open.
    /// </summary>
    private enum eStep
    {
        Init,
        InitEnd,
        Wait,
        PanelMove,
        End,
    }

    [SerializeField]
    private StoryTalkIconAndBalloon iconAndBalloonPrefab;

    [SerializeField]
    private UIDraggablePanel dragPanel;

    [SerializeField]
    private BoxCollider dragCollider;

    [SerializeField]
    private BoxCollider m_forceNextTalkCollider;

    [SerializeField]
    private Transform dragTop;

    [SerializeField]
    private Transform dragBottom;

    [SerializeField]
    private UILabel areaNumLabel;

    [SerializeField]
    private UILabel stageNumLabel;

    [SerializeField]
    private UIButton m_btnSkip;

    [SerializeField]
    private UIButton m_btnNext;

    [SerializeField]
    private Transform m_trsTop;

    [SerializeField]
    private GameObject summaryPopupItemPrefab;

    [SerializeField]
    private UILabel summaryPopupItemPrefabLabel;
    
    [SerializeField]
    private UITexture backGround;

    private eStep m_Step;

    /// <summary>
    /// Set once the leave-scene sequence starts, so repeated skip presses start it only once; the
    /// server error callback clears it, which stops OnNextScene and lets a later press try again.
    /// </summary>
    private bool m_IsSkip;

    private int m_AreaID;

    private int m_StageID;

    private int m_UniqueId;

    /// <summary>
    /// Index into m_TalkList of the line currently being revealed; reaching Count means every line
    /// has been shown.
    /// </summary>
    private int m_SelectIndex;

    /// <summary>
    /// Seconds left before the current line is shown, counted down in Update.
    /// </summary>
    private float m_WaitSeconds;

    /// <summary>
    /// Remaining upward scroll distance for the panel, reduced each frame during PanelMove.
    /// </summary>
    private float m_MoveHeight;

    private List<TalkLineBase> m_TalkList;

    /// <summary>
    /// The first master row for this stage with a nonzero summary_flag, or null; its text fills the
    /// popup shown on skip.
    /// </summary>
    private Data_story_getList_summary m_SummaryData;

    /// <summary>
    /// Sound handles requested in LoadResources; the fade-out callback unloads and clears them
    /// before the scene changes.
    /// </summary>
    private List<SoundManager.ISoundHandle> soundList = new List<SoundManager.ISoundHandle>();

    /// <summary>
    /// Bundles are kept so OnDestroy can unload them.
    /// </summary>
    private AssetBundle m_BackgroundBundle;

    private AssetBundle m_FaceIconAtlasBundle;

    private UIAtlas m_FaceIconAtlas;

    /// <summary>
    /// Reads the selected stage from Global before Start runs; the colliders and the next button
    /// stay hidden until the state machine turns them on.
    /// </summary>
    private void Awake()
    {
        m_TalkList = new List<TalkLineBase>();
        m_AreaID = Global.selectAreaId;
        m_StageID = Global.selectStageId;

        m_Step = eStep.Init;
        dragCollider.gameObject.SetActive(false);
        m_forceNextTalkCollider.gameObject.SetActive(false);
        m_btnNext.gameObject.SetActive(false);
    }

    private void Start()
    {
        StartCoroutine(InitStoryTalkCoroutine());
    }

    private void OnDestroy()
    {
        // Unload is called with true, so the assets loaded from each bundle go too, and the atlas
        // reference is dropped with them.
        if (m_BackgroundBundle != null)
        {
            AssetBundleManager.Unload(m_BackgroundBundle, true);
            m_BackgroundBundle = null;
        }
        if (m_FaceIconAtlasBundle != null)
        {
            AssetBundleManager.Unload(m_FaceIconAtlasBundle, true);
            m_FaceIconAtlasBundle = null;
        }
        m_FaceIconAtlas = null;
    }

    private IEnumerator InitStoryTalkCoroutine()
    {
        // Area 100 gets a fixed label; any other id is zero-padded to four digits, so area 12
        // shows as 0012, and stage 3 shows as 03.
        if (m_AreaID == 100)
		{
			areaNumLabel.text = string.Format("ﾁｭｰﾄﾘｱﾙｴﾘｱ");
		}
		else
		{
			areaNumLabel.text = string.Format("エリア{0}", m_AreaID.ToString("0000"));
		}

        stageNumLabel.text = string.Format("ステージ{0}", m_StageID.ToString("00"));

        List<Data_story_getList_main> mainDataList = null;

        yield return DralaVanFile.Start((file) =>
        {
            // Each master row is parsed twice, once per data shape: the summary is the first row
            // for this stage with a nonzero summary_flag, and the main lines are all of this
            // stage's rows with flag 0, kept in master order.
            List<object> mst_story = Json.Deserialize(file.LoadText(1, "Assets/master/mst_story")) as List<object>;
            m_SummaryData = mst_story.Select(o => new Data_story_getList_summary(o)).FirstOrDefault(d => d.area_id == m_AreaID && d.stage_id == m_StageID && d.summary_flag != 0);
            mainDataList = mst_story.Select(o => new Data_story_getList_main(o)).Where(d => d.area_id == m_AreaID && d.stage_id == m_StageID).Where(d => d.summary_flag == 0).ToList();
        });

        yield return AssetBundleManager.GetAssetBundle("icon/story_face_icon_atlas.unity3d", (bundle) =>
        {
            m_FaceIconAtlasBundle = bundle;
        });
        // Runs after the bundle callback has stored the bundle; the atlas is a component on the
        // bundle's main GameObject.
        m_FaceIconAtlas = (m_FaceIconAtlasBundle.mainAsset as GameObject).GetComponent<UIAtlas>();

        foreach (var mainData in mainDataList)
        {
            TalkLineBase talkLine = CreateTalkLine(mainData, m_FaceIconAtlas);
            AddTalkLine(talkLine);
        }
        // Needs at least one main row, because Last and the m_TalkList index below both fail on an
        // empty list; OnNextScene reports the last row's id.
        m_UniqueId = mainDataList.Last().story_unique_id;
        // The drag area ends 400 units below the last line; the collider spans dragTop to
        // dragBottom, and its center moves down by half its height so the box hangs below its
        // origin. Example: top 0 and bottom -2000 give size 2000 and center -1000.
        dragBottom.localPosition = m_TalkList[m_TalkList.Count - 1].transform.localPosition + Vector3.down * 400;
        dragCollider.size = new Vector3(dragCollider.size.x, dragTop.localPosition.y - dragBottom.localPosition.y, dragCollider.size.z);
        dragCollider.center = new Vector3(dragCollider.center.x, -dragCollider.size.y / 2, dragCollider.center.z);
        // Starts the panel 1000 units down; PanelMove scrolls it back up as lines appear.
        dragPanel.MoveRelative(new Vector3(0, -1000));

        yield return StartCoroutine(LoadResources());

        // InitEnd is set only after resources finish loading, so the reveal starts with the BGM
        // and sound effects ready.
        m_Step = eStep.InitEnd;
        SoundManager.PlayBGM(CONST_USE_BGM);

        LoadingManager.StartFadeIn();
    }
    /// <summary>
    /// Starts every load before waiting on any, so the sounds and the background bundle load in
    /// parallel, and the loop that yields each one in turn ends when the slowest is done.
    /// </summary>
    private IEnumerator LoadResources()
    {
        List<YieldInstruction> waitList = new List<YieldInstruction>();

        // サウンドリクエスト
        soundList.Add(SoundManager.RequestLoadBGM(CONST_USE_BGM));
        soundList.Add(SoundManager.RequestLoadSE(SoundManager.eSeResource.Talk));
        waitList.Add(SoundManager.ApplyRequest());

        if (!string.IsNullOrEmpty(Global.areaBackGroundImagePath))
        {
            waitList.Add(StartCoroutine(LoadBackgroundCoroutine(Global.areaBackGroundImagePath)));
        }

        foreach (var wait in waitList)
        {
            yield return wait;
        }
    }
    /// <summary>
    /// The texture is read from the bundle's main asset only after the callback has stored the
    /// bundle.
    /// </summary>
    private IEnumerator LoadBackgroundCoroutine(string imagePath)
    {
        yield return AssetBundleManager.GetAssetBundle(imagePath, (bundle) => {
            m_BackgroundBundle = bundle;
        });
        backGround.mainTexture = m_BackgroundBundle.mainAsset as Texture2D;
    }

    #region state

    private void SetStepWait(float waitSeconds)
    {
        m_WaitSeconds = waitSeconds;
        m_Step = eStep.Wait;
    }

    private void SetStepPanelMove(float moveHeight)
    {
        m_MoveHeight = moveHeight;
        m_Step = eStep.PanelMove;
    }

    /// <summary>
    /// Hands control to the user: free dragging and the next button turn on, while tap-to-advance
    /// and skip turn off.
    /// </summary>
    private void SetStepEnd()
    {
        dragCollider.gameObject.SetActive(true);
        m_forceNextTalkCollider.gameObject.SetActive(false);
        m_btnSkip.gameObject.SetActive(false);
        m_btnNext.gameObject.SetActive(true);
        m_Step = eStep.End;
    }

    #endregion


    #region create

    private TalkLineBase CreateTalkLine(Data_story_getList_main data, UIAtlas faceIconAtlas)
    {
        StoryTalkIconAndBalloon result;
        result = Object.Instantiate(iconAndBalloonPrefab) as StoryTalkIconAndBalloon;
        result.Create(data, faceIconAtlas);
        return result;
    }

    /// <summary>
    /// Stacks lines down from dragTop: the first sits one gap below it, and each later line is
    /// placed so its top lies one gap below the previous line's bottom, after removing its own
    /// offset from top to origin. Example: previous bottom -300, gap 32, new top 0 and y 0 give y
    /// -332.
    /// </summary>
    private void AddTalkLine(TalkLineBase talkLine)
    {
        talkLine.transform.parent = dragPanel.transform;
        talkLine.transform.localScale = talkLine.transform.lossyScale;

        Vector3 localPos = talkLine.transform.localPosition;
        if (m_TalkList.Count <= 0)
        {
            localPos.y = dragTop.localPosition.y - CONST_LINE_SPACE;
        }
        else
        {
            localPos.y = (m_TalkList[m_TalkList.Count - 1].GetBottom() - CONST_LINE_SPACE) - (talkLine.GetTop() - localPos.y);
        }

        // Lines start closed; Update reveals each one with Show.
        talkLine.Close();
        talkLine.transform.localPosition = localPos;
        m_TalkList.Add(talkLine);
    }

    #endregion


    void Update()
    {
        switch (m_Step)
        {
            case eStep.Init:
                break;
            case eStep.InitEnd:
                // Runs for one frame only: it resets the index, enables tapping and starts the
                // first wait.
                m_SelectIndex = 0;
                m_forceNextTalkCollider.gameObject.SetActive(true);
                SetStepWait(CONST_START_WAIT_TIME);
                break;
            case eStep.Wait:
                m_WaitSeconds -= Time.deltaTime;
                if (m_WaitSeconds > 0)
                {
                    break;
                }
                TalkLineBase talkLine = m_TalkList[m_SelectIndex];
                talkLine.Show();
                float talkHeight = talkLine.GetHeight();
                // Adds the panel and m_trsTop offsets to the line's y minus its height, giving its
                // lower edge in one frame; the panel scrolls up by however far that edge lies
                // below -400, and never scrolls down. Example: -550 gives 150; -300 gives 0.
                float talkTop = talkLine.transform.localPosition.y - talkHeight + talkLine.transform.parent.transform.localPosition.y + m_trsTop.localPosition.y;
                SetStepPanelMove(Mathf.Max(0, -400f - talkTop));
                break;
            case eStep.PanelMove:
                if (m_MoveHeight > 0)
                {
                    // Eases out: each frame moves 8.8 × deltaTime of the remaining distance, and
                    // snaps to the end once 0.1 or less would remain. Example: 150 left at
                    // deltaTime 1/60 moves 22, leaving 128.
                    float v = m_MoveHeight * 8.8f * Time.deltaTime;
                    if (m_MoveHeight - v <= 0.1f)
                    {
                        v = m_MoveHeight;
                    }
                    m_MoveHeight -= v;
                    dragPanel.MoveRelative(new Vector3(0, v));
                }
                if (m_MoveHeight > 0)
                {
                    break;
                }
                ++m_SelectIndex;
                if (m_SelectIndex < m_TalkList.Count)
                {
                    // Each later line waits for its own display time; after the last line the
                    // scene goes to End.
                    SetStepWait(m_TalkList[m_SelectIndex].GetDispTime());
                }
                else
                {
                    SetStepEnd();
                }
                break;
        }
    }

    /// <summary>
    /// Tap handler: finishes the current line's animation, sets the wait or scroll to zero, then
    /// calls Update at once so the state advances in this frame; taps in any other step do nothing.
    /// </summary>
    private void OnForceNextTalk()
    {
        switch (m_Step)
        {
            case eStep.Wait:
                m_TalkList[m_SelectIndex].OnSkipAnim();
                m_WaitSeconds = 0;
                Update();
                break;
            case eStep.PanelMove:
                m_TalkList[m_SelectIndex].OnSkipAnim();
                // Applies the whole remaining scroll in a single move.
                dragPanel.MoveRelative(new Vector3(0, m_MoveHeight));
                m_MoveHeight = 0;
                Update();
                break;
        }
    }

    private void ButtonSkip()
    {
        SoundManager.PlaySE(SoundManager.eSeResource.Decide);
        StartCoroutine(OnSkipButtonCoroutine());
    }

    private IEnumerator OnSkipButtonCoroutine()
    {
        // Unless the scene is already at End, Init stops the reveal; if a summary exists, its text
        // is shown in a dialog and the coroutine waits until the dialog's close callback runs.
        if (m_Step != eStep.End)
        {
            m_Step = eStep.Init;

            if (m_SummaryData != null)
            {
                bool waitFlag = true;

                // すっとばしたときの演出時のポップアップ
                summaryPopupItemPrefabLabel.text = m_SummaryData.talk_text;
                PopupManager.OpenPopup(Popup.Kind.Dialog, summaryPopupItemPrefab, () =>
                {
                    waitFlag = false;
                });

                while (waitFlag)
                {
                    yield return null;
                }
            }
        }

        if (!m_IsSkip)
        {
            m_IsSkip = true;
            StartCoroutine(OnNextScene());
        }
    }

    /// <summary>
    /// Sends the view log with the last line's id, then waits for the success callback or for
    /// m_IsSkip to be cleared by the error callback; on error it returns without leaving, so skip
    /// can be pressed again.
    /// </summary>
    private IEnumerator OnNextScene()
    {
        bool isDone = false;
        Dictionary<string, object> hash = new Dictionary<string, object>();
        hash["user_id"] = Status.instance.userId;
        hash["area_id"] = m_AreaID;
        hash["stage_id"] = m_StageID;
        hash["story_unique_id"] = m_UniqueId;
        ServerAccess.Request("logstoryview/regist", hash, _ => isDone = true, OnApiCallbackLogStoryViewRegist);
        while (!isDone && m_IsSkip)
        {
            yield return null;
        }
        if (!m_IsSkip)
        {
            yield break;
        }
        // サウンド停止
        SoundManager.StopBGM(DralaVanFade.GetFadeSpeed());

        // Sounds are released and the next scene is chosen only after the fade-out ends;
        // storyBeforeTheStartGame is consumed once and leads to the map, otherwise the first
        // tutorial map or home.
        DralaVanFade.StartFadeOut(() =>
        {
            // サウンド破棄
            foreach (var sound in soundList)
            {
                sound.RequestUnload();
            }
            soundList.Clear();

            if (Global.storyBeforeTheStartGame)
            {
                Global.storyBeforeTheStartGame = false;
                LoadingManager.LoadLevel(Scene.Resource.Map);
            }
            else
            {
                LoadingManager.LoadLevel(Global.IsFirstTutorial() ? Scene.Resource.FirstTutorialMap : Scene.Resource.Home);
            }
        }, 0.25f);

        yield return null;
    } 

    void OnApiCallbackLogStoryViewRegist(string error)
    {
        m_IsSkip = false;
    }
}
