/*
 * Keeps the item types picked before a game in one static list shared by all callers, who add
 * items, read them by index, count or membership, and clear them; clearing also resets the animal
 * set for EliteForce.
 */
using System.Collections.Generic;

/// <summary>
/// ゲーム開始前に選んだアイテム（ステージ情報・アイテム選択で積み、ゲーム開始時に適用する）
/// </summary>
public static class ItemManager
{
	/// <summary>
	/// アイテムの種類（値はマスタの mst_item_id）
	/// </summary>
	public enum ItemType
	{
		None = 0,
		FeverBooster = 1,	// 最初からフィーバー
		FeverExtend = 2,	// フィーバー延長
		FeverShort = 3,		// フィーバーゲージ増加ショート
		EliteForce = 4,		// 選んだ動物を抜く
		SpearCounter = 5,	// 時間・ターン追加
	}

	/// <summary>
	/// Duplicates are kept, so an item added twice counts twice in itemCount and still needs one
	/// CheckItem.
	/// </summary>
	static List<ItemType> s_ItemList = new List<ItemType>();

	/// <summary>
	/// EliteForce で抜く動物
	/// </summary>
	public static Global.AnimalType restAnimalType { get; set; }

	public static int itemCount
	{
		get { return s_ItemList.Count; }
	}

	public static ItemType GetItem(int index)
	{
		return s_ItemList[index];
	}

	public static void AddItem(ItemType item)
	{
		s_ItemList.Add(item);
	}

	public static bool CheckItem(ItemType item)
	{
		return s_ItemList.Contains(item);
	}

	public static void ClearItem()
	{
		s_ItemList.Clear();
		restAnimalType = Global.AnimalType.None;
	}
}
