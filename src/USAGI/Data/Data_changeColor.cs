/// <summary>
/// Color-change entry filled from constructor arguments; the private setters leave it read-only to
/// other code.
/// </summary>
public class Data_changeColor
{
	public Global.ColorId id { get; private set; }
	public string name { get; private set; }
	public string sprite { get; private set; }
	
	public Data_changeColor(Global.ColorId id ,string name, string sprite)
	{
		this.id = id;
		this.name = name;
		this.sprite = sprite;
	}
}
