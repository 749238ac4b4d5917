/*
 * Runs the vehicle-game session for this world: it swaps material looks while alive, picks the
 * spawn tile, builds bus routes and drives timed checkpoint races. Race checkpoints report in
 * through OnCheckpointLoaded, which records each checkpoint's cell and entry side, and
 * OnIWRaceCheckpoint, which advances the order, extends the deadline and scores. Cell changes from
 * IWManager, loaded checkpoints and passed checkpoints all set _refreshPath. Update then consumes
 * that flag to re-aim the route at the next recorded checkpoint, but only while the race timer is
 * running.
 */
using UnityEngine;

public class IWGameManager : BusGameManager
{
	public MaterialMap[] MatMaps;

	/// <summary>
	/// Order of the checkpoint the player must hit next; checkpoints with any other Order are
	/// ignored.
	/// </summary>
	private int _raceOrder;
	/// <summary>
	/// Time.time deadline for the race; 0 means no timer is running, so Update skips the countdown
	/// and route refresh.
	/// </summary>
	private float _raceEndTime;
	private float _raceStartTime;
	private bool _refreshPath;

	/// <summary>
	/// Waypoint through which the player entered _currentCell, taken from the cell-changed event;
	/// route targeting waits until it is set.
	/// </summary>
	protected TrafficWaypoint _cellEntryWaypoint;
	protected IWCell _currentCell;

	/// <summary>
	/// Keyed by checkpoint Order, filled once per order as checkpoints load.
	/// </summary>
	private System.Collections.Generic.Dictionary<int, CheckpointData> _chkpntCells = new System.Collections.Generic.Dictionary<int, CheckpointData>();

	/// <summary>
	/// Grid cell of a checkpoint and the side from which it is entered, used to aim the route at
	/// it.
	/// </summary>
	public class CheckpointData
	{
		public int x;
		public int y;
		public IWDirection entry;

		public CheckpointData(int xx, int yy, IWDirection ent)
		{
			x = xx;
			y = yy;
			entry = ent;
		}
	}

	protected override void Start()
	{
		base.Start();

		if (Night)
		{
			// Night only: a far clip plane of 95 units.
			MainCamera.farClipPlane = 95f;
		}
		// Low quality allows no NPCs, otherwise up to 5.
		IWManager.Instance.NPCCap = (_local.GameQuality == PTSQuality.eLow ? 0 : 5);
	}

	protected override void Awake()
	{
		// Before base.Awake, each Target material gets Source's shader and properties.
		if (MatMaps != null && MatMaps.Length > 0)
		{
			Material target;
			Material source;
			foreach(MaterialMap mm in MatMaps)
			{
				target = mm.Target;
				source = mm.Source;
				target.shader = source.shader;
				target.CopyPropertiesFromMaterial(source);
			}
		}

		base.Awake();
	}

	protected void OnDestroy()
	{
		// Puts each Target back to its Default shader and properties, undoing the swap made in
		// Awake.
		if (MatMaps != null && MatMaps.Length > 0)
		{
			Material target;
			Material source;
			foreach(MaterialMap mm in MatMaps)
			{
				target = mm.Target;
				source = mm.Default;
				target.shader = source.shader;
				target.CopyPropertiesFromMaterial(source);
			}
		}
	}

	protected override Transform GetSpawnPoint()
	{
		// Set by the first race checkpoint to load, which takes priority over the mission tile.
		if (_spawnPoint != null)
		{
			return _spawnPoint;
		}

		if (_local.RealGameplay)
		{
			MissionProperties mission = _local.ActiveMission;
			// SpawnPoint packs a tile: bits 10 and up give x, bits 2–9 give y, bit value 2 negates
			// x and bit value 1 negates y. For example, 3094 gives x 3 made negative and y 5, so
			// the tile is "-3_5".
			int tilex = (mission.SpawnPoint >> 10);
			if ((mission.SpawnPoint & 2) > 0)
			{
				tilex = -tilex;
			}

			int tiley = (mission.SpawnPoint >> 2) & 0xff;
			if ((mission.SpawnPoint & 1) > 0)
			{
				tiley = -tiley;
			}

			string spawnName = tilex.ToString() + "_" + tiley.ToString();
			IWManager.Instance.InitializeSpawn(spawnName);
		}
		else
		{
			IWManager.Instance.InitializeSpawn("0_0");
		}
		return(IWManager.Instance.SpawnPoint);
	}

	protected override void SpawnLocalVehicle(int vehicleID)
	{
		base.SpawnLocalVehicle(vehicleID);

		// Adds IWPlayer only if the vehicle lacks one.
		IWPlayer ip = NGUITools.AddMissingComponent<IWPlayer>(_localVehicle);
	}

	protected override void EditorPrepareBusRoutes()
	{
		// Uses a fixed 2 in the argument where real gameplay passes mission.MaxStops.
		IWManager.Instance.BuildRoute(2, IWDestinationType.IWDestination1, 0);

		IWManager.Instance.SetRouteTarget(0);
	}

	protected override void RealPrepareBusRoutes()
	{
		MissionProperties mission = _local.ActiveMission;

		IWManager.Instance.BuildRoute(mission.MaxStops, IWDestinationType.IWDestination1, 0);

		IWManager.Instance.SetRouteTarget(0);
	}

	public override void NotifyMovement(TrafficWaypoint tw)
	{
		// Any pending route refresh is dropped before the base handles the movement.
		if (_refreshPath)
		{
			_refreshPath = false;
		}

		base.NotifyMovement(tw);
	}

	public void OnIWRaceCheckpoint(IWCheckpoint cp)
	{
		// Out-of-order checkpoints do nothing, so repeats and skipped checkpoints are ignored.
		if(_raceOrder != cp.Order)
		{
			return;
		}

		// Passing checkpoint 0 starts the clock; its TimeLimit is then added in the non-finish
		// branch.
		if (_raceOrder == 0)
		{
			_raceStartTime = Time.time;
			_raceEndTime = Time.time;
		}

		if (cp.Finish)
		{
			if (_raceOrder != 1)
			{
				Update();
			}
			// Success means time remained. The score is 3 plus twice the rounded seconds left,
			// plus the checkpoint Reward only when finishing straight after the first checkpoint.
			// For example, 7.4 s left at order 3 gives 3 + 7*2 = 17.
			bool success = (_raceEndTime - Time.time >= 0.0);
			if (success)
			{
				PTSInputManager input = LocalVehicle.GetComponent<PTSInputManager>();
				input.UpdateScore(3 + Mathf.RoundToInt(_raceEndTime - Time.time) * 2 + (_raceOrder == 1 ? cp.Reward : 0));
			}
			OnMissionCompleted(success);
			// Zero stops the countdown in Update.
			_raceEndTime = 0.0f;

			Debug.Log("Finish! [" + (Time.time - _raceStartTime).ToString() + "]");
		}
		else if (_raceOrder == cp.Order)
		{
			// Each passed checkpoint extends the deadline by its own limit and awards its reward.
			_raceEndTime += cp.TimeLimit;
			PTSInputManager input = LocalVehicle.GetComponent<PTSInputManager>();
			input.UpdateScore(cp.Reward);
			_raceOrder = cp.Order + 1;
			_refreshPath = true;
		}
	}

	public bool OnCheckpointLoaded(IWCheckpoint cp)
	{
		if (_local.RealGameplay)
		{
			MissionProperties mission = _local.ActiveMission;
			// Returns true only for checkpoints of the current RaceNumber in race mode.
			if(mission.Mode == GameMode.eRace && RaceNumber == cp.RaceNumber)
			{
				// The first checkpoint defines a hidden spawn 10 units behind it and 0.5 up,
				// facing the same way, which GetSpawnPoint then returns.
				if (_raceOrder == 0 && cp.Order == 0 && _spawnPoint == null)
				{
					GameObject go = new GameObject("spawn");
					go.hideFlags = HideFlags.HideAndDontSave;
					_spawnPoint = go.transform;
					_spawnPoint.position = cp.Transf.position;
					_spawnPoint.rotation = cp.Transf.rotation;
					_spawnPoint.Translate(_spawnPoint.forward * -10.0f, Space.World);
					_spawnPoint.Translate(Vector3.up * 0.5f, Space.World);

					TimeLabel.gameObject.SetActive(true);
				}

				if (!_chkpntCells.ContainsKey(cp.Order))
				{
					IWCell p = cp.GetComponentInParent<IWCell>();
					IWDirection entry = IWDirection.IWNone;
					Vector3 cpforward = cp.Transf.forward;
					// Picks the world axis nearest to the checkpoint's forward; ties go in the
					// order +X, -X, +Z, -Z. +X maps to South, -X to North, +Z to East and -Z to
					// West.
					float angleXPos = Vector3.Angle(cpforward, new Vector3(1f, 0f, 0f));
					float angleXNeg = Vector3.Angle(cpforward, new Vector3(-1f, 0f, 0f));
					float angleZPos = Vector3.Angle(cpforward, new Vector3(0f, 0f, 1f));
					float angleZNeg = Vector3.Angle(cpforward, new Vector3(0f, 0f, -1f));
					if(angleXPos <= angleXNeg && angleXPos <= angleZPos && angleXPos <= angleZNeg)
					{
						entry = IWDirection.IWSouth;
					}
					else if(angleXNeg <= angleXPos && angleXNeg <= angleZPos && angleXNeg <= angleZNeg)
					{
						entry = IWDirection.IWNorth;
					}
					else if(angleZPos <= angleXPos && angleZPos <= angleXNeg && angleZPos <= angleZNeg)
					{
						entry = IWDirection.IWEast;
					}
					else
					{
						entry = IWDirection.IWWest;
					}

					_chkpntCells.Add(cp.Order, new CheckpointData(p.X, p.Y, entry));
					_refreshPath = true;
				}
				return true;
			}
			return false;
		}

		if(Mode == GameMode.eRace)
		{
			if (cp.RaceNumber == RaceNumber)
			{
				if(_raceOrder == 0 && cp.Order == 0 && _spawnPoint == null)
				{
					GameObject go = new GameObject("spawn");
					go.hideFlags = HideFlags.HideAndDontSave;
					_spawnPoint = go.transform;
					_spawnPoint.position = cp.Transf.position;
					_spawnPoint.rotation = cp.Transf.rotation;
					_spawnPoint.Translate(_spawnPoint.forward * -10.0f, Space.World);
					_spawnPoint.Translate(Vector3.up * 0.5f, Space.World);

					TimeLabel.gameObject.SetActive(true);
				}

				if (!_chkpntCells.ContainsKey(cp.Order))
				{
					IWCell p = cp.GetComponentInParent<IWCell>();
					IWDirection entry = IWDirection.IWNone;
					Vector3 cpforward = cp.Transf.forward;
					Debug.Log(cpforward);
					// Editor path: a forward component must exceed 0.1 in magnitude. For example,
					// (0.05, 0, -1) falls through to West. Unlike the real path, this does not
					// request a route refresh.
					if (cpforward.x > 0.1f)
					{
						entry = IWDirection.IWSouth;
					}
					else if (cpforward.x < -0.1f)
					{
						entry = IWDirection.IWNorth;
					}
					else if (cpforward.z > 0.1f)
					{
						entry = IWDirection.IWEast;
					}
					else
					{
						entry = IWDirection.IWWest;
					}

					_chkpntCells.Add(cp.Order, new CheckpointData(p.X, p.Y, entry));
				}
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Aims the route at the checkpoint after `order` if recorded, else at `order` itself, entering
	/// through the current cell's waypoint; does nothing until a cell change has supplied that
	/// waypoint.
	/// </summary>
	private void ActivateRaceTarget(int order)
	{
		if(_cellEntryWaypoint == null)
		{
			return;
		}

		if (_chkpntCells.ContainsKey(order + 1))
		{
			CheckpointData cp = _chkpntCells[order + 1];
			IWManager.Instance.SetRouteTarget(cp.x, cp.y, cp.entry, _cellEntryWaypoint);
			IWManager.Instance.UpdatePlayerCell(_currentCell, _cellEntryWaypoint);
		}
		else if (_chkpntCells.ContainsKey(order))
		{
			CheckpointData cp = _chkpntCells[order];
			IWManager.Instance.SetRouteTarget(cp.x, cp.y, cp.entry, _cellEntryWaypoint);
			IWManager.Instance.UpdatePlayerCell(_currentCell, _cellEntryWaypoint);
		}
	}

	protected override void RealPrepareRace()
	{
		IWManager.Instance.OnCellChanged += OnIWCellChanged;

		MissionProperties mission = _local.ActiveMission;

		VehicleProperties vp = GameData.GetVehicle(LocalTestVehicle);
		// RaceNumber becomes the index of the active mission within the test vehicle's active
		// level; if the mission is not found, RaceNumber is left unchanged.
		for (int i = 0; i < vp.GetActiveLevel().Missions.Length; ++i)
		{
			if (mission == vp.GetActiveLevel().Missions[i])
			{
				RaceNumber = i;
				break;
			}
		}

		// Same tile unpacking as GetSpawnPoint.
		int tilex = (mission.SpawnPoint >> 10);
		if ((mission.SpawnPoint & 2) > 0)
		{
			tilex = -tilex;
		}

		int tiley = (mission.SpawnPoint >> 2) & 0xff;
		if ((mission.SpawnPoint & 1) > 0)
		{
			tiley = -tiley;
		}

		string spawnName = tilex.ToString() + "_" + tiley.ToString();
		IWManager.Instance.InitializeSpawn(spawnName);
	}

	protected override void EditorPrepareRace()
	{
		_gameMode = GameMode.eRace;

		IWManager.Instance.OnCellChanged += OnIWCellChanged;
	}

	private void OnIWCellChanged(object arg)
	{
		// The event argument is an object array: the new IWCell, then the entry TrafficWaypoint.
		object[] args = arg as object[];
		IWCell cell = args[0] as IWCell;
		_cellEntryWaypoint = args[1] as TrafficWaypoint;
		// A refresh is requested only when the cell actually differs.
		_refreshPath = (cell != _currentCell);
		_currentCell = cell;
	}

	protected override void Update()
	{
		base.Update();

		if (_gameMode == GameMode.eRace && _raceEndTime > 0f)
		{
			float remainTime = _raceEndTime - Time.time;
			// White above 5 s, red from 5 s down to 0; at or below 0 the color is left as it was.
			if (remainTime > 5f)
			{
				TimeLabel.color = Color.white;
			}
			else if (remainTime > 0f)
			{
				TimeLabel.color = Color.red;
			}

			TimeLabel.text = System.Math.Round(remainTime, 1).ToString("N1");

			// Route refreshes are deferred to here, so they happen only while the timer runs.
			if (_refreshPath)
			{
				_refreshPath = false;
				ActivateRaceTarget(_raceOrder);
			}
		}
	}

	public override void SuspendNPCs()
	{
		base.SuspendNPCs();

		// Also pauses the NPCs of the cell the player is in.
		if (IWPlayer.Instance)
		{
			IWPlayer p = IWPlayer.Instance;
			if (p.Cell != null)
			{
				p.Cell.SuspendNPCs();
			}
		}
	}

	public override void ResumeNPCs()
	{
		base.ResumeNPCs();

		// Also resumes the NPCs of the cell the player is in.
		if (IWPlayer.Instance)
		{
			IWPlayer p = IWPlayer.Instance;
			if (p.Cell != null)
			{
				p.Cell.ResumeNPCs();
			}
		}
	}
}
