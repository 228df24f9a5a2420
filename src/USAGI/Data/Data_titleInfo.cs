/*
 * Splits the title response into notice and banner arrays, wrapping each list entry in
 * Data_getInfo or Data_banner.
 */
using System.Linq;
using System.Collections.Generic;

using System;
using UnityEngine;
using Object = UnityEngine.Object;
public class Data_titleInfo : Data_base
{
	public Data_banner[] bannerDatas;
	public Data_getInfo[] infoDatas;
	
	public Data_titleInfo(object obj) : base(obj)
	{
		object info_data = null;
		object banner_data = null;
		
		info_data = getData("info_list");
		banner_data = getData("campaign_banner_list");
		
		// A missing key leaves the array null, not empty; a present non-list value makes Select
		// throw.
		if(info_data != null)
		{
			infoDatas = (info_data as List<object>).Select( o => new Data_getInfo(o) ).ToArray();
		}
		
		if(banner_data != null)
		{
			bannerDatas = (banner_data as List<object>).Select( o => new Data_banner(o) ).ToArray();
		}
	}
}
