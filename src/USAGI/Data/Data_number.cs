public class Data_number
{
	public ulong id { get; private set; }
	public string name { get; private set; }
	public string sprite { get; private set; }
	
	public Data_number(ulong i,string n,string s)
	{
		id = i;
		name = n;
		sprite = s;
	}

}
