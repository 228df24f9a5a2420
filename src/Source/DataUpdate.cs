/*
 * Runs the update-download screen. Init decides whether this is the first download and picks the
 * heading sprite. StartDownload starts the Downloader, subscribes the percent label and opens the
 * how-to-play panel. When the Downloader reports completion, EndDownloadCoroutine hides the
 * progress UI and shows the next button. The button handler closes how-to-play, and that close
 * callback sets goNextTask, which outside code polls.
 */
using UnityEngine;

public class DataUpdate : MonoBehaviour
{
	private bool m_IsFirstDL;

	[SerializeField]
	private HowToPlay howToPlay;

	[SerializeField]
	private GameObject nextStartButton;

	[SerializeField]
	private UISprite downloadTextImg;

	[SerializeField]
	private GameObject[] downloadDot;

	[SerializeField]
	private UILabel loadPercent;

	[SerializeField]
	private Downloader downloader;

	[SerializeField]
	private Animation bottomAnimalsAnime;

	public bool goNextTask
	{
		get;
		private set;
	}

	private void Awake()
	{
		goNextTask = false;
	}

	public void Init()
	{
		// A master version of zero or less means nothing has been downloaded yet, so this run
		// counts as the first download.
		m_IsFirstDL = Status.instance.masterVersion <= 0;
		InitHowToPlay();
		nextStartButton.SetActive(false);
		downloadTextImg.spriteName = ((!m_IsFirstDL) ? "loading000_0003" : "loading000_0004");
		downloadTextImg.transform.localScale = Global.GetSpriteDefaultScale(downloadTextImg);
	}

	public void StartDownload()
	{
		goNextTask = false;
		downloader.gameObject.SetActive(true);
		downloadTextImg.enabled = true;
		loadPercent.gameObject.SetActive(true);
		downloader.AddPercentChangeEvent(UpdateDownloadPercent);
		downloader.Initialize(false, delegate
		{
			StartCoroutine(EndDownloadCoroutine());
		});
		howToPlay.Init();
		howToPlay.Open(delegate
		{
			bottomAnimalsAnime.Play("BottomAnimalsIn");
		});
		// Started by name so that EndDownloadCoroutine can stop it with StopCoroutine("Wink").
		StartCoroutine("Wink", 1f);
	}

	private System.Collections.IEnumerator EndDownloadCoroutine()
	{
		if (m_IsFirstDL)
		{
			PartytrackBypass.sendEvent(PartytrackBypass.eEvent.download_finish);
		}
		downloader.RemovePercentChangeEvent(UpdateDownloadPercent);
		downloader.gameObject.SetActive(false);
		StopCoroutine("Wink");
		ChangeDispEndDownload();
		// Keeps the coroutine running until SettingStateNextTask sets the flag after the player
		// presses the next button.
		while (!goNextTask)
		{
			yield return false;
		}
	}

	private void ButtonEndDownLoad()
	{
		SoundManager.PlaySE(SoundManager.eSeResource.Decide);
		// goNextTask is set from the Close callback, not here, so it turns true only when the
		// panel has finished closing.
		howToPlay.Close(SettingStateNextTask);
	}

	private void UpdateDownloadPercent(float nowPercent)
	{
		// "P0" formats a 0–1 fraction as a whole percentage, so 0.25 shows as 25 percent.
		loadPercent.text = nowPercent.ToString("P0");
	}

	private void InitHowToPlay()
	{
		howToPlay.gameObject.SetActive(true);
		// Assigning a parent keeps world scale by changing localScale, so the scale is reset to
		// one right after.
		howToPlay.transform.parent = base.transform.parent;
		howToPlay.transform.localScale = Vector3.one;
		howToPlay.Init();
	}

	private System.Collections.IEnumerator Wink(float waitSecond)
	{
		WaitForSeconds wait = new WaitForSeconds(waitSecond);
		// Each cycle hides every dot, waits, then lights the dots one at a time with a wait after
		// each. With three dots and one second, a cycle takes four seconds.
		while (true)
		{
			System.Array.ForEach(downloadDot, delegate(GameObject o)
			{
				o.SetActive(false);
			});
			yield return wait;
			foreach (GameObject dot in downloadDot)
			{
				dot.SetActive(true);
				yield return wait;
			}
		}
	}

	private void ChangeDispEndDownload()
	{
		downloadTextImg.enabled = false;
		for (int i = 0; i < downloadDot.Length; i++)
		{
			downloadDot[i].SetActive(false);
		}
		loadPercent.gameObject.SetActive(false);
		nextStartButton.SetActive(true);
	}

	private void SettingStateNextTask()
	{
		bottomAnimalsAnime.Play("BottomAnimalsOut");
		howToPlay.gameObject.SetActive(false);
		nextStartButton.SetActive(false);
		goNextTask = true;
	}
}
