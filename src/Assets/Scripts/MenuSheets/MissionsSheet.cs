/*
 * Builds the mission-selection carousel for the current vehicle. ActivateSheet recreates one grid
 * item per level, RefreshData binds each item's mission buttons to that level's missions and lock
 * state, and a coroutine centers the carousel on the saved active level. While the panel scrolls,
 * OnMove finds the item nearest the panel center, makes it the vehicle's active level, and scales
 * the title and day/night button by how close that item is. When scrolling settles, OnCenterLevel
 * enables or disables Next. Selecting a mission records it on its level and on the local player,
 * and OnNextButton saves and picks the scene name to load.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using static SSTools;

public class MissionsSheet : MenuSheet
{
	public UICenterOnChild	CoC;
	public UIButton			NextButton;
	public UILabel			LevelName;
	public UIButton			DayNightBtn;
  public UISprite     DayNightSprite;
	public GameObject[]		BackGroundVehicles;
	public SelectInputSheet InputSheet;
	public GameObject		LevelItemPrefab;

	private UIPanel				_panel;
	private Transform			_transf;
	private List<Transform>		_levels;
	private VehicleProperties	_vehicle;

	protected override void Awake()
	{
		base.Awake();

		_transf			= transform;
		// The panel is looked up from CoC's object because clip movement of that scrolling panel
		// is what drives OnMove.
		_panel			= NGUITools.FindInParents<UIPanel>(CoC.gameObject);
		_panel.onClipMove += OnMove;
 		CoC.onFinished	+= OnCenterLevel;
	}

	public override void ActivateSheet()
	{
		base.ActivateSheet();

		for(int i = 0; i < BackGroundVehicles.Length; i++) {
			BackGroundVehicles[i].SetActive(false);
		}

		UIGrid grid= CoC.GetComponent<UIGrid>();

    _levels = grid.GetChildList();
    // Old items are destroyed immediately rather than deferred, so the GetChildList call after
    // Reposition returns only the newly added items.
    foreach(Transform t in _levels) {
      DestroyImmediate( t.gameObject );
    }

    VehicleProperties v = _data.GetVehicle( _local.VehicleID );
    foreach ( LevelProperties l in v.Levels ) {
      NGUITools.AddChild( grid.gameObject, LevelItemPrefab );
    }

    // The background vehicle depends on the first mission of the first level. eNormal picks index
    // 0, eTaxi picks index 1, and any other mode picks index 2.
    GameMode mode = v.Levels[0].Missions[0].Mode;
    BackGroundVehicles[(mode == GameMode.eNormal) ? 0 : ((mode == GameMode.eTaxi) ? 1 : 2)].SetActive(true);

    grid.Reposition();

		_levels = grid.GetChildList();
		RefreshData();

		StartCoroutine(InitialSelectMission());
	}

	/// <summary>
	/// Assumes _levels is in the same order as _vehicle.Levels, and that no item has more mission
	/// buttons than its level has missions. A button is locked when its index exceeds
	/// level.MaxMission or the whole level is locked. For example, MaxMission 2 leaves buttons 0 to
	/// 2 open and locks 3 onward.
	/// </summary>
	public void RefreshData()
	{
		_vehicle= _data.GetVehicle(_local.VehicleID);
		for(int i = 0; i < _levels.Count; i++) {

			WidgetHelper helper	= _levels[i].GetComponent<WidgetHelper>();
			LevelProperties level= _vehicle.Levels[i];

			for(int m = 0; m < helper.Objects.Length; m++) {
				MissionHelper mission	= helper.Objects[m].GetComponent<MissionHelper>();
				mission.OnCheckedCallback= OnMissionSelected;
				mission.Mission			= level.Missions[m];
				mission.MissionIdx		= m;
				mission.Level			= i;
				UIButton btn			= mission.GetComponent<UIButton>();
				bool locked				= level.MaxMission < m || level.Locked;
				mission.Locked.SetActive(locked);
				mission.NumberLabel.gameObject.SetActive(!locked);
				// Free-drive missions show "Free!" instead of their 1-based number.
				if(mission.Mission.Mode == GameMode.eFreedrive) {
					mission.NumberLabel.text= "Free!";
				}
				else
				{
					mission.NumberLabel.text = (m + 1).ToString();
				}
				btn.isEnabled			= !locked;
				if(locked) {
					mission.Background.spriteName= "LockedButton";
				}
				else
				{
					mission.Background.spriteName= "Button_128";
				}
			}

			// Only the active level pushes its name, mission toggle and day/night state to the
			// shared controls.
			if(_vehicle.ActiveLevel == i) {
				UpdateLevelMissions(level);
			}
		}
	}

	public override void DeactivateSheet()
	{
		base.DeactivateSheet();

		if(_manager) {
			_manager.Notification.CancelActiveMessage(true);
		}
	}

	/// <summary>
	/// Waiting until the end of the frame lets the freshly repositioned grid settle before CoC
	/// centers on the saved active level.
	/// </summary>
	IEnumerator InitialSelectMission()
	{
		yield return new WaitForEndOfFrame();

		CoC.CenterOn( _levels[_vehicle.ActiveLevel] );
	}

	/// <summary>
	/// Needs at least two items, because half the spacing between the first two items is the
	/// distance at which the weight reaches zero. Squared distances are used to pick the nearest
	/// item, and the real distance is computed only for that one. Example: items 400 apart give
	/// distPer 200, and a center 50 away from the nearest item gives weight 1 - 50/200 = 0.75.
	/// </summary>
	void OnMove(UIPanel panel)
	{
		Vector3[] corners	= _panel.worldCorners;

		Vector3 center= Vector3.Lerp(corners[0], corners[2], 0.5f);

		float distPer= _levels[1].position.x - _levels[0].position.x;
		distPer/=2;

		int closest= -1;
		float d= float.MaxValue;

		for(int i = 0; i < _levels.Count; i++) {

			Transform levelItem= _levels[i];		
			float sqrDist= (center-levelItem.position).sqrMagnitude;

			if(d > sqrDist) {
			 	d= sqrDist;
				closest= i;
			}
		}

		if(closest >= 0 ) {
			d= (center-_levels[closest].position).magnitude;
			OnUpdateScrollWeights(closest, 1.0f - d/distPer);
		}
	}

	/// <summary>
	/// The nearest item becomes the active level immediately, before scrolling stops. A weight of
	/// zero or less leaves the previous scale in place.
	/// </summary>
	void OnUpdateScrollWeights(int closest, float f)
	{
		if(closest != _vehicle.ActiveLevel) {
			_vehicle.ActiveLevel= closest;
			UpdateLevelMissions(_vehicle.GetActiveLevel());
		}

		if(f > 0.0f) {
			LevelName.transform.localScale= new Vector3(f,f,1.0f);
			DayNightBtn.transform.localScale= new Vector3(f,f,1.0f);
		}
	}

	/// <summary>
	/// Runs after CoC finishes centering. Next and day/night are enabled only when the centered
	/// level is unlocked and has a MaxMission of at least 0. Otherwise the current notification is
	/// cancelled and both buttons are disabled.
	/// </summary>
	void OnCenterLevel()
	{
		for(int i = 0; i < _levels.Count; i++) {
			Transform levelItem= _levels[i];
			if(levelItem.gameObject == CoC.centeredObject) {	
				LevelProperties level= _vehicle.Levels[i];
				if(level.MaxMission >= 0 && !level.Locked) {
					if(_vehicle.ActiveLevel != i)
					{
						_vehicle.ActiveLevel= i;
						_manager.Notification.CancelActiveMessage(true);
						UpdateLevelMissions(level);
					}
					NextButton.isEnabled	= true;
					DayNightBtn.isEnabled	= true;
				}
				else
				{
					_manager.Notification.CancelActiveMessage(true);
					NextButton.isEnabled	= false;
					DayNightBtn.isEnabled	= false;
				}
			}
		}
	}

	/// <summary>
	/// Reads the item at _vehicle.ActiveLevel, so callers must set ActiveLevel to this level first.
	/// The active mission's toggle is checked only when that mission is reachable, meaning
	/// ActiveMission does not exceed MaxMission.
	/// </summary>
	void UpdateLevelMissions(LevelProperties level)
	{
		LevelName.text	= level.Name;

		if(!level.Locked) {
			WidgetHelper missions= _levels[_vehicle.ActiveLevel].GetComponent<WidgetHelper>();
			UIToggle m= missions.Objects[level.ActiveMission].GetComponent<UIToggle>();
			m.value= level.MaxMission >= level.ActiveMission;
		}
  
    DayNightBtn.gameObject.SetActive( level.DayNight );
    SetDayNightIcon( level );
	}

  /// <summary>
  /// DayTime 0, 1 and 2 map to the automatic, day and night icons. Other values, and levels without
  /// DayNight, leave the sprite unchanged.
  /// </summary>
  void SetDayNightIcon( LevelProperties level )
  {
    if ( level.DayNight ) {
      switch( level.DayTime ) {
        case 0:
        DayNightSprite.spriteName = "Time_Auto";
        break;
        case 1:
        DayNightSprite.spriteName = "Time_Day";
        break;
        case 2:
        DayNightSprite.spriteName = "Time_Night";
        break;
      } 
    }

  }
	/// <summary>
	/// Switch-off events are ignored, so only a toggle being turned on selects its mission.
	/// Choosing a mission on another level recenters the carousel on that mission's parent item.
	/// The mission's description is then shown.
	/// </summary>
	void OnMissionSelected()
	{
		if(!UIToggle.current.value) {
			return;
		}

		MissionHelper mh= UIToggle.current.GetComponent<MissionHelper>();
		_vehicle.Levels[mh.Level].ActiveMission= mh.MissionIdx;
		if(_vehicle.ActiveLevel != mh.Level) {
			CoC.CenterOn(mh.transform.parent);
		}
		_vehicle.ActiveLevel= mh.Level;
		_local.ActiveMission= mh.Mission;
		_manager.Notification.Add(mh.Mission.Description, false);
	}

	/// <summary>
	/// Refuses locked levels and missions beyond MaxMission, then saves. DayTime 2 always loads the
	/// "_Night" scene variant. DayTime 0 uses the "_Night" variant by local clock from 22:00
	/// through 07:59. A player with zero XP is shown InputSheet, when one is set, instead of the
	/// base next action.
	/// </summary>
	public override void OnNextButton()
	{
    if ( _vehicle.GetActiveLevel().Locked ) {
      return ;
    }

    if ( _vehicle.GetActiveLevel().ActiveMission > _vehicle.GetActiveLevel().MaxMission ) {
      return ; 
    }

    _local.Save( _data );

    PTSGlobals.NextLevelName = _vehicle.GetActiveLevel().SceneName;

    if ( _vehicle.GetActiveLevel().DayNight ) {
      if ( _vehicle.GetActiveLevel().DayTime == 2 ) {
		PTSGlobals.NextLevelName += "_Night";
      }
      else if ( _vehicle.GetActiveLevel().DayTime == 0 ) {
        
        if ( System.DateTime.Now.Hour >= 22 || System.DateTime.Now.Hour < 8) {
          PTSGlobals.NextLevelName += "_Night";
        }
      }
    }

		if(_local.XP == 0 && InputSheet != null) {
			_manager.ActivateSheet(InputSheet);
		}
		else
		{
      base.OnNextButton();
		}
	}

  /// <summary>
  /// Cycles DayTime 0 → 1 → 2 → 0, announces the new setting and updates the icon. Does nothing
  /// while the active mission is beyond MaxMission.
  /// </summary>
  public void OnDayNightButton() 
  {
    LevelProperties level = _vehicle.GetActiveLevel();
    if ( level.ActiveMission > level.MaxMission) {
      return ;
    }

    if ( level.DayTime == 2 ) {
      level.DayTime = 0;
    }
    else {
      level.DayTime += 1;
    }

    switch( level.DayTime ) {
        case 0:
        _manager.Notification.Add( "Automatic Day / Night" , false );
        break;
        case 1:
        _manager.Notification.Add( "Always Day", false );
        break;
        case 2:
        _manager.Notification.Add( "Always Night", false );
        break;
    }
    SetDayNightIcon( level );
  }
}
