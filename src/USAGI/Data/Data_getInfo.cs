/// <summary>
/// Holds one notice entry read from the wrapped dictionary; Data_titleInfo builds its infoDatas
/// array from these.
/// </summary>
public class Data_getInfo : Data_base
{
	public int	mst_info_id {get;private set;}
	public int	usr_user_message_id {get;private set;}
	public int	cd {get;private set;}
	/// <summary>
	/// The date stays a string, unlike Data_banner, which converts its dates to DateTime.
	/// </summary>
	public string	date {get;private set;}
	public string	title {get;private set;}
	public string	msg {get;private set;}
	public string url {get;private set;}
	public int read_flag {get;private set;}
	
	public Data_getInfo( object obj ) : base( obj )
	{
		mst_info_id = Data.GetInt( this, "mst_info_id" );
		usr_user_message_id = Data.GetInt( this, "usr_user_message_id" );
		cd = Data.GetInt( this, "cd" );
		date = Data.GetString( this, "date" );
		title = Data.GetString( this, "title" );
		msg = Data.GetString( this, "msg" );
		url = Data.GetString( this, "url" );
		read_flag = Data.GetInt( this, "read_flag" );
	}

}
