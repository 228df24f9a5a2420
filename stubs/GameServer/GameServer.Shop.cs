// Stand-in for the game's server: the shop's APIs. The lists are data.json's as they are; buying takes the price off the player's
// cubes or chips and adds what is bought; shop/buyCube verifies the receipt the billing stand-in signed and adds its cubes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

public partial class GameServer
{
	object ShopList(Dictionary<string, string> form, string name) {
		FindPlayer(form);
		return new Dictionary<string, object> { { name, Master[name] } };
	}

	/// <summary>Data_levelShop for each animal of data.json's level_shop at the player's level (usr_animal_id is mst_animal_id);
	/// levels[lv - 1] holds the price from lv to lv + 1 and the spark level at lv.</summary>
	List<object> LevelShopList(Player player) {
		JsonArray levels = Master["level_shop"]["levels"].AsArray();
		return Master["level_shop"]["animals"].AsArray().Select(a => {
			int lv = AnimalLevel(player, (int)a), after = Math.Min(lv + 1, levels.Count), spark = Int(levels[lv - 1], "spark_lv");
			JsonNode next = levels.Skip(lv).FirstOrDefault(l => Int(l, "spark_lv") > spark);
			return (object)new Dictionary<string, object> {
				{ "mst_animal_id", (int)a }, { "usr_animal_id", (int)a }, { "animal_max_lv", levels.Count }, { "user_animal_lv", lv },
				{ "after_user_animal_lv", after }, { "price", Int(levels[lv - 1], "price") }, { "spark_lv", spark },
				{ "after_spark_lv", Int(levels[after - 1], "spark_lv") }, { "next_spark_animal_lv", next == null ? 0 : levels.IndexOf(next) + 1 },
			};
		}).ToList();
	}

	static int AnimalLevel(Player player, int animal) {
		int lv;
		return player.AnimalLevels.TryGetValue(animal, out lv) ? lv : 1;
	}

	/// <summary>The entry of a shop list with that id, and its price times buy_count taken off the player's cubes.</summary>
	JsonNode Buy(Player player, Dictionary<string, string> form, string list, string id) {
		JsonNode entry = Master[list].AsArray().FirstOrDefault(e => Int(e, id) == Int(form, id));
		int count = Int(form, "buy_count");
		if (entry == null || count < 1 || player.Cube < Int(entry, "price") * count) {
			throw new ApiError(1102, "購入できません");
		}
		player.Cube -= Int(entry, "price") * count;
		return entry;
	}

	object BuyChip(Dictionary<string, string> form) {
		Player player = FindPlayer(form);
		player.Chip += Int(Buy(player, form, "chip_shop_list", "mst_chip_shop_id"), "add_chip") * Int(form, "buy_count");
		return new Dictionary<string, object> { { "user_cube", player.Cube }, { "user_chip", player.Chip } };
	}

	object BuyItem(Dictionary<string, string> form) {
		Player player = FindPlayer(form);
		foreach (JsonNode add in Buy(player, form, "item_shop_list", "mst_item_shop_id")["add_item"].AsArray()) {
			int have;
			player.Items.TryGetValue(Int(add, "mst_item_id"), out have);
			player.Items[Int(add, "mst_item_id")] = have + Int(add, "item_num") * Int(form, "buy_count");
		}
		return new Dictionary<string, object> { { "user_cube", player.Cube }, { "item_list", ItemList(player) } };
	}

	/// <summary>One level up (user_animal_lv is the level after) for its price in chips.</summary>
	object BuyLevel(Dictionary<string, string> form) {
		Player player = FindPlayer(form);
		JsonArray levels = Master["level_shop"]["levels"].AsArray();
		int animal = Int(form, "usr_animal_id"), lv = AnimalLevel(player, animal);
		if (Int(form, "user_animal_lv") != lv + 1 || lv >= levels.Count || player.Chip < Int(levels[lv - 1], "price")) {
			throw new ApiError(1102, "購入できません");
		}
		player.Chip -= Int(levels[lv - 1], "price");
		player.AnimalLevels[animal] = lv + 1;
		return new Dictionary<string, object> { { "level_shop_list", LevelShopList(player) }, { "user_chip", player.Chip } };
	}

	/// <summary>A receipt verifies when its signature is the billing stand-in's (HMAC-SHA256 of originalJson keyed by data.json's
	/// billing_key, the key the game gives GoogleIAB.init) and it is of a product of the cube list; else 1101
	/// (POPCInternalErrorCode.Receipt_Verify_Error).</summary>
	object BuyCube(Dictionary<string, string> form) {
		Player player = FindPlayer(form);
		string json = Str(form, "receipt_json");
		byte[] sign = HMACSHA256.HashData(Encoding.UTF8.GetBytes(Str(Master, "billing_key")), Encoding.UTF8.GetBytes(json));
		JsonNode product = Str(form, "signature") != Convert.ToBase64String(sign) ? null
			: Master["cube_shop_list"].AsArray().FirstOrDefault(p => Str(p, "product_code") == Str(JsonNode.Parse(json), "productId"));
		if (product == null) {
			throw new ApiError(1101, "レシートの検証に失敗しました");
		}
		player.Cube += Int(product, "product_add_cube");
		return new Dictionary<string, object> { { "user_cube", player.Cube }, { "add_cube", Int(product, "product_add_cube") } };
	}
}
