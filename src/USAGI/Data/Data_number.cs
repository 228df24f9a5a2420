/// <summary>
/// Number entry with a ulong id, a name and a sprite, fixed by the constructor.
/// </summary>
public class Data_number
{
	public ulong id { get; private set; }
	public string name { get; private set; }
	public string sprite { get; private set; }
	
	public Data_number(ulong id,string name,string sprite)
	{
		this.id = id;
		this.name = name;
		this.sprite = sprite;
	}

}
