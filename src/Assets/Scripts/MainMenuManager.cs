/*
 * Runs the main menu. On first entry it loads the save, reapplies purchased unlocks, starts the
 * biller and picks the first sheet, which Update activates five frames later. Update also handles
 * the back key and applies purchases queued on the local player. A timer chain uploads saved stats
 * one batch at a time, and RefreshCurrencyBalance polls the Tapjoy currency balance with a
 * doubling delay, turning any increase into XP. OnDestroy cancels both timers and unsubscribes the
 * Tapjoy handlers that Start registered.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TapjoyUnity;
using Advertisements=UnityEngine.Advertisements;

public class MainMenuManager : MonoBehaviour {
	
	public GameObject GameDataPrefab;
	public bool LoadSavedData = true;
	
	public MenuSheetManager MenuSheets;
	public WelcomSheet Welcome;
	public MenuSheet Completed;
	public MenuSheet Leaderboards;
	public MenuSheet Missions;
	public MenuSheet Cars;
	public TeaserSheet Teaser;
	public CookiesSheet CookiesSheet;
	public MenuSheet Quit;
	
	private LocalPlayer _local;
	private APIManager _api;
	private GameDataProperties _data;
	private vp_Timer _syncStatsTimer;

	private vp_Timer _getCurrencyTimer;
	/// <summary>
	/// Above zero while balance polling runs; it doubles after each response that earns nothing and
	/// returns to zero on a gain or a failure.
	/// </summary>
	private float _currencyRequestDelay;

	/// <summary>
	/// Stays -1 until the first Update, which sets it five frames ahead.
	/// </summary>
	private int _initFrame = -1;
	private bool _initialized;
	private MenuSheet _firstSheet;
	
	void Awake() {
		_local = LocalPlayer.Instance();

		// Reuses an existing object of this name, so the prefab is instantiated only when none is
		// found.
		GameObject go = GameObject.Find("_GameData_");
		if (go == null) {
			go = Instantiate(GameDataPrefab) as GameObject;
			go.name = "_GameData_";
		}
		_data = go.GetComponent<GameDataProperties>();
	}
	
	void Start() {
		bool load = false;
		bool firstload = false;
		
		_api = GetComponent<APIManager>();
		
		// The save is loaded once per LocalPlayer instance; later visits to the menu skip this
		// block, and load stays false.
		if (!_local.SaveGameLoaded) {
			if (LoadSavedData) {
				bool load_ok = _local.Load(_data);
				if (!load_ok) {
					Debug.Log("Unable to load saved data!");

					// A failed load is treated as a first launch, with low quality and no traffic
					// on low-memory devices.
					if (PTSGlobals.IsLowMemory()) {
						_local.GameQuality = PTSQuality.eLow;
						_local.Traffic = false;
						QualitySettings.SetQualityLevel(0);
					} else {
						QualitySettings.SetQualityLevel(1);
					}
					
					firstload = true;
					
				} else {
					
					// Reapplies purchased unlocks to the loaded data, the same way PerformPurchase
					// does.
					if ((_local.Flags & LocalPlayer.eAllLevels) == LocalPlayer.eAllLevels) {
						foreach (VehicleProperties vp in _data.Vehicles) {
							foreach (LevelProperties lp in vp.Levels) {
								lp.MaxMission = 11;
								if (lp.ActiveMission < 0) {
									lp.ActiveMission = 0;
								}
							}
						}
					}
	
					if ((_local.Flags & LocalPlayer.eAllUpgrades) == LocalPlayer.eAllUpgrades) {
						foreach (VehicleProperties vp in _data.Vehicles) {
							// XP is raised to the larger of the last upgrade's and the last
							// paint's unlock cost; for example, costs of 500 and 800 give at least
							// 800.
							int upgr_xp = vp.Upgrades[vp.Upgrades.Length-1].UnlockCost;
							int paint_xp = vp.Paints[vp.Paints.Length-1].UnlockCost;
							int max_unlock = upgr_xp > paint_xp ? upgr_xp : paint_xp;
							if (vp.XP < max_unlock) {
								vp.XP = max_unlock;
							}
						}
					}
				}
				
				foreach (VehicleProperties vp in _data.Vehicles) {
					// A first level with MaxMission below zero is opened at 0.
					if (vp.Levels[0].MaxMission < 0) {
						vp.Levels[0].MaxMission = 0;
						vp.Levels[0].ActiveMission = 0;
					}
				}
				
				foreach (VehicleProperties vp in _data.Vehicles) {
					foreach (LevelProperties lp in vp.Levels) {
						// A level at MaxMission 11 opens its UnlockLevel if that level is still at
						// -1.
						if (lp.MaxMission == 11 && lp.UnlockLevel != null && lp.UnlockLevel.MaxMission == -1) {
							lp.UnlockLevel.MaxMission = 0;
						}
					}
				}
				
				Tapjoy.SetUserID(_local.ActiveProfile.ID.ToString());
			}
			
			load = true;
			
			_local.SaveGameLoaded = true;

			// The handler is attached before Initialise so the ready result reaches PTSGlobals.
			Unibiller.onBillerReady += ready => PTSGlobals.BillerReady = ready;
			Unibiller.Initialise();
		}
		
		
		_local.RealGameplay = true;
		
		MenuSheet[] sheets = MenuSheets.gameObject.GetComponentsInChildren<MenuSheet>();
		foreach(MenuSheet sheet in sheets) {
			sheet.Initialize(MenuSheets, _api, _local, _data);
		}
		
		if (_local.MenuMode == MenuMode.eStart) {
			_firstSheet = Welcome;
			
			// Ads are shown only when the menu is reopened in start mode, not on the visit that
			// loaded the save.
			if (!load) {
				// Unity Ads are tried first when the ad configuration flag is set and the zone is
				// ready; otherwise the main ad is shown if it is ready.
				if ((_local.AdConf & LocalPlayer.AdConfiguration.eAdConfChartBoost) > 0 && _local.IsAds() && Advertisements.Advertisement.IsReady("defaultZone")) {
					Advertisements.Advertisement.Show("defaultZone");
				} else if (_local.MainAdReady && _local.IsAds()) {
					_local.ShowMainAd(true);
				}
			}
			
		} else {
			_firstSheet = Completed;
		}
		
		// A failed load overrides the first sheet with CookiesSheet.
		if (firstload) {
			_firstSheet = CookiesSheet;
		}
		
		_syncStatsTimer = vp_Timer.In(1f, SyncronizeStats, 1);
		
		GetComponent<TweenVolume>().to = _local.MusicVolume;


		Tapjoy.OnGetCurrencyBalanceResponse  += OnGetCurrencyBalanceResponse;
		Tapjoy.OnGetCurrencyBalanceResponseFailure  += OnGetCurrencyBalanceResponseFailure;
	}
	
	void Update() {
		
		if (_initFrame == -1) {
			_initFrame = Time.frameCount + 5;
		}
		
		// Exact frame match: the first sheet is activated once, five frames after the first
		// Update.
		if (!_initialized && _initFrame == Time.frameCount) {
			_initialized = true;
			
			MenuSheets.ActivateSheet(_firstSheet);
		}
		
		if (Input.GetKeyDown(KeyCode.Escape)) {
			if (MenuSheets.ActiveSheet == Welcome) {
				// On the welcome sheet, back shows the teaser and then the quit sheet while the
				// player's XP is below the teaser's last threshold; otherwise it quits the app.
				int max_xp = Teaser.TexMaxXP[Teaser.TexMaxXP.Length-1];
				if (_local.XP < max_xp) {
					Teaser.NextSheet = Quit;
					MenuSheets.ActivateSheet(Teaser);
				} else {
					Application.Quit();
				}
			} else {
				MenuSheets.ActivateSheet(Welcome);
			}
		}

		// Purchases are queued on the local player and applied here one per frame.
		string pid = _local.GetPurchase();
		if (pid != null) {
			PerformPurchase(pid);
			_local.RemovePurchase(pid);
		}
	}
	
	void OnDestroy() {
		MenuSheets.Notification.CancelActiveMessage(true);

		// Cancelling the timers and unsubscribing keeps callbacks from reaching this destroyed
		// component.
		if (_syncStatsTimer) {
			_syncStatsTimer.Cancel();
			_syncStatsTimer = null;
		}

		if (_getCurrencyTimer) {
			_getCurrencyTimer.Cancel();
			_getCurrencyTimer = null;
		}

		Tapjoy.OnGetCurrencyBalanceResponse  -= OnGetCurrencyBalanceResponse;
		Tapjoy.OnGetCurrencyBalanceResponseFailure  -= OnGetCurrencyBalanceResponseFailure;
	}

	public void RefreshCurrencyBalance(bool one = false) {
		// Trace: the first call schedules a request in 0.5 s, and each response that earns nothing
		// doubles the delay (1, 2, 4 s). A call while the delay is up to 2 s only resets it to
		// 0.5, so the running chain continues; above 2 s the pending timer is cancelled and
		// rescheduled at 0.5 s.
		if (_currencyRequestDelay > 0f) {
			if (_currencyRequestDelay > 2f) {
				_getCurrencyTimer.Cancel();
				_currencyRequestDelay = 0.5f;

			} else {
				_currencyRequestDelay = 0.5f;
				return;
			}
		}
		// With one set and no polling running, the delay stays zero, so a single request is sent
		// after 1 s and a zero response does not retry.
		if (!one) {
			_currencyRequestDelay = 0.5f;
		}
		
		_getCurrencyTimer = vp_Timer.In(one ? 1f : _currencyRequestDelay, SendCurrencyRequest);
	}

	void SendCurrencyRequest() {
		Debug.Log("SendCurrencyRequest");
		Tapjoy.GetCurrencyBalance();
	}

	void OnGetCurrencyBalanceResponse(string currencyName, int amount) {
		Debug.Log(currencyName + ": " + amount);

		// The balance is cumulative, so the gain is the difference from the last stored value; for
		// example, 150 after 100 earns 50.
		int earned = amount - _local.TJXP;
		_local.TJXP = amount;

		if (earned > 0) {
			// While an offer sheet is open, it shows the reward; otherwise the XP is added and
			// saved here.
			OfferSheet offer = MenuSheets.ActiveSheet as OfferSheet;
			if (offer) {
				offer.SetReward(earned);

			} else {
				_local.XP += earned;
				_local.Save(_data);

				CarSelectionSheet sheet = MenuSheets.ActiveSheet as CarSelectionSheet;
				if (sheet) {
					sheet.RefreshData();
				}

				MenuSheets.Notification.Add("Earned +" + earned + " " + currencyName, false);
			}

			// A gain ends the polling.
			_currencyRequestDelay = 0f;

		} else if (_currencyRequestDelay > 0f) {
			_currencyRequestDelay += _currencyRequestDelay;
			_getCurrencyTimer = vp_Timer.In(_currencyRequestDelay, SendCurrencyRequest);
		}
	}

	void OnGetCurrencyBalanceResponseFailure(string error) {
		Debug.Log("CurrencyBalance Error: " + error);
		_currencyRequestDelay = 0f;
	}

	void SyncronizeStats() {
		Profile pro = _local.ActiveProfile;
		// Skips profiles without a server ID or unique ID, which also ends the timer chain.
		if (pro.ID <= 0) return;
		if (string.IsNullOrEmpty(pro.UniqueId)) return;
		
		Stats stats = pro.GetNextStats();
		if (stats != null) {
			Dictionary<string, object> pars = new Dictionary<string, object>();
			pars.Add("token", pro.Token);
			pars.Add("uniqueid", pro.UniqueId);
			pars.Add("profileid", pro.ID);
			pars.Add("stats", stats.StatDict);
			// Uploads one batch; the callback schedules the next, so batches go up one after
			// another.
			_api.SendRequest("/stats/save/", pars, (APIResponse r) => {
				SyncStatsCallback(r, pro, stats);
			});
		}
	}
	
	void SyncStatsCallback(APIResponse r, Profile pro, Stats s) {
		// On errors other than the three below, the batch is kept and the chain stops until the
		// next Start.
		if (r.IsResponseSuccess()) {
			// Each successful response carries a new token for later requests.
			pro.Token = r.Token;
			
			// Remove synchronized stats
			pro.RemoveStats(s);
			
			_local.Save(_data);
			
			// Continue players next stat synchronization, skips when all stats are synced
			_syncStatsTimer = vp_Timer.In(1f, SyncronizeStats, 1);
			
		} else if (r.Error == "fatal" || r.Error == "errToken" || r.Error == "errSystem") {
			// Remove synchronized stats
			pro.RemoveStats(s);
			
			_local.Save(_data);
		}
	}
	
	void PerformPurchase(string productid) {
		MenuSheets.Notification.CancelActiveMessage(true);
		
		// Each product id has a matching beta id that is handled the same way.
		if (productid == "com.jallerel.pts.cars" || productid == "com.jallerel.pts.cars_beta") {
			
			// XP is set one above the last vehicle's unlock cost; for example, 10000 gives 10001.
			int minXp = _data.Vehicles[_data.Vehicles.Length-1].UnlockCost;
			if (_local.XP < minXp) {
				_local.XP = minXp+1;
			}
			_local.Flags |= LocalPlayer.eAllCars;
			_local.Save(_data);
			
			if (MenuSheets.ActiveSheet == Cars) {
				(Cars as CarSelectionSheet).RefreshData();
			}
			
			MenuSheets.Notification.Add("All cars unlocked, thank you!", true);
			
		} else if (productid == "com.jallerel.pts.levels" || productid == "com.jallerel.pts.levels_beta") {
			
			foreach (VehicleProperties vp in _data.Vehicles) {
				foreach (LevelProperties lp in vp.Levels) {
					lp.MaxMission = 11;
					if (lp.ActiveMission < 0) {
						lp.ActiveMission = 0;
					}
				}
			}
			// The flag is saved so that Start can reapply the unlock after a load.
			_local.Flags |= LocalPlayer.eAllLevels;
			_local.Save(_data);
			
			if (MenuSheets.ActiveSheet == Missions) {
				(Missions as MissionsSheet).RefreshData();
			}
			
			MenuSheets.Notification.Add("All missions unlocked, thank you!", true);
			
		} else if (productid == "com.jallerel.pts.upgrades" || productid == "com.jallerel.pts.upgrades_beta") {
			
			foreach (VehicleProperties vp in _data.Vehicles) {
				int upgr_xp = vp.Upgrades[vp.Upgrades.Length-1].UnlockCost;
				int paint_xp = vp.Paints[vp.Paints.Length-1].UnlockCost;
				int max_unlock = upgr_xp > paint_xp ? upgr_xp : paint_xp;
				if (vp.XP < max_unlock) {
					vp.XP = max_unlock;
				}
			}
			_local.Flags |= LocalPlayer.eAllUpgrades;
			_local.Save(_data);
			
			if (MenuSheets.ActiveSheet == Cars) {
				(Cars as CarSelectionSheet).RefreshData();
			}
			
			MenuSheets.Notification.Add("All upgrades unlocked, thank you!", true);
			
		} else if (productid == "com.jallerel.pts.doublexp" || productid == "com.jallerel.pts.doublexp_beta") {
			
			// Only the flag changes; no vehicle or level data is touched.
			_local.Flags |= LocalPlayer.eDoubleXP;
			_local.Save(_data);
						
			MenuSheets.Notification.Add("Double XP unlocked!, thank you!", true);
		}
	}
}
