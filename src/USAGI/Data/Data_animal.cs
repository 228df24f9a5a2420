/// <summary>
/// Plain animal record filled only from constructor arguments rather than from a dictionary, so it
/// has no Data_base parent and every property stays writable afterward.
/// </summary>
public class Data_animal{
	public Global.AnimalId id { get; set; }
	public string name { get; set; }
	public string sprite { get; set; }
	
	public int atk { get; set; }
	
	public int breedRank { get; set; }
	public int level {get;set;}
	
	public Data_animal(Global.AnimalId id, string name, string sprite, int atk, int breedRank, int level)
	{
		this.id = id;
		this.name = name;
		this.sprite = sprite;
		this.atk = atk;
		this.level = level;
		this.breedRank = breedRank;
	}
}
