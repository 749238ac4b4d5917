/*
 * Shows the player's XP and offers a rewarded video and an offer wall through the TapjoyUnity
 * plugin. Activation subscribes handlers to the plugin's placement and video events and creates
 * the video placement; deactivation removes the same handlers. Requesting a video disables its
 * button until one of the plugin callbacks re-enables it, and audio is paused while plugin content
 * plays. XP granted through SetReward is held in _xp and animated on the progress bar. It is added
 * to the local player when the animation ends, or when the sheet closes if it is still pending.
 */
using UnityEngine;
using static SSTools;

public class OfferSheet : MenuSheet
{
	public VehicleProgress	XP;
	public UIButton			VideoBtn;
	public UIButton			MoreBtn;
	public UILabel			XPValue;
	public MainMenuManager	MainMenu;

  private float _volume;

	/// <summary>
	/// Reward XP not yet added to _local.XP. It is reset to zero whenever it is committed.
	/// </summary>
	private int	  _xp;
  private string _userid;
  TapjoyUnity.TJPlacement _videoPlacement;

	/// <summary>
	/// Adds to the pending amount, so a reward that arrives during an animation is combined with
	/// the earlier one and the animation replays from the start.
	/// </summary>
	public void SetReward(int change)
	{
		_xp+= change;
    PlayReward();
	}

	public override void ActivateSheet ()
	{
		base.ActivateSheet ();

		_userid= string.IsNullOrEmpty(_local.ActiveProfile.UniqueId) ? SystemInfo.deviceUniqueIdentifier : _local.ActiveProfile.UniqueId;
    
    TapjoyUnity.TJPlacement.OnRequestSuccess += OnPlacementRequestSuccess;
    TapjoyUnity.TJPlacement.OnRequestFailure += OnPlacementRequestFailure;
    TapjoyUnity.TJPlacement.OnContentReady += OnPlacementContentReady;
    TapjoyUnity.TJPlacement.OnContentShow += OnPlacementContentShow;
    TapjoyUnity.TJPlacement.OnContentDismiss += OnPlacementContentDismiss;
    TapjoyUnity.TJPlacement.OnRewardRequest += OnPlacementRewardRequest;
    
    _videoPlacement = TapjoyUnity.TJPlacement.CreatePlacement("RewardVideo");
    
    TapjoyUnity.Tapjoy.OnVideoStart += OnVideoStart;
    TapjoyUnity.Tapjoy.OnVideoComplete += OnVideoComplete;
    TapjoyUnity.Tapjoy.OnEarnedCurrency += OnEarnedCurrency;
    TapjoyUnity.Tapjoy.OnViewDidClose += OnViewDidClose;
    TapjoyUnity.Tapjoy.OnOffersResponseFailure += OnOffersResponseFailure;

		XPValue.text= _local.XP.ToString();
		XP.Reset();
		XP.StartProgress(_data, _local, _manager);
	}

	public override void DeactivateSheet ()
	{
		base.DeactivateSheet ();

    TapjoyUnity.TJPlacement.OnRequestSuccess -= OnPlacementRequestSuccess;
    TapjoyUnity.TJPlacement.OnRequestFailure -= OnPlacementRequestFailure;
    TapjoyUnity.TJPlacement.OnContentReady -= OnPlacementContentReady;
    TapjoyUnity.TJPlacement.OnContentShow -= OnPlacementContentShow;
    TapjoyUnity.TJPlacement.OnContentDismiss -= OnPlacementContentDismiss;
    TapjoyUnity.TJPlacement.OnRewardRequest -= OnPlacementRewardRequest;

    TapjoyUnity.Tapjoy.OnVideoStart -= OnVideoStart;
    TapjoyUnity.Tapjoy.OnVideoComplete -= OnVideoComplete;
    TapjoyUnity.Tapjoy.OnEarnedCurrency -= OnEarnedCurrency;
    TapjoyUnity.Tapjoy.OnViewDidClose -=  OnViewDidClose;
    TapjoyUnity.Tapjoy.OnOffersResponseFailure -= OnOffersResponseFailure;

    // Commits a reward whose animation did not finish before the sheet closed, so that reward is
    // kept.
    if ( _xp > 0 ) {
      _local.XP += _xp;
      _xp = 0;
      _local.Save( _data );
    }
	}

	/// <summary>
	/// The button stays disabled until a request success without content, a request failure or a
	/// content-ready callback re-enables it.
	/// </summary>
	public void OnVideo()
	{
    _videoPlacement.RequestContent();
    VideoBtn.isEnabled = false;
    VideoBtn.GetComponentInChildren<UILabel>().text = "Loading...";
	}

	public void OnWall()
	{
    TapjoyUnity.Tapjoy.ShowOffers();
	}

  #region New Plugin

    private void OnVideoStart()
    {
        // All game audio is paused while the video plays and resumed in OnVideoComplete.
        AudioListener.pause = true;
    }
    
    private void OnVideoComplete()
    {
        AudioListener.pause = false;
    }

    private void OnEarnedCurrency(string currencyName,int amount)
    {
        Debug.Log("Earned - " + currencyName + ": " + amount);
    }

    private void OnOffersResponseFailure(string error)
    {
        Debug.LogWarning("Offers: " + error);
        VideoBtn.isEnabled = true;
        VideoBtn.GetComponentInChildren<UILabel>().text = "Watch Video";
        _manager.Notification.Add( "No videos at this moment", true );
    }
    
    private void OnViewDidClose(int viewType)
    {
        Debug.Log("OnViewDidClose: " + viewType);
        // Refreshes the shown currency balance whenever a plugin view closes.
        MainMenu.RefreshCurrencyBalance(false);
    }
    
    private void OnPlacementRequestSuccess(TapjoyUnity.TJPlacement placement)
    {
         // For the video placement, a successful request with no content available is treated as
         // "no video".
         if (placement == _videoPlacement && !placement.IsContentAvailable())
        {
          VideoBtn.isEnabled = true;
          VideoBtn.GetComponentInChildren<UILabel>().text = "Watch Video";
          _manager.Notification.Add( "No videos at this moment", true );
        }
    }
    
    private void OnPlacementRequestFailure(TapjoyUnity.TJPlacement placement, string error)
    {
        VideoBtn.isEnabled = true;
        VideoBtn.GetComponentInChildren<UILabel>().text = "Watch Video";
        
        _manager.Notification.Add( "Sorry no more offers, check back soon!", true );
    }

    private void OnPlacementContentReady(TapjoyUnity.TJPlacement placement)
    {
        // Content is shown only when it is both available and ready. The button is restored in
        // either case.
        if (placement.IsContentAvailable() && placement.IsContentReady())
        {
            placement.ShowContent();
        }

        VideoBtn.isEnabled = true;
        VideoBtn.GetComponentInChildren<UILabel>().text = "Watch Video";
    }
    
    private void OnPlacementContentShow(TapjoyUnity.TJPlacement placement)
    {
        AudioListener.pause = true;
    }

    
    private void OnPlacementContentDismiss(TapjoyUnity.TJPlacement placement)
    {
        AudioListener.pause = false;
    }

    
    private void OnPlacementRewardRequest(TapjoyUnity.TJPlacement placement, TapjoyUnity.TJActionRequest request, string itemId, int quantity)
    {
    }

	/// <summary>
	/// Restarts the bar and sets XPEnd to the pending amount before playing it.
	/// OnPlayRewardCompleted then commits that amount.
	/// </summary>
	private void PlayReward()
	{
    if ( _xp == 0 ) {
      return ;
    }

		_manager.Notification.Add( "+" + _xp + " XP", true );

		XP.Reset();
		XP.StartProgress(_data, _local, _manager);
    XP.XPEnd = _xp;
		XP.PlayProgress(OnPlayRewardCompleted);
	}

	private void OnPlayRewardCompleted()
	{
					
		_local.XP+= _xp;
    // Clearing _xp after committing keeps DeactivateSheet from adding the same XP again.
    _xp = 0;
    XPValue.text= _local.XP.ToString();

		_local.Save(_data);	
	}

	void OnApplicationPause(bool pause)
	{
	}
  #endregion
}
