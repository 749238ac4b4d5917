/*
 * Holds one lazily created player object whose session fields live only in memory while its saved
 * fields go through JSON and PlayerPrefs. Save merges the device-independent progress from GetGame
 * with the profile and options; Load parses them back and hands the progress part to LoadGame,
 * which LoadServerSave also uses once a server answer's serial matches. A missing or unreadable
 * save is replaced at once by defaults written back to storage. Pending purchases are a plain
 * in-memory queue, and the ad readiness flags follow StaticInterop callbacks that the constructor
 * subscribes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using MiniJSONSS;
using UnityEngine;

// The player on this device: profile, progress, options, purchases and ads.
// The whole game is kept as JSON in one PlayerPrefs key.
public class LocalPlayer {

	public class AdConfiguration {
		public const int eAdConfChartBoost = 2;	// AdConf bit: full screen ads on "defaultZone"
	}

	// purchase flags
	public const int eAllCars = 1;
	/// <summary>
	/// Each flag is its own bit, so they combine in Flags: all cars plus double XP is 1 | 8 = 9,
	/// and IsDoubleXP tests 9 &amp; 8.
	/// </summary>
	public const int eAllLevels = 2;
	public const int eAllUpgrades = 4;
	public const int eDoubleXP = 8;

	private const string SaveKeyName = "save";

	/// <summary>
	/// Only Instance() assigns it, and only while null, so the private constructor and its event
	/// subscriptions run once.
	/// </summary>
	private static LocalPlayer _instance;

	private List<string> _purchases = new List<string>();	// bought, not yet granted: in memory only

	public static LocalPlayer Instance() {
		if (_instance == null)
			_instance = new LocalPlayer();
		return _instance;
	}

	private LocalPlayer() {
		SetDefaults();
		// MainAdReady and BannerAdReady are set by these handlers; apart from them only ShowMainAd
		// clears MainAdReady.
		StaticInterop._onMainAdReady += OnMainAdReady;
		StaticInterop._onMainAdClosed += OnMainAdClosed;
		StaticInterop._onBannerAdReady += OnBannerAdReady;
		StaticInterop._onBannerAdClosed += OnBannerAdClosed;
	}

	// session state
	public MissionProperties ActiveMission { get; set; }
	public bool RealGameplay { get; set; }
	public bool SaveGameLoaded { get; set; }
	public MenuMode MenuMode { get; set; }
	public int AdConf { get; set; }
	public bool LoadAdOnLevelLoad { get; set; }
	public bool MainAdReady { get; private set; }
	public bool BannerAdReady { get; private set; }

	// saved state
	public Profile ActiveProfile { get; set; }
	public int XP { get; set; }
	public int Flags { get; set; }
	public int TJXP { get; set; }
	public bool Rated { get; set; }
	public int VehicleID { get; set; }
	public int DriveCam { get; set; }
	public float MusicVolume { get; set; }
	public float SoundFxVolume { get; set; }
	public PTSQuality GameQuality { get; set; }
	public InputMode InputMode { get; set; }
	public bool Traffic { get; set; }

	/// <summary>
	/// Resets only the saved state; session properties and pending purchases keep their values.
	/// </summary>
	private void SetDefaults() {
		ActiveProfile = new Profile();
		XP = 0;
		Flags = 0;
		TJXP = 0;
		Rated = false;
		VehicleID = 0;
		DriveCam = 0;
		MusicVolume = 1f;
		SoundFxVolume = 1f;
		GameQuality = PTSQuality.eMedium;
		InputMode = InputMode.eAxis;
		Traffic = true;
	}

	public bool IsDoubleXP() {
		return (Flags & eDoubleXP) != 0;
	}

	// Every shop item removes the ads.
	public bool IsAds() {
		// Any bit, not just the purchase constants above, turns ads off: Flags 8 gives false.
		return Flags == 0;
	}

	#region Save game

	public bool Load(GameDataProperties d) {
		string json = PlayerPrefs.GetString(SaveKeyName, null);
		// The null default makes a missing key and an empty string take the same path.
		if (string.IsNullOrEmpty(json)) {
			Save(d);	// a new game starts with its defaults saved
			return false;
		}
		try {
			Dictionary<string, object> save = (Dictionary<string, object>)Json.Deserialize(json);
			Dictionary<string, object> pro = (Dictionary<string, object>)save["profile"];
			Dictionary<string, object> opt = (Dictionary<string, object>)save["options"];

			Profile p = new Profile();
			p.ID = Int(pro, "id");
			p.Name = (string)pro["name"];
			p.UniqueId = (string)pro["uniqueid"];
			p.Token = (string)pro["token"];
			p.SaveKey = (string)pro["savekey"];
			p.Saved = (bool)pro["saved"];
			p.Stats = (IList)pro["stats"];

			// Every profile and option value is read into locals first, so a missing key or bad
			// cast throws before any property or d.Data changes.
			float music = Float(opt, "music");
			float soundfx = Float(opt, "soundfx");
			PTSQuality quality = (PTSQuality)Int(opt, "quality");
			InputMode input = (InputMode)Int(opt, "input");
			bool traffic = (bool)opt["traffic"];
			int drivecam = Int(opt, "drivecam");

			LoadGame(save, d);

			ActiveProfile = p;
			MusicVolume = music;
			SoundFxVolume = soundfx;
			GameQuality = quality;
			InputMode = input;
			Traffic = traffic;
			DriveCam = drivecam;
			return true;
		} catch (Exception e) {
			Debug.Log("LocalPlayer.Load: " + e.Message);
			// The stored string is then overwritten with the defaults plus the current d.Data.
			SetDefaults();
			Save(d);
			return false;
		}
	}

	public void Save(GameDataProperties d) {
		Dictionary<string, object> save = GetGame(d);

		Profile p = ActiveProfile;
		Dictionary<string, object> pro = new Dictionary<string, object>();
		pro["id"] = p.ID;
		pro["name"] = p.Name;
		pro["uniqueid"] = p.UniqueId;
		pro["token"] = p.Token;
		pro["savekey"] = p.SaveKey;
		pro["saved"] = p.Saved;
		pro["stats"] = p.Stats;
		save["profile"] = pro;

		Dictionary<string, object> opt = new Dictionary<string, object>();
		opt["music"] = MusicVolume;
		opt["soundfx"] = SoundFxVolume;
		opt["quality"] = GameQuality;
		opt["input"] = InputMode;
		opt["traffic"] = Traffic;
		opt["drivecam"] = DriveCam;
		save["options"] = opt;

		PlayerPrefs.SetString(SaveKeyName, Json.Serialize(save));
		PlayerPrefs.Save();
	}

	// The progress shared between devices: XP, purchases and the vehicles.
	private Dictionary<string, object> GetGame(GameDataProperties d) {
		Dictionary<string, object> game = new Dictionary<string, object>();
		game["xp"] = XP;
		game["flags"] = Flags;
		game["tjxp"] = TJXP;
		game["rated"] = Rated;
		game["vehicle"] = VehicleID;
		// Passed through unchanged; GameDataProperties owns its shape.
		game["data"] = d.Data;
		return game;
	}

	// Reads everything before changing anything, the vehicles first.
	private void LoadGame(Dictionary<string, object> game, GameDataProperties d) {
		int xp = Int(game, "xp");
		int flags = Int(game, "flags");
		int tjxp = Int(game, "tjxp");
		bool rated = (bool)game["rated"];
		int vehicle = Int(game, "vehicle");
		d.Data = game["data"];
		XP = xp;
		Flags = flags;
		TJXP = tjxp;
		Rated = rated;
		VehicleID = vehicle;
	}

	public string GetSaveForServer(GameDataProperties d) {
		return Json.Serialize(GetGame(d));
	}

	/// <summary>
	/// Concatenated as offset, save, key before hashing, so any other order or missing part gives a
	/// different serial.
	/// </summary>
	public static string GetSaveSerial(string save, string key, string offset) {
		return SSTools.GetBase64(SSTools.GetMD5(offset + save + key));
	}

	// The server's answer holds the save ("save"), its serial ("ss") and maybe the save key ("savekey").
	public bool LoadServerSave(IDictionary save, GameDataProperties d, string offset) {
		string json = SSTools.GetDictString("save", save);
		// A key sent by the server wins; otherwise the profile's current key is used for checking.
		string key = save.Contains("savekey") ? SSTools.GetDictString("savekey", save) : ActiveProfile.SaveKey;
		// An empty save or mismatched serial returns false with nothing changed.
		if (string.IsNullOrEmpty(json) || SSTools.GetDictString("ss", save) != GetSaveSerial(json, key, offset))
			return false;
		try {
			// Only progress is replaced, profile and options stay, and nothing is written to
			// PlayerPrefs here, so a later Save must persist it.
			LoadGame((Dictionary<string, object>)Json.Deserialize(json), d);
		} catch (Exception e) {
			Debug.Log("LocalPlayer.LoadServerSave: " + e.Message);
			return false;
		}
		// Stored only after the progress was applied successfully.
		ActiveProfile.SaveKey = key;
		return true;
	}

	// A new profile: the server names it on its first save.
	public void InitializeProfile(GameDataProperties d) {
		ActiveProfile = new Profile();
		Save(d);
	}

	private static int Int(Dictionary<string, object> dict, string key) {
		// Convert accepts whichever numeric type the parser produced: a long 3 and a double 3.0
		// both give 3.
		return Convert.ToInt32(dict[key], CultureInfo.InvariantCulture);
	}

	private static float Float(Dictionary<string, object> dict, string key) {
		return Convert.ToSingle(dict[key], CultureInfo.InvariantCulture);
	}

	#endregion

	#region Purchases

	public void AddPurchase(string id) {
		// Duplicates are dropped, so the same id is queued once until removed.
		if (!_purchases.Contains(id))
			_purchases.Add(id);
	}

	public string GetPurchase() {
		// Returns the oldest pending id; the caller removes it after granting, or the same id
		// keeps coming back.
		return _purchases.Count > 0 ? _purchases[0] : null;
	}

	public void RemovePurchase(string id) {
		_purchases.Remove(id);
	}

	#endregion

	// Photos are PTS_<n>.jpg, n one more than the highest there (PhotosSheet lists them by n, newest first).
	public void SavePhoto(byte[] bytes, GameDataProperties d) {
		string dir = Application.persistentDataPath;
		int last = 0;
		// Substring(4) skips "PTS_"; names whose rest isn't an integer are ignored. With PTS_3 and
		// PTS_7 present, last ends at 7 and PTS_8 is written; with none, PTS_1.
		foreach (string file in Directory.GetFiles(dir, "PTS_*.jpg")) {
			int n;
			if (int.TryParse(Path.GetFileNameWithoutExtension(file).Substring(4), out n) && n > last)
				last = n;
		}
		File.WriteAllBytes(Path.Combine(dir, "PTS_" + (last + 1) + ".jpg"), bytes);
	}

	#region Ads

	public void LoadMainAd() {
		StaticInterop.CallLoadMainAd();
	}

	public void ShowMainAd(bool show) {
		// Clearing the flag first means a second call shows nothing until OnMainAdReady fires
		// again; show false does nothing here.
		if (show && MainAdReady) {
			MainAdReady = false;
			StaticInterop.CallShowMainAd();
		}
	}

	public void LoadBannerAd() {
		StaticInterop.CallLoadBannerAd();
	}

	public void ShowBannerAd(bool show) {
		// Unlike the main ad, BannerAdReady isn't checked before showing.
		if (show)
			StaticInterop.CallShowBannerAd();
		else
			StaticInterop.CallHideBannerAd();
	}

	private void OnMainAdReady() {
		MainAdReady = true;
	}

	private void OnMainAdClosed() {
		MainAdReady = false;
	}

	private void OnBannerAdReady() {
		BannerAdReady = true;
	}

	private void OnBannerAdClosed() {
		BannerAdReady = false;
	}

	#endregion
}
