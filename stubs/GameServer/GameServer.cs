// Stand-in for the game's server, which is not part of this project: an HttpListener on 127.0.0.1 that answers each API the
// game posts (base URL + API path, a form body) in the game's reply envelope, keeps each player's state in memory, and serves
// the files of the download list. Its master data is the one JSON file beside it (data.json). The APIs are in GameServer.Api.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

public partial class GameServer
{
	/// <summary>A player as the server keeps it.</summary>
	public class Player
	{
		public int UserId;
		public string LoginHash;
		public string Name;
		public int UniqueId;
		public int Chip;
		public int Cube;
		public int Life;				// stored_life
		public int LifeMax;
		public int RegainTime;			// seconds to the next life, as answered
		public DateTime LifeCounted = DateTime.Now;	// when RegainTime was last counted down
		public int RegainTimeSchedule;	// seconds per life
		public int LifeItemNum;
		public int WeekHiScore;
		public int TotalHiScore;
		public int LastWeekHiScore;
		public int ScoreattackRelease;	// 1 once the first tutorial is over (scoreattack_release_flag)
		public Dictionary<int, int> Items = new Dictionary<int, int>();	// mst_item_id -> count
		public HashSet<int> UnlockedAreas = new HashSet<int>();
		public HashSet<int> StarRewards = new HashSet<int>();		// mst_reward_id of the star rewards given
		public HashSet<int> AreaRewards = new HashSet<int>();		// area_id of the areas whose clear reward was given
		public List<StageProgress> Stages = new List<StageProgress>();
		public HashSet<int> ReadInfos = new HashSet<int>();	// mst_info_id of the notices read (a present: received)
		public Dictionary<int, int> AnimalLevels = new Dictionary<int, int>();	// mst_animal_id -> level (1 when absent)

		public StageProgress Stage(int areaId, int stageId) {
			StageProgress stage = Stages.FirstOrDefault(s => s.AreaId == areaId && s.StageId == stageId);
			if (stage == null) {
				stage = new StageProgress { AreaId = areaId, StageId = stageId };
				Stages.Add(stage);
			}
			return stage;
		}
	}

	public class StageProgress
	{
		public int AreaId;
		public int StageId;
		public int Clear;		// clear_cd: 1 once cleared
		public int HighScore;
		public int Star;
	}

	/// <summary>Thrown by an API to answer an error code with its message.</summary>
	public class ApiError : Exception
	{
		public int Code;

		public ApiError(int code, string message) : base(message) {
			Code = code;
		}
	}

	/// <summary>One file of the download list; Path is the URL's part after "download/".</summary>
	public class DownloadFile
	{
		public string Path;
		public int Cd;			// 1 Json (saved as text), 2 Asset (bytes)
		public int Crypt;		// 1: the game saves it encrypted (the master files it reads with LoadText(1, ...))
		public int Version;		// the master_version it came with
		public bool First;		// part of the first (minimum) download
		public byte[] Content;
	}

	public JsonObject Master;
	public int MasterVersion;
	public string MaintenanceMessage;
	public int ForceCode;
	public int EmptyAnswers;		// that many API calls get an empty body (a broken answer)
	public string ForceMessage;
	public bool Log;
	public Dictionary<int, Player> Players = new Dictionary<int, Player>();
	public List<string> Requests = new List<string>();
	public Dictionary<string, Dictionary<string, string>> LastForm = new Dictionary<string, Dictionary<string, string>>();
	public Dictionary<string, Func<Dictionary<string, string>, object>> Apis;
	public readonly object Sync = new object();
	public string Url { get; private set; }

	static readonly JsonSerializerOptions s_Json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
	HttpListener m_Listener;
	Thread m_Thread;
	string m_BaseUrl;

	public GameServer(string dataFile = null) {
		if (dataFile == null) {
			dataFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(GameServer).Assembly.Location), "data.json");
		}
		Master = JsonNode.Parse(File.ReadAllText(dataFile)).AsObject();
		MasterVersion = Int(Master, "master_version");
		MaintenanceMessage = Str(Master, "maintenance_message");
		Apis = new Dictionary<string, Func<Dictionary<string, string>, object>> {
			{ "download/downloadList", DownloadList },
			{ "user/regist", Regist },
			{ "user/login", Login },
			{ "user/getItemList", GetItemList },
			{ "game/scoreattack_end", ScoreAttackEnd },
			{ "game/story_end", StoryEnd },
			{ "info/getInfoList", GetInfoList },
			{ "info/regist", InfoRegist },
			{ "info/present", InfoPresent },
			{ "topinfo/getInfoList", GetTopInfoList },
			{ "star/getMyProgress", GetMyProgress },
			{ "area/getAreaList", GetAreaList },
			{ "area/newGetAreaInfo", GetAreaInfo },
			{ "game/Unlock", Unlock },
			{ "game/story_start", StoryStart },
			{ "life/restoreLife/", RestoreLife },
			{ "user/getTutorialStageInfo", GetTutorialStageInfo },
			{ "user/tutorialSkip", TutorialSkip },
			{ "logstoryview/regist", LogStoryView },
			{ "Game/doContinue", DoContinue },
			{ "shop/cubeShopList", CubeShopList },
			{ "shop/chipShopList", f => ShopList(f, "chip_shop_list") },
			{ "shop/itemShopList", f => ShopList(f, "item_shop_list") },
			{ "shop/levelShopList", f => new Dictionary<string, object> { { "level_shop_list", LevelShopList(FindPlayer(f)) } } },
			{ "shop/buyChip", BuyChip },
			{ "shop/buyItem", BuyItem },
			{ "shop/buyLevel", BuyLevel },
			{ "shop/buyCube", BuyCube },
			{ "weekdata/getWeekNo", GetWeekNo },
			{ "ranking/getRanking", GetRanking },
			{ "user/getPublicPlayer", GetPublicPlayer },
			{ "game/scoreattack_start", StoryStart },
		};
	}

	/// <summary>Starts serving on 127.0.0.1 (port 0: a free one) and returns the base URL.</summary>
	public string Start(int port = 0) {
		for (int attempt = 0; ; attempt++) {
			int p = port != 0 ? port : FreePort();
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + p + "/");
			try {
				listener.Start();
			} catch (HttpListenerException) {
				listener.Close();
				if (port != 0 || attempt >= 5) {
					throw;
				}
				continue;
			}
			m_Listener = listener;
			Url = "http://127.0.0.1:" + p + "/";
			break;
		}
		m_Thread = new Thread(Loop) { IsBackground = true, Name = "GameServer" };
		m_Thread.Start();
		return Url;
	}

	public void Stop() {
		if (m_Listener == null) {
			return;
		}
		m_Listener.Stop();
		m_Listener.Close();
		m_Thread.Join(5000);
		m_Listener = null;
	}

	static int FreePort() {
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return port;
	}

	void Loop() {
		HttpListener listener = m_Listener;
		while (listener.IsListening) {
			HttpListenerContext context;
			try {
				context = listener.GetContext();
			} catch (Exception) {
				return;
			}
			try {
				Serve(context);
			} catch (Exception e) {
				Console.Error.WriteLine("GameServer: " + e);
				try {
					context.Response.StatusCode = 500;
					context.Response.Close();
				} catch (Exception) {
				}
			}
		}
	}

	void Serve(HttpListenerContext context) {
		HttpListenerRequest request = context.Request;
		string path = Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/');
		string text;
		using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8)) {
			text = reader.ReadToEnd();
		}
		int status = 200;
		string type = "application/json; charset=utf-8";
		byte[] body;
		lock (Sync) {
			m_BaseUrl = request.Url.GetLeftPart(UriPartial.Authority) + "/";
			if (Log) {
				Console.WriteLine("GameServer: " + request.HttpMethod + " " + path);
			}
			if (request.HttpMethod == "GET" && path.StartsWith("download/")) {
				DownloadFile file = Files().FirstOrDefault(f => "download/" + f.Path == path);
				type = "application/octet-stream";
				body = file != null ? file.Content : new byte[0];
				status = file != null ? 200 : 404;
			} else if (request.HttpMethod == "GET" && path.StartsWith("image/")) {
				type = "image/png";
				body = new byte[0];
			} else {
				body = Encoding.UTF8.GetBytes(Call(path, ParseForm(text)));
			}
		}
		HttpListenerResponse response = context.Response;
		response.StatusCode = status;
		response.ContentType = type;
		response.ContentLength64 = body.Length;
		response.OutputStream.Write(body, 0, body.Length);
		response.Close();
	}

	static Dictionary<string, string> ParseForm(string body) {
		Dictionary<string, string> form = new Dictionary<string, string>();
		foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries)) {
			int eq = pair.IndexOf('=');
			string key = eq < 0 ? pair : pair.Substring(0, eq);
			form[WebUtility.UrlDecode(key)] = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1));
		}
		return form;
	}

	/// <summary>Answers one API in the game's envelope (Data_server).</summary>
	string Call(string api, Dictionary<string, string> form) {
		Requests.Add(api);
		LastForm[api] = form;
		if (EmptyAnswers > 0) {
			EmptyAnswers--;
			return string.Empty;
		}
		int code = 0;
		string message = string.Empty;
		object result = null;
		Func<Dictionary<string, string>, object> handler;
		if (!string.IsNullOrEmpty(MaintenanceMessage)) {
			code = 998;
			message = MaintenanceMessage;
		} else if (ForceCode != 0) {
			code = ForceCode;
			message = ForceMessage ?? string.Empty;
		} else if (!Apis.TryGetValue(api, out handler)) {
			code = 404;
			message = "unknown API: " + api;
		} else {
			try {
				result = handler(form);
			} catch (ApiError e) {
				code = e.Code;
				message = e.Message;
			}
		}
		Dictionary<string, object> envelope = new Dictionary<string, object> {
			{ "code", code },
			{ "code_message", message },
			{ "code_status", 0 },
			{ "maintenance", code == 998 ? 1 : 0 },
			{ "app_version", Str(Master, "app_version") },
			{ "next_app_version", Str(Master, "app_version") },
			{ "master_version", MasterVersion },
			{ "info_version", 0 },
			{ "result", result },
		};
		return JsonSerializer.Serialize<object>(envelope, s_Json);
	}

	/// <summary>Every file of the download list, from data.json: the master files, one stage_info file per stage (the first
	/// tutorial's too), and the asset bundles (blank placeholders: a bundle's content is the type name of its main asset).</summary>
	public List<DownloadFile> Files() {
		List<DownloadFile> files = new List<DownloadFile>();
		foreach (JsonNode master in Master["master"].AsArray()) {
			files.Add(new DownloadFile {
				Path = "common/master/" + Str(master, "name"), Cd = 1, Crypt = 1,
				Version = Version(master), First = IsFirst(master["first"], 0), Content = JsonBytes(master["data"]) });
		}
		foreach (JsonNode area in Master["areas"].AsArray().Append(Master["tutorial"])) {
			foreach (JsonNode stage in area["stages"].AsArray()) {
				files.Add(new DownloadFile {
					Path = string.Format("common/stage_info/StageInfo_A{0:D3}_S{1:D3}", Int(area, "area_id"), Int(stage, "stage_id")),
					Cd = 1, Crypt = 1, Version = Version(stage), Content = JsonBytes(stage) });
			}
		}
		foreach (JsonNode bundle in Master["bundles"].AsArray()) {
			bool range = bundle["from"] != null;
			for (int n = range ? Int(bundle, "from") : 0; n <= (range ? Int(bundle, "to") : 0); n++) {
				files.Add(new DownloadFile {
					Path = "common/" + string.Format(Str(bundle, "name"), n), Cd = 2, Crypt = 0,
					Version = Version(bundle), First = IsFirst(bundle["first"], n), Content = Encoding.UTF8.GetBytes(Str(bundle, "type")) });
			}
		}
		return files;
	}

	/// <summary>The content of a master file of data.json ("master": [{name, data}]).</summary>
	public JsonNode MasterData(string name) {
		JsonNode master = Master["master"].AsArray().FirstOrDefault(m => Str(m, "name") == name);
		return master == null ? null : master["data"];
	}

	static bool IsFirst(JsonNode first, int n) {
		if (first == null) {
			return false;
		}
		if (first is JsonArray) {
			return first.AsArray().Any(x => (int)x == n);
		}
		return (int)first != 0;
	}

	static int Version(JsonNode node) {
		return node["version"] != null ? (int)node["version"] : 1;
	}

	static byte[] JsonBytes(JsonNode node) {
		return Encoding.UTF8.GetBytes(node.ToJsonString(s_Json));
	}

	static int Int(JsonNode node, string key) {
		JsonNode value = node[key];
		return value == null ? 0 : (int)value;
	}

	static string Str(JsonNode node, string key) {
		JsonNode value = node[key];
		return value == null ? string.Empty : value.ToString();
	}

	static int Int(Dictionary<string, string> form, string key) {
		string text;
		double value;
		if (!form.TryGetValue(key, out text) || !double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value)) {
			return 0;
		}
		return (int)value;
	}

	static string Str(Dictionary<string, string> form, string key) {
		string text;
		return form.TryGetValue(key, out text) ? text : string.Empty;
	}
}
