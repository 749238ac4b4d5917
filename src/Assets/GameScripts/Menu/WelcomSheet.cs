/*
 * Drives the welcome sheet of the main menu: it shows the version and profile name, makes a random
 * character wave, and sends buttons to other sheets. On the first activation in a process run it
 * starts a server handshake as a chain of callbacks. The info reply leads either to upgrading a
 * profile that has an ID but no unique id, to saving an unsaved profile, or straight to checking
 * for a server save. The upgrade and save callbacks continue along the same chain, ending in
 * GetSaveCallback. That callback either loads the server save directly or opens SelectSaveSheet
 * for the player to decide.
 */
using System;
using static SSTools;
using System.Collections.Generic;
using UnityEngine;

public class WelcomSheet : MenuSheet {

	public UILabel Version;
	public UILabel ProfileName;
	public Animator[] Characters;
	
	public OptionsSheet Options;
	public MenuSheet Leaderboards;
	public MenuSheet Photos;
	public MenuSheet Shop;
	public ChangeNameSheet ChangeProfile;
	
	public SelectSaveSheet SelectSave;
	
	public MainMenuManager MainMenu;
	
	public UILabel Lbl;
	
	public GameObject Special1;
	public GameObject Special2;

	/// <summary>
	/// Static, so it is shared by every instance and resets only with the process; later
	/// activations skip the handshake and just refresh the currency balance.
	/// </summary>
	static bool gbFirstTime = true;
	
	protected override void Start() {
		base.Start();

	}
	protected override void Update() {
		base.Update();
	}
	
	public override void ActivateSheet () {
		base.ActivateSheet();
		Version.text = PTSGlobals.VERSION;
		ProfileName.text = _local.ActiveProfile.Name;
		
		// Starts a self-rescheduling chain through OnWaveTimeout. DeactivateSheet and OnDestroy
		// cancel it through _waveTimer.
		_waveTimer = vp_Timer.In(UnityEngine.Random.Range(2f, 10f), OnWaveTimeout);
		if (gbFirstTime) {
			gbFirstTime = false;
			_api.SendRequest("/ptsauth/info/" + _local.ActiveProfile.ID + "/", null, GetInfoCallback);
		}
		else {
			TapjoyUnity.Tapjoy.GetCurrencyBalance();
		}
		// Special is a bit field. The HalloweenEvent bit toggles Special1, and the bit with value
		// 2 toggles Special2.
		Special1.SetActive((PTSGlobals.Special & SpecialEvents.HalloweenEvent) > 0);
		Special2.SetActive((PTSGlobals.Special & 2) > 0);
	}

	public override void DeactivateSheet () {
		base.DeactivateSheet ();
		if (_waveTimer) {
			_waveTimer.Cancel();
			_waveTimer = null;
		}
	}

	/// <summary>
	/// Holds only the next pending wave; the short timer that resets the Wave flag is not tracked.
	/// </summary>
	private vp_Timer _waveTimer;
    private Animator _activeWave;
	
	private void OnWaveTimeout () {
		_activeWave = Characters[UnityEngine.Random.Range(0, Characters.Length)];
		_activeWave.SetBool("Wave", true);
		// Clears Wave 0.1 s later, so the animator sees a brief pulse rather than a flag that
		// stays set.
		vp_Timer.In(.1f, () => {
			   if (_activeWave != null) {
			   	_activeWave.SetBool("Wave", false);
			   }
			});
		_waveTimer = vp_Timer.In(UnityEngine.Random.Range(2f, 10f), OnWaveTimeout);
	}

	protected override void OnDestroy () {
		base.OnDestroy ();
		if (_waveTimer) {
			_waveTimer.Cancel();
			_waveTimer = null;
		}
	}
	
	public void OnOptionsButton () {
		_manager.ActivateSheet(Options);
	}

	public void OnLeaderboardsButton () {
		_manager.ActivateSheet(Leaderboards);
	}

	public void OnPhotosButton () {
		_manager.ActivateSheet(Photos);
	}

	public void OnShopButton () {
		Shop.PrevSheet = this;
		_manager.ActivateSheet(Shop);
	}
	
	public void OnFacebookButton () {
		StaticInterop.CallOpenFacebookProfile();
	}
	
	public void OnProfileNameChanged () {
		string pro = UIInput.current.value;
		// Names shorter than three characters are ignored, and an unchanged name sends nothing.
		if (pro.Length < 3) {
			return;
		}
		if (pro != _local.ActiveProfile.Name) {
			// Marked unsaved before the request, so if it fails the next info handshake retries
			// through the !Saved branch.
			_local.ActiveProfile.Saved = false;
			_local.ActiveProfile.Name = pro;
			SaveProfile(_local.ActiveProfile);
		}
	}
	
	
	private void GetInfoCallback (APIResponse r) {
		if (r.IsResponseSuccess()) {
			
			// A profile with a server ID but no unique id is sent to the upgrade endpoint, with
			// this device's identifier, before anything else.
			if (string.IsNullOrEmpty(_local.ActiveProfile.UniqueId) && _local.ActiveProfile.ID > 0) {
				Dictionary<string, object> post = new Dictionary<string, object>();
				post.Add("deviceid", UnityEngine.SystemInfo.deviceUniqueIdentifier);
				post.Add("description", SSTools.GetDeviceDescription());
				post.Add("id", _local.ActiveProfile.ID);
				post.Add("name", _local.ActiveProfile.Name);
				_api.SendRequest("/ptsauth/upgrade/", post, UpgradeProfileCallback);
			}
			else if (!_local.ActiveProfile.Saved) {
				SaveProfile(_local.ActiveProfile);
			}
			else {
				CheckServerSaveGame();
			}
			// A text payload is a message list, with each newline-separated line becoming its own
			// notification.
			string msg = r.Data as string;

			if (!string.IsNullOrEmpty(msg)) {
				string[] p = msg.Split('\n');
				foreach (string m in p) {
					_manager.Notification.Add(m, true);
				}
			}
			else {
				_manager.Notification.Add("Connected to server!", true);
			}
			if (r.Dict.Contains("adconf")) {
				_local.AdConf = SSTools.GetDictInt("adconf", r.Dict);
			}
			if (r.Dict.Contains("special")) {
				PTSGlobals.Special = SSTools.GetDictInt("special", r.Dict);
				if (!_sheetVisible) {
					Special1.SetActive((PTSGlobals.Special & SpecialEvents.HalloweenEvent) > 0);
					Special2.SetActive((PTSGlobals.Special & 2) > 0);
				}
				// Bit 4 of Special reinitializes the local profile from the game data.
				if ((PTSGlobals.Special & 4) > 0) {
					_local.InitializeProfile(_data);
				}
			}
		}
		// Runs whether or not the request succeeded. Integer division gives a level of 2 for 2500
		// XP.
		TapjoyUnity.Tapjoy.SetUserLevel(_local.XP / 1000);
		MainMenu.RefreshCurrencyBalance(true);
	}
	
	private void CheckServerSaveGame () {
		// Without a save key no request is sent, and the chain ends here.
		if (!string.IsNullOrEmpty(_local.ActiveProfile.SaveKey)) {
			Dictionary<string, object> post = new Dictionary<string, object>();
			post.Add("id", _local.ActiveProfile.ID);
			post.Add("device", UnityEngine.SystemInfo.deviceUniqueIdentifier);
			post.Add("savekey", _local.ActiveProfile.SaveKey);
			_api.SendRequest("/ptsauth/getsave/", post, GetSaveCallback);
		}
	}

	private void GetSaveCallback (APIResponse r) {
		if (r.IsResponseSuccess()) {
			// A flags value of 1 loads the server save without asking. Otherwise a non-empty save
			// opens the selection sheet.
			if (r.Dict.Contains("flags") && SSTools.GetDictInt("flags", r.Dict) == 1) {
				if (_local.LoadServerSave(r.Dict, _data, _api.Offset)) {
					_local.Save(_data);
				}
			}
			else {
				if (r.Dict.Contains("save") && !string.IsNullOrEmpty(r.Dict["save"] as string)) {
					SelectSave.Save = r.Dict;
					_manager.AutoActivateSheet(SelectSave);
				}
			}
		}
		else {
			if (r.Error == "errNoAccess") {
				_manager.Notification.Add("Unable to access server save game", true);
			}
		}
	}
	
	private void UpgradeProfileCallback (APIResponse r) {
		if (r.IsResponseSuccess()) {
			_local.ActiveProfile.ID = SSTools.GetDictInt("id", r.Dict);
			_local.ActiveProfile.UniqueId = r.Dict["uniqueid"] as string;
			ProfileName.text = _local.ActiveProfile.Name;
			_local.Save(_data);
			
			if (!_local.ActiveProfile.Saved) {
				SaveProfile(_local.ActiveProfile);
			}
			else {
				CheckServerSaveGame();
			}
		}
		else {
			// On failure the ID is cleared, so SaveProfile sends only the unique id and
			// description.
			_local.ActiveProfile.ID = 0;
			SaveProfile(_local.ActiveProfile);
		}
	}
	
	private void SaveProfile (Profile pro)  {
		Dictionary<string, object> post = new Dictionary<string, object>();
		post.Add("uniqueid", pro.UniqueId);
		post.Add("description", SSTools.GetDeviceDescription());
		// With ID 0 the request carries no name or id.
		if (pro.ID != 0) {
			post.Add("name", pro.Name);
			post.Add("id", pro.ID);
		}
		_api.SendRequest("/ptsauth/save/", post, SaveProfileCallback);
	}
	
	private void SaveProfileCallback (APIResponse r) {
		if (r.IsResponseSuccess()) {
			_local.ActiveProfile.Saved = true;
			_local.ActiveProfile.ID = SSTools.GetDictInt("id", r.Dict);
			_local.ActiveProfile.Name = r.Dict["name"] as string;
			_local.ActiveProfile.UniqueId = r.Dict["uniqueid"] as string;
			_local.ActiveProfile.Token = r.Dict["token"] as string;
			
			ProfileName.text = _local.ActiveProfile.Name;
			_local.Save(_data);
			
			_manager.Notification.Add("Saved");
			
			TapjoyUnity.Tapjoy.SetUserID(_local.ActiveProfile.ID.ToString());
		}
		else if (r.Error == "errNameNotAvailable") {
			_manager.Notification.Add("Sorry '" + _local.ActiveProfile.Name + "' is taken!");
			_local.ActiveProfile.ID = SSTools.GetDictInt("id", r.Dict);
			_local.ActiveProfile.Name = r.Dict["name"] as string;
			_local.ActiveProfile.UniqueId = r.Dict["uniqueid"] as string;
			_local.ActiveProfile.Token = r.Dict["token"] as string;
			_local.ActiveProfile.Saved = true;
			ProfileName.text = _local.ActiveProfile.Name;
			_local.Save(_data);
		}
		else {
			_manager.Notification.Add(r.Error, true);
		}
		// Runs after every outcome, errors included, so the save check always follows a profile
		// save.
		CheckServerSaveGame();
	}
	
	public void OnChangeProfile() {
		_manager.ActivateSheet(ChangeProfile);
	}
}
