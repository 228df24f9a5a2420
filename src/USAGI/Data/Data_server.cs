/// <summary>
/// Reads the common response header, version, status code, message and maintenance values, from the
/// wrapped dictionary, and keeps the payload under result as a raw value.
/// </summary>
public class Data_server : Data_base
{
	public int	master_version {get;private set;}
	public string	app_version {get;private set;}
	public string	next_app_version {get;private set;}
	public ulong	code {get;private set;}
	public string	code_message {get;private set;}
	public ulong	maintenance {get;private set;}
	public byte	code_status {get;private set;}
	public ulong	info_version {get;private set;}
	public object	result {get;private set;}
	
	public Data_server( object obj ) : base( obj )
	{
		master_version = Data.GetInt( this, "master_version" );
		app_version = Data.GetString( this, "app_version" );
		next_app_version = Data.GetString( this, "next_app_version" );
		code = Data.GetULong( this, "code" );
		code_message = Data.GetString( this, "code_message" );
		maintenance = Data.GetULong( this, "maintenance" );
		code_status = Data.GetByte( this, "code_status" );
		info_version = Data.GetULong( this, "info_version" );
		// Left as the untyped object from getData, null when absent, so the payload's shape is not
		// fixed here.
		result = getData( "result" );
	}
}
