/*
 * Shows the result of the last run and turns its XP into progress. Initialize reads the newest
 * stats entry; ActivateSheet primes the progress bars, which play on fade-in, and when the XP bar
 * ends OnPlayRewardCompleted credits the pending XP to the player and the active vehicle. A
 * watched rewarded video adds 30 XP, replayed at once or queued. DeactivateSheet credits anything
 * still pending, saves locally and uploads when the profile has a save key; Next and Prev go
 * through ShowAd.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class CompletedSheet : MenuSheet
{
    public VehicleProgress XP;
    public UpgradeProgress UpgradeXP;
    public ProgressScroller Passengers;
    public ProgressScroller Distance;
    public ProgressScroller Accidents;

    public TeaserSheet Teaser;
    public RateSheet Rate;
    public MissionsSheet Missions;
    public CarSelectionSheet Cars;

    public GameObject BonusButton;

    private Stats _stats;
    /// <summary>
    /// XP earned but not yet credited; zeroed once added, so DeactivateSheet never adds it twice.
    /// </summary>
    private int _rewardedXP = 0;
    private VehicleProperties _activeVehicle;
    /// <summary>
    /// True once the XP bar has finished, letting a later bonus replay at once.
    /// </summary>
    private bool _rewardFinished = false;
    private int _bonusXP = 0;
    /// <summary>
    /// Whether leaving writes the save; set when the run earned XP or a bonus was watched.
    /// </summary>
    private bool _save = false;


    public override void Initialize(MenuSheetManager mgr, APIManager api, LocalPlayer local, GameDataProperties gd)
    {
        base.Initialize(mgr, api, local, gd);

        // The last entry is the newest run; with an empty list nothing loads and _save stays
        // false.
        IList stats = _local.ActiveProfile.Stats;
        if (stats.Count > 0) {
            _stats = new Stats(stats[(stats.Count - 1)] as IDictionary);
            _rewardedXP = _stats.XP;
            _save = _stats.XP > 0;
        }

        _activeVehicle = _data.GetVehicle(_local.VehicleID);
    }

    public override void ActivateSheet()
    {
        base.ActivateSheet();

        NextSheet = Missions;
        if (_local.ActiveMission.Success) {
            _activeVehicle.AdvanceMission();
        }

        XP.Reset();
        UpgradeXP.Reset();
        Passengers.Reset();
        Distance.Reset();
        Accidents.Reset();

        XP.XPEnd = _stats.XP;
        XP.StartProgress(_data, _local, _manager);
        UpgradeXP.XPEnd = _stats.XP;
        UpgradeXP.StartProgress(_data, _local, _manager, _activeVehicle);

        // Bit 1 of AdConf enables the bonus button, shown only when a rewarded video is ready.
        if ((_local.AdConf & 1) != 0 && UnityEngine.Advertisements.Advertisement.IsReady("rewardedVideoZone")) {
            BonusButton.SetActive(true);
        }
        else {
            BonusButton.SetActive(false);
        }

        // Preloads the main ad when not ready; under the flag tested here, only if the default
        // placement has no ad ready.
        if ((_local.AdConf & LocalPlayer.AdConfiguration.eAdConfChartBoost) != 0) {
            if (!UnityEngine.Advertisements.Advertisement.IsReady("defaultZone") && !_local.MainAdReady && _local.IsAds()) {
                _local.LoadMainAd();
            }
        }
        else if (!_local.MainAdReady && _local.IsAds()) {
            _local.LoadMainAd();
        }
    }

    public override void DeactivateSheet()
    {
        base.DeactivateSheet();

        // _stats is null when this runs from Awake, so nothing is saved then.
        if (_stats != null && _save) {
            _local.XP += _rewardedXP + _bonusXP;
            _activeVehicle.XP += _rewardedXP + _bonusXP;
            _rewardedXP = 0;
            _bonusXP = 0;

            _local.Save(_data);
            
            if (!string.IsNullOrEmpty(_local.ActiveProfile.SaveKey)) {
                string serverSave = _local.GetSaveForServer(_data);
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("device", SystemInfo.deviceUniqueIdentifier);
                parameters.Add("id", _local.ActiveProfile.ID);
                parameters.Add("save", serverSave);
                // The serial is computed from the save text, the profile's save key and the API
                // offset; a serial error posts a warning, other failures post nothing.
                parameters.Add("ss", LocalPlayer.GetSaveSerial(serverSave, _local.ActiveProfile.SaveKey, _api.Offset));
                _api.SendRequest("/ptsauth/putsave/", parameters, delegate(APIResponse r) {
                    if (r.IsResponseSuccess()) {
                        _manager.Notification.Add("Game saved to server!", true);
                    }
                    else if(r.Error == "errSaveSerial") {
                        _manager.Notification.Add("Unable to save, another player playing?", true);
                    }
                }, null);
            }
        }
    }

    public override void OnFadeInCompleted()
    {
        base.OnFadeInCompleted();

        Passengers.XPEnd = _stats.BusPassengers + _stats.TaxiPassengers;
        Accidents.XPEnd = _stats.CrashCount;
        Distance.XPEnd = _stats.Distance;

        XP.PlayProgress(OnPlayRewardCompleted);
        UpgradeXP.PlayProgress(null);
        Passengers.PlayProgress(null);
        Accidents.PlayProgress(null);
        Distance.PlayProgress(null);
    }

    public override void OnNextButton()
    {
        // Either bar reporting an unlock leads to car selection.
        if (XP.Unlocked || UpgradeXP.Unlocked) {
            ShowAd(Cars);
        }
        else {
            ShowAd(Missions);
        }
    }

    public override void OnPrevButton()
    {
        ShowAd(PrevSheet);
    }

    /// <summary>
    /// Tried in order: a rating prompt once XP exceeds 500 and the player has not rated (both its
    /// buttons lead to the target), the default placement ad, the main ad, then a teaser one time
    /// in three while XP is below the teaser's last threshold. A null target is skipped.
    /// </summary>
    void ShowAd(MenuSheet nextSheet) {
        if (!_local.Rated && _local.XP > 500) {
            Rate.NextSheet = nextSheet;
            Rate.PrevSheet = nextSheet;
            _manager.ActivateSheet(Rate);
        }
        else if ((_local.AdConf & LocalPlayer.AdConfiguration.eAdConfChartBoost) != 0 && _local.IsAds() && UnityEngine.Advertisements.Advertisement.IsReady("defaultZone")) {
            UnityEngine.Advertisements.Advertisement.Show("defaultZone", null);
            if (nextSheet)
                _manager.ActivateSheet(nextSheet);
        }
        else if(_local.MainAdReady && _local.IsAds()) {
            _local.ShowMainAd(true);
            if (nextSheet)
                _manager.ActivateSheet(nextSheet);
        }
        else {
            int maxxp = Teaser.TexMaxXP[Teaser.TexMaxXP.Length - 1];
            if (_local.XP < maxxp && Random.Range(0, 3) == 1) {
                Teaser.NextSheet = nextSheet;
                _manager.ActivateSheet(Teaser);
            }
            else {
                if (nextSheet)
                    _manager.ActivateSheet(nextSheet);
            }
        }
    }

    public void OnBonusButton() {
        if (UnityEngine.Advertisements.Advertisement.IsReady("rewardedVideoZone")) {
            UnityEngine.Advertisements.ShowOptions options = new UnityEngine.Advertisements.ShowOptions();
            options.resultCallback = OnBonusResult;
            UnityEngine.Advertisements.Advertisement.Show("rewardedVideoZone", options);
        }
    }

    private void OnBonusResult(UnityEngine.Advertisements.ShowResult res) {
        BonusButton.SetActive(UnityEngine.Advertisements.Advertisement.IsReady("rewardedVideoZone"));
        if (res == UnityEngine.Advertisements.ShowResult.Finished) {
            // Only a finished video counts. If the XP bar already ended the 30 XP replays now;
            // otherwise it waits in _bonusXP for OnPlayRewardCompleted.
            _bonusXP += 30;
            _save = true;

            if (_rewardFinished) { 
                _rewardFinished = false;
                _rewardedXP = _bonusXP;
                _bonusXP = 0;
                XP.Reset();
                XP.StartProgress(_data, _local, _manager);
                XP.XPEnd = _rewardedXP;
                XP.PlayProgress(OnPlayRewardCompleted);

                UpgradeXP.Reset();
                UpgradeXP.XPEnd = _rewardedXP;
                UpgradeXP.StartProgress(_data, _local, _manager, _activeVehicle);
                UpgradeXP.PlayProgress(null);
            }
        }
    }

    /// <summary>
    /// Credits the pending XP; a bonus earned meanwhile becomes the new pending amount and the bars
    /// replay, ending back here.
    /// </summary>
    void OnPlayRewardCompleted() {
        _rewardFinished = true;
        _local.XP += _rewardedXP;
        _activeVehicle.XP += _rewardedXP;
        _rewardedXP = 0;

        if (_bonusXP > 0) {
            _rewardedXP = _bonusXP;
            _bonusXP = 0;

            _rewardFinished = false;
            XP.Reset();
            XP.XPEnd = _rewardedXP;
            XP.StartProgress(_data, _local, _manager);
            XP.PlayProgress(OnPlayRewardCompleted);

            UpgradeXP.Reset();
            UpgradeXP.XPEnd = _rewardedXP;
            UpgradeXP.StartProgress(_data, _local, _manager, _activeVehicle);
            UpgradeXP.PlayProgress(null);
        }
    }
}
