/// <summary>
/// Holds one line of story dialogue read from the wrapped dictionary; the face code is cast to the
/// nested eFace enum and the appear time is read as a float.
/// </summary>
public class Data_story_getList_main : Data_base
{
	/// <summary>
	/// Normal is 0 and each later name counts up by one, so Num is 5, the count of faces before it.
	/// </summary>
	public enum eFace
	{
		Normal = 0,
		Yorokobi,
		Ikari,
		Kanashimi,
		Tanoshi,
		Num
	}
	
	public int	mst_story_id {get;private set;}
	public int	area_id {get;private set;}
	public int	stage_id {get;private set;}
	public int	story_unique_id {get;private set;}
	public int	talk_id {get;private set;}
	public int	char_id {get;private set;}
	public string	char_name {get;private set;}
	public string	talk_text {get;private set;}
	public eFace	face_cd {get;private set;}
	public int	pos_cd {get;private set;}
	public int	balloon_cd {get;private set;}
	public float	next_appear_time {get;private set;}
	public int	summary_flag {get;private set;}
	
	public Data_story_getList_main( object obj ) : base( obj )
	{
		mst_story_id = Data.GetInt( this, "mst_story_id" );
		area_id = Data.GetInt( this, "area_id" );
		stage_id = Data.GetInt( this, "stage_id" );
		story_unique_id = Data.GetInt( this, "story_unique_id" );
		talk_id = Data.GetInt( this, "talk_id" );
		char_id = Data.GetInt( this, "char_id" );
		char_name = Data.GetString( this, "char_name" );
		talk_text = Data.GetString( this, "talk_text" );
		// The int is cast without a range check: 2 gives Ikari, while an out-of-range value such
		// as 9 is still stored as an unnamed eFace.
		face_cd = (eFace)Data.GetInt( this, "face_cd" );
		pos_cd = Data.GetInt( this, "pos_cd" );
		balloon_cd = Data.GetInt( this, "balloon_cd" );
		next_appear_time = Data.GetFloat( this, "next_appear_time" );
		summary_flag = Data.GetInt( this, "summary_flag" );
	}

	
	public string toString()
	{
		return null;
	}
}
