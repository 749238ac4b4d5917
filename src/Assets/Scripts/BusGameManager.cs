/*
 * Runs one driving level: Start loads extra scenes according to quality, picks effect shaders, and
 * prepares a bus route, race or taxi mission. It reads these from the active mission in real
 * gameplay, or from inspector fields otherwise, and then wires input, banner ads and menu buttons.
 * Update spawns the chosen vehicle once, toggles the quit dialog on Escape and drops to low
 * quality when the frame rate stays low. Bus routes end up in _route as segments that each finish
 * at a stop. Quitting or finishing a mission records stats, fades Overlay out and then
 * StartLevelLoad saves and returns to the menu through the loader scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Bus, taxi and race variant of CarGameManager; several virtual members (ChangeScore, SuspendNPCs,
/// NotifyMovement, the Prepare methods) are extension points whose base versions do little or
/// nothing.
/// </summary>
public class BusGameManager : CarGameManager
{
	public GameObject[] Passengers;
	public SSNotification Notification;
	public UILabel ScoreLabel;
	public UILabel SpeedLabel;
	public UILabel TimeLabel;
	public GameObject Replay;
	public UISlider ReplaySlider;
	public UIToggle[] ReplayCameras;
	public UIButton ReplayContinue;
	
	public TweenAlpha Overlay;
	public GameObject QuitConfirm;
	
	public Material EffectMaterial;
	public Shader[] EffectShaders;
	
	public UILabel DebugLabel;
	
	public Camera PhotoCamera;
	public PlayerInput[] PlayerInput;
	public GameMode Mode;
	public int RaceNumber = -1;
	public CheckpointRace[] Races;
	public bool Night;
	public bool AllUpgrades;
	public string[] AdditiveLevels;
	public string TrafficSubLevel;
	
	/// <summary>
	/// Ordered route segments, each a waypoint path ending at a bus stop; only PrepareRoute clears
	/// it, the manual-route loops just append.
	/// </summary>
	protected List <BusRouteData> _route = new List<BusRouteData>();
	/// <summary>
	/// Every stop trigger in the scene, used for nearest-stop lookup; it stays null when a
	/// player-chosen manual route is used, so ResetBusStops then does nothing.
	/// </summary>
	protected BusStopTriggerArea[] _allBusStops;
	protected TrafficWaypoint _beginRoute;
	protected TrafficWaypoint _endRoute;
	protected Stats _stats;
	protected float _gameStartTime;
	protected bool _npcSuspended;
	protected bool _trafficSuspended;
	protected bool _autoLowQuality;
	/// <summary>
	/// Time the current low-FPS period began; 0 means no such period is being timed.
	/// </summary>
	protected float _lowPerfStartTime;
	protected Transform _spawnPoint;
	/// <summary>
	/// Mode actually in force, returned by GetGameMode; Mode is only the inspector setting used
	/// outside real gameplay.
	/// </summary>
	protected GameMode _gameMode;
	protected TrafficWaypoint _lastwaypoint;
	private vp_Timer _fadeInTimer;
	private GamepadPlayerInput _gamepadInput;
	private bool _photoActive;
	
	public bool IsGamepad(){
		return _gamepadInput != null;
	}
	
	/// <summary>
	/// Lazily creates a stats record on the active profile at first read, so even a read adds a
	/// record; OnQuit_Yes checks _stats directly to avoid creating one just to remove it.
	/// </summary>
	public Stats Stats
	{
		get
		{
			if (_stats == null)
			{
				_stats = global::LocalPlayer.Instance().ActiveProfile.AddStats();
			}
			return _stats;
		}
	}
	
	public TrafficWaypoint LastWaypoint
	{
		get {return _lastwaypoint;}
	}
	
	protected override void Start()
	{
		base.Start();
		// On medium or high quality every additive level loads and the far clip reaches 260; on
		// low quality only the first loads, and only when memory is not low.
		if (_local.GameQuality != PTSQuality.eLow)
		{
			//main camera needs to see the whole world
			if (AdditiveLevels != null && AdditiveLevels.Length > 0)
				foreach (string s in AdditiveLevels)
				{
					Application.LoadLevelAdditiveAsync(s);
				}				
			MainCamera.farClipPlane = 260;
		} else {
			if (!PTSGlobals.IsLowMemory() && AdditiveLevels.Length > 0){
				Application.LoadLevelAdditiveAsync(AdditiveLevels[0]);
			}
		}
		//quality shaders
		if (_local.GameQuality == PTSQuality.eMedium)
			EffectMaterial.shader = EffectShaders[0];
		else
			EffectMaterial.shader = EffectShaders[(int)_local.GameQuality - 1];

		// LocalTestVehicle is only recorded here; Update does the spawn on a later frame, after
		// the spawn point and route below are chosen.
		if (_local.RealGameplay)
		{
			LocalTestVehicle = _local.VehicleID;
			if (_local.ActiveMission.Mode == GameMode.eBus)
			{
				// _spawnPoint is still null at this point, so GetSpawnPoint searches the tagged
				// spawn objects; RealPrepareBusRoutes needs the result for BusProRoute.Begin.
				_spawnPoint = GetSpawnPoint();
				RealPrepareBusRoutes();
			}
			else if (_local.ActiveMission.Mode == GameMode.eRace)
			{
				RealPrepareRace();
			}
			_gameMode = _local.ActiveMission.Mode;
		} else {
			if (Mode == GameMode.eBus)
			{
				_spawnPoint = GetSpawnPoint();
				EditorPrepareBusRoutes();
			}
			else if (Mode == GameMode.eTaxi)
			{
				// Editor taxi tests have no mission, so one is made on this object with two stops.
				_local.ActiveMission = gameObject.AddComponent<MissionProperties>();
				_local.ActiveMission.MaxStops = 2;
				_local.ActiveMission.Mode = GameMode.eTaxi;
				_gameMode = GameMode.eTaxi;
			}
			else if (Mode == GameMode.eRace)
			{
				EditorPrepareRace();
			}
			// Overrides whatever the branches above set, so outside real gameplay the resolved
			// mode always equals Mode.
			_gameMode = Mode;
		}
		
		// Traffic loads for every mode except races, and only when enabled and a sub-level name is
		// set.
		if (_local.Traffic && _gameMode != GameMode.eRace && !string.IsNullOrEmpty(TrafficSubLevel))
			Application.LoadLevelAdditiveAsync(TrafficSubLevel);
		
		PhotoCamera.enabled = false;
		
		_gameStartTime = Time.time;
		
		// The overlay is shown but its tween disabled, so it holds its current state for one
		// second before the timer resets it and plays it forward; when that finishes,
		// OnInitialFadeIn may show the banner.
		Overlay.gameObject.SetActive(true);
		Overlay.enabled = false;
		//delay to hide the black out
		_fadeInTimer = vp_Timer.In(1f, delegate() 
		{
			Overlay.enabled = true;
			Overlay.SetOnFinished(OnInitialFadeIn);
			Overlay.ResetToBeginning();
			Overlay.PlayForward();
		}, 1, 0);
		
		
		InitializeAds();
		
		string[] names = Input.GetJoystickNames();
		// A gamepad counts as present only when the first joystick name is non-empty; then every
		// on-screen input is hidden and a hidden GamepadPlayerInput object takes over.
		if (names.Length > 0 && names[0].Length > 0)
		{
			GameObject gp = new GameObject("__gamepad__");
			gp.hideFlags = HideFlags.HideAndDontSave;
			_gamepadInput = gp.AddComponent<GamepadPlayerInput>();
			for (int i = 0; i < PlayerInput.Length; ++i) //in case sa has been shared, disable the input
			{
					PlayerInput pi = PlayerInput[i];
					pi.gameObject.SetActive(false);
			}
		} else {
			for (int i = 0; i < PlayerInput.Length; ++i) //in case sa has been shared, disable the input
			{
					PlayerInput pi = PlayerInput[i];
					// Without a gamepad only the entry whose index equals InputMode stays active,
					// so the array order must follow that enum.
					pi.gameObject.SetActive((int)_local.InputMode == i);
			}
		}
		
		PerfStats.ShowStats = PTSGlobals.ShowFPS;
		PerfStats.StatsLabel.gameObject.SetActive(PTSGlobals.ShowFPS);
		
		GameMenuHelper gm = GameMenuHelper.Instance;
		if (gm != null)
		{
			if (PTSGlobals.Beta)
			{
				// Beta-only shortcut: sets the score to 9 and completes the mission as a success
				// without driving.
				gm.DevCompleteMission.onClick.Add(new EventDelegate(delegate(){
				//to test without driving, just give car minimal points for a successful mission 
				PTSInputManager im = _localVehicle.GetComponent<PTSInputManager>();
				im.Score = 9;
				OnMissionCompleted(true);					
				}));
			}
			gm.DevCompleteMission.gameObject.SetActive(PTSGlobals.Beta);
			
			gm.ExitButton.onClick.Add(new EventDelegate(OnExitButton));
			gm.QuitYes.onClick.Add(new EventDelegate(OnQuit_Yes));
			gm.QuitNo.onClick.Add(new EventDelegate(OnQuit_No));
			gm.PausePhoto.onClick.Add(new EventDelegate(TakeScreenshot));
			gm.ReplayPhoto.onClick.Add(new EventDelegate(TakeScreenshot));
			gm.DriverCamera.onClick.Add(new EventDelegate(ChangeCamera));
			if (gm.Headlights != null)
			{
				// The headlights button only works in night levels, where it starts green; in day
				// levels it is hidden.
				if (Night)
				{
					gm.Headlights.onClick.Add(new EventDelegate(ChangeHeadlights));
					gm.Headlights.defaultColor = Color.green;
				}
				else
				{
					gm.Headlights.gameObject.SetActive(false);
				}
			}
		}
	}
	
	public virtual void InitializeAds()
	{
		// These are static events, so OnDestroy must remove both handlers or they keep calling
		// into a destroyed manager.
		StaticInterop._onBannerAdClosed += OnBannerClosed; 
		StaticInterop._onBannerAdReady += OnBannerReady; 
		if (!_local.BannerAdReady && _local.IsAds())
			_local.LoadBannerAd();
	}
	
	protected virtual void RealPrepareBusRoutes()
	{
		//setup the stops and routes
		BusProRoute br = GetComponent<BusProRoute>();
		br.Begin = _spawnPoint.GetComponent<TrafficWaypoint>();
		br.MaxStops = _local.ActiveMission.MaxStops;
		br.MaxDistance = _local.ActiveMission.MaxDistance;
		//check if the mission is a manual route
		ManualRoutes mr = GetComponent<ManualRoutes>();
		if (mr != null)
		{
			// A manual route is used only when the player picked a spawn (SpawnPoint >= 0) and
			// MaxStops is -1; SpawnPoint then indexes Routes, not the tagged spawns.
			if (_local.ActiveMission.SpawnPoint >= 0 && _local.ActiveMission.MaxStops == -1) //check if the spawn has been set by the player
			{
				ManualBusRoute mbr = mr.Routes[_local.ActiveMission.SpawnPoint];
				_spawnPoint = mbr.Start.transform;
				_beginRoute = mbr.Start;
				_endRoute = mbr.End;
				TrafficWaypoint currentwp = mbr.Start;
				for (int i = 0; i < mbr.Stops.Length; i++)
				{
					BusStopTriggerArea bts = mbr.Stops[i].Stop;
					TrafficWaypoint wp = mbr.Stops[i].Waypoint;
					bts.Initialize(Passengers);
					// Each segment runs from the previous stop's waypoint (the route start for the
					// first) to this stop's waypoint.
					List <TrafficWaypoint>	path = TrafficWaypoint.FindPath(currentwp, wp); 
					_route.Add(new BusRouteData(wp, bts, path));
					currentwp = wp;
				}
			} else {
				//we need to get the stops beforehand
				_allBusStops = FindObjectsOfType<BusStopTriggerArea>();
				PrepareRoute();
				foreach (BusRouteData brd in _route)
				{
					brd.BusStopTrigger.Initialize(Passengers);
				}
			}
		} else {
			//we need to get the stops beforehand
			_allBusStops = FindObjectsOfType<BusStopTriggerArea>();
			PrepareRoute();
			foreach (BusRouteData brd in _route)
			{
				brd.BusStopTrigger.Initialize(Passengers);
			}
		}
	}
	
	protected virtual void EditorPrepareBusRoutes()
	{
		//check if the mission is a manual route
		ManualRoutes mr = GetComponent<ManualRoutes>();
		if (mr != null)
		{
			// In editor tests a manual route is picked at random; the tagged spawn found earlier
			// is replaced by the route start.
			ManualBusRoute mbr = mr.Routes[Random.Range(0, mr.Routes.Length)];
			_spawnPoint = mbr.Start.transform;
			_beginRoute = mbr.Start;
			_endRoute = mbr.End;
			TrafficWaypoint currentwp = mbr.Start;
			for (int i = 0; i < mbr.Stops.Length; i++)
			{
				BusStopTriggerArea bts = mbr.Stops[i].Stop;
				TrafficWaypoint wp = mbr.Stops[i].Waypoint;
				bts.Initialize(Passengers);
				List <TrafficWaypoint>	path = TrafficWaypoint.FindPath(currentwp, wp); 
				_route.Add(new BusRouteData(wp, bts, path));
				currentwp = wp;
			}
		} else {
			//setup the stops and routes
			BusProRoute br = GetComponent<BusProRoute>();
			br.Begin = _spawnPoint.GetComponent<TrafficWaypoint>();
			//we need to get the stops beforehand
			_allBusStops = FindObjectsOfType<BusStopTriggerArea>();
			PrepareRoute();
			// Counts stops by parent name only to log any stop that appears twice in the generated
			// route.
			Dictionary<string, int> d = new Dictionary<string, int>();
			foreach (BusRouteData brd in _route)
			{
				brd.BusStopTrigger.Initialize(Passengers);
				string n = brd.BusStopTrigger.transform.parent.name;
				if (d.ContainsKey(n))
				{
					d[n] = d[n] + 1;
					Debug.Log("Duplicate found: " + n);
				} else {
					d.Add(n, 1);
				}
			}
		}
		_gameMode = GameMode.eBus;
	}
	
	protected virtual void RealPrepareRace()
	{
	
		CheckpointRace r = null;
		// SpawnPoint -1 means pick a random race; any other value indexes Races directly.
		if (_local.ActiveMission.SpawnPoint == -1)
		{
			r = Races[Random.Range(0, Races.Length)];
		} else
		{
			r = Races[_local.ActiveMission.SpawnPoint];
		}
		_spawnPoint = r.Spawn;
		r.Initialize(this);
	}
	
	protected virtual void EditorPrepareRace()
	{
		// RaceNumber -1 picks a random race, otherwise it is an index into Races.
		CheckpointRace r = Races[RaceNumber == -1 ? Random.Range(0, Races.Length) : RaceNumber];
		_spawnPoint = r.Spawn;
		r.Initialize(this);
		_gameMode = GameMode.eRace;
	}
	
	protected override void Update ()
	{
		base.Update ();
		if (LocalTestVehicle != -1)
		{
			int vid = LocalTestVehicle;
			// Cleared before spawning so the spawn happens only once even though Update runs every
			// frame.
			LocalTestVehicle = -1; //prevent endless loop
				SpawnLocalVehicle(vid);
		}
		// Escape toggles the quit dialog: it closes the dialog if open, otherwise opens it and
		// freezes time.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if (QuitConfirm.activeSelf)
			{
				OnQuit_No();
			}
			else
			{
				ShowQuitConfirm();
			}
		}
		
		//auto disable dynamic shadows on low end devices
		if (!_autoLowQuality && _local.GameQuality == PTSQuality.eMedium)
		{
			if (PerfStats.FPS > 0 && PerfStats.FPS < 20)
			{
				if (_lowPerfStartTime > 0)
				{
					if (Time.time - _lowPerfStartTime > 3)
					{
						_autoLowQuality = true;
						_local.GameQuality = PTSQuality.eLow;
						MainCamera.farClipPlane = GetLowQualityCameraFarClip();
						EffectMaterial.shader = EffectShaders[1];
						// Level 0 is the first entry in the project's quality list; true also
						// applies the expensive changes such as anti-aliasing.
						QualitySettings.SetQualityLevel(0, true);
					}
				} else {				
					_lowPerfStartTime = Time.time;
				}
			} else {
				_lowPerfStartTime = 0f;
			}
		}
	}
	
	/// <summary>
	/// Far clip used after the automatic drop to low quality; subclasses can return another
	/// distance.
	/// </summary>
	protected virtual float GetLowQualityCameraFarClip()
	{
		return 125f;
	}

	/// <summary>
	/// Base version passes the change through unchanged and reports it as the result.
	/// </summary>
	public virtual int ChangeScore(int change)
	{
		return change;
	}
	
	private void OnBannerClosed()
	{
		// A closed banner is hidden and, while ads stay enabled, another is requested so
		// OnBannerReady can show it.
		_local.ShowBannerAd(false);
		if (_local.IsAds())		
			_local.LoadBannerAd();		
	}
	
	private void OnBannerReady()
	{
		if (_local.IsAds())
			_local.ShowBannerAd(true);
	}
	
	private void OnInitialFadeIn()
	{	
		if (_local.BannerAdReady && _local.IsAds())
			_local.ShowBannerAd(true);	
	}
	
	/// <summary>
	/// Returns the cached point once one is chosen; otherwise a mission SpawnPoint of -1, or no
	/// mission at all, picks a random tagged spawn, and any other value indexes the tagged array.
	/// </summary>
	protected override Transform GetSpawnPoint ()
	{
		if (_spawnPoint != null)
			return _spawnPoint;
		
		GameObject[] spawns = GameObject.FindGameObjectsWithTag("SpawnPoint");
		if (spawns.Length > 0)
		{
			if (_local.ActiveMission != null)
			{
				if (_local.ActiveMission.SpawnPoint == -1)
				{
					return spawns[Random.Range(0, spawns.Length)].transform;
				} else {
					return spawns[_local.ActiveMission.SpawnPoint].transform;
				}
			} else {
				return spawns[Random.Range(0, spawns.Length)].transform;
			}
		} else {
			return base.GetSpawnPoint();
		}
	}
	
	protected override void SpawnLocalVehicle (int vehicleID)
	{
		base.SpawnLocalVehicle (vehicleID);
		BusInputManager sh = _localVehicle.GetComponent<BusInputManager>();
			
		// Vehicles without a BusInputManager get a VehicleSpawnHelper instead.
		if (sh == null) //no input manager, add spawn helper to light the indicators etc
		{
			_localVehicle.AddComponent<VehicleSpawnHelper>();
		}
		
		Drivetrain dt = _localVehicle.GetComponent<Drivetrain>();
		Axles axles = _localVehicle.GetComponent<Axles>();
		PTSInputManager ip = _localVehicle.GetComponent<PTSInputManager>();
		BusInputManager ai = _localVehicle.GetComponent<BusInputManager>();
		UpgradeProperties[] up = GameData.Vehicles[vehicleID].Upgrades;
		
		// Upgrade slots 0 to 3 are gearbox, NPC luck, brakes and power; AllUpgrades forces all
		// four. Shift time is halved and clamped: 0.5 becomes 0.25, 3 becomes 1.0, 0.3 becomes
		// 0.2.
		if (up[0].Active || AllUpgrades){ //6th gear/gearbox
			if (dt)
			{
				dt.shiftTime = Mathf.Clamp(dt.shiftTime/2f, 0.2f, 1.0f);
			}
		}
		
		if (up[1].Active || AllUpgrades)//NPC good luck 
		{
			if (ai)
			{
				ai.DangerForce *= 3;
			}
		}
		
		if (up[2].Active || AllUpgrades) //brakes 
		{							
			if (axles)
			{
				// Front brake torque rises 40% and rear 25%; SetBrakes is then called on the
				// CarDynamics component.
				axles.frontAxle.brakeFrictionTorque *= 1.4f; 
				axles.rearAxle.brakeFrictionTorque *= 1.25f;
				CarDynamics cd = _localVehicle.GetComponent<CarDynamics>();
				cd.SetBrakes();
			}
		}

		if (up[3].Active || AllUpgrades) //power
		{
			if (dt)
			{
				// Power is set to 1.25 rather than multiplied, so it replaces any earlier
				// multiplier.
				dt.powerMultiplier = 1.25f;
			}
		}
		
		PlayerInput p = _gamepadInput != null ? _gamepadInput : PlayerInput[(int)_local.InputMode];
		if (_local.RealGameplay)
		{
			// Doors, indicators and horn are shown in free drive, bus and taxi modes and hidden in
			// every other mode, such as races.
			p.ShowDoors(_local.ActiveMission.Mode == GameMode.eFreedrive || _local.ActiveMission.Mode == GameMode.eBus || _local.ActiveMission.Mode == GameMode.eTaxi);
			p.ShowDirections(_local.ActiveMission.Mode == GameMode.eFreedrive || _local.ActiveMission.Mode == GameMode.eBus || _local.ActiveMission.Mode == GameMode.eTaxi);
			p.ShowHorn(_local.ActiveMission.Mode == GameMode.eFreedrive || _local.ActiveMission.Mode == GameMode.eBus || _local.ActiveMission.Mode == GameMode.eTaxi);
		}
		else
		{
			p.ShowDoors(Mode == GameMode.eFreedrive || Mode == GameMode.eBus || Mode == GameMode.eTaxi);
			p.ShowDirections(Mode == GameMode.eFreedrive || Mode == GameMode.eBus || Mode == GameMode.eTaxi);
			p.ShowHorn(Mode == GameMode.eFreedrive || Mode == GameMode.eBus || Mode == GameMode.eTaxi);
		}
		
		GameMenuHelper gm = GameMenuHelper.Instance;
		// Camera indices are zero-based, so the label shows index plus one; camera 0 reads "1".
		gm.CameraName.text = string.Format("{0}", _local.DriveCam+1);

		ip.ShowHeadlamps(Night);
		
		ip.Initialize(GameData.GetVehicle(vehicleID), p, _local.DriveCam);
		
	}
	
	public TrafficWaypoint BeginRoute
	{
		get {return _beginRoute;}
	}
	
	public TrafficWaypoint EndRoute
	{
		get {return _endRoute;}
		set {_endRoute = value;}
	}
	
	public List <BusRouteData> GetRoute()
	{
		return _route;
	}
	
	public override void EnableCharacter (bool enable, bool input)
	{
		base.EnableCharacter (enable, input);
		// Turns the BusInputManager, the on-screen input for InputMode and the night-only
		// headlights button on or off together.
		if (_localVehicle != null)
		{
			//games controlled by script												
			BusInputManager sh = _localVehicle.GetComponent<BusInputManager>();
			if (sh != null)
				sh.enabled = enable;
		}
		PlayerInput[(int)_local.InputMode].Show(enable);
		if (GameMenuHelper.Instance.Headlights != null)
			GameMenuHelper.Instance.Headlights.gameObject.SetActive(enable && Night);
	}
	
	public void ConnectTraffic()
	{
	}
	
	
	/// <summary>
	/// Walks the generated waypoint list and cuts it after each stop. Example: A, B, S1, C, S2, D
	/// gives segments [A, B, S1] and [C, S2]; D, after the last stop, joins no segment.
	/// </summary>
	private void PrepareRoute()
	{
		_route.Clear();
		List <RouteData> path;
		BusProRoute br = GetComponent<BusProRoute>();
		path = br.BuildRoute(out _beginRoute, out _endRoute);
		List <TrafficWaypoint> 	subpath = new List<TrafficWaypoint>();
		foreach (RouteData rd in path)
		{
			TrafficWaypoint wp = rd.wp;
			subpath.Add(wp);
			if (rd.Stop)
			{
				BusStopTriggerArea bts = FindBusStopTriggerArea(wp);
				_route.Add(new BusRouteData(wp, bts, subpath));
				// A fresh list is needed because the finished segment keeps a reference to the
				// previous one.
				subpath = new List<TrafficWaypoint>();
			}
		}
	}
	
	/// <summary>
	/// Nearest stop by squared distance, which orders the same as true distance without a square
	/// root; returns null if there are no stops, and on a tie keeps the first.
	/// </summary>
	private BusStopTriggerArea FindBusStopTriggerArea(TrafficWaypoint wp)
	{
		Vector3 pos = wp.transform.position;
		BusStopTriggerArea found = null;
		float dist = float.MaxValue;
		foreach (BusStopTriggerArea bsta in _allBusStops)
		{
			float d = (bsta.transform.position - pos).sqrMagnitude;
			if (d < dist)
			{
				found = bsta;
				dist = d;
			}
		}
		return found;
	}

	/// <summary>
	/// Builds a route on BusProRoute but, unlike PrepareRoute, leaves _route, _beginRoute and
	/// _endRoute unchanged.
	/// </summary>
	public void BuildRoute()
	{
		TrafficWaypoint bp, ep;
		List <RouteData> path = GetComponent<BusProRoute>().BuildRoute(out bp, out ep);
	}
	
	public void ClearRoute()
	{
		GetComponent<BusProRoute>().Clear();
	}


	public void ResetBusStops()
	{
		if (_allBusStops != null)
		{
			foreach (BusStopTriggerArea bsta in _allBusStops)
			{
				bsta.ResetKnockedPassengers();
			}
		}
	}

	public void IncTopSpeed()
	{
	}
	
	public void DecTopSpeed()
	{
	}

	public void CheckTraffic()
	{
	}
	
	void OnDestroy()
	{
		StaticInterop._onBannerAdClosed -= OnBannerClosed;
		StaticInterop._onBannerAdReady -= OnBannerReady;
	}
	
	/// <summary>
	/// Base version only records the flag; subclasses can do more.
	/// </summary>
	public virtual void SuspendNPCs()
	{
		_npcSuspended = true;
	}
	
	public virtual void ResumeNPCs()
	{
		_npcSuspended = false;
	}
	
	public void SuspendTraffic()
	{
		// The flag makes repeated calls do nothing; it is set even without a TrafficSystem, so a
		// later ResumeTraffic still clears it.
		if (_trafficSuspended)
			return;
		_trafficSuspended = true;
		//traffic system suspends active waypoints
		if (TrafficSystem.Instance() != null)
		{
			TrafficSystem.Instance().Suspend();
		}
	}
	
	public void ResumeTraffic()
	{
		if (!_trafficSuspended)
			return;
		_trafficSuspended = false;
		//traffic system resumes active waypoints
		if (TrafficSystem.Instance() != null)
		{
			TrafficSystem.Instance().Resume();
		}
	}
	public void OnExitButton()
	{
		ShowQuitConfirm();
	}
	
	protected void ShowQuitConfirm()
	{
		QuitConfirm.SetActive(true);
		// A time scale of 0 pauses physics and timed updates until OnQuit_No or OnQuit_Yes sets it
		// back to 1.
		Time.timeScale = 0f;
	}
	
	public void OnQuit_Yes()
	{	
		//save game data and driving
		
		if (_local.BannerAdReady && _local.IsAds())
			_local.ShowBannerAd(false);
		
		// Quitting free drive counts as a completed session and keeps its stats; any other mode is
		// abandoned, its stats removed and an ad set to load with the next level.
		if (GetGameMode() == GameMode.eFreedrive)
		{
			_local.ActiveMission.Success = true;
			PTSInputManager im = _localVehicle.GetComponent<PTSInputManager>();	
			Stats.Distance = Mathf.RoundToInt(im.TravelDistance);
			Stats.GameCount = 1;
			Stats.XP = im.Score;
			Stats.PlayTime = Mathf.RoundToInt(Time.time - _gameStartTime);
			_local.MenuMode = MenuMode.eCompleted;
		} else {
			_local.LoadAdOnLevelLoad = true;
			if (_stats != null)
				Local.ActiveProfile.RemoveStats(_stats);
			_local.MenuMode = MenuMode.eStart;
		}
		QuitConfirm.SetActive(false);
		//quit to the main menu
		Time.timeScale = 1f;
		Overlay.SetOnFinished(StartLevelLoad);
		Overlay.gameObject.SetActive(true);
		Overlay.PlayReverse();				
	}
	
	public void OnQuit_No()
	{
		QuitConfirm.SetActive(false);
		Time.timeScale = 1f;
	}
	
	/// <summary>
	/// Runs when the fade-out ends: stores the active camera for the next session, saves, and goes
	/// to "menu" through the LevelLoader scene.
	/// </summary>
	private void StartLevelLoad()
	{
		PTSInputManager im = _localVehicle.GetComponent<PTSInputManager>();	
		if (im != null)
			_local.DriveCam = im.ActiveCamera;
		_local.Save(GameData);
		PTSGlobals.NextLevelName = "menu";
		Application.LoadLevel("LevelLoader");
	}
	
	public void OnMissionCompleted(bool success)
	{
		// Ignored outside real gameplay, since editor tests have no real mission to record.
		if (!_local.RealGameplay)
		{
			return;
		}
		if (_local.BannerAdReady && _local.IsAds())
			_local.ShowBannerAd(false);
		
		_local.ActiveMission.Success = success;
		PTSInputManager im = _localVehicle.GetComponent<PTSInputManager>();		
		Stats.Distance = Mathf.RoundToInt(im.TravelDistance);
		Stats.GameCount = 1;
		Stats.XP = im.Score;
		Stats.PlayTime = Mathf.RoundToInt(Time.time - _gameStartTime);
		_local.MenuMode = MenuMode.eCompleted;
		Overlay.gameObject.SetActive(true);
		Overlay.SetOnFinished(StartLevelLoad);
		Overlay.PlayReverse();				
		
	}
	
	public void TakeScreenshot()
	{
		// The flag stops a second capture from starting while one is running; TakePhoto clears it
		// at the end.
		if (_photoActive)
			return;
		
		if (PhotoCamera == null)
		{
			return;
		}
		_photoActive = true;
		StartCoroutine(TakePhoto());
	}
	
	private IEnumerator TakePhoto()
	{
		Camera photo = PhotoCamera; //use temporary camera
		photo.transform.position = Camera.main.transform.position;
		photo.transform.rotation = Camera.main.transform.rotation;	
		// Waits until rendering of the frame is finished before rendering the temporary camera and
		// reading back pixels.
		yield return new WaitForEndOfFrame();
		photo.enabled = true;
		// Renders a fixed 1024 by 768 image with a 24-bit depth buffer, whatever the screen size,
		// then encodes it as JPEG.
		RenderTexture rt = new RenderTexture(1024, 768, 24);
		photo.targetTexture = rt;
		Texture2D screenShot = new Texture2D(1024, 768, TextureFormat.RGB24, false);
		photo.Render();
		RenderTexture.active = rt;
		screenShot.ReadPixels(new Rect(0, 0, 1024, 768), 0, 0);
		photo.targetTexture = null;
		RenderTexture.active = null; //called at the end of the frame
		byte[] bytes = screenShot.EncodeToJPG();
		try
		{
			_local.SavePhoto(bytes, GameData);
			Stats.Photos++;
			Notification.Add("Photo saved!", true);
		}
		catch (System.Exception e)
		{			
			DrawDebug(e.Message);
		}
		// Both textures are destroyed whether or not the save worked, so repeated photos do not
		// build up.
		DestroyImmediate(rt);
		DestroyImmediate(screenShot);
		_photoActive = false;
		photo.enabled = false;
	}
	
	public void ChangeCamera()
	{
		if (_localVehicle)
		{
			PTSInputManager im = _localVehicle.GetComponent<PTSInputManager>();	
			int cam = im.ChangeCamera();						
			GameMenuHelper gm = GameMenuHelper.Instance;
			gm.CameraName.text = string.Format("{0}", cam+1);
		}
	}
	
	public void ChangeHeadlights()
	{
		if (_localVehicle)
		{
			PTSInputManager im = _localVehicle.GetComponent<PTSInputManager>();	
			// The button turns green while the lights are on and white while they are off.
			bool headlights = im.ChangeHeadlights();						
			if (headlights) {
				GameMenuHelper gm = GameMenuHelper.Instance;
				gm.Headlights.defaultColor = Color.green;
			} else {
				GameMenuHelper gm = GameMenuHelper.Instance;
				gm.Headlights.defaultColor = Color.white;
			}
		}
	}	
	
	public void ShowDriverCamera(bool show)
	{
		GameMenuHelper gm = GameMenuHelper.Instance;
		// Shows or hides the grandparent of the camera label, which also holds the label.
		gm.CameraName.cachedTransform.parent.parent.gameObject.SetActive(show);
	}
	
	public void UpdateUICamera()
	{
		PTSInputManager im = _localVehicle.GetComponent<PTSInputManager>();	
		int cam = im.GetActiveCamera();						
		GameMenuHelper gm = GameMenuHelper.Instance;
		gm.CameraName.text = string.Format("{0}", cam+1);
	}
	
	public virtual void NotifyMovement(TrafficWaypoint tw)
	{
		// The stored waypoint is what LastWaypoint and GetPlayerVehicleWaypoint return.
		_lastwaypoint = tw;
	}
	
	public void NotifyNPCHorn(Transform source)
	{
	}
	
	public GameMode GetGameMode()
	{
		return _gameMode;
	}
	
	void OnApplicationPause(bool pauseStatus)
	{
		// When the app goes to the background the quit dialog opens and freezes time, so the game
		// is still paused on return.
		if (pauseStatus)
		{
			OnExitButton();
		}		
	}
	
	public void DrawDebug(string s)
	{
		if (DebugLabel)
		{
			DebugLabel.text = s;
		}
	}
	
	public override TrafficWaypoint GetPlayerVehicleWaypoint()
	{
		return _lastwaypoint;
	}
}

/// <summary>
/// Pairs a collision force with the NPC involved.
/// </summary>
public class AccidentData
{
	public Vector3 force;
	public NPCMovement npc;
	
	public AccidentData(Vector3 f, NPCMovement n)
	{
		force = f;
		npc = n;
	}
}
