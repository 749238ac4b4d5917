/*
 * Edits the player's audio, input, quality and traffic settings, and offers development unlock and
 * reset actions. ActivateSheet copies saved values into the controls and remembers the quality in
 * effect. The change handlers write to _local and set _changed only while the sheet is visible.
 * DeactivateSheet saves only if something changed, and applies a changed quality level to Unity's
 * QualitySettings.
 */
using UnityEngine;

public class OptionsSheet : MenuSheet
{
	public UISlider Music;
	public UISlider SoundFx;
	public UIToggle[] PlayerInput;
	public UIToggle[] Quality;
	public UIToggle Force512;
	public UIToggle Traffic;
	public GameObject Development;

	bool _changed;
	AudioSource _menuAudio;
	PTSQuality _quality;

	protected override void Start()
	{
		base.Start();
    // The development panel is shown only when PTSGlobals.Beta is set.
    Development.SetActive( PTSGlobals.Beta );
	}

	protected override void Update()
	{
		base.Update();
	}

	public override void ActivateSheet()
	{
		base.ActivateSheet();
		Music.value= _local.MusicVolume;
		SoundFx.value= _local.SoundFxVolume;
		// Input and quality toggles are indexed by the enum's integer value.
		PlayerInput[(int)_local.InputMode].value= true;
		Quality[(int)_local.GameQuality].value= true;
		_quality= _local.GameQuality;
		Force512.value= PTSGlobals.Force512MB;
		// The traffic toggle is inverted: checked means traffic is off.
		Traffic.value= !_local.Traffic;
	}

	public override void DeactivateSheet()
	{
		base.DeactivateSheet();
		if(_changed) {
			if(_quality != _local.GameQuality) {
				// eLow maps to quality level 0 and every other setting maps to 1. Passing true
				// also applies expensive changes.
				QualitySettings.SetQualityLevel( 
				  (_local.GameQuality == PTSQuality.eLow) ? 0 : 1,
				  true);
			}
			_local.Save(_data);
		}
	}

	public void OnMusicVolumeChanged()
	{
		if(_sheetVisible) {
			_changed= true;
			_local.MusicVolume= UIProgressBar.current.value;
			// Music volume is applied to the menu audio immediately, not only on save.
			GetMenuAudio().volume= _local.MusicVolume;
		}
	}

	public void OnSoundFXVolumeChanged()
	{
		if(_sheetVisible) {
			_changed= true;
			_local.SoundFxVolume= UIProgressBar.current.value;
		}
	}

	public void OnUnlockAll()
	{
		// Sets XP one above the last vehicle's unlock cost and gives every vehicle 5000 XP. Every
		// level's missions are opened up to index 11, with its active mission reset to 0.
		_local.XP= _data.Vehicles[_data.Vehicles.Length-1].UnlockCost + 1;
      foreach(VehicleProperties p in _data.Vehicles) {
         p.XP= 5000;
         foreach(LevelProperties s in p.Levels) {
            s.MaxMission= 11;
            s.ActiveMission= 0;
         }
      }
		_local.Save(_data);
	}

  public void OnUnlockCars()
  {
  	_local.XP= _data.Vehicles[_data.Vehicles.Length-1].UnlockCost + 1;
      foreach(VehicleProperties p in _data.Vehicles) {
         p.XP= 5000;
      }
		_local.Save(_data);
  }

  public void OnUnlockLevels()
  {
      foreach(VehicleProperties p in _data.Vehicles) {
         foreach(LevelProperties s in p.Levels) {
            s.MaxMission= 11;
            s.ActiveMission= 0;
         }
      }
		_local.Save(_data);
  }
	public void OnResetGame()
	{
		// Erases every PlayerPrefs key and writes the deletion to disk. This method does not touch
		// _local or _data.
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
	}

	public void OnForce512()
	{
		PTSGlobals.Force512MB= UIToggle.current.value;
	}
	
	public void OnPlayerInputChanged()
	{
		if(!UIToggle.current.value) {
			return;
		}

		if(!_sheetVisible) {
			return;
		}

		// The Tag's IntValue supplies the enum value and its StringValue supplies the notification
		// text.
		Tag tg= UIToggle.current.GetComponent<Tag>();
		_local.InputMode= (InputMode)tg.IntValue;
		_manager.Notification.Add(tg.StringValue, false);
		_changed= true;
	}

	public void OnGameQualityChanged()
	{
		if(!UIToggle.current.value) {
			return;
		}

		if(!_sheetVisible) {
			return;
		}

		Tag tg= UIToggle.current.GetComponent<Tag>();
		_local.GameQuality= (PTSQuality)tg.IntValue;
		_manager.Notification.Add(tg.StringValue, false);
		_changed= true;
	}

	AudioSource GetMenuAudio()
	{
		if(_menuAudio == null) {
			// Looked up by name on first use and then cached.
			_menuAudio= GameObject.Find("_GameManager_").audio;
		}

		return _menuAudio;
	}

	public void OnTrafficChanged()
	{
		if(!_sheetVisible) {
			return;
		}

		_changed= true;
		_local.Traffic= !UIToggle.current.value;
		if(_local.Traffic) {
			_manager.Notification.Add("Traffic 'On'", false);
		}
		else
		{
			_manager.Notification.Add("Traffic 'Off'", false);
		}
	}
}
