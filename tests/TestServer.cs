using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;

// The server stand-in (stubs/Server, copied beside the tests by their ProjectReference) on a free loopback port.
public sealed class TestServer : IDisposable {
	static readonly HttpClient _http = new HttpClient();
	readonly Process _process;
	public readonly string Url;

	public TestServer() {
		// Port 0 has the OS pick a free port. The listener is stopped so the server can bind that
		// port.
		TcpListener free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		int port = ((IPEndPoint)free.LocalEndpoint).Port;
		free.Stop();
		Url = "http://127.0.0.1:" + port;
		string dll = Path.Combine(AppContext.BaseDirectory, "Server.dll");
		_process = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" " + port) { RedirectStandardOutput = true });
		// Blocks until the server reports it is listening, so no request goes out before it can
		// answer.
		_process.StandardOutput.ReadLine();   // "listening on ..."
		// The rest of the output is drained so a full pipe never stalls the server.
		_process.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
	}

	// A request as another device sends it: GET ?data=base64(json)&serial=base64(md5(salt+"SS"+json+salt)).
	public JsonObject Send(string route, JsonObject data) {
		string json = data.ToJsonString(), salt = "YOUR_API_SALT";   // APIManager.Offset
		string serial = SSTools.GetBase64(SSTools.GetMD5(salt + "SS" + json + salt));
		string url = Url + route + "?data=" + Uri.EscapeDataString(SSTools.GetBase64(Encoding.UTF8.GetBytes(json))) + "&serial=" + Uri.EscapeDataString(serial);
		// .Result waits synchronously. The reply is expected to be a JSON object.
		return (JsonObject)JsonNode.Parse(_http.GetStringAsync(url).Result);
	}

	// Another device's profile: new, then named (a password opens its server save slot).
	public JsonObject Profile(string name, string password = null) {
		JsonObject p = Send("/ptsauth/save/", new JsonObject());
		// The second request names the profile that the first one created.
		return Send("/ptsauth/save/", new JsonObject { ["uniqueid"] = (string)p["uniqueid"], ["id"] = (int)p["id"], ["name"] = name, ["password"] = password, ["device"] = "other" });
	}

	// One game's stats of the profile (id, uniqueid, token).
	public void Stats(JsonObject p, int xp, int distance, int playtime) {
		Send("/stats/save/", new JsonObject { ["token"] = (string)p["token"], ["uniqueid"] = (string)p["uniqueid"], ["profileid"] = (int)p["id"],
			["stats"] = new JsonObject { ["xp"] = xp, ["distance"] = distance, ["playtime"] = playtime } });
	}

	public void Dispose() {
		// The test waits for the exit so the port is free before the next test.
		_process.Kill();
		_process.WaitForExit();
		_process.Dispose();
	}
}
