/// <summary>
/// Holds the life counter, its cap, regain timing and a token from the wrapped dictionary, in
/// public fields that callers may change after construction.
/// </summary>
public class Data_life : Data_base
{
	public int	stored_life;
	public int	life_max;
	public int	regain_time;
	public int	regain_time_schedule;
	public string	token;
	
	public Data_life( object obj ) : base( obj )
	{
		stored_life = Data.GetInt( this, "stored_life" );
		life_max = Data.GetInt( this, "life_max" );
		regain_time = Data.GetInt( this, "regain_time" );
		regain_time_schedule = Data.GetInt( this, "regain_time_schedule" );
		token = Data.GetString( this, "token" );
	}

}
