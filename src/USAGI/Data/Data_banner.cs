/*
 * Holds one campaign banner entry, read from the wrapped dictionary when constructed;
 * Data_titleInfo builds its bannerDatas array from these.
 */
using System;

using UnityEngine;
using Object = UnityEngine.Object;

public class Data_banner : Data_base
{
	public int mst_campaign_banner_id { get; set; }
	public int sort_no { get; set; }
	public string image_path { get; set; }
	public string link_url { get; set; }
	public DateTime campaign_start_date { get; set; }
	public DateTime campaign_end_date { get; set; }
	
	public Data_banner(object obj) : base(obj)
	{
		mst_campaign_banner_id = Data.GetInt(this, "mst_campaign_banner_id");
		sort_no = Data.GetInt(this, "sort_no");
		image_path = Data.GetString(this, "image_path");
		link_url = Data.GetString(this, "link_url");
		// The start and end are converted to DateTime here, while the shop classes keep their
		// bonus dates as strings.
		campaign_start_date = Data.GetDateTime(this, "campaign_start_date");
		campaign_end_date = Data.GetDateTime(this, "campaign_end_date");
	}
}
