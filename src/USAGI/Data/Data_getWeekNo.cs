/// <summary>
/// Holds the current week number and the current and previous week date ranges, read from the
/// wrapped dictionary into public fields that other code can overwrite.
/// </summary>
public class Data_getWeekNo : Data_base
{
	public int	trn_week_data_id;
	public int	week_no;
	public string	week_start_date;
	public string	week_end_date;
	public string	pre_week_start_date;
	public string	pre_week_end_date;
	
	public Data_getWeekNo( object obj ) : base( obj )
	{
		trn_week_data_id = Data.GetInt( this, "trn_week_data_id" );
		week_no = Data.GetInt( this, "week_no" );
		week_start_date = Data.GetString( this, "week_start_date" );
		week_end_date = Data.GetString( this, "week_end_date" );
		pre_week_start_date = Data.GetString( this, "pre_week_start_date" );
		pre_week_end_date = Data.GetString( this, "pre_week_end_date" );
	}
}
