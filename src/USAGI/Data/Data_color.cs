/// <summary>
/// Pairs a color id with its sprite name, set once through the constructor.
/// </summary>
public class Data_color
{
	public Global.ColorId id { get; private set; }
	public string sprite { get; private set; }
	
	public Data_color(Global.ColorId id, string sprite)
	{
		this.id = id;
		this.sprite = sprite;
	}
}
