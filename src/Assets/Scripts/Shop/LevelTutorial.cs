/*
 * Runs a tutorial on the level shop in three stages: a series of explanation dialogs, then a
 * masked finger animation, then a closing dialog series after a level-up has finished. Run starts
 * the sequence as a coroutine. WillLevelUp stops the finger, and FinishLevelUp releases the wait
 * before the closing dialogs. m_IsRun reports whether the sequence is in progress.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Linq;

public class LevelTutorial : MonoBehaviour
{
    [SerializeField]
    GameObject m_Mask;
    [SerializeField]
    UISprite m_FingerImage;
    [SerializeField]
    protected Animation m_FingerAnim;
    [SerializeField]	DialogBase[] m_ExplainDialog;
    [SerializeField]	DialogBase[] m_EndExplainDialog;

    private Action<bool> callback;

    private bool m_DispEndDialog;

    public bool m_IsRun { get; private set; }

    void Awake()
    {
        m_IsRun = false;
        m_DispEndDialog = false;
    }

	void Start ()
    {
        m_FingerImage.gameObject.SetActive(false);
        m_Mask.gameObject.SetActive(false);
	}
	
	void Update ()
    {
        
	}

    /// <summary>
    /// Returns true only when every entry has user_animal_lv equal to 1. An empty array also yields
    /// true, because Any finds nothing.
    /// </summary>
    public bool CheckRun(Data_levelShop[] levelDatas)
    {
        bool isRun = false;
        if (levelDatas.Any(s => s.user_animal_lv != 1))
        {
            isRun = false;
        }
        else
        {
            isRun = true;
        }

        return isRun;
    }

    public void Run(Action<bool> callback = null)
    {
        this.callback = callback;
        StartCoroutine(RunCoroutine());
    }

    void StopFingerAnim()
    {
        m_FingerAnim.Stop("FingerMove");
        m_FingerImage.gameObject.SetActive(false);
        m_Mask.gameObject.SetActive(false);
    }

    IEnumerator RunCoroutine()
    {
        m_IsRun = true;

        yield return StartCoroutine(DispDialogSeriesCoroutine(m_ExplainDialog));
        
        m_FingerImage.gameObject.SetActive(true);
        m_Mask.gameObject.SetActive(true);
        m_FingerAnim.Play("FingerMove");
        
        // Continues only after the finger animation has stopped and FinishLevelUp has set
        // m_DispEndDialog. Either condition alone keeps waiting.
        while (m_FingerAnim.isPlaying || !m_DispEndDialog)
        {
            yield return null;
        }
        
        yield return StartCoroutine(DispDialogSeriesCoroutine(m_EndExplainDialog));

        m_IsRun = false;

        // m_IsRun has just been cleared, so the callback always receives false.
        if (callback != null)
        {
            callback(m_IsRun);
        }
    }

    IEnumerator DispDialogSeriesCoroutine(DialogBase[] dialogSeries)
    {
        // Null slots are skipped. Each dialog is opened and awaited until it reports closed before
        // the next one opens.
        foreach (var dialog in dialogSeries)
        {
            if (dialog != null)
            {
                OpenWindow(dialog);
                while (dialog.IsOpen()) { yield return null; };
            }
        }
    }

    void OpenWindow(DialogBase dispDialog)
    {
        dispDialog.gameObject.SetActive(true);
        // Any button result closes the dialog, which ends the wait in DispDialogSeriesCoroutine.
        dispDialog.Open(
            (int r) =>
            {
                SoundManager.PlaySE(SoundManager.eSeResource.Decide);
                dispDialog.Close(() => { });
            }
        );
    }

    public void WillLevelUp()
    {
        StopFingerAnim();
    }

    public void FinishLevelUp()
    {
        m_DispEndDialog = true;
    }
}
