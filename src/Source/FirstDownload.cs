/*
 * Starts the first-time download behind a loading animation and sets goNextTask, which callers
 * poll, when the Downloader reports completion.
 */
using System.Collections;
using UnityEngine;

public class FirstDownload : MonoBehaviour
{
	[SerializeField]
	private Downloader downloader;

	[SerializeField]
	private Animation loadAnim;

	public bool goNextTask
	{
		get;
		private set;
	}

	private void Awake()
	{
		goNextTask = false;
	}

	public void StartDownload()
	{
		goNextTask = false;
		loadAnim.gameObject.SetActive(true);
		downloader.Initialize(true, delegate
		{
			StartCoroutine(EndDownloadCoroutine());
		});
		loadAnim.Play("Loading01InAnim");
		// Queued so this clip plays after the intro clip ends.
		loadAnim.PlayQueued("Loading01PlayAnim");
	}

	private IEnumerator EndDownloadCoroutine()
	{
		loadAnim.gameObject.SetActive(false);
		goNextTask = true;
		yield break;
	}
}
