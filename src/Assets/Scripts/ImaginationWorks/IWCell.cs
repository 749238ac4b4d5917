/*
 * Builds one square tile of an endlessly streamed map and the plain data classes that save and
 * load such tiles as lists and dictionaries. Each IWCell sits on a 108-unit grid, links to up to
 * four neighbours, and wires its traffic exit waypoints to the matching entry waypoints of each
 * neighbour. Every frame it asks IWManager for a new neighbour toward the player when near, hands
 * itself back to the manager when far, and loads or releases pooled NPCs around its stored NPC
 * positions. IWCellData, IWAssetData and IWNPCData turn a tile's prefab, assets and NPC targets
 * into nested lists and dictionaries and read them back.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class IWCell : MonoBehaviour
{
	public int PrefabId;
	public int AltitudeOffset;
	public IWDirection AltitudeExits;
	/// <summary>
	/// Read by Reset, which clears the Asset of every entry, so the array must be assigned before
	/// Reset runs.
	/// </summary>
	public IWDestination[] Destinations;
	
	[HideInInspector][SerializeField]
	private IWDirection _exits;
	[HideInInspector][SerializeField]
	private IWCell _linkedAssets;
	
	[HideInInspector][SerializeField]
	private TrafficWaypoint[]	_trafficNorthExits = new TrafficWaypoint[4];

	[HideInInspector][SerializeField]
	private TrafficWaypoint[]	_trafficSouthExits = new TrafficWaypoint[4];

	[HideInInspector][SerializeField]
	private TrafficWaypoint[]	_trafficWestExits = new TrafficWaypoint[4];

	[HideInInspector][SerializeField]
	private TrafficWaypoint[]	_trafficEastExits = new TrafficWaypoint[4];
	
	[HideInInspector][SerializeField]
	private TrafficWaypoint[]	_trafficNorthEntries = new TrafficWaypoint[4];

	[HideInInspector][SerializeField]
	private TrafficWaypoint[]	_trafficSouthEntries = new TrafficWaypoint[4];

	[HideInInspector][SerializeField]
	private TrafficWaypoint[]	_trafficWestEntries = new TrafficWaypoint[4];

	[HideInInspector][SerializeField]
	private TrafficWaypoint[]	_trafficEastEntries = new TrafficWaypoint[4];

	[HideInInspector][SerializeField]
	private bool _enableDestinations;
	
	private bool _pedestrians;
	private int _minpedestrians;
	
	/// <summary>
	/// Neighbour slots in the order north, south, west, east, matching the North, South, West and
	/// East properties.
	/// </summary>
	IWCell[] _neighbours = new IWCell[4];
	
	BetterList<IWNPCTarget> _npcTargets = new BetterList<IWNPCTarget>();
	bool _npcSuspended;
	
	private Transform 	_transf;
	private int 		_x,_y;
	private uint		_randomseed;
	private IWManager 	_manager;
	
	BetterList<IWAsset> _assets;
	BetterList<IWNPCTargetPos> _npcs;
	
	/// <summary>
	/// Starts true and is recomputed in Update from the number of sides that still have no
	/// neighbour.
	/// </summary>
	bool _isLoading = true;

	int		_maxpedestrians = 1;
	
	int		_altitude;
	float	_spwnassetTime;
	
	IWCellData _iwcd;
	
	float	_nextNPCCheck;
	float	_nextCellSpawn;
	#region PROPERTIES
	
	public bool IsLoading { get {
			return _isLoading;
		}
	}
	
	public bool Pedestrians { get { 
			return _pedestrians;
		} set {
			_pedestrians = value;
		}
	}
	
	public int MaxPedestrians {
		get {
			return _maxpedestrians;
		}
		set {
			_maxpedestrians = value;
		}
	}
	
	public int MinPedestrians { 
		get { return _minpedestrians; }
		set { _minpedestrians = value; }
	}
	
	public TrafficWaypoint[] TrafficNorthExits { get {
			return _trafficNorthExits;
		}
	}

	public TrafficWaypoint[] TrafficSouthExits { get {
			return _trafficSouthExits;
		}
	}

	public TrafficWaypoint[] TrafficWestExits { get {
			return _trafficWestExits;
		}
	}
	
	public TrafficWaypoint[] TrafficEastExits { get {
			return _trafficEastExits;
		}
	}
	
	public TrafficWaypoint[] TrafficNorthEntries { get {
			return _trafficNorthEntries;
		}
	}
	
	public TrafficWaypoint[] TrafficSouthEntries { get {
			return _trafficSouthEntries;
		}
	}

	public TrafficWaypoint[] TrafficWestEntries { get {
			return _trafficWestEntries;
		}
	}
	
	public TrafficWaypoint[] TrafficEastEntries { get {
			return _trafficEastEntries;
		}
	}
	
	public BetterList<IWNPCTarget> NPCTargets { 
		get {
			return _npcTargets;
		}
	}
	
	public int Altitude {
		get {
			return _altitude;
		}
	}
	
	/// <summary>
	/// Created on first access, so reading this never returns null; Update checks the field itself
	/// so that it does no work while the list was never built.
	/// </summary>
	public BetterList<IWNPCTargetPos> NPCTPs { get {
			if(_npcs == null) {
				_npcs = new BetterList<IWNPCTargetPos>();	
			}
			return _npcs;
		}
	}
	
	public bool EnableDestinations { get { 
			return _enableDestinations;
		} set {
			_enableDestinations = value;
		}
	}
	
	/// <summary>
	/// Gets the transf.
	/// </summary>
	/// <value>
	/// The transf.
	/// </value>
	public Transform Transf { get {
			// Also set in Awake; this covers any access that comes before Awake has run.
			if(_transf == null) {
				_transf = transform;	
			}
			return _transf;
		}
	}
	
	/// <summary>
	/// Gets or sets the exits.
	/// </summary>
	/// <value>
	/// The exits.
	/// </value>
	public IWDirection Exits {
		get {
			return _exits;
		}
		set {
			_exits = value;	
		}
	}
	
	public uint RandomSeed { get {
			return _randomseed;
		}	
	}
	
	public IWCell LinkedAssets { get {
			return _linkedAssets;
		} set {
			_linkedAssets = value;
		}
	}
	
	public BetterList<IWAsset> Assets { get {
			if(_assets == null) {
				_assets = new BetterList<IWAsset>();
			}
			return _assets;
		}	
	}

	/// <summary>
	/// Resolves IWManager.Instance on first use and keeps it, so later calls skip the lookup.
	/// </summary>
	private IWManager Manager { get {
			if(_manager == null) {
				_manager = IWManager.Instance;
			}
			return _manager;
		}
	}
	
	public IWCell North { get {
			return _neighbours[0];
		} set {
			// Linking wires each non-null north exit to the neighbour's south entry in the same
			// slot; unlinking clears the destinations of those exits. Only this tile's exits
			// change, so the neighbour must set its own South as well.
			_neighbours[0] = value;
			if(value != null) {
				for(int i = 0; i < _trafficNorthExits.Length; i++) {
					if(_trafficNorthExits[i] == null) {
						continue;
					}
					_trafficNorthExits[i].Destinations = new TrafficWaypoint[]{value._trafficSouthEntries[i]};
				}
			} else {
				foreach(TrafficWaypoint trafficNorthExit in _trafficNorthExits) {
					if(trafficNorthExit == null) {
						continue;
					}
					trafficNorthExit.Destinations = null;
				}
			}
		}
	}
	public IWCell South { get {
			return _neighbours[1];
		} set {
			// Same wiring as North: south exit slot i leads to the neighbour's north entry slot i,
			// and a null value clears every south exit.
			_neighbours[1] = value;
			if(value != null) {
				for(int i = 0; i < _trafficSouthExits.Length; i++) {
					if(_trafficSouthExits[i] == null) {
						continue;
					}
					_trafficSouthExits[i].Destinations = new TrafficWaypoint[]{value._trafficNorthEntries[i]};
				}
			} else {
				foreach(TrafficWaypoint trafficSouthExit in _trafficSouthExits) {
					if(trafficSouthExit == null) {
						continue;
					}
					trafficSouthExit.Destinations = null;
				}
			}
		}
	}
	
	public IWCell West { get {
			return _neighbours[2];
		} set {
			// West exit slot i leads to the neighbour's east entry slot i; a null value clears the
			// destinations of every west exit.
			_neighbours[2] = value;
			if(value != null) {
				for(int i = 0; i < _trafficWestExits.Length; i++) {
					if(_trafficWestExits[i] == null) {
						continue;
					}
					_trafficWestExits[i].Destinations = new TrafficWaypoint[]{value._trafficEastEntries[i]};
				}
			} else {
				foreach(TrafficWaypoint trafficWestExit in _trafficWestExits) {
					if(trafficWestExit == null) {
						continue;
					}
					trafficWestExit.Destinations = null;
				}
			}
		}
	}
	
	public IWCell East { get {
			return _neighbours[3];
		} set {
			// East exit slot i leads to the neighbour's west entry slot i; a null value clears the
			// destinations of every east exit.
			_neighbours[3] = value;
			if(value != null) {
				for(int i = 0; i < _trafficEastExits.Length; i++) {
					if(_trafficEastExits[i] == null) {
						continue;
					}
					_trafficEastExits[i].Destinations = new TrafficWaypoint[]{value._trafficWestEntries[i]};
				}
			} else {
				foreach(TrafficWaypoint trafficEastExit in _trafficEastExits) {
					if(trafficEastExit == null) {
						continue;
					}
					trafficEastExit.Destinations = null;
				}
			}
		}
	}
	
	/// <summary>
	/// Fills res with one IWRoadData per non-null entry waypoint on each open side, in the order
	/// north, south, west, east. The caller owns both lists: items already in res are moved into
	/// cache and reused from its end before new ones are made, so calling it again reuses the same
	/// objects.
	/// </summary>
	public BetterList<IWRoadData> GetAllTrafficEntries(BetterList<IWRoadData> res, BetterList<IWRoadData> cache) {
		//release all currently assigned data
		foreach(IWRoadData assigned in res) {
			cache.Add(assigned);
		}
		// res must be emptied after its items are moved, otherwise the old items would appear both
		// in the cache and in the new result.
		res.Clear();
		
		//collect all available traffic waypoints
		if(IsExit(IWDirection.IWNorth)) {
			foreach(TrafficWaypoint traffw in _trafficNorthEntries) {
				if(traffw == null) {
					continue;
				}
				IWRoadData roaddata = null;
				if(cache.Count > 0) {
					roaddata = cache[cache.Count-1];
					cache.Pop();
				} else {
					roaddata = new IWRoadData();
				}
				roaddata.direction = IWDirection.IWNorth;
				roaddata.waypoint = traffw;
				res.Add(roaddata);
			}
		}
		if(IsExit(IWDirection.IWSouth)) {
			foreach(TrafficWaypoint traffw in _trafficSouthEntries) {
				if(traffw == null) {
					continue;
				}
				IWRoadData roaddata = null;
				if(cache.Count > 0) {
					roaddata = cache[cache.Count-1];
					cache.Pop();
				} else {
					roaddata = new IWRoadData();
				}
				roaddata.direction = IWDirection.IWSouth;
				roaddata.waypoint = traffw;
				res.Add(roaddata);
			}
		}
		if(IsExit(IWDirection.IWWest)) {
			foreach(TrafficWaypoint traffw in _trafficWestEntries) {
				if(traffw == null) {
					continue;
				}
				IWRoadData roaddata = null;
				if(cache.Count > 0) {
					roaddata = cache[cache.Count-1];
					cache.Pop();
				} else {
					roaddata = new IWRoadData();
				}
				roaddata.direction = IWDirection.IWWest;
				roaddata.waypoint = traffw;
				res.Add(roaddata);
			}
		}
		if(IsExit(IWDirection.IWEast)) {
			foreach(TrafficWaypoint traffw in _trafficEastEntries) {
				if(traffw == null) {
					continue;
				}
				IWRoadData roaddata = null;
				if(cache.Count > 0) {
					roaddata = cache[cache.Count-1];
					cache.Pop();
				} else {
					roaddata = new IWRoadData();
				}
				roaddata.direction = IWDirection.IWEast;
				roaddata.waypoint = traffw;
				res.Add(roaddata);
			}
		}
		return res;
	}
	
	/// <summary>
	/// Works like GetAllTrafficEntries but collects exit waypoints, with the same recycling of res
	/// into cache and the same side order.
	/// </summary>
	public BetterList<IWRoadData> GetAllTrafficExits(BetterList<IWRoadData> res, BetterList<IWRoadData> cache) {
		//release all currently assigned data
		foreach(IWRoadData assigned in res) {
			cache.Add(assigned);
		}
		res.Clear();
		
		//collect all available traffic waypoints
		if(IsExit(IWDirection.IWNorth)) {
			foreach(TrafficWaypoint traffw in _trafficNorthExits) {
				if(traffw == null) {
					continue;
				}
				IWRoadData roaddata = null;
				if(cache.Count > 0) {
					roaddata = cache[cache.Count-1];
					cache.Pop();
				} else {
					roaddata = new IWRoadData();
				}
				roaddata.direction = IWDirection.IWNorth;
				roaddata.waypoint = traffw;
				res.Add(roaddata);
			}
		}
		if(IsExit(IWDirection.IWSouth)) {
			foreach(TrafficWaypoint traffw in _trafficSouthExits) {
				if(traffw == null) {
					continue;
				}
				IWRoadData roaddata = null;
				if(cache.Count > 0) {
					roaddata = cache[cache.Count-1];
					cache.Pop();
				} else {
					roaddata = new IWRoadData();
				}
				roaddata.direction = IWDirection.IWSouth;
				roaddata.waypoint = traffw;
				res.Add(roaddata);
			}
		}
		if(IsExit(IWDirection.IWWest)) {
			foreach(TrafficWaypoint traffw in _trafficWestExits) {
				if(traffw == null) {
					continue;
				}
				IWRoadData roaddata = null;
				if(cache.Count > 0) {
					roaddata = cache[cache.Count-1];
					cache.Pop();
				} else {
					roaddata = new IWRoadData();
				}
				roaddata.direction = IWDirection.IWWest;
				roaddata.waypoint = traffw;
				res.Add(roaddata);
			}
		}
		if(IsExit(IWDirection.IWEast)) {
			foreach(TrafficWaypoint traffw in _trafficEastExits) {
				if(traffw == null) {
					continue;
				}
				IWRoadData roaddata = null;
				if(cache.Count > 0) {
					roaddata = cache[cache.Count-1];
					cache.Pop();
				} else {
					roaddata = new IWRoadData();
				}
				roaddata.direction = IWDirection.IWEast;
				roaddata.waypoint = traffw;
				res.Add(roaddata);
			}
		}
		return res;
	}
	
	/// <summary>
	/// Compares by reference against all four slots, so a null argument matches whenever any slot
	/// is empty. The seven checks that follow work the same way for the other sides and for exits.
	/// </summary>
	public bool IsNorthEntry(TrafficWaypoint w) {
		foreach(TrafficWaypoint entry in _trafficNorthEntries) {
			if(entry == w) {
				return true;
			}
		}
		return false;
	}
	
	public bool IsSouthEntry(TrafficWaypoint w) {
		foreach(TrafficWaypoint entry in _trafficSouthEntries) {
			if(entry == w) {
				return true;
			}
		}
		return false;
	}
	
	public bool IsWestEntry(TrafficWaypoint w) {
		foreach(TrafficWaypoint entry in _trafficWestEntries) {
			if(entry == w) {
				return true;
			}
		}
		return false;
	}
	
	public bool IsEastEntry(TrafficWaypoint w) {
		foreach(TrafficWaypoint entry in _trafficEastEntries) {
			if(entry == w) {
				return true;
			}
		}
		return false;
	}

	
	public bool IsNorthExit(TrafficWaypoint w) {
		foreach(TrafficWaypoint exit in _trafficNorthExits) {
			if(exit == w) {
				return true;
			}
		}
		return false;
	}
	
	public bool IsSouthExit(TrafficWaypoint w) {
		foreach(TrafficWaypoint exit in _trafficSouthExits) {
			if(exit == w) {
				return true;
			}
		}
		return false;
	}
	
	public bool IsWestExit(TrafficWaypoint w) {
		foreach(TrafficWaypoint exit in _trafficWestExits) {
			if(exit == w) {
				return true;
			}
		}
		return false;
	}
	
	public bool IsEastExit(TrafficWaypoint w) {
		foreach(TrafficWaypoint exit in _trafficEastExits) {
			if(exit == w) {
				return true;
			}
		}
		return false;
	}
	
	public int X {
		get {
			return _x;
		}
	}
	public int Y {
		get {
			return _y;
		}
	}
	#endregion
	#region FUNCTIONS
	/// <summary>
	/// Must run before the tile is used: it fixes the grid key, the seed and the world position.
	/// Grid x maps to world z and grid y maps to world x, so x=2, y=3, altitude 5 lands at (324, 5,
	/// 216).
	/// </summary>
	public void Initialize(int x, int y, int altitude, uint seed, IWCellData cd) {
		_iwcd = cd;
		_randomseed = seed;
		_x = x;
		_y = y;
		_altitude = altitude;
		Vector3 newPos = new Vector3(_y * 108, altitude * 1f, _x * 108);
		Transf.position = newPos;
		
		// Set half a second ahead of the current time.
		_spwnassetTime = Time.time + 0.5f;
	}
	
	/// <summary>
	/// Grid key such as "3_-2" for x=3, y=-2; Initialize sets the values it is built from.
	/// </summary>
	public string GetKey() {
		return _x.ToString()+"_"+_y.ToString();
	}
	
	/// <summary>
	/// Returns the tile to its unlinked starting state. Each neighbour first drops its link back
	/// here, which through its setter clears that neighbour's exits that lead into this tile.
	/// </summary>
	public void Reset() {
		if(North) {
			North.South = null;
		}
		if(South) {
			South.North = null;
		}
		if(West) {
			West.East = null;
		}
		if(East) {
			East.West = null;
		}
		// Only the slots are cleared here, not through the setters, so this tile's exits are
		// cleared separately below.
		for(int i = 0; i < _neighbours.Length; i++) {
			_neighbours[i] = null;
		}
		_x = 0;
		_y = 0;
		_altitude = 0;
		Assets.Clear();
		ClearDestinations(_trafficWestExits);
		ClearDestinations(_trafficEastExits);
		ClearDestinations(_trafficNorthExits);
		ClearDestinations(_trafficSouthExits);
		foreach(IWDestination d in Destinations) {
			d.Asset = null;
		}
		EnableDestinations = false;
		// Back to the loading state Update starts from; NPC suspension is also lifted.
		_isLoading = true;
		_npcSuspended = false;
	}
	
	/// <summary>
	/// Clears the destinations of non-null waypoints. A one-element array keeps its array and only
	/// has its slot set to null; any other array, or none, is replaced by null.
	/// </summary>
	void ClearDestinations(TrafficWaypoint[] dests) {
		foreach(TrafficWaypoint twp in dests) {
			if(twp != null) {
				if(twp.Destinations != null && twp.Destinations.Length == 1) {
					twp.Destinations[0] = null;
				} else {
					twp.Destinations = null;
				}
			}
		}
	}
	private void Awake() {
		_transf = transform;
	}
	
	void Start() {
	}
	
	/// <summary>
	/// Uses squared distances on the ground plane (x and z only) between this tile's centre and the
	/// player. Nothing runs while IWPlayer.Instance is missing.
	/// </summary>
	void Update() {
		IWPlayer player = IWPlayer.Instance;
		if(player) {
			float posx = (Transf.position.x - player.Transf.position.x);
			posx *= posx;
			float posz = (Transf.position.z - player.Transf.position.z);
			posz *= posz;
			float total = posx + posz;
			// Within 80 units, and at most once every half second, this tile spawns at most one
			// missing neighbour per check.
			if(total < (80*80) && _nextCellSpawn < Time.time) {
				_nextCellSpawn = Time.time + 0.5f;
				//find closest free exit
				IWDirection dir = IWDirection.IWNone;
				float closestdist = float.MaxValue;
				int exits = 0;
				// A side counts only if it is open and has no neighbour yet. The side picked is
				// the one whose future neighbour centre, one grid step away, is nearest the
				// player.
				if(IsExit(IWDirection.IWNorth) && _neighbours[0] == null) {
					exits++;
					float sdist = SSTools.cDistanceSq(player.Transf.position.x, player.Transf.position.z, ((_y+1) * 108f), (_x * 108f));
					if(sdist < closestdist) {
						closestdist = sdist;
						dir = IWDirection.IWNorth;
					}
				}
				if(IsExit(IWDirection.IWSouth) && _neighbours[1] == null) {
					exits++;
					float sdist = SSTools.cDistanceSq(player.Transf.position.x, player.Transf.position.z, ((_y-1) * 108f), (_x * 108f));
					if(sdist < closestdist) {
						closestdist = sdist;
						dir = IWDirection.IWSouth;
					}
				}
				if(IsExit(IWDirection.IWWest) && _neighbours[2] == null) {
					exits++;
					float sdist = SSTools.cDistanceSq(player.Transf.position.x, player.Transf.position.z, (_y * 108f), ((_x+1) * 108f));
					if(sdist < closestdist) {
						closestdist = sdist;
						dir = IWDirection.IWWest;
					}
				}
				if(IsExit(IWDirection.IWEast) && _neighbours[3] == null) {
					exits++;
					float sdist = SSTools.cDistanceSq(player.Transf.position.x, player.Transf.position.z, (_y * 108f), ((_x-1) * 108f));
					if(sdist < closestdist) {
						closestdist = sdist;
						dir = IWDirection.IWEast;
					}
				}
				// Counts free sides before this spawn, so two free sides leave the tile loading
				// and a single free side clears the flag because it is filled now. With none, no
				// spawn happens and the flag is false.
				_isLoading = exits > 1;
				if(dir == IWDirection.IWNorth) {
					//spawn in north direction, determine exits that must align
					IWCell n = Manager.GetCell(_x, _y+1, _altitude + AltitudeOffset, SSTools.GetArrayLength(_trafficNorthExits), IWDirection.IWSouth);
					North = n;
					n.South = this;
				} else if(dir == IWDirection.IWSouth) {
					IWCell n = Manager.GetCell(_x, _y-1, _altitude + AltitudeOffset, SSTools.GetArrayLength(_trafficSouthExits), IWDirection.IWNorth);
					South = n;
					n.North = this;
				} else if(dir == IWDirection.IWWest) {
					IWCell n = Manager.GetCell(_x+1, _y, _altitude + AltitudeOffset, SSTools.GetArrayLength(_trafficWestExits), IWDirection.IWEast);
					West = n;
					n.East = this;
				} else if(dir == IWDirection.IWEast) {
					IWCell n = Manager.GetCell(_x-1, _y, _altitude + AltitudeOffset, SSTools.GetArrayLength(_trafficEastExits), IWDirection.IWWest);
					East = n;
					n.West = this;
				}
			}
			// Beyond 188 units the tile drops itself from every neighbour and is handed back to
			// the manager. Remove clears only the neighbour slot, so the neighbours' exit
			// waypoints keep their destinations.
			if(total > (188*188)) {
				//remove when out of sight
				foreach(IWCell c in _neighbours) {
					if(c != null) {
						c.Remove(this);
					}
				}
				Manager.ReleaseCell(this);
			}
			// NPC streaming also runs at most every half second and is skipped while suspended.
			if(_npcs != null && _npcs.Count > 0 && !_npcSuspended && _nextNPCCheck < Time.time) {
				_nextNPCCheck = Time.time + 0.5f;
				foreach(IWNPCTargetPos npctp in _npcs) {
					// Distances are measured to the stored spawn position, not to where a live NPC
					// has walked.
					Vector3 npcpos = Transf.TransformPoint(npctp.Pos);
					float dist = (player.Transf.position - npcpos).sqrMagnitude;
					if(npctp.NPC) {
						// Past 60 units (3600 squared) the NPC's current local position and last
						// target are saved back into the entry, so a later reload resumes from
						// there.
						if(dist > 3600f) {
							//transfer for unload
							npctp.Pos = npctp.NPC.Transf.localPosition;
							npctp.Target = npctp.NPC.LastTarget as IWNPCTarget;
							IWManager.Instance.ReleaseNPC(npctp.NPC);
							npctp.NPC = null;
						}
					} else if(dist < 3600f && dist > 625f) {
						//check to load
						IWNPCMovement npc = IWManager.Instance.GetNPC();
						if(npc != null) {
							Vector3 pos = npctp.Pos;
							// Placed a quarter unit above the stored point and parented to this
							// tile, so the stored position is read as local to the tile.
							pos.y += 0.25f;
							npc.Transf.parent = Transf;
							npc.Transf.localPosition = pos;
							npc.SetTarget(npctp.Target);
							npctp.NPC = npc;
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Clears every slot that holds the given tile without running the side setters, so no traffic
	/// waypoint is touched.
	/// </summary>
	public void Remove(IWCell cell) {
		for(int i = 0; i < _neighbours.Length; i++) {
			if(_neighbours[i] == cell) {
				_neighbours[i] = null;
			}
		}
	}
	
	#region EXITS
	public bool IsExit(IWDirection exit) {
		// Bitwise test on the side flags. A combined argument is true when any of its bits is set.
		return (_exits & exit) > 0;
	}

	/// <summary>
	/// Returns a new arrow only when the tile has more than two open sides and both entry and exit
	/// are given. The entry sets the yaw (north 270, south 90, west 180, east 0). The exit on the
	/// opposite side always uses DirectionPrefabs[2], and the two side exits use indices 0 and 1.
	/// An exit equal to the entry, or no match, gives null.
	/// </summary>
	public virtual GameObject SpawnDirectionArrow(IWDirection cellentry, IWDirection cellexit) {
		int numexits = 0;
		numexits += IsExit(IWDirection.IWNorth)?1:0;
		numexits += IsExit(IWDirection.IWSouth)?1:0;
		numexits += IsExit(IWDirection.IWWest)?1:0;
		numexits += IsExit(IWDirection.IWEast)?1:0;
		if(numexits > 2) {
			//this cell has some turning option, so we spawn an arrow
			//but only if the entry and exits are given
			if(cellentry == IWDirection.IWNone || cellexit == IWDirection.IWNone) {
				return null;
			}
			GameObject toSpawn = null;
			float angle = 0f;
			if(cellentry == IWDirection.IWNorth) {
				angle = 270f;
				if(cellexit == IWDirection.IWSouth) {
					toSpawn = Manager.DirectionPrefabs[2];
				} else if(cellexit == IWDirection.IWWest) {
					toSpawn = Manager.DirectionPrefabs[1];
				} else if(cellexit == IWDirection.IWEast) {
					toSpawn = Manager.DirectionPrefabs[0];
				}
			} else if(cellentry == IWDirection.IWSouth) {
				angle = 90f;
				if(cellexit == IWDirection.IWNorth) {
					toSpawn = Manager.DirectionPrefabs[2];
				} else if(cellexit == IWDirection.IWWest) {
					toSpawn = Manager.DirectionPrefabs[0];
				} else if(cellexit == IWDirection.IWEast) {
					toSpawn = Manager.DirectionPrefabs[1];
				}
			} else if(cellentry == IWDirection.IWWest) {
				angle = 180f;
				if(cellexit == IWDirection.IWSouth) {
					toSpawn = Manager.DirectionPrefabs[1];
				} else if(cellexit == IWDirection.IWNorth) {
					toSpawn = Manager.DirectionPrefabs[0];
				} else if(cellexit == IWDirection.IWEast) {
					toSpawn = Manager.DirectionPrefabs[2];
				}
			} else if(cellentry == IWDirection.IWEast) {
				angle = 0f;
				if(cellexit == IWDirection.IWSouth) {
					toSpawn = Manager.DirectionPrefabs[0];
				} else if(cellexit == IWDirection.IWWest) {
					toSpawn = Manager.DirectionPrefabs[2];
				} else if(cellexit == IWDirection.IWNorth) {
					toSpawn = Manager.DirectionPrefabs[1];
				}
			}
			if(toSpawn != null) {
				//spawn the direction arrow and return it
				GameObject n = Instantiate(toSpawn, Vector3.zero, Quaternion.identity) as GameObject;
				// Parented to this tile and placed 2.9 units above its centre; the caller owns the
				// returned object.
				n.transform.parent = Transf;
				n.transform.localEulerAngles = new Vector3(0f, angle, 0f);
				n.transform.localPosition = new Vector3(0f, 2.9f, 0f);
				return n;
			}
		}
		return null;
	}
	#endregion
	
	/// <summary>
	/// Linear search by Idx; the first match wins and null means no asset has that index.
	/// </summary>
	public IWAsset GetAsset(int idx) {
		foreach(IWAsset a in Assets) {
			if(a.Idx == idx) {
				return a;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Guarded by the flag so repeated calls do nothing, and it also stops Update from loading or
	/// releasing NPCs until ResumeNPCs runs.
	/// </summary>
	public void SuspendNPCs() {
		if(_npcSuspended) {
			return;
		}
		_npcSuspended = true;
		if(_npcs != null) {
			foreach(IWNPCTargetPos npc in _npcs) {
				if(npc.NPC) {
					npc.NPC.Suspend();
				}
			}
		}
	}
	
	/// <summary>
	/// Only acts after a suspend; it clears the flag and resumes each NPC that is loaded.
	/// </summary>
	public void ResumeNPCs() {
		if(!_npcSuspended) {
			return;	
		}
		_npcSuspended = false;
		if(_npcs != null) {
			foreach(IWNPCTargetPos npc in _npcs) {
				if(npc.NPC) {
					npc.NPC.Resume();
				}
			}
		}
	}
	#endregion
}



public class IWAssetData
{
	public int idx;
	public int prefabid;
	public int pos0;
	public int pos1;
	public int pos2;
	
	public int rot;
	public int rot1;
	public int rot2;
	
	public object custom;

public IWAssetData() {
	}
/// <summary>
/// Copies every field. custom is an object, so both copies share whatever it refers to.
/// </summary>
public IWAssetData(IWAssetData a) {
		idx = a.idx;
		prefabid = a.prefabid;
		pos0 = a.pos0;
		pos1 = a.pos1;
		pos2 = a.pos2;
		rot = a.rot;
		rot1 = a.rot1;
		rot2 = a.rot2;
		custom = a.custom;
	}
/// <summary>
/// Serialises as [idx, prefabid, pos0, pos1, rot], then [pos2, rot1, rot2] only if one of them is
/// non-zero, then custom if set. pos2=0, rot1=0, rot2=0 with custom set gives six entries and
/// custom at index 5.
/// </summary>
public IList Data { get {
			List<object> res = new List<object>();
			res.Add(idx);
			res.Add(prefabid);
			res.Add(pos0);
			res.Add(pos1);
			res.Add(rot);
			if(pos2 != 0 || rot1 != 0 || rot2 != 0) {
				res.Add(pos2);
				res.Add(rot1);
				res.Add(rot2);
			}
			if(custom != null) {
				res.Add(custom);
			}
			return res;
		} set {
			IList data = value;
            // Convert.ToInt32 accepts any numeric boxed type, so values read back as long or
            // double still convert. At least five entries are required.
            idx = Convert.ToInt32(data[0]);
            prefabid = Convert.ToInt32(data[1]);
            pos0 = Convert.ToInt32(data[2]);
            pos1 = Convert.ToInt32(data[3]);
            rot = Convert.ToInt32(data[4]);
            
            //new, optional, should be empty for non-3rd-dimension-assets
            if (data.Count >= 8)
            {
				pos2 = Convert.ToInt32(data[5]);
				rot1 = Convert.ToInt32(data[6]);
				rot2 = Convert.ToInt32(data[7]);
			}
			// Matches the getter's layouts: nine or more entries put custom at index 8, and six or
			// seven put it at index 5 since the three extra fields were left out. Exactly five or
			// eight entries leave custom as it was.
			if (data.Count > 8)
			{
				custom = data[8];
			} else if(data.Count > 5 && data.Count < 8) {
				custom = data[5];
			}
		}
	}
	
/// <summary>
/// Compares every numeric field but not custom, so two assets that differ only in custom are equal.
/// </summary>
public override bool Equals (object obj)
{
	if (obj == null) {
		return false;
	}
	IWAssetData a = obj as IWAssetData;
	if ((object)a == null) {
		return false;
	}
	return idx == a.idx && prefabid == a.prefabid && pos0 == a.pos0 && pos1 == a.pos1 && rot == a.rot && pos2 == a.pos2 && rot1 == a.rot1 && rot2 == a.rot2;
}
}
public class IWCellData
{
	public List<IWAssetData> assets = new List<IWAssetData>();
	public int prefabid;
	public IWCell cell;
	public uint randomseed;
	public string assetlink;
	public bool destinations;
	public int altitude;
	public List<int> destassets;
	public List<IWNPCData> npctargets;
	public int maxnpcs;
	public int minnpcs;
	
	public IWCellData(int prefid, IWCell c) {
		prefabid = prefid;
		cell = c;
	}
	
	public override string ToString ()
	{
		return prefabid.ToString();
	}
	
	/// <summary>
	/// Builds a dictionary with "id" always and the other keys only when they hold something. "dst"
	/// is written whenever destinations is true, even if destassets is null.
	/// </summary>
	public IDictionary Data { get {
			Dictionary<string, object> res = new Dictionary<string, object>();
			res.Add("id", prefabid);
			if(!String.IsNullOrEmpty(assetlink)) {
				res.Add("link", assetlink);
			}
			if(destinations) {
				res.Add("dst", destassets);
			}
			if(altitude != 0) {
				res.Add("alt", altitude);
			}
			if(assets.Count > 0) {
				List<object> assetsres = new List<object>();
				foreach(IWAssetData asset in assets) {
					assetsres.Add(asset.Data);
				}
				res.Add("assets", assetsres);
			}
			if(npctargets != null && npctargets.Count > 0) {
				Dictionary<string, object> npcsres = new Dictionary<string, object>();
				npcsres.Add("min", minnpcs);
				npcsres.Add("max", maxnpcs);
				List<IList> targetsres = new List<IList>();
				foreach(IWNPCData npctarget in npctargets) {
					targetsres.Add(npctarget.Data);
				}
				npcsres.Add("targets", targetsres);
				res.Add("npcs", npcsres);
			}
			return res;
		} set {
			IDictionary data = value;
			// Read first with no presence check; how a missing "id" or "link" is handled is up to
			// SSTools.
			prefabid = SSTools.GetDictInt("id", data);
			assetlink = SSTools.GetDictString("link", data);
			if(data.Contains("dst")) {
				destinations = true;
				IList thedests = data["dst"] as IList;
				if(thedests != null) {
					destassets = new List<int>();
					foreach(object o in thedests) {
						// Each entry is unboxed as long and then narrowed, so the list must hold
						// boxed long values; any other boxed type throws InvalidCastException.
						destassets.Add((int)(long)o);
					}
				}
			}
			if(data.Contains("alt")) {
				altitude = SSTools.GetDictInt("alt", data);
			}
			if(data.Contains("assets")) {
				IList assetsdata = data["assets"] as IList;
				// Appends to the existing assets list rather than replacing it, so loading twice
				// into one object doubles the assets.
				foreach(IList assetdata in assetsdata) {
					IWAssetData a = new IWAssetData();
					a.Data = assetdata;
					assets.Add(a);
				}
			}
			if(data.Contains("npcs")) {
				IDictionary npcsdata = data["npcs"] as IDictionary;
				minnpcs = SSTools.GetDictInt("min", npcsdata);
				maxnpcs = SSTools.GetDictInt("max", npcsdata);
				IList targetsdata = npcsdata["targets"] as IList;
				// Targets are likewise appended to any list already present.
				if(npctargets == null) {
					npctargets = new List<IWNPCData>();
				}
				foreach(IList targetdata in targetsdata) {
					IWNPCData npcdata = new IWNPCData();
					npcdata.Data = targetdata;
					npctargets.Add(npcdata);
				}
			}
		}
	}
}

public class IWNPCData
{
	public int id;
	public int posx;
	public int posz;
	public int posy;
	public List<int> targets = new List<int>();

	public IWNPCData() {	
	}
	
	public IWNPCData(int id) {
		this.id = id;
	}
	
	/// <summary>
	/// Serialises as [id, posx, posz, target ids...]; posy is not written. [5, 10, -3, 7, 9] is id
	/// 5, posx 10, posz -3 and targets 7 and 9.
	/// </summary>
	public IList Data { get {
			List<int> res = new List<int>();
			res.Add(id);
			res.Add(posx);
			res.Add(posz);
			res.AddRange(targets);
			return res;
		} set {
			IList data = value;
			id = Convert.ToInt32(data[0]);
			posx = Convert.ToInt32(data[1]);
			posz = Convert.ToInt32(data[2]);
			// Every entry from index 3 on is a target id, appended to the existing list.
			for(int i = 3; i < data.Count; i++) {
				targets.Add(Convert.ToInt32(data[i]));	
			}
		}
	}
}
