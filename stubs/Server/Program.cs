// Stand-in for the game's server (ptsauth profiles and server saves, stats, leaderboards): HTTP on 127.0.0.1, state in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

class ServerProfile {
	public int Id;
	public string Name, UniqueId, Token, Password;
	// SaveKey changes when another device takes the profile over; PutKey is the key the save was put with.
	public string SaveKey, Save, PutKey;
	public HashSet<string> Devices = new HashSet<string>();
	public Dictionary<string, long> Stats = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
}

static class Program {
	// APIManager.Offset: salts the request serial and the save serial.
	const string Salt = "YOUR_API_SALT";
	const int DeviceSlots = 3;
	const int RowsAround = 12;

	static readonly object _lock = new object();
	static readonly List<ServerProfile> _profiles = new List<ServerProfile>();
	static int _nextId = 1;

	static void Main(string[] args) {
		int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		Console.WriteLine("listening on http://127.0.0.1:" + port);
		Console.Out.Flush();
		while (true) {
			HttpListenerContext ctx = listener.GetContext();
			System.Threading.Tasks.Task.Run(() => Serve(ctx));
		}
	}

	static void Serve(HttpListenerContext ctx) {
		JsonObject answer;
		try {
			answer = Handle(ctx.Request);
		}
		catch (Exception e) {
			Console.Error.WriteLine(e);
			answer = Error("errSystem");
		}
		if (answer == null) {
			ctx.Response.StatusCode = 404;
			answer = Error("errNotFound");
		}
		Console.WriteLine(ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath + " -> " + (string)answer["status"] + " " + (string)answer["error"]);
		Console.Out.Flush();
		byte[] bytes = Encoding.UTF8.GetBytes(answer.ToJsonString());
		ctx.Response.ContentType = "application/json";
		ctx.Response.ContentLength64 = bytes.Length;
		ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
		ctx.Response.Close();
	}

	// Reads ?data= (GET) or the body (POST), checks ?serial=, then routes. Null means no such route.
	static JsonObject Handle(HttpListenerRequest req) {
		string raw = req.RawUrl;
		int q = raw.IndexOf('?');
		string path = Uri.UnescapeDataString(q < 0 ? raw : raw.Substring(0, q));
		Dictionary<string, string> query = ParseQuery(q < 0 ? "" : raw.Substring(q + 1));

		string json = null;
		if (req.HttpMethod == "POST") {
			using (StreamReader r = new StreamReader(req.InputStream, Encoding.UTF8)) {
				json = r.ReadToEnd();
			}
		}
		else if (query.ContainsKey("data")) {
			json = Encoding.UTF8.GetString(Convert.FromBase64String(query["data"]));
		}
		JsonObject p = new JsonObject();
		if (!string.IsNullOrEmpty(json)) {
			if (!query.ContainsKey("serial") || query["serial"] != Base64Md5(Salt + "SS" + json + Salt)) {
				return Error("fatal");
			}
			p = JsonNode.Parse(json) as JsonObject ?? p;
		}

		string[] seg = path.Trim('/').Split('/');
		string route = seg.Length >= 2 ? seg[0] + "/" + seg[1] : path;
		lock (_lock) {
			if (route == "ptsauth/info" && seg.Length == 3) {
				return Ok();
			}
			if (route == "ptsauth/upgrade") {
				return Upgrade(p);
			}
			if (route == "ptsauth/save") {
				return SaveProfile(p);
			}
			if (route == "ptsauth/getsave") {
				return GetSave(p);
			}
			if (route == "ptsauth/putsave") {
				return PutSave(p);
			}
			if (route == "stats/save") {
				return SaveStats(p);
			}
			if (seg[0] == "leaderboard" && seg.Length == 3) {
				string[] range = seg[2].Split('-');
				if (range.Length == 2) {
					return Top(seg[1], int.Parse(range[0]), int.Parse(range[1]));
				}
				return AroundProfile(seg[1], int.Parse(seg[2]));
			}
		}
		return null;
	}

	// /ptsauth/upgrade/ {deviceid, description, id, name}: gives an old, id-only profile its uniqueid.
	static JsonObject Upgrade(JsonObject p) {
		int id = (int)Num(p["id"]);
		if (id <= 0 || ById(id) != null) {
			return Error("errNoAccess");
		}
		return WithProfile(Ok(), NewProfile(id, Str(p, "name")));
	}

	// /ptsauth/save/ {uniqueid, description, [name, id], [password, device]}: creates, renames or claims a profile.
	static JsonObject SaveProfile(JsonObject p) {
		string uid = Str(p, "uniqueid");
		string name = Str(p, "name");
		string pwd = Str(p, "password");
		string device = Str(p, "device");
		ServerProfile me = string.IsNullOrEmpty(uid) ? null : _profiles.Find(x => x.UniqueId == uid);
		if (me == null) {
			me = NewProfile(0, null);
		}
		if (string.IsNullOrEmpty(name)) {
			return WithProfile(Ok(), me);
		}
		ServerProfile holder = ByName(name);
		if (holder != null && holder != me) {
			// The name is another profile's: with its password this device takes it over (and its server save).
			if (string.IsNullOrEmpty(pwd)) {
				return WithProfile(Error("errNameNotAvailable"), me);
			}
			if (holder.Password != pwd) {
				return WithProfile(Error("errNoAccess"), me);
			}
			if (device == null || (!holder.Devices.Contains(device) && holder.Devices.Count >= DeviceSlots)) {
				return WithProfile(Error("errNoDeviceSlots"), me);
			}
			holder.Devices.Add(device);
			holder.SaveKey = NewKey();   // the devices before can no longer put (errSaveSerial) or get (errNoAccess) the save
			return WithSave(WithProfile(Ok(), holder), holder);
		}
		me.Name = name;
		if (string.IsNullOrEmpty(pwd)) {
			return WithProfile(Ok(), me);
		}
		// A password protects the profile and opens its server save slot.
		me.Password = pwd;
		if (device != null) {
			me.Devices.Add(device);
		}
		if (me.SaveKey == null) {
			me.SaveKey = NewKey();
		}
		return WithSave(WithProfile(Ok(), me), me);
	}

	// /ptsauth/getsave/ {id, device, savekey}: the save another device stored (see WithSave), else "".
	static JsonObject GetSave(JsonObject p) {
		ServerProfile pr = ById(Num(p["id"]));
		if (pr == null || pr.SaveKey == null) {
			return Error("errNotAvailable");
		}
		if (Str(p, "savekey") != pr.SaveKey) {
			return Error("errNoAccess");
		}
		JsonObject a = WithSave(Ok(), pr);
		a["id"] = pr.Id;
		if (!a.ContainsKey("save")) {
			a["save"] = "";
		}
		return a;
	}

	// /ptsauth/putsave/ {id, save, ss, [device]}: stores the save when ss matches the profile's current savekey
	// (a device whose key another device's takeover replaced gets errSaveSerial).
	static JsonObject PutSave(JsonObject p) {
		ServerProfile pr = ById(Num(p["id"]));
		if (pr == null || pr.SaveKey == null) {
			return Error("errNotAvailable");
		}
		string save = Str(p, "save");
		string ss = Str(p, "ss");
		if (save == null || ss != SaveSerial(save, pr.SaveKey)) {
			return Error("errSaveSerial");
		}
		pr.Save = save;
		pr.PutKey = pr.SaveKey;
		return Ok();
	}

	// /stats/save/ {token, uniqueid, profileid, stats{}}: adds every numeric stat to the profile's sums.
	static JsonObject SaveStats(JsonObject p) {
		ServerProfile pr = ById(Num(p["profileid"]));
		if (pr == null || pr.UniqueId != Str(p, "uniqueid") || pr.Token != Str(p, "token")) {
			return Error("errToken");
		}
		if (p["stats"] is JsonObject stats) {
			foreach (KeyValuePair<string, JsonNode> kv in stats) {
				if (kv.Value is JsonValue v && (v.TryGetValue(out double _) || v.TryGetValue(out long _))) {
					pr.Stats.TryGetValue(kv.Key, out long sum);
					pr.Stats[kv.Key] = sum + Num(v);
				}
			}
		}
		JsonObject a = Ok();
		a["token"] = pr.Token;
		return a;
	}

	// /leaderboard/{stat}/{offset}-{count}/: data = [[name, value], ...] from rank offset on.
	static JsonObject Top(string stat, int offset, int count) {
		return Rows(Ranked(stat), stat, Math.Max(0, offset), count);
	}

	// /leaderboard/{stat}/{profileid}/: rows around the profile; "offset" is the rank index of the first row.
	static JsonObject AroundProfile(string stat, int id) {
		List<ServerProfile> ranked = Ranked(stat);
		int rank = ranked.FindIndex(x => x.Id == id);
		if (rank < 0) {
			return Error("errNotAvailable");
		}
		return Rows(ranked, stat, Math.Max(0, rank - RowsAround), 2 * RowsAround);
	}

	static List<ServerProfile> Ranked(string stat) {
		return _profiles.Where(x => x.Stats.ContainsKey(stat)).OrderByDescending(x => x.Stats[stat]).ThenBy(x => x.Id).ToList();
	}

	static JsonObject Rows(List<ServerProfile> ranked, string stat, int offset, int count) {
		JsonArray rows = new JsonArray();
		for (int i = offset; i < ranked.Count && i < offset + count; i++) {
			rows.Add(new JsonArray(ranked[i].Name, ranked[i].Stats[stat]));
		}
		JsonObject a = Ok();
		a["data"] = rows;
		a["offset"] = offset;
		return a;
	}

	static ServerProfile NewProfile(int id, string name) {
		if (id <= 0) {
			id = _nextId;
		}
		_nextId = Math.Max(_nextId, id + 1);
		ServerProfile pr = new ServerProfile();
		pr.Id = id;
		pr.Name = !string.IsNullOrEmpty(name) && ByName(name) == null ? name : "Player" + id;
		pr.UniqueId = Guid.NewGuid().ToString("N");
		pr.Token = NewKey();
		_profiles.Add(pr);
		return pr;
	}

	static ServerProfile ById(long id) {
		return _profiles.Find(x => x.Id == id);
	}

	static ServerProfile ByName(string name) {
		return _profiles.Find(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
	}

	static JsonObject WithProfile(JsonObject a, ServerProfile pr) {
		a["id"] = pr.Id;
		a["name"] = pr.Name;
		a["uniqueid"] = pr.UniqueId;
		a["token"] = pr.Token;
		return a;
	}

	// The save key, and the save when it was put with an earlier key (by a device before this one took the profile
	// over), with its serial for the current key.
	static JsonObject WithSave(JsonObject a, ServerProfile pr) {
		a["savekey"] = pr.SaveKey;
		if (pr.Save != null && pr.PutKey != pr.SaveKey) {
			a["save"] = pr.Save;
			a["ss"] = SaveSerial(pr.Save, pr.SaveKey);
		}
		return a;
	}

	static JsonObject Ok() {
		return new JsonObject { ["status"] = "ok" };
	}

	static JsonObject Error(string code) {
		return new JsonObject { ["status"] = "error", ["error"] = code };
	}

	// LocalPlayer.GetSaveSerial(save, key, offset) must give the same: base64(md5(offset + save + key)).
	static string SaveSerial(string save, string key) {
		return Base64Md5(Salt + save + key);
	}

	static string Base64Md5(string s) {
		return Convert.ToBase64String(MD5.HashData(Encoding.UTF8.GetBytes(s)));
	}

	static string NewKey() {
		return Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
	}

	static string Str(JsonObject p, string key) {
		return p[key] is JsonValue v && v.TryGetValue(out string s) ? s : null;
	}

	static long Num(JsonNode n) {
		if (n is JsonValue v) {
			if (v.TryGetValue(out long l)) {
				return l;
			}
			if (v.TryGetValue(out double d)) {
				return (long)Math.Round(d);
			}
			if (v.TryGetValue(out string s) && long.TryParse(s, out l)) {
				return l;
			}
		}
		return 0;
	}

	// Query values keep '+' (base64), only %XX is decoded.
	static Dictionary<string, string> ParseQuery(string q) {
		Dictionary<string, string> d = new Dictionary<string, string>();
		foreach (string part in q.Split('&', StringSplitOptions.RemoveEmptyEntries)) {
			int eq = part.IndexOf('=');
			if (eq > 0) {
				d[part.Substring(0, eq)] = Uri.UnescapeDataString(part.Substring(eq + 1));
			}
		}
		return d;
	}
}
