// Stand-in for the game's server, which is not part of this project: the APIs. Each takes the form the game posts and returns
// the "result" the game reads (see the callers of ServerAccess.Request and the Data_* classes); an ApiError answers an error code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

public partial class GameServer
{
	/// <summary>Creates a registered player with the starting values of data.json's "new_player" (its items held and stages
	/// cleared too).</summary>
	public Player NewPlayer(string name) {
		JsonNode start = Master["new_player"];
		Player player = new Player {
			UserId = Players.Count == 0 ? 1 : Players.Keys.Max() + 1,
			LoginHash = Guid.NewGuid().ToString("N"),
			Name = name,
			Chip = Int(start, "user_chip"),
			Cube = Int(start, "user_cube"),
			Life = Int(start, "stored_life"),
			LifeMax = Int(start, "life_max"),
			RegainTime = Int(start, "regain_time"),
			RegainTimeSchedule = Int(start, "regain_time_schedule"),
			LifeItemNum = Int(start, "life_item_num"),
		};
		player.UniqueId = 10000000 + player.UserId;
		foreach (JsonNode item in start["items"].AsArray()) {
			player.Items[Int(item, "mst_item_id")] = Int(item, "item_num");
		}
		foreach (JsonNode stage in start["cleared_stages"].AsArray()) {
			player.Stage(Int(stage, "area_id"), Int(stage, "stage_id")).Clear = 1;
		}
		Players[player.UserId] = player;
		return player;
	}

	/// <summary>The player named by the form's user_id or usr_user_id, with the lives that came back since they were counted.</summary>
	Player FindPlayer(Dictionary<string, string> form) {
		int id = form.ContainsKey("usr_user_id") ? Int(form, "usr_user_id") : Int(form, "user_id");
		Player player;
		if (!Players.TryGetValue(id, out player)) {
			throw new ApiError(1001, "ユーザーが見つかりません");
		}
		Regain(player);
		return player;
	}

	/// <summary>Below the maximum a life comes back when RegainTime runs out, then one each regain_time_schedule seconds.</summary>
	static void Regain(Player player) {
		int elapsed = (int)(DateTime.Now - player.LifeCounted).TotalSeconds;
		player.LifeCounted = player.LifeCounted.AddSeconds(elapsed);
		int next = player.RegainTime > 0 ? player.RegainTime : player.RegainTimeSchedule;
		for (; player.Life < player.LifeMax; next = player.RegainTimeSchedule) {
			if (elapsed < next) {
				player.RegainTime = next - elapsed;
				return;
			}
			elapsed -= next;
			player.Life++;
		}
		player.RegainTime = 0;
	}

	/// <summary>first_flag 1: the minimum list; else every file newer than the game's master_version.</summary>
	object DownloadList(Dictionary<string, string> form) {
		bool first = Int(form, "first_flag") != 0;
		int version = Int(form, "master_version");
		List<object> list = new List<object>();
		foreach (DownloadFile file in Files()) {
			if (first ? file.First : file.Version > version) {
				list.Add(new Dictionary<string, object> {
					{ "download_cd", file.Cd },
					{ "download_url", m_BaseUrl + "download/" + file.Path },
					{ "encryption_flag", file.Crypt },
				});
			}
		}
		return new Dictionary<string, object> { { "download_list", list } };
	}

	object Regist(Dictionary<string, string> form) {
		Player player = NewPlayer(Str(form, "user_name"));
		return new Dictionary<string, object> {
			{ "usr_user_id", player.UserId },
			{ "user_name", player.Name },
			{ "user_chip", player.Chip },
			{ "user_cube", player.Cube },
			{ "user_login_hash", player.LoginHash },
		};
	}

	/// <summary>Data_login. No market_url: the game would open it.</summary>
	object Login(Dictionary<string, string> form) {
		Player player = FindPlayer(form);
		if (player.LoginHash != Str(form, "user_login_hash")) {
			throw new ApiError(1002, "ログインに失敗しました");
		}
		return new Dictionary<string, object> {
			{ "usr_user_id", player.UserId },
			{ "user_name", player.Name },
			{ "user_cube", player.Cube },
			{ "user_chip", player.Chip },
			{ "user_login_hash", player.LoginHash },
			{ "regain_time_schedule", player.RegainTimeSchedule },
			{ "life_item_num", player.LifeItemNum },
			{ "week_hi_score", player.WeekHiScore },
			{ "total_hi_score", player.TotalHiScore },
			{ "unique_id", player.UniqueId },
			{ "restorelife_cube_num", Int(Master, "restorelife_cube_num") },
			{ "life_max", player.LifeMax },
			{ "stored_life", player.Life },
			{ "regain_time", player.RegainTime },
			{ "scoreattack_release_flag", player.ScoreattackRelease },
			{ "scoreattack_event_list", Master["scoreattack_event_list"] ?? new JsonArray() },
			{ "shop_event_list", Master["shop_event_list"] ?? new JsonArray() },
		};
	}

	object GetItemList(Dictionary<string, string> form) {
		return ItemList(FindPlayer(form));
	}

	static List<object> ItemList(Player player) {
		return player.Items.OrderBy(i => i.Key).Select(i => (object)new Dictionary<string, object> {
			{ "mst_item_id", i.Key },
			{ "item_num", i.Value },
		}).ToList();
	}

	/// <summary>Keeps the gained chips and the week and total high scores.</summary>
	object ScoreAttackEnd(Dictionary<string, string> form) {
		Player player = FindPlayer(form);
		int score = Int(form, "score");
		player.Chip += Int(form, "change_chips");
		player.WeekHiScore = Math.Max(player.WeekHiScore, score);
		player.TotalHiScore = Math.Max(player.TotalHiScore, score);
		return EndResult(player, 0);
	}

	/// <summary>Keeps the gained chips and the stage's clear flag, high score and stars. story_exist: a first clear of a stage
	/// that has lines in mst_story.</summary>
	object StoryEnd(Dictionary<string, string> form) {
		Player player = FindPlayer(form);
		int areaId = Int(form, "area_id");
		int stageId = Int(form, "stage_id");
		StageProgress stage = player.Stage(areaId, stageId);
		bool firstClear = stage.Clear == 0 && Int(form, "clear_id") != 0;
		if (firstClear) {
			stage.Clear = 1;
		}
		stage.HighScore = Math.Max(stage.HighScore, Int(form, "score"));
		stage.Star = Math.Max(stage.Star, Int(form, "star"));
		player.Chip += Int(form, "change_chips");
		JsonNode story = MasterData("mst_story");
		bool hasStory = story != null && story.AsArray().Any(s => Int(s, "area_id") == areaId && Int(s, "stage_id") == stageId);
		return EndResult(player, firstClear && hasStory ? 1 : 0);
	}

	/// <summary>Data.ScoreAttackEnd (and Data.StoryEnd, which reads the same).</summary>
	static Dictionary<string, object> EndResult(Player player, int storyExist) {
		return new Dictionary<string, object> {
			{ "story_exist", storyExist },
			{ "user_data", new Dictionary<string, object> {
				{ "user_chip", player.Chip },
				{ "week_hi_score", player.WeekHiScore },
				{ "total_hi_score", player.TotalHiScore },
			} },
			{ "life_data", LifeData(player) },
			{ "item_list", ItemList(player) },
		};
	}

	/// <summary>Data_getMyProgress: the stars of the player's stages, the star rewards of data.json's "star_rewards" reached and not
	/// given yet (given now: chips, cubes or items), and the next one; area_rewards: the clear_reward_data of the areas whose
	/// stages are all cleared, given once.</summary>
	object GetMyProgress(Dictionary<string, string> form) {
		Player player = FindPlayer(form);
		int total = player.Stages.Sum(s => s.Star);
		List<object> rewards = new List<object>();
		JsonNode next = null;
		foreach (JsonNode reward in Master["star_rewards"].AsArray()) {
			if (Int(reward, "require_star") > total) {
				next = next ?? reward;
			} else if (player.StarRewards.Add(Int(reward, "mst_reward_id"))) {
				Give(player, reward);
				rewards.Add(reward);
			}
		}
		List<object> areaRewards = new List<object>();
		foreach (JsonNode area in Master["areas"].AsArray()) {
			int id = Int(area, "area_id");
			JsonNode reward = area["clear_reward_data"];
			if (reward != null && area["stages"].AsArray().All(s => player.Stage(id, Int(s, "stage_id")).Clear == 1) && player.AreaRewards.Add(id)) {
				Give(player, reward);
				areaRewards.Add(reward);
			}
		}
		return new Dictionary<string, object> {
			{ "total_star", total },
			{ "next_reward", next == null ? 0 : Int(next, "require_star") },
			{ "rewards", rewards },
			{ "area_rewards", areaRewards },
			{ "item_list", ItemList(player) },
			{ "user_cube", player.Cube },
			{ "user_chip", player.Chip },
			{ "next_reward_item_name", next == null ? string.Empty : Str(next, "item_name") },
			{ "next_reward_item_num", next == null ? 0 : Int(next, "item_num") },
		};
	}

	/// <summary>Data_getAreaList: data.json's areas (without their stages), unlocked once game/Unlock opened them, completed when
	/// every stage is cleared (star_completed: with 3 stars).</summary>
	object GetAreaList(Dictionary<string, string> form) {
		Player player = FindPlayer(form);
		List<object> list = new List<object>();
		foreach (JsonNode node in Master["areas"].AsArray()) {
			JsonObject area = JsonNode.Parse(node.ToJsonString()).AsObject();
			int id = Int(area, "area_id");
			List<StageProgress> stages = area["stages"].AsArray().Select(s => player.Stage(id, Int(s, "stage_id"))).ToList();
			area.Remove("stages");
			area["unlocked"] = player.UnlockedAreas.Contains(id) ? 1 : 0;
			area["area_completed"] = stages.All(s => s.Clear == 1) ? 1 : 0;
			area["star_completed"] = stages.All(s => s.Star == 3) ? 1 : 0;
			list.Add(area);
		}
		return new Dictionary<string, object> { { "area_list", list } };
	}

	/// <summary>Data_getAreaInfo of every stage: the player's progress; story_exist when mst_story has lines for it; continue_cube
	/// what Game/doContinue takes.</summary>
	object GetAreaInfo(Dictionary<string, string> form) {
		Player player = FindPlayer(form);
		JsonNode story = MasterData("mst_story");
		List<object> list = new List<object>();
		foreach (JsonNode area in Master["areas"].AsArray()) {
			int areaId = Int(area, "area_id");
			foreach (JsonNode node in area["stages"].AsArray()) {
				int stageId = Int(node, "stage_id");
				StageProgress stage = player.Stage(areaId, stageId);
				list.Add(new Dictionary<string, object> {
					{ "area_id", areaId },
					{ "stage_id", stageId },
					{ "stageStar", stage.Star },
					{ "highscore", stage.HighScore },
					{ "clear_cd", stage.Clear },
					{ "continue_cube", Int(Master, "continue_cube") },
					{ "story_exist", story.AsArray().Any(s => Int(s, "area_id") == areaId && Int(s, "stage_id") == stageId) ? 1 : 0 },
				});
			}
		}
		return new Dictionary<string, object> { { "stage_list", list } };
	}

	/// <summary>Opens an area for its unlock_chip chips (-3 when short) or, force_unlock 1, its force_unlock_cube cubes (-2 when
	/// short).</summary>
	object Unlock(Dictionary<string, string> form) {
		Player player = FindPlayer(form);
		JsonNode area = Master["areas"].AsArray().First(a => Int(a, "area_id") == Int(form, "area_id"));
		bool force = Int(form, "force_unlock") == 1;
		int price = Int(area, force ? "force_unlock_cube" : "unlock_chip");
		int result = 1;
		if ((force ? player.Cube : player.Chip) < price) {
			result = force ? -2 : -3;
		} else {
			if (force) {
				player.Cube -= price;
			} else {
				player.Chip -= price;
			}
			player.UnlockedAreas.Add(Int(area, "area_id"));
		}
		return new Dictionary<string, object> { { "result", result }, { "user_chip", player.Chip }, { "user_cube", player.Cube } };
	}

	/// <summary>Data.ScoreAttackStart: takes a life (-2 when there is none; from a full count the regain timer starts) and one of
	/// each item of item_id ("5,7,"; -1 when one is missing). The board data is the stage's "stage_data", else app_config's.</summary>
	object StoryStart(Dictionary<string, string> form) {
		Player player = FindPlayer(form);
		List<int> items = Str(form, "item_id").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
		int result = 1;
		if (items.Any(i => !player.Items.ContainsKey(i) || player.Items[i] < items.Count(x => x == i))) {
			result = -1;
		} else if (player.Life <= 0) {
			result = -2;
		} else {
			if (player.Life >= player.LifeMax) {
				player.RegainTime = player.RegainTimeSchedule;
			}
			player.Life--;
			items.ForEach(i => player.Items[i]--);
		}
		JsonNode config = MasterData("app_config");
		JsonNode stage = Master["areas"].AsArray().Append(Master["tutorial"]).Where(a => Int(a, "area_id") == Int(form, "area_id"))
			.SelectMany(a => a["stages"].AsArray()).FirstOrDefault(s => Int(s, "stage_id") == Int(form, "stage_id"));
		return new Dictionary<string, object> {
			{ "result", result },
			{ "life_data", LifeData(player) },
			{ "item_list", ItemList(player) },
			{ "animal_list", Master["level_shop"]["animals"].AsArray().Select(a => (object)new Dictionary<string, object> {
				{ "usr_animal_id", (int)a }, { "mst_animal_id", (int)a }, { "user_animal_lv", AnimalLevel(player, (int)a) } }).ToList() },
			{ "stage_data", (stage == null ? null : stage["stage_data"]) ?? config["stage_data"] },
			{ "game_image", config["game_image"] },
		};
	}

	/// <summary>Fills the lives for a heal item (spend_type 0) or restorelife_cube_num cubes (1); result 0 when short. item_num:
	/// the heal items or cubes left.</summary>
	object RestoreLife(Dictionary<string, string> form) {
		Player player = FindPlayer(form);
		bool cube = Int(form, "spend_type") == 1;
		int price = cube ? Int(Master, "restorelife_cube_num") : 1;
		int result = 0;
		if ((cube ? player.Cube : player.LifeItemNum) >= price) {
			if (cube) {
				player.Cube -= price;
			} else {
				player.LifeItemNum -= price;
			}
			player.Life = player.LifeMax;
			player.RegainTime = 0;
			result = 1;
		}
		return new Dictionary<string, object> {
			{ "result", result },
			{ "item_num", cube ? player.Cube : player.LifeItemNum },
			{ "stored_life", player.Life },
			{ "regain_time", player.RegainTime },
		};
	}

	static Dictionary<string, object> LifeData(Player player) {
		return new Dictionary<string, object> {
			{ "stored_life", player.Life },
			{ "life_max", player.LifeMax },
			{ "regain_time", player.RegainTime },
			{ "regain_time_schedule", player.RegainTimeSchedule },
		};
	}

	/// <summary>Data_titleInfo: the notices of data.json with the player's read flags, and the campaign banners (image_path on
	/// this server).</summary>
	object GetInfoList(Dictionary<string, string> form) {
		Player player = FindPlayer(form);
		List<object> infos = Master["info_list"].AsArray().Select(i => (object)new Dictionary<string, object> {
			{ "mst_info_id", Int(i, "mst_info_id") },
			{ "usr_user_message_id", Int(i, "mst_info_id") },
			{ "cd", Int(i, "cd") },
			{ "date", Str(i, "date") },
			{ "title", Str(i, "title") },
			{ "msg", Str(i, "msg") },
			{ "url", Str(i, "url") },
			{ "read_flag", player.ReadInfos.Contains(Int(i, "mst_info_id")) ? 1 : 0 },
		}).ToList();
		List<object> banners = Master["campaign_banner_list"].AsArray().Select(b => {
			JsonObject banner = b.DeepClone().AsObject();
			banner["image_path"] = m_BaseUrl + Str(b, "image_path");
			return (object)banner;
		}).ToList();
		return new Dictionary<string, object> { { "info_list", infos }, { "campaign_banner_list", banners } };
	}

	object InfoRegist(Dictionary<string, string> form) {
		FindPlayer(form).ReadInfos.Add(Int(form, "info_id"));
		return new Dictionary<string, object>();
	}

	/// <summary>Gives the present's rewards once (1 item, 2 cubes, 3 chips) and answers what the player has then.</summary>
	object InfoPresent(Dictionary<string, string> form) {
		Player player = FindPlayer(form);
		int id = Int(form, "info_id");
		JsonNode info = Master["info_list"].AsArray().FirstOrDefault(i => Int(i, "mst_info_id") == id);
		if (info == null || info["rewards"] == null || !player.ReadInfos.Add(id)) {
			throw new ApiError(1101, "このプレゼントは受け取れません");
		}
		foreach (JsonNode reward in info["rewards"].AsArray()) {
			Give(player, reward);
		}
		return new Dictionary<string, object> {
			{ "rewards", info["rewards"] },
			{ "item_list", ItemList(player) },
			{ "user_cube", player.Cube },
			{ "user_chip", player.Chip },
		};
	}

	object GetTopInfoList(Dictionary<string, string> form) {
		FindPlayer(form);
		return Master["topinfo_list"];
	}

	/// <summary>The first tutorial's stages (data.json's "tutorial" area) with the player's progress (Data.Data_getAreaInfo).</summary>
	object GetTutorialStageInfo(Dictionary<string, string> form) {
		Player player = FindPlayer(form);
		JsonNode area = Master["tutorial"];
		int areaId = Int(area, "area_id");
		JsonNode story = MasterData("mst_story");
		return new Dictionary<string, object> {
			{ "stage_list", area["stages"].AsArray().Select(s => {
				StageProgress stage = player.Stage(areaId, Int(s, "stage_id"));
				bool hasStory = story.AsArray().Any(t => Int(t, "area_id") == areaId && Int(t, "stage_id") == stage.StageId);
				return (object)new Dictionary<string, object> {
					{ "area_id", areaId }, { "stage_id", stage.StageId }, { "clear_cd", stage.Clear }, { "highscore", stage.HighScore },
					{ "stageStar", stage.Star }, { "story_exist", hasStory ? 1 : 0 },
				};
			}).ToList() },
			{ "main_image_path", Str(area, "main_image_path") },
			{ "image_path", Str(area, "image_path") },
		};
	}

	/// <summary>The first tutorial is over: the login's scoreattack_release_flag is 1 from now on.</summary>
	object TutorialSkip(Dictionary<string, string> form) {
		Player player = FindPlayer(form);
		if (player.LoginHash != Str(form, "user_login_hash")) {
			throw new ApiError(1002, "ログインに失敗しました");
		}
		player.ScoreattackRelease = 1;
		return new Dictionary<string, object>();
	}

	/// <summary>The game tells which story was seen; nothing the game reads comes back.</summary>
	object LogStoryView(Dictionary<string, string> form) {
		FindPlayer(form);
		return new Dictionary<string, object>();
	}

	/// <summary>A continue of the stage takes data.json's "continue_cube" cubes; result 0 when the player has fewer.</summary>
	object DoContinue(Dictionary<string, string> form) {
		Player player = FindPlayer(form);
		int cost = Int(Master, "continue_cube");
		bool ok = player.Cube >= cost;
		if (ok) {
			player.Cube -= cost;
		}
		return new Dictionary<string, object> { { "result", ok ? 1 : 0 }, { "user_cube", player.Cube } };
	}

	object CubeShopList(Dictionary<string, string> form) {
		return new Dictionary<string, object> { { "cube_shop_list", Master["cube_shop_list"] } };
	}

	/// <summary>Data_getWeekNo: this week and last week by today's date. Weeks start on the weekday of data.json's week_start_date
	/// and are numbered on from that week's numbers.</summary>
	object GetWeekNo(Dictionary<string, string> form) {
		JsonNode week = Master["week"];
		DateTime first = DateTime.Parse(Str(week, "week_start_date"), System.Globalization.CultureInfo.InvariantCulture);
		int weeks = (int)Math.Floor((DateTime.Today - first).TotalDays / 7);
		DateTime start = first.AddDays(7 * weeks);
		return new Dictionary<string, object> {
			{ "trn_week_data_id", Int(week, "trn_week_data_id") + weeks },
			{ "week_no", Int(week, "week_no") + weeks },
			{ "week_start_date", start.ToString("yyyy-MM-dd") },
			{ "week_end_date", start.AddDays(6).ToString("yyyy-MM-dd") },
			{ "pre_week_start_date", start.AddDays(-7).ToString("yyyy-MM-dd") },
			{ "pre_week_end_date", start.AddDays(-1).ToString("yyyy-MM-dd") },
		};
	}

	/// <summary>Data_ranking: the players the server knows and the official players of data.json by this week's high score
	/// (week_offset 1: last week's), from the offset-th (1: the first) on. The stand-in keeps one score a player and week,
	/// whatever the play_cd.</summary>
	object GetRanking(Dictionary<string, string> form) {
		Player player = FindPlayer(form);
		bool last = Int(form, "week_offset") == 1;
		List<Dictionary<string, object>> ranking = Players.Values
			.Select(p => RankingEntry(p.UserId, p.Name, last ? p.LastWeekHiScore : p.WeekHiScore, 0, string.Empty, string.Empty))
			.Concat(Master["official_players"].AsArray().Select(o => RankingEntry(Int(o, "usr_user_id"), Str(o, "user_name"),
				Int(o, last ? "last_week_hi_score" : "week_hi_score"), 1, Str(o, "comment"), Str(o, "face_tex_path"))))
			.OrderByDescending(e => (int)e["score"]).ToList();
		int mine = ranking.FindIndex(e => (int)e["usr_user_id"] == player.UserId);
		return new Dictionary<string, object> {
			{ "week_hi_score", player.WeekHiScore },
			{ "total_hi_score", player.TotalHiScore },
			{ "myrank", (int)ranking[mine]["score"] > 0 ? mine + 1 : -1 },
			{ "ranking", ranking.Skip(Math.Max(0, Int(form, "offset") - 1)).Take(Int(form, "limit")).ToList() },
		};
	}

	static Dictionary<string, object> RankingEntry(int userId, string name, int score, int publicFlag, string comment, string face) {
		return new Dictionary<string, object> {
			{ "usr_user_id", userId },
			{ "user_name", name },
			{ "score", score },
			{ "public_flag", publicFlag },
			{ "comment", comment },
			{ "face_tex_path", face },
		};
	}

	/// <summary>Data_getPublicPlayer: an official player of data.json.</summary>
	object GetPublicPlayer(Dictionary<string, string> form) {
		FindPlayer(form);
		JsonNode official = Master["official_players"].AsArray().FirstOrDefault(o => Int(o, "usr_user_id") == Int(form, "public_player_id"));
		if (official == null) {
			throw new ApiError(1001, "ユーザーが見つかりません");
		}
		return new Dictionary<string, object> { { "public_player", new Dictionary<string, object> {
			{ "user_id", Int(official, "usr_user_id") },
			{ "user_name", Str(official, "user_name") },
			{ "face_tex_path", Str(official, "face_tex_path") },
			{ "comment", Str(official, "comment") },
			{ "profile", Str(official, "profile") },
			{ "links", official["links"] },
			{ "battle_result", official["battle_result"] },
		} } };
	}

	/// <summary>A reward (star reward, present): reward_category 1 items, 2 cubes, 3 chips.</summary>
	static void Give(Player player, JsonNode reward) {
		int num = Int(reward, "item_num");
		switch (Int(reward, "reward_category")) {
		case 1:
			int have;
			player.Items.TryGetValue(Int(reward, "mst_item_id"), out have);
			player.Items[Int(reward, "mst_item_id")] = have + num;
			break;
		case 2:
			player.Cube += num;
			break;
		case 3:
			player.Chip += num;
			break;
		}
	}
}
