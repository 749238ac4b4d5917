// Stand-in for the Unity engine (UnityEngine): Application, PlayerPrefs (a JSON file), Resources (files beside the program), Debug, SystemInfo, Screen, QualitySettings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UnityEngine {
	public static class Application {
		internal static string _loadedLevelName = "";

		public static bool isPlaying { get { return true; } }
		public static bool runInBackground { get; set; }
		public static string loadedLevelName { get { return _loadedLevelName; } }
		// Levels load at the end of the frame, from the host's registry.
		public static void LoadLevel(string name) { Host.LoadLater(name); }
		public static AsyncOperation LoadLevelAdditiveAsync(string name) { return Host.LoadAdditiveLater(name); }
		/// <summary>
		/// Only logs the address; Unity opens it in the default browser.
		/// </summary>
		public static void OpenURL(string url) { Host.Log("Application.OpenURL: " + url); }
		public static void Quit() {
			Host.QuitRequested = true;
			Host.SendToAll("OnApplicationQuit");
			PlayerPrefs.Save();
		}
		public static string persistentDataPath {
			get {
				// Unity uses a per-platform folder named for the company and product, but this
				// stub reads the PTS_DATA variable, falls back to .pts-data in the home folder,
				// and creates the folder on every read.
				string path = Environment.GetEnvironmentVariable("PTS_DATA");
				if (string.IsNullOrEmpty(path)) path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".pts-data");
				Directory.CreateDirectory(path);
				return path;
			}
		}
	}

	// Kept in persistentDataPath/playerprefs.json: read on first use, written on Save, DeleteAll and Application.Quit.
	public static class PlayerPrefs {
		static Dictionary<string, object> _prefs;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

		static Dictionary<string, object> Prefs {
			get {
				if (_prefs != null) return _prefs;
				_prefs = new Dictionary<string, object>();
				if (File.Exists(FilePath))
					foreach (JsonProperty p in JsonDocument.Parse(File.ReadAllText(FilePath)).RootElement.EnumerateObject())
						_prefs[p.Name] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString()
							: p.Value.TryGetInt32(out int i) && !p.Value.GetRawText().Contains('.') ? i : (object)p.Value.GetSingle();
				return _prefs;
			}
		}
		internal static void Forget() { _prefs = null; }

		public static void SetString(string key, string value) { Prefs[key] = value; }
		public static string GetString(string key, string defaultValue = "") { return Prefs.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
		public static void DeleteAll() { Prefs.Clear(); Save(); }
		public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs)); }
	}

	public class TextAsset : Object {
		public readonly byte[] bytes;
		public TextAsset(byte[] bytes) { this.bytes = bytes; }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
	}

	// Files Resources/<path>.* beside the program (the game's project copies src/Resources there).
	public static class Resources {
		public static Object Load(string path) {
			string full = Path.Combine(AppContext.BaseDirectory, "Resources", path), dir = Path.GetDirectoryName(full);
			string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(full) + ".*").OrderBy(f => f).FirstOrDefault() : null;
			// Wraps whichever matching file sorts first as a TextAsset, where Unity gives the
			// asset's own type.
			return file == null ? null : new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
		}
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
	}

	public static class Debug {
		public static void Log(object message) { Host.Log(message?.ToString() ?? "Null"); }
		public static void LogWarning(object message) { Host.Log("Warning: " + message); }
		public static void LogError(object message) { Host.Log("Error: " + message); }
		public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f) { }
	}

	public static class SystemInfo {
		public static string deviceModel { get { return "PC (" + Environment.OSVersion.Platform + ")"; } }
		public static string graphicsDeviceName { get { return "Null Device"; } }
		// Stable for this machine and user.
		public static string deviceUniqueIdentifier {
			get { return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName))).ToLowerInvariant(); }
		}
	}

	public static class Screen {
		/// <summary>
		/// Fixed size here, where Unity reports the real screen or window.
		/// </summary>
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
		public static bool lockCursor { get; set; }
	}

	public static class QualitySettings {
		static int _level = 3;
		public static string[] names { get { return new[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" }; } }
		public static int GetQualityLevel() { return _level; }
		public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) { _level = Math.Clamp(index, 0, names.Length - 1); }
	}
}
