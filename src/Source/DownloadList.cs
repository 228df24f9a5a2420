/*
 * Turns the "download_list" array of a server response into DownloadData entries, each tied to the
 * given Downloader.
 */
using System.Collections.Generic;
using Beldarel;

public class DownloadList
{
	public List<DownloadData> datas { get; private set; }

	public DownloadList()
	{
		datas = null;
	}

	public void SetData(object obj, Downloader downloader)
	{
		Data_base jsonData = new Data_base(obj);
		// If the response has no list, datas stays null, and Downloader checks for that before
		// using it.
		if (jsonData.getData("download_list") == null)
		{
			return;
		}
		datas = new List<DownloadData>();
		List<object> list = jsonData.getData("download_list") as List<object>;
		foreach (object item in list)
		{
			DownloadData downloadData = new DownloadData();
			downloadData.SetData(item, downloader);
			datas.Add(downloadData);
		}
	}
}
