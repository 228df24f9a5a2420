/*
 * Fetches the download list and downloads its entries in order, resuming after an interruption.
 * InitCoroutine loads any saved master version and requests the list. SuccessGetList queues the
 * entries and drops saved progress when the server version differs. StartDownload skips URLs
 * already recorded, saves the version, downloads each file, saves its URL and reports progress.
 * When all are done it saves user data, deletes both resume files and calls the end callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Beldarel;
using MiniJSON;
using UnityEngine;

public class Downloader : MonoBehaviour
{
	private const string CONST_GET_DOWNLOAD_LIST_URL = "download/downloadList";

	private const string CONST_SAVE_VERSION = "Download/master_version";

	private const string CONST_SAVE_LIST = "Download/downloadList";

	/// <summary>
	/// When true, Status.masterVersion is left as it is at the end.
	/// </summary>
	private bool m_IsFirstDownload;

	private float m_Progress;

	/// <summary>
	/// Version from the server response or the saved resume file. It is compared with
	/// ServerAccess.master_version to decide whether saved progress still applies.
	/// </summary>
	private int m_UpdateMasterVersion;

	private DownloadList m_DownloadList;

	private List<DownloadData> m_NowDownloading;

	private string m_EndDownloadList;

	private Action m_EndDownload;

	[SerializeField]
	private UISlider progressBar;

	private event UpdatePercent m_UpdateDownloadPercent;

	public bool isDone { get; private set; }

	private void Awake()
	{
		progressBar.gameObject.SetActive(false);
	}

	private void Start()
	{
	}

	private void Update()
	{
	}

	public void Initialize(bool isFirst, Action end)
	{
		StartCoroutine(InitCoroutine(isFirst, end));
	}

	private IEnumerator InitCoroutine(bool isFirst, Action end)
	{
		m_IsFirstDownload = isFirst;
		m_NowDownloading = new List<DownloadData>();
		m_EndDownload = end;
		m_EndDownloadList = string.Empty;
		// The version file is deleted when a download completes, so it exists only if an earlier
		// run stopped partway.
		if (DralaVanFile.Exists(CONST_SAVE_VERSION))
		{
			yield return LoadMasterVersion();
		}
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		// A first download sends user id 0.
		dictionary.Add("user_id", (!isFirst) ? Status.instance.userId : 0);
		dictionary.Add("os_type", Global.deviceCd);
		dictionary.Add("master_version", Status.instance.masterVersion);
		dictionary.Add("first_flag", isFirst ? 1 : 0);
		ServerAccess.Request(CONST_GET_DOWNLOAD_LIST_URL, dictionary, SuccessGetList, FailedGetList);
	}

	private void SuccessGetList(object obj)
	{
		m_DownloadList = new DownloadList();
		m_DownloadList.SetData(obj, this);
		if (m_DownloadList.datas != null)
		{
			m_NowDownloading.AddRange(m_DownloadList.datas);
		}
		// Saved progress belongs to another version, so both resume files are deleted and every
		// entry downloads again.
		if (m_UpdateMasterVersion != ServerAccess.master_version)
		{
			if (DralaVanFile.Exists(CONST_SAVE_VERSION))
			{
				DralaVanFile.Delete(CONST_SAVE_VERSION);
			}
			if (DralaVanFile.Exists(CONST_SAVE_LIST))
			{
				DralaVanFile.Delete(CONST_SAVE_LIST);
			}
		}
		m_UpdateMasterVersion = ServerAccess.master_version;
		StartCoroutine(StartDownload());
	}

	private void FailedGetList(string error)
	{
	}

	private IEnumerator StartDownload()
	{
		if (IsResumeDownload())
		{
			yield return ResumeDownload();
		}
		// Written before any file is fetched, so an interrupted run can be matched against the
		// server version on the next start.
		yield return WriteMasterVersion();
		int totalDownloads = m_NowDownloading.Count;
		if (totalDownloads > 0)
		{
			progressBar.gameObject.SetActive(true);
			progressBar.sliderValue = 0f;
		}
		else
		{
			progressBar.gameObject.SetActive(false);
		}
		int index = 0;
		while (index < totalDownloads)
		{
			DownloadData ddata = m_NowDownloading[index];
			yield return StartCoroutine(ddata.Download());
			// A URL is recorded only after its file is saved, so a resumed run skips finished
			// files but fetches the interrupted one again.
			m_EndDownloadList = m_EndDownloadList + ddata.download_url + "\n";
			yield return DralaVanFile.Start(delegate(DralaVanFile file)
			{
				file.SaveText(1, CONST_SAVE_LIST, m_EndDownloadList, true);
			});
			// With four files, progress after the second is (1+1)/4 = 0.5.
			m_Progress = (float)(index + 1) / (float)totalDownloads;
			progressBar.sliderValue = m_Progress;
			if (this.m_UpdateDownloadPercent != null)
			{
				this.m_UpdateDownloadPercent(m_Progress);
			}
			index++;
		}
		if (!m_IsFirstDownload)
		{
			Status.instance.masterVersion = m_UpdateMasterVersion;
		}
		yield return Status.instance.SaveUserData();
		if (DralaVanFile.Exists(CONST_SAVE_VERSION))
		{
			DralaVanFile.Delete(CONST_SAVE_VERSION);
		}
		if (DralaVanFile.Exists(CONST_SAVE_LIST))
		{
			DralaVanFile.Delete(CONST_SAVE_LIST);
		}
		// Cleared after the call, so the callback runs at most once per Initialize.
		if (m_EndDownload != null)
		{
			m_EndDownload();
			m_EndDownload = null;
		}
	}

	private bool IsResumeDownload()
	{
		return DralaVanFile.Exists(CONST_SAVE_LIST);
	}

	private YieldInstruction ResumeDownload()
	{
		return DralaVanFile.Start(delegate(DralaVanFile file)
		{
			m_EndDownloadList = file.LoadText(1, CONST_SAVE_LIST);
			foreach (string url in m_EndDownloadList.Split('\n'))
			{
				if (!string.IsNullOrEmpty(url))
				{
					// Entries are matched by exact URL. Recorded URLs missing from the current
					// list are ignored.
					DownloadData downloadData = m_NowDownloading.FirstOrDefault((DownloadData d) => d.download_url.Equals(url));
					if (downloadData != null)
					{
						m_NowDownloading.Remove(downloadData);
					}
				}
			}
		});
	}

	private YieldInstruction WriteMasterVersion()
	{
		return DralaVanFile.Start(delegate(DralaVanFile file)
		{
			file.SaveText(1, CONST_SAVE_VERSION, m_UpdateMasterVersion.ToString(), true);
		});
	}

	public YieldInstruction LoadMasterVersion()
	{
		return DralaVanFile.Start(delegate(DralaVanFile file)
		{
			string text = file.LoadText(1, CONST_SAVE_VERSION);
			m_UpdateMasterVersion = int.Parse(text);
		});
	}

	public void AddPercentChangeEvent(UpdatePercent addEvent)
	{
		// The new handler is called at once with the current progress, so it shows the right value
		// before the next update.
		addEvent(m_Progress);
		this.m_UpdateDownloadPercent += addEvent;
	}

	public void RemovePercentChangeEvent(UpdatePercent removeEvent)
	{
		this.m_UpdateDownloadPercent -= removeEvent;
	}
}
