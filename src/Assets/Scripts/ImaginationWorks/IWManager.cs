/*
 * Builds and recycles a grid of road cells keyed "x_y", places their assets and pedestrian
 * targets, and plans routes for the player through the traffic waypoints inside each cell. Awake
 * indexes cell prefabs by id and by lane count per side, and asset prefabs by type and id. Start
 * can then load a JSON map and its sublevels into the shared _cells table and place the spawn
 * point. GetCell takes an instance from a per-prefab pool and ReleaseCell returns it with its
 * assets, NPC targets and NPCs. BuildRoute walks out from the spawn cell to collect destination
 * targets, and UpdatePlayerCell re-plans a best-first path on each cell change and places
 * direction arrows; these path helpers clear and refill the shared _pathPool, _pathVisited,
 * _roadData and _exitAvailableHelper.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.IO;
using System.Collections;
using UnityEngine;

using MiniJSONSS;

public class IWManager : MonoBehaviour 
{
	/// <summary>
	/// Start uses only the part after the last backslash, minus its extension, as a Resources path:
	/// "Assets\\IW\\map.iw" loads the resource "map".
	/// </summary>
	public string SavePath = "Assets\\IW\\map.iw";
	/// <summary>
	/// XORed into every per-cell seed in CalcRandomSeed, so the same seed picks the same prefabs
	/// for cells the map does not define.
	/// </summary>
	public int RandomSeed;
	public GameObject[] CellPrefabs;
	public GameObject[] Assets;
	public GameObject[] DirectionPrefabs;
	public GameObject NPCWaypoint;
	public GameObject[] NPCPrefabs;
	/// <summary>
	/// Counts down with each NPC that GetNPC instantiates; at zero only pooled NPCs are handed out,
	/// and GetCell skips NPC placement unless the pool still holds some.
	/// </summary>
	public int NPCCap = 5;
	/// <summary>
	/// Key in "x_y" form; InitializeSpawn and BuildRoute split it at the first underscore.
	/// </summary>
	public string SpawnCell;
	public bool LoadMap;
	public IWSubLevel[] SubLevels;

	private static IWManager _instance = null;
	/// <summary>
	/// Cell PrefabId to cell prefab; on a duplicate id the first prefab listed is kept.
	/// </summary>
	private Dictionary<int, GameObject> _prefabs = new Dictionary<int, GameObject>();
	/// <summary>
	/// Every known cell by key; entries outlive their instances, and ReleaseCell only nulls the
	/// cell reference.
	/// </summary>
	private Dictionary<string, IWCellData> _cells = new Dictionary<string, IWCellData> ();
	/// <summary>
	/// Inactive cell instances pooled per prefab id; GetCell takes from the end of the list and
	/// ReleaseCell appends.
	/// </summary>
	private Dictionary<int, List<IWCell>> _cellCache = new Dictionary<int, List<IWCell>>();
	private Dictionary<IWAssetType, List<GameObject>> _assetPrefabs = new Dictionary<IWAssetType, List<GameObject>>();
	private Dictionary<int, List<IWAsset>> _assetCache = new Dictionary<int, List<IWAsset>>();
	private Dictionary<int, GameObject> _asset2Prefab = new Dictionary<int, GameObject>();
	/// <summary>
	/// Lane count, then side, to the ids of prefabs that have an exit on that side with that many
	/// entry waypoints; GetEntryCell picks from it.
	/// </summary>
	private Dictionary<int, Dictionary<IWDirection, List<int>>> _line2entry = new Dictionary<int, Dictionary<IWDirection, List<int>>>();
	private uint _random;
	private Transform _spawnPoint;
	private BetterList<IWNPCTarget> _npcTargetCache = new BetterList<IWNPCTarget>();
	private BetterList<IWNPCMovement> _npcCache = new BetterList<IWNPCMovement>();
	/// <summary>
	/// Scratch map of NPC target id to instance, rebuilt for each cell in SpawnCellNPCs so that
	/// links can be resolved by id.
	/// </summary>
	private Dictionary<int, IWNPCTarget> _npctmap = new Dictionary<int, IWNPCTarget>();

	private TrafficWaypoint _spawnWaypoint;
	private List<IWRouteData> _route;
	private IWRouteData _routeTarget;
	private int _routeIdx;
	/// <summary>
	/// Route cells met during BuildRoute, keyed by RouteKey, so that the visit counts of one cell
	/// side add up across the walk; cleared when the walk ends.
	/// </summary>
	private Dictionary<string, IWRouteData> _routeVisited = new Dictionary<string, IWRouteData>();
	private GameObject _arrowInstance;
	private GameObject _nxarrowInstance;

	private SSTools.CallbackArg _onTargetReached;
	private SSTools.CallbackArg _onCellChanged;
	private SSTools.CallbackArg _onNextTarget;

	/// <summary>
	/// Cell keys that GetNextRouteCell picks first when one is among the candidates; each key is
	/// removed once used.
	/// </summary>
	private Dictionary<string, bool> _prefs = new Dictionary<string, bool>();
	/// <summary>
	/// Open list of the best-first search; GetAdjacentCells also returns it directly.
	/// </summary>
	private BetterList<IWPathData> _pathPool = new BetterList<IWPathData>();
	/// <summary>
	/// "x_y_Side" keys already queued in the current search, so that no cell side is added twice.
	/// </summary>
	private Dictionary<string, bool> _pathVisited = new Dictionary<string, bool>();
	/// <summary>
	/// Filled by the IWCell traffic-entry and traffic-exit queries; _roadDataCache is passed with
	/// it to those calls.
	/// </summary>
	private BetterList<IWRoadData> _roadData = new BetterList<IWRoadData>();
	private BetterList<IWRoadData> _roadDataCache = new BetterList<IWRoadData>();
	/// <summary>
	/// Visited set for walks over the waypoint graph; cleared before each walk so that looping
	/// waypoints end the walk.
	/// </summary>
	private Dictionary<TrafficWaypoint, bool> _exitAvailableHelper = new Dictionary<TrafficWaypoint, bool>(32);

	/// <summary>
	/// One cell on a route together with the side it is entered from; serves both as walk state in
	/// BuildRoute and as a target holding its planned path.
	/// </summary>
	public class IWRouteData
	{
		public string key;
		public int x;
		public int y;
		/// <summary>
		/// How often BuildRoute's walk has moved into this cell from this side; GetNextRouteCell
		/// prefers the lowest count.
		/// </summary>
		public int visitcount;
		public IWDirection exit;
		public IWDirection entry;
		public IWDestinationType type;
		public IWCellData celldata;
		public bool destination;
		/// <summary>
		/// Planned cells toward this target; pathidx is the next step that UpdatePlayerCell expects
		/// the player to take.
		/// </summary>
		public BetterList<IWPathData> path;
		public int pathidx;

		public IWRouteData() {}
		public IWRouteData(int xx, int yy, IWDirection ent)
		{
			entry = ent;
			x = xx;
			y = yy;
			// Same "x_y" format as the _cells keys, so the key can be used directly as a lookup.
			key = xx.ToString()+"_"+yy.ToString();
		}

		public override string ToString ()
		{
			return "Target:"+getpathstring()+" [" + key + " IN (" + entry.ToString() + ") -> OUT (" + exit.ToString() + ")";
		}
		private string getpathstring()
		{
			string s = string.Empty;
			if (path == null) 
			{
				return s;
			}
			foreach (IWPathData p in path) 
			{
				if (s.Length > 0)
				{
					s+= ", ";
				}
				s += p.ToString();
			}
			return s;
		}

		/// <summary>
		/// Adds the entry side so that one cell entered from two sides counts as two route points,
		/// e.g. "3_-2_IWNorth".
		/// </summary>
		public string RouteKey
		{
			get{ return key+"_"+entry.ToString(); }
		}
	}

	/// <summary>
	/// Search node: prev links back toward the start and distance is the Manhattan distance to the
	/// current route target.
	/// </summary>
	public class IWPathData
	{
		public int X;
		public int Y;
		public int distance;
		public string key;
		public IWCellData cd;
		public IWPathData prev;
		public IWDirection entry;

		public IWPathData(int x, int y, IWDirection ent, IWCellData c = null)
		{
			X = x;
			Y = y;
			entry = ent;
			key = x.ToString()+"_"+y.ToString();
			cd = c;
		}

		public override string ToString ()
		{
			return key+"_"+formatEntry(entry.ToString());
		}

		/// <summary>
		/// Compares only the coordinates, not the entry side, so nodes for the same cell entered
		/// from different sides are equal.
		/// </summary>
		public override bool Equals (object obj)
		{
			IWPathData p = obj as IWPathData;
			if (p == null)
				return false;

			if (this == p) 
			{
				return true;
			}

			if (X == p.X && Y == p.Y) 
			{
				return true;
			}

			return false;
		}
		/// <summary>
		/// Drops the first two characters of the direction name, so "IWSouth" becomes "South".
		/// </summary>
		private string formatEntry(string s)
		{
			return s.Substring(2);
		}
	}

	public static IWManager Instance
	{
		get{ return _instance; }
	}

	public Transform SpawnPoint
	{
		get{ return _spawnPoint; }
	}

	public Dictionary<string, IWCellData> Cells
	{
		get{ return _cells; }
	}

	/// <summary>
	/// Must run before any other method uses the instance: it sets the static instance and builds
	/// the prefab indexes. Each Assets entry needs an IWAsset, and a repeated asset PrefabId makes
	/// Dictionary.Add throw.
	/// </summary>
	void Awake()
	{
		_instance = this;
		InitializeCellCache();

		// assets
		foreach (GameObject a in Assets) 
		{
			IWAsset asset = a.GetComponent<IWAsset>();
			if (!_assetPrefabs.ContainsKey(asset.Type)) 
			{
				_assetPrefabs.Add(asset.Type, new List<GameObject>());
			}
			List<GameObject> gos = _assetPrefabs[asset.Type];
			gos.Add(a);
			_asset2Prefab.Add(asset.PrefabId, a);
		}

		// game random
		_random = (uint)RandomSeed;
	}

	/// <summary>
	/// Each of the four side blocks files the prefab under the number of entry waypoints on that
	/// side, so a new cell can be picked whose lane count matches its neighbour's.
	/// </summary>
	private void InitializeCellCache()
	{
		_line2entry.Clear();
		_prefabs.Clear();
		foreach(GameObject cpg in CellPrefabs)
		{
			IWCell c = cpg.GetComponent<IWCell>();
			// A duplicate id is logged and the later prefab is skipped entirely, so it also stays
			// out of _line2entry.
			if(_prefabs.ContainsKey(c.PrefabId))
			{
				Debug.LogError ("Duplicate PrefabId: "+c.name+" vs. "+_prefabs[c.PrefabId].name);
				continue;
			}
			_prefabs.Add(c.PrefabId, cpg);

			// reverse key
			if (c.IsExit(IWDirection.IWNorth))
			{
				int line = SSTools.GetArrayLength(c.TrafficNorthEntries);
				// Every new lane count gets lists for all four sides, so a lookup by any side
				// finds a list, possibly an empty one.
				if (!_line2entry.ContainsKey(line))
				{
					Dictionary<IWDirection, List<int>> entries = new Dictionary<IWDirection, List<int>>();
					entries.Add(IWDirection.IWNorth, new List<int>());
					entries.Add(IWDirection.IWSouth, new List<int>());
					entries.Add(IWDirection.IWWest, new List<int>());
					entries.Add(IWDirection.IWEast, new List<int>());
					_line2entry.Add(line, entries);
				}
				Dictionary<IWDirection, List<int>> lineEntries = _line2entry[line];
				lineEntries[IWDirection.IWNorth].Add(c.PrefabId);
			}
			if (c.IsExit(IWDirection.IWSouth))
			{
				int line = SSTools.GetArrayLength(c.TrafficSouthEntries);
				if (!_line2entry.ContainsKey(line))
				{
					Dictionary<IWDirection, List<int>> entries = new Dictionary<IWDirection, List<int>>();
					entries.Add(IWDirection.IWNorth, new List<int>());
					entries.Add(IWDirection.IWSouth, new List<int>());
					entries.Add(IWDirection.IWWest, new List<int>());
					entries.Add(IWDirection.IWEast, new List<int>());
					_line2entry.Add(line, entries);
				}
				Dictionary<IWDirection, List<int>> lineEntries = _line2entry[line];
				lineEntries[IWDirection.IWSouth].Add(c.PrefabId);
			}
			if (c.IsExit(IWDirection.IWWest))
			{
				int line = SSTools.GetArrayLength(c.TrafficWestEntries);
				if (!_line2entry.ContainsKey(line))
				{
					Dictionary<IWDirection, List<int>> entries = new Dictionary<IWDirection, List<int>>();
					entries.Add(IWDirection.IWNorth, new List<int>());
					entries.Add(IWDirection.IWSouth, new List<int>());
					entries.Add(IWDirection.IWWest, new List<int>());
					entries.Add(IWDirection.IWEast, new List<int>());
					_line2entry.Add(line, entries);
				}
				Dictionary<IWDirection, List<int>> lineEntries = _line2entry[line];
				lineEntries[IWDirection.IWWest].Add(c.PrefabId);
			}
			if (c.IsExit(IWDirection.IWEast))
			{
				int line = SSTools.GetArrayLength(c.TrafficEastEntries);
				if (!_line2entry.ContainsKey(line))
				{
					Dictionary<IWDirection, List<int>> entries = new Dictionary<IWDirection, List<int>>();
					entries.Add(IWDirection.IWNorth, new List<int>());
					entries.Add(IWDirection.IWSouth, new List<int>());
					entries.Add(IWDirection.IWWest, new List<int>());
					entries.Add(IWDirection.IWEast, new List<int>());
					_line2entry.Add(line, entries);
				}
				Dictionary<IWDirection, List<int>> lineEntries = _line2entry[line];
				lineEntries[IWDirection.IWEast].Add(c.PrefabId);
			}
		}
	}

	// Use this for initialization
	void Start () 
	{
		// Loads the map only when asked; otherwise cells are created on demand by GetCell.
		if (LoadMap)
		{
			// Strips the folder and the extension: "Assets\\IW\\map.iw" becomes "map.iw", then
			// "map".
			string savepath = SavePath.Substring(SavePath.LastIndexOf("\\")+1);
			savepath = savepath.Substring (0, savepath.LastIndexOf ("."));

			TextAsset asset = Resources.Load (savepath) as TextAsset;
			string json = asset.text;
			IDictionary dict = Json.Deserialize(json) as IDictionary;
			IDictionary cells = dict["Cells"] as IDictionary;

			LoadCells(cells);

			// Each sublevel's file name, minus its extension, is loaded from Resources and its
			// cells are stored under the keys that sublvl.GetKey produces.
			if (dict.Contains("SubLevels"))
			{
				IList ssublvls = dict["SubLevels"] as IList;
				List<IWSubLevel> sublvls = new List<IWSubLevel>();
				foreach (var l in ssublvls) 
				{
					IDictionary sublvl = l as IDictionary;
					IWSubLevel ws = new IWSubLevel(sublvl);
					sublvls.Add (ws);
					savepath = ws.Name.Substring(0, ws.Name.LastIndexOf ("."));

					asset = Resources.Load(savepath) as TextAsset;
					json = asset.text;
					dict = Json.Deserialize(json) as IDictionary;

					LoadCells(dict["Cells"] as IDictionary, ws);
				}

				// Replaces the inspector-set SubLevels with those read from the map.
				SubLevels = sublvls.ToArray();
			}

			// Merges linked assets: a cell with assetlink receives copies of the linked cell's
			// assets whose idx it does not already have. The linked cell's list is read as it
			// stands at that moment in the loop.
			BetterList<IWAssetData> alist = new BetterList<IWAssetData>();
			foreach (var k in _cells.Keys) 
			{
				IWCellData c = _cells[k];
				alist.Clear();
				// alist is a snapshot of the cell's own assets, taken before any linked copies are
				// added.
				foreach (IWAssetData d in c.assets) 
				{
					alist.Add (d);
				}

				if (!string.IsNullOrEmpty(c.assetlink))
				{
					IWCellData cd = _cells[c.assetlink];
					foreach (IWAssetData d in cd.assets)
					{
						bool found = false;
						foreach (IWAssetData cda in alist) 
						{
							if (d.idx == cda.idx)
							{
								found = true;
								break;
							}
						}
						if (!found)
						{
							// A copy is added, so changes to one cell's asset data do not reach
							// the other cell.
							IWAssetData ad = new IWAssetData(d);
							c.assets.Add (ad);
						}
					}
				}
			}

			if (!string.IsNullOrEmpty (SpawnCell)) 
			{
				InitializeSpawn(SpawnCell);
			}
		}
	}

	/// <summary>
	/// Creates cell data with prefab 0 for new keys and reuses existing entries; a sublevel key
	/// equal to one already loaded overwrites that cell's Data.
	/// </summary>
	private void LoadCells(IDictionary cells, IWSubLevel sublvl = null)
	{
		foreach (string k in cells.Keys)
		{
			IDictionary cell = cells[k] as IDictionary;

			string key = sublvl != null ? sublvl.GetKey(k) : k;
			IWCellData cd = null;
			if (_cells.ContainsKey(key))
			{
				cd = _cells[key];
			}
			else
			{
				cd = new IWCellData(0, null);
				_cells.Add (key, cd);
			}
			cd.Data = cell;
		}
	}

	/// <summary>
	/// Runs only once, the first time a spawn point is set. The key is split at the first
	/// underscore, so "4_-2" gives x 4 and y -2. The lane count and side passed to GetCell matter
	/// only for unknown cells, and cellkey must already be in _cells.
	/// </summary>
	public void InitializeSpawn(string cellkey)
	{
		if (_spawnPoint != null)
			return;

		GameObject pt = new GameObject("iwspawnpoint");
		// HideAndDontSave keeps the marker object out of the hierarchy and out of saved scenes.
		pt.hideFlags = HideFlags.HideAndDontSave;
		_spawnPoint = pt.transform;
		SpawnCell = cellkey;
		IWCellData cd = _cells[cellkey];
		int idx = cellkey.IndexOf("_");
		IWCell c = GetCell(int.Parse(cellkey.Substring(0, idx)), int.Parse(cellkey.Substring(idx+1)), cd.altitude, -1, IWDirection.IWEast);
		c.GetAllTrafficEntries(_roadData, _roadDataCache);
		// A random entry road is chosen; stepping to its first destination places the spawn on the
		// road inside the cell, not on the edge waypoint.
		TrafficWaypoint w = _roadData[UnityEngine.Random.Range(0, _roadData.Count)].waypoint;
		if (w.Destinations.Length > 0)
		{
			w = w.Destinations[0];
		}
		_spawnPoint.position = w.Transf.position;
		_spawnPoint.rotation = w.Transf.rotation;
		_spawnWaypoint = w;
	}

	/// <summary>
	/// Returns the live instance if the cell already has one. For an unknown key it picks a prefab
	/// whose lane count on the entry side matches lines, so lines must be a key of _line2entry. The
	/// altitude argument is replaced by the stored cell altitude.
	/// </summary>
	public IWCell GetCell(int x, int y, int altitude, int lines, IWDirection entry, IWCell fromCell = null)
	{
		string key = x.ToString()+"_"+y.ToString();
		// Derived from the coordinates alone, so a cell built again after a release gets the same
		// seed and prefab.
		uint seedptr = CalcRandomSeed(x, y);
		int prefabid = 0;
		IWCellData cd = null;
		if (_cells.ContainsKey(key))
		{
			cd = _cells[key];
			if (cd.cell != null)
			{
				return cd.cell;
			}
		}
		else
		{
			cd = new IWCellData(GetEntryCell(lines, entry, seedptr), null);
			_cells.Add(key, cd);
		}
		prefabid = _cells[key].prefabid;
		
		if (!_cellCache.ContainsKey(prefabid))
		{
			_cellCache.Add(prefabid, new List<IWCell>());
		}
		List<IWCell> cache = _cellCache[prefabid];
		// Instantiates only when the pool for this prefab is empty; the new instance is then taken
		// straight back out below.
		if (cache.Count == 0)
		{
			GameObject cell = Instantiate(_prefabs[prefabid]) as GameObject;
			IWCell c = cell.GetComponent<IWCell>();
			c.Transf.parent = this.transform;
			cache.Add(c);
		}
		IWCell ncell = cache[cache.Count-1];
		altitude = cd.altitude;
		// Initialize runs before SetActive, so the cell's data is in place by the time the object
		// is enabled.
		ncell.Initialize(x, y, altitude, seedptr, cd);
		ncell.name = key;
		ncell.EnableDestinations = cd.destinations;
		ncell.gameObject.SetActive(true);
		cache.RemoveAt(cache.Count-1);
		// Recording the instance makes the next GetCell for this key return it instead of building
		// another.
		_cells[key].cell = ncell;

		SpawnCellAssets(ncell, cd);
		if (NPCCap > 0 || _npcCache.Count > 0) 
		{
			SpawnCellNPCs(ncell, cd);
		}

		return ncell;
	}

	/// <summary>
	/// Chooses among the prefabs for the lane count and side by seed modulo count: seed 10 with 3
	/// prefabs gives index 1. Throws when no prefab has that lane count.
	/// </summary>
	private int GetEntryCell(int lines, IWDirection entry, uint seed)
	{
		Dictionary<IWDirection, List<int>> entries = _line2entry[lines];
		List<int> prefabs = entries[entry];
		return prefabs[(int) (seed % prefabs.Count)];
	}

	/// <summary>
	/// destassets[i] names the asset index for destination i. Negative indices and destinations
	/// beyond the cell's own count are skipped.
	/// </summary>
	public void SpawnCellAssets(IWCell cell, IWCellData iwcd)
	{
		foreach (IWAssetData ad in iwcd.assets) 
		{
			SpawnAsset (cell, ad);
		}
		if (iwcd.destinations && iwcd.destassets != null) 
		{
			for (int i = 0; i < iwcd.destassets.Count; i++) 
			{
				if (cell.Destinations.Length > i) 
				{
					int assetidx = iwcd.destassets[i];
					if (assetidx >= 0) 
					{
						IWAsset asset = cell.GetAsset (assetidx);
						cell.Destinations [i].Asset = asset;
					}
				}
			}
		}
	}

	/// <summary>
	/// Stored pos1 goes to local z and pos2 to local y; rot sets the y angle, rot1 x and rot2 z. An
	/// unknown prefab id leaves the asset out without error.
	/// </summary>
	public void SpawnAsset(IWCell cell, IWAssetData ad)
	{
		IWAsset ia = GetCellAsset(ad.prefabid);
		if (ia)
		{
			ia.Idx = ad.idx;
			ia.Transf.parent = cell.Transf;
			Vector3 lps = ia.Transf.localPosition;
			lps.x = ad.pos0;
			lps.z = ad.pos1;
			lps.y = ad.pos2;
			ia.Transf.localPosition = lps;
			lps = ia.Transf.localEulerAngles;
			lps.y = ad.rot;
			lps.x = ad.rot1;
			lps.z = ad.rot2;
			ia.Transf.localEulerAngles = lps;
			ia.gameObject.SetActive(true);
			ia.DeSerializeCustom(ad.custom);
			cell.Assets.Add(ia);
		}
	}

	/// <summary>
	/// Works in two passes: the first creates every target so that the second can link NextTargets
	/// by id. A cell with maxnpcs 0 gets no pedestrians at all.
	/// </summary>
	private void SpawnCellNPCs(IWCell cell, IWCellData iwcd)
	{
		if (iwcd.maxnpcs == 0)
		{
			return;
		}

		cell.Pedestrians = true;
		cell.MaxPedestrians = iwcd.maxnpcs;
		cell.MinPedestrians = iwcd.minnpcs;
		_npctmap.Clear();
		foreach (IWNPCData ip in iwcd.npctargets)
		{
			IWNPCTarget iwnt = GetNPCTarget();
			iwnt.Id = ip.id;
			Vector3 lp = iwnt.Transf.localPosition;
			lp.x = ip.posx;
			lp.y = ip.posy;
			lp.z = ip.posz;
			iwnt.Transf.parent = cell.Transf;
			iwnt.Transf.localPosition = lp;
			_npctmap.Add (iwnt.Id, iwnt);
		}
		foreach (IWNPCData ip in iwcd.npctargets)
		{
			IWNPCTarget iwnt = _npctmap[ip.id];
			// The NextTargets array is reallocated only when its length differs, so pooled targets
			// keep their array when the size matches.
			if (iwnt.NextTargets.Length != ip.targets.Count)
			{
				iwnt.NextTargets = new NPCMovementTarget[ip.targets.Count];
			}
			int i = 0;
			foreach (int targetid in ip.targets)
			{
				iwnt.NextTargets[i] = _npctmap[targetid];
				i++;
			}
			cell.NPCTargets.Add (iwnt);
			// Targets are kept inactive; they only serve as position and link data.
			iwnt.gameObject.SetActive(false);
		}

		// NPC positions are placed only while playing, so in the editor the cell gets targets
		// without NPCs.
		if (Application.isPlaying)
		{
			// The integer Random.Range excludes its upper bound, so the +1 includes
			// MaxPedestrians: min 1 and max 3 give 1 to 3.
			int npcnt = UnityEngine.Random.Range(cell.MinPedestrians, cell.MaxPedestrians + 1);
			for(int i = 0; i < npcnt; i++)
			{
				IWNPCTarget iwt = null;
				int trytimes = 0;
				do
				{
					iwt = cell.NPCTargets[UnityEngine.Random.Range(0, cell.NPCTargets.Count)];
					trytimes++;
					// After five draws that all hit used targets, the whole method returns, so the
					// cell may get fewer NPC positions than the count drawn.
					if (trytimes > 5)
					{
						return;
					}
				}
				while (iwt.Used);
				iwt.Used = true;
				Vector3 lp = iwt.Transf.localPosition;
				// Raises the NPC position a quarter unit above the target point.
				lp.y += 0.25f;
				IWNPCTargetPos iwnpt = new IWNPCTargetPos(lp, iwt);
				cell.NPCTPs.Add(iwnpt);
			}
		}
	}

	/// <summary>
	/// Clearing Used lets the target be picked again once it is reused in another cell.
	/// </summary>
	public void ReleaseNPCTarget(IWNPCTarget t)
	{
		t.Used = false;
		_npcTargetCache.Add (t);
	}

	/// <summary>
	/// Detaches the NPC and deactivates it, so GetNPC can hand it out again.
	/// </summary>
	public void ReleaseNPC(IWNPCMovement t)
	{
		t.PrevTarget = null;
		_npcCache.Add (t);
		t.Transf.parent = null;
		t.gameObject.SetActive (false);
	}

	public IWNPCTarget GetNPCTarget()
	{
		IWNPCTarget iwt = null;
		if (_npcTargetCache.Count > 0)
		{
			iwt = _npcTargetCache.Pop();
		}
		else
		{
			GameObject g = Instantiate(NPCWaypoint) as GameObject;
			iwt = g.GetComponent<IWNPCTarget>();
			// The marker is visible only outside play mode.
			iwt.renderer.enabled = !Application.isPlaying;
		}
		
		return iwt;
	}

	/// <summary>
	/// Returns null when the pool is empty and NPCCap is used up, so callers must check the result.
	/// Each NPC handed out is reset with SetDead(false).
	/// </summary>
	public IWNPCMovement GetNPC()
	{
		IWNPCMovement npc = null;
		if (_npcCache.Count > 0)
		{
			npc = _npcCache.Pop();
			npc.gameObject.SetActive(true);
		}
		else if (NPCCap > 0)
		{
			GameObject g = Instantiate(NPCPrefabs[UnityEngine.Random.Range(0, NPCPrefabs.Length)]) as GameObject;
			npc = g.GetComponent<IWNPCMovement>();
			npc.gameObject.SetActive(true);

			NPCCap--;
		}

		if (npc)
		{
			npc.SetDead(false);
		}

		return npc;
	}

	/// <summary>
	/// Picks a prefab of the given type by seed modulo count, then takes an instance from the pool
	/// for that prefab id. Returns null for a type that has no prefabs.
	/// </summary>
	public IWAsset GetRandomCellAsset(IWAssetType type, uint seed)
	{	
		if(_assetPrefabs.ContainsKey(type))
		{
			List<GameObject> prefabs = _assetPrefabs[type];
			int idx = (int)(seed % prefabs.Count);
			GameObject iwa = prefabs[idx];
			IWAsset asset = iwa.GetComponent<IWAsset>();
			if (!_assetCache.ContainsKey(asset.PrefabId))
			{
				_assetCache.Add(asset.PrefabId, new List<IWAsset>());
			}
			List<IWAsset> assets = _assetCache[asset.PrefabId];
			if (assets.Count == 0)
			{
				GameObject go = Instantiate(iwa) as GameObject;
				asset = go.GetComponent<IWAsset>();
				assets.Add(asset);
			}
			asset = assets[assets.Count-1];
			assets.RemoveAt(assets.Count - 1);
			asset.gameObject.SetActive (true);
			return asset;
		}
		
		return null;
	}

	/// <summary>
	/// Pooled by PrefabId; returns null only when the pool is empty and the id is not among the
	/// Assets prefabs.
	/// </summary>
	public IWAsset GetCellAsset(int prefabId)
	{
		if (!_assetCache.ContainsKey(prefabId))
		{
			_assetCache.Add(prefabId, new List<IWAsset>());
		}
		List<IWAsset> assets = _assetCache[prefabId];
		if (assets.Count == 0)
		{
			if (_asset2Prefab.ContainsKey (prefabId)) 
			{
				GameObject iwa = _asset2Prefab [prefabId];
				GameObject go = Instantiate (iwa) as GameObject;
				IWAsset asset = go.GetComponent<IWAsset> ();
				assets.Add (asset);
			}
			else
			{
				return null;
			}
		}
		IWAsset a = assets [assets.Count - 1];
		assets.RemoveAt (assets.Count - 1);
		a.gameObject.SetActive (true);
		return a;
	}

	/// <summary>
	/// Returns a cell and everything on it to the pools. Nulling the instance in _cells makes the
	/// next GetCell for the key rebuild it, and the instance is pooled under the prefab id stored
	/// in the cell data.
	/// </summary>
	public void ReleaseCell(IWCell cell)
	{
		string key = cell.GetKey();
		cell.gameObject.SetActive(false);
		cell.gameObject.name = "_cached_";
		_cells [key].cell = null;

		foreach (IWAsset ia in cell.Assets)
		{
			ia.Transf.parent = null;
			ia.gameObject.SetActive(false);
			// The pool list exists, because assets reach a cell through GetCellAsset, which
			// creates it.
			_assetCache[ia.PrefabId].Add (ia);
		}

		if (TrafficSystem.Instance () != null) 
		{
			TrafficSystem.Instance().ReleaseCell(cell.Transf);
		}

		if (cell.Pedestrians)
		{
			foreach (IWNPCTarget t in cell.NPCTargets)
			{
				t.Transf.parent = null;
				ReleaseNPCTarget (t);
			}
			cell.NPCTargets.Clear();
			cell.Pedestrians = false;
		}
		if (cell.NPCTPs != null && cell.NPCTPs.Count > 0)
		{
			foreach (IWNPCTargetPos t in cell.NPCTPs)
			{
				if (t.NPC)
				{
					ReleaseNPC(t.NPC);
				}
			}
			cell.NPCTPs.Clear();
		}

		// Reset runs before the cell enters the pool, so a cell taken from the pool starts clear.
		cell.Reset();
		_cellCache[_cells [key].prefabid].Add(cell);
	}

	/// <summary>
	/// Deterministic per coordinate pair: each byte of the MD5 of "x_y" goes to SSTools.RotateLeft
	/// with an amount of 8 bits times its index, the results are summed, and the sum is XORed with
	/// the game seed.
	/// </summary>
	private uint CalcRandomSeed(int x, int y)
	{
		byte[] md5 = SSTools.GetMD5 (x.ToString () + "_" + y.ToString ());
		uint v = 0;
		for (uint i = 0; i < md5.Length; i++)
		{
			v += SSTools.RotateLeft(md5[i], (int)i * 8);
		}
		return (_random ^ v);
	}

	/// <summary>
	/// Makes a single target reached from the given side and plans a path to it from the source
	/// waypoint's cell. The route is replaced by this one entry, and the target key must be in
	/// _cells.
	/// </summary>
	public void SetRouteTarget(int tx, int ty, IWDirection entry, TrafficWaypoint source)
	{
		// set direct target and build path
		IWCell c = source.GetComponentInParent<IWCell>();
		IWRouteData ird = new IWRouteData(tx, ty, IWDirection.IWNone);
		ird.celldata = _cells[ird.key];
		ird.entry = entry;
		ird.exit = IWDirection.IWNone;
		ird.pathidx = 0;
		ird.path = new BetterList<IWPathData>();
		_routeTarget = ird;

		_pathPool.Clear();
		_pathVisited.Clear();
		// Marks the current cell side as visited, so the search does not route back through the
		// starting cell from the same side.
		_pathVisited.Add(c.GetKey()+"_"+GetCellEntryFromWaypoint(source, c).ToString(), true);
		PreparePathPool(source, c);
		List<IWPathData> path = FindPathToTarget ();
		if (path != null) 
		{
			foreach(IWPathData pd in path)
			{
				ird.path.Add(pd);
			}
		}

		_route = new List<IWRouteData>();
		_route.Add (ird);
	}

	/// <summary>
	/// Walks from the spawn cell through neighbouring cells and records each matching destination
	/// as a route target with the path walked since the previous one. minDestDistance is the number
	/// of cells to pass before a destination counts; it is reset after each find.
	/// </summary>
	public void BuildRoute(int destinationCount, IWDestinationType type = IWDestinationType.IWDestination1, int minDestDistance = 0)
	{
		_routeIdx = 0;
		_routeTarget = null;

		TrafficWaypoint w = _spawnWaypoint;
		int idx = SpawnCell.IndexOf("_");
		int sx = int.Parse(SpawnCell.Substring(0, idx));
		int sy = int.Parse(SpawnCell.Substring(idx+1));

		int cellToFind = destinationCount;

		List<IWRouteData> foundRoutes = new List<IWRouteData>();

		IWCellData scd = _cells[SpawnCell];
		IWRouteData ird = new IWRouteData();
		ird.celldata = scd;
		ird.x = sx;
		ird.y = sy;
		ird.key = SpawnCell;
		IWRoadData rd = FindCellExit(w, scd.cell);
		// Starts in the neighbour across the spawn cell's exit: an east exit from "0_0" gives
		// (-1,0) entered from the west, because east lowers x in this grid.
		if (rd.direction == IWDirection.IWEast) 
		{
			ird = new IWRouteData(sx-1, sy, IWDirection.IWWest);
		}
		else if (rd.direction == IWDirection.IWNorth)
		{
			ird = new IWRouteData(sx, sy+1, IWDirection.IWSouth);
		}
		else if (rd.direction == IWDirection.IWSouth)
		{
			ird = new IWRouteData(sx, sy-1, IWDirection.IWNorth);
		}
		else if (rd.direction == IWDirection.IWWest)
		{
			ird = new IWRouteData(sx+1, sy, IWDirection.IWEast);
		}
		BetterList<IWPathData> path = new BetterList<IWPathData>();
		ird.visitcount = 1;
		ird.celldata = _cells[ird.key];
		path.Add(new IWPathData(ird.x, ird.y, ird.entry, ird.celldata));
		int origdist = minDestDistance;
		if (minDestDistance > 0) 
		{
			// Counts the first neighbour as one cell passed.
			minDestDistance --;
		}
		_routeVisited.Add(ird.RouteKey, ird);

		// steps since the last destination found: a walk past every cell entry four times over finds none
		int steps = 0;
		while (cellToFind > 0 && steps++ < _cells.Count * 16)
		{
			IWCellData cd = ird.celldata;
			// Uses the prefab's component rather than a live instance, so the walk also covers
			// cells that are not spawned.
			GameObject p = _prefabs [cd.prefabid];
			IWCell c = p.GetComponent<IWCell>();

			// A destination counts only when it is entered from its AccessFrom side and has the
			// requested type.
			if (cd.destinations && minDestDistance == 0) 
			{
				for (int i = 0; i < cd.destassets.Count; i++) 
				{
					if (cd.destassets[i] < 0 || c.Destinations.Length <= i)
						continue;
					IWDestination d = c.Destinations[i];
					if (d.AccessFrom == ird.entry && d.Type == type) 
					{
						ird.destination = true;
						ird.type = d.Type;
						cellToFind--;
						ird.path = path;
						path = new BetterList<IWPathData>();
						// a target of its own (with its own path): the walk may come by here again
						foundRoutes.Add(new IWRouteData(ird.x, ird.y, ird.entry) { celldata = ird.celldata, destination = true, type = ird.type, path = ird.path });

						minDestDistance = origdist;
						steps = 0;

						break;
					}
				} 
				if (cellToFind == 0)
				{
					break;
				}
			}

			// Moves on to the next cell and extends the path being built for the next destination.
			IWRouteData nrdata = GetNextRouteCell(ird, c);
			IWPathData pdata = new IWPathData(nrdata.x, nrdata.y, nrdata.entry);
			pdata.cd = nrdata.celldata;
			path.Add(pdata);
			ird = nrdata;

			if (minDestDistance > 0) 
			{
				minDestDistance --;
			}
		}

		// Cleared so that visit counts do not carry into the next BuildRoute.
		_routeVisited.Clear();
		_route = foundRoutes;
		string s = String.Empty;
		foreach (IWRouteData r in _route) 
		{
			if (s.Length > 0)
			{
				s += ",\n";
			}
			s += r.ToString();
		}

		Debug.Log (s);
	}

	/// <summary>
	/// Lists the neighbours reachable through the cell's waypoints from the entry side, leaving out
	/// the entry side itself, and picks one of those visited least. It also sets rd.exit and counts
	/// the visit.
	/// </summary>
	private IWRouteData GetNextRouteCell(IWRouteData rd, IWCell c)
	{
		BetterList<IWRouteData> datas = new BetterList<IWRouteData>();
		TrafficWaypoint[] entries = null;
		if (rd.entry == IWDirection.IWEast) 
		{
			entries = c.TrafficEastEntries;
		}
		else if (rd.entry == IWDirection.IWNorth) 
		{
			entries = c.TrafficNorthEntries;
		}
		else if (rd.entry == IWDirection.IWSouth) 
		{
			entries = c.TrafficSouthEntries;
		}
		else if (rd.entry == IWDirection.IWWest) 
		{
			entries = c.TrafficWestEntries;
		}
		if (c.IsExit(IWDirection.IWNorth) && rd.entry != IWDirection.IWNorth && IsExitAvailable(entries, c.TrafficNorthExits, c.Transf)) 
		{
			datas.Add(GetRouteData(rd.x, rd.y+1, IWDirection.IWSouth));
		}
		if (c.IsExit(IWDirection.IWSouth) && rd.entry != IWDirection.IWSouth && IsExitAvailable(entries, c.TrafficSouthExits, c.Transf)) 
		{
			datas.Add(GetRouteData(rd.x, rd.y-1, IWDirection.IWNorth));
		}
		if (c.IsExit(IWDirection.IWWest) && rd.entry != IWDirection.IWWest && IsExitAvailable(entries, c.TrafficWestExits, c.Transf)) 
		{
			datas.Add(GetRouteData(rd.x+1, rd.y, IWDirection.IWEast));
		}
		if (c.IsExit(IWDirection.IWEast) && rd.entry != IWDirection.IWEast && IsExitAvailable(entries, c.TrafficEastExits, c.Transf)) 
		{
			datas.Add(GetRouteData(rd.x-1, rd.y, IWDirection.IWWest));
		}
		// Sorts ascending by visit count, so the least visited candidates come first.
		datas.Sort(delegate(IWRouteData x, IWRouteData y) 
		{
			return x.visitcount - y.visitcount;
		});
		// i becomes the number of candidates tied at the lowest count: counts [0,0,2] give i = 2,
		// so index 0 or 1 is drawn. At least one candidate is needed.
		int v = datas[0].visitcount;
		int i = 1;
		for (int j = 1; j < datas.Count; j++) 
		{
			if (datas[j].visitcount <= v)
			{
				i = j + 1;
			}
			else 
			{
				break;
			}
		}

		IWRouteData ird = null;
		// A preferred key overrides the random draw and is used once.
		if (_prefs.Count > 0) 
		{
			foreach (IWRouteData d in datas) 
			{
				if (_prefs.ContainsKey(d.key))
				{
					ird = d;
					_prefs.Remove(d.key);
					break;
				}
			}
		}
		if (ird == null) 
		{
			int ridx = UnityEngine.Random.Range(0, i);
			ird = datas[ridx];
		}

		// The exit is the opposite of the side by which the chosen neighbour is entered.
		if (ird.entry == IWDirection.IWEast) 
		{
			rd.exit = IWDirection.IWWest;
		}
		else if (ird.entry == IWDirection.IWNorth)
		{
			rd.exit = IWDirection.IWSouth;
		}
		else if (ird.entry == IWDirection.IWSouth)
		{
			rd.exit = IWDirection.IWNorth;
		}
		else if (ird.entry == IWDirection.IWWest)
		{
			rd.exit = IWDirection.IWEast;
		}

		ird.visitcount ++;
		if (!_routeVisited.ContainsKey(ird.RouteKey))
		{
			_routeVisited.Add(ird.RouteKey, ird);
		}
		// Reloaded each time, because a new IWRouteData from GetRouteData carries no cell data.
		ird.celldata = _cells[ird.key];

		return ird;
	}

	/// <summary>
	/// Returns the object already stored for this cell side when there is one, so its visit count
	/// keeps growing; the key matches RouteKey.
	/// </summary>
	private IWRouteData GetRouteData(int x, int y, IWDirection ent)
	{
		string k = x.ToString()+"_"+y.ToString()+"_"+ent.ToString();
		if (_routeVisited.ContainsKey(k))
		{
			return _routeVisited[k];
		}
		return new IWRouteData(x, y, ent);
	}

	/// <summary>
	/// Refills _roadData with the cell's exits, then searches from the waypoint for one of them.
	/// </summary>
	private IWRoadData FindCellExit(TrafficWaypoint wp, IWCell cell)
	{
		cell.GetAllTrafficExits(_roadData, _roadDataCache);
		return _FindCellExit(wp);
	}

	/// <summary>
	/// Checks the waypoint itself, then follows its destinations depth first until an exit road is
	/// met. Returns null if none is found.
	/// </summary>
	private IWRoadData _FindCellExit(TrafficWaypoint wp)
	{
		foreach (IWRoadData w in _roadData) 
		{
			if (w.waypoint == wp)
			{
				return w;
			}
		}
		foreach (TrafficWaypoint t in wp.Destinations) 
		{
			IWRoadData w = _FindCellExit(t);
			if (w != null)
			{
				return w;
			}
		}
		return null;
	}

	public SSTools.CallbackArg OnTargetReached
	{
		get { return _onTargetReached; }
		set { _onTargetReached = value; }
	}

	public SSTools.CallbackArg OnNextTarget
	{
		get { return _onNextTarget; }
		set { _onNextTarget = value; }
	}

	public SSTools.CallbackArg OnCellChanged
	{
		get { return _onCellChanged; }
		set { _onCellChanged = value; }
	}

	/// <summary>
	/// Selects the route entry at idx as the current target; returns false when the route is empty
	/// or idx is past its end.
	/// </summary>
	public bool SetRouteTarget(int idx)
	{
		if (_route.Count == 0)
		{
			return false;
		}

		if (_route.Count <= idx)
		{
			return false;
		}

		_routeIdx = idx;
		_routeTarget = _route[idx];
		return true;
	}

	public void ClearRoute()
	{
		_route.Clear();
		_routeTarget = null;
		_routeIdx = 0;
	}

	/// <summary>
	/// Called when the player enters a cell at waypoint wp. It fires the cell-changed event, checks
	/// whether the target was reached, then places arrows from the planned path and re-plans when
	/// the player has left it.
	/// </summary>
	public void UpdatePlayerCell(IWCell c, TrafficWaypoint wp)
	{
		if (c == null)
		{
			return;
		}

		if (wp == null)
		{
			return;
		}

		if (_onCellChanged != null)
		{
			_onCellChanged(new object[] { c, wp });
		}

		// no target set?
		if (_route == null)
		{
			return;
		}

		// route has no entries
		if (_route.Count == 0)
		{
			return;
		}

		// no current route entry?
		if (_routeTarget == null)
		{
			return;
		}

		// Each update starts a fresh search, so no visited state from earlier updates remains.
		_pathVisited.Clear();
		_pathPool.Clear();

		// target reached?
		IWDirection cellEntry;
		// A target counts as reached only when the cell is entered from the target's side.
		if (_routeTarget.x == c.X && _routeTarget.y == c.Y && GetCellEntry(c, wp, out cellEntry) && cellEntry == _routeTarget.entry)
		{
			Debug.Log ("IW: UpdatePlayerCell - Target Reached");
			// remove arrow
			if (_arrowInstance != null)
			{
				GameObject.DestroyImmediate(_arrowInstance);
			}
			_arrowInstance = null;

			// raise target reached event
			if (_onTargetReached != null)
			{
				// Passes the destination, the target, the route index and the route length; the
				// listener may choose the next target through SetRouteTarget.
				foreach (IWDestination d in c.Destinations) 
				{
					if (d.AccessFrom == _routeTarget.entry && d.Type == _routeTarget.type)
					{
						_onTargetReached(new object[] { d, _routeTarget, _routeIdx, _route.Count });
						break;
					}
				}
			}
			else
			{
				// Without a listener, reaching the target ends the guidance.
				_routeTarget = null;
				return;
			}
		}

		// Rechecked because the listener may have cleared the target.
		if (_routeTarget == null)
		{
			return;
		}

		// set direction arrow
		Debug.Log ("Path From: "+c.GetKey()+", To: "+_routeTarget.key);
		PreparePathPool(wp, c);

		// current cell is only option
		if (_pathPool.size == 1)
		{
			// remove arrow
			if (_arrowInstance != null)
			{
				GameObject.DestroyImmediate(_arrowInstance);
			}
			if (_nxarrowInstance != null)
			{
				GameObject.DestroyImmediate(_nxarrowInstance);
			}
			_arrowInstance = null;
			_nxarrowInstance = null;

			// With only one way out, no choice is needed, so the next planned step is followed
			// instead of searching.
			IWPathData p = _routeTarget.path[_routeTarget.pathidx];
			// If the single option is the planned step, the plan advances and the player stays on
			// it.
			if (_pathPool[0].Equals(p))
			{
				// move index to next direct path
				_routeTarget.pathidx++;
				if (_onNextTarget != null && _routeTarget.key == p.key && _routeTarget.entry == p.entry) 
				{
					IWCellData cd = p.cd;
					if (cd.cell) 
					{
						foreach (IWDestination d in cd.cell.Destinations) 
						{
							if (d.AccessFrom == _routeTarget.entry && d.Type == _routeTarget.type)
							{
								_onNextTarget(new object[] { d, _routeTarget, _routeIdx, _route.Count });
								break;
							}
						}
					}
				}
			}
			
			// exists direct path?
			if (_routeTarget.pathidx < _routeTarget.path.Count)
			{
				IWDirection dir = IWDirection.IWNone;
				IWDirection entr = IWDirection.IWNone;
				
				// add path direction arrow
				IWPathData p2 = _routeTarget.path[_routeTarget.pathidx];
				// Reference comparison: the arrow is placed only when the index really moved to a
				// different node.
				if (p2 != p)
				{
					// get entry and target dirs
					entr = GetOppositeDirection(GetExitDirection(c.X, c.Y, p.X, p.Y));
					dir = GetExitDirection(p.X, p.Y, p2.X, p2.Y) ;
					if (entr != IWDirection.IWNone && dir != IWDirection.IWNone)
					{
						// spawn arrow to waypoint
						IWCellData cd = _cells[p.key];
						if (cd.cell != null)
						{
							_arrowInstance = cd.cell.SpawnDirectionArrow(entr, dir);
						}
					}
				}
			}
			
			return;
		}
		
		// Checks whether the planned next step is among the cells reachable from here; if not, the
		// player has left the plan.
		IWPathData direct = _routeTarget.path[_routeTarget.pathidx];
		bool inpath = false;
		foreach(IWPathData d in _pathPool)
		{
			if (d.Equals(direct))
			{
				inpath = true;
				break;
			}
		}
		if (!inpath)
		{
			_routeTarget.pathidx = 0;
			_routeTarget.path.Clear();
			// Re-plans from the current cell, with its entry side marked visited so the search
			// does not return through it.
			_pathVisited.Add(c.GetKey ()+"_"+GetCellEntryFromWaypoint(wp, c).ToString(), true);
			List<IWPathData> path = FindPathToTarget ();
			if (path != null)
			{
				foreach(IWPathData pd in path)
				{
					_routeTarget.path.Add(pd);
				}
			}
		}

		// Takes the next planned cell, moves the index past it, and points an arrow at it from the
		// current cell.
		if (_routeTarget.path != null && _routeTarget.path.Count > 0 && _routeTarget.pathidx < _routeTarget.path.Count)
		{
			IWPathData path = _routeTarget.path[_routeTarget.pathidx];
			_routeTarget.pathidx ++;
			IWDirection dir = IWDirection.IWNone;
			// Same mapping as GetExitDirection: higher y is north, and higher x is west.
			if (path.Y > c.Y)
				dir = IWDirection.IWNorth;
			else if (path.Y < c.Y)
				dir = IWDirection.IWSouth;
			else if (path.X > c.X)
				dir = IWDirection.IWWest;
			else if (path.X < c.X)
				dir = IWDirection.IWEast;

			IWDirection entry = IWDirection.IWNone;
			if (dir != IWDirection.IWNone)
			{
				entry = GetCellEntryFromWaypoint(wp, c);
				if (entry != IWDirection.IWNone)
				{
					if (_arrowInstance != null)
					{
						GameObject.DestroyImmediate(_arrowInstance);
					}
					_arrowInstance = c.SpawnDirectionArrow(entry, dir);
				}
			}

			// if exists next path => spawn next arrow
			if (dir != IWDirection.IWNone && entry != IWDirection.IWNone && _routeTarget.pathidx < _routeTarget.path.Count)
			{
				// Also places an arrow in the next cell, entered from the side opposite the
				// current arrow's direction, toward the step after it.
				entry = GetOppositeDirection(dir);
				IWPathData npath = _routeTarget.path[_routeTarget.pathidx];
				dir = GetExitDirection(path.X, path.Y, npath.X, npath.Y);
				IWCellData cd = _cells[path.key];
				if (dir != IWDirection.IWNone && entry != IWDirection.IWNone && cd.cell != null)
				{
					if (_nxarrowInstance != null)
					{
						GameObject.DestroyImmediate(_nxarrowInstance);
					}
					_nxarrowInstance = cd.cell.SpawnDirectionArrow(entry, dir);
				}
			}

			// if path key equals route target key and route target entry equals path cell entry => raise event
			if (_onNextTarget != null && _routeTarget.key == path.key && _routeTarget.entry == path.entry) 
			{
				// Fires the next-target event when the step just taken is the target cell entered
				// from the target's side.
				IWCell icell = path.cd.cell;
				if (icell) 
				{
					foreach (IWDestination d in icell.Destinations) 
					{
						if (d.AccessFrom == _routeTarget.entry && d.Type == _routeTarget.type)
						{
							_onNextTarget(new object[] { d, _routeTarget, _routeIdx, _route.Count });
							break;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns the entry side whose road leads, through waypoints inside the cell, to wp, or
	/// IWNone. The visited set is cleared once and shared across all the entries tried.
	/// </summary>
	private IWDirection GetCellEntryFromWaypoint(TrafficWaypoint wp, IWCell c)
	{
		c.GetAllTrafficEntries(_roadData, _roadDataCache);

		_exitAvailableHelper.Clear();
		foreach (IWRoadData rd in _roadData) 
		{
			if (rd.waypoint == null)
				continue;

			TrafficWaypoint w = rd.waypoint;
			if (w.Destinations != null && w.Destinations.Length > 0 && _FindCellWaypoint(w, wp, c.Transf))
			{
				return rd.direction;
			}
		}

		return IWDirection.IWNone;
	}

	/// <summary>
	/// Follows single-destination chains in a loop and recurses only where a waypoint branches. It
	/// stops at any waypoint already visited or outside the cell's transform.
	/// </summary>
	private bool _FindCellWaypoint(TrafficWaypoint w, TrafficWaypoint wp, Transform parent)
	{
		while(w != null)
		{
			if (w == wp)
			{
				return true;
			}
			if (_exitAvailableHelper.ContainsKey(w))
			{
				return false;
			}
			_exitAvailableHelper.Add (w, true);
			if (!SSTools.IsParentTransform(w.Transf, parent))
			{
				return false;
			}
			if (w.Destinations != null)
			{
				if (w.Destinations.Length > 1)
				{
					foreach (TrafficWaypoint t in w.Destinations)
					{
						if (_FindCellWaypoint(t, wp, parent))
						{
							return true;
						}
					}
					return false;
				}
				else if (w.Destinations.Length > 0)
				{
					w = w.Destinations[0];
				}
				else 
				{
					return false;
				}
			}
			else 
			{
				return false;
			}
		}
		return false;
	}

	/// <summary>
	/// Maps each side to its opposite; IWNone and any other value give IWNone.
	/// </summary>
	public static IWDirection GetOppositeDirection(IWDirection exit)
	{
		if (exit == IWDirection.IWNorth) return IWDirection.IWSouth;
		if (exit == IWDirection.IWSouth) return IWDirection.IWNorth;
		if (exit == IWDirection.IWEast) return IWDirection.IWWest;
		if (exit == IWDirection.IWWest) return IWDirection.IWEast;
		return IWDirection.IWNone;
	}

	/// <summary>
	/// A change in y is checked before a change in x, and higher x means west: from (2,5) to (3,5)
	/// gives IWWest, and equal points give IWNone.
	/// </summary>
	public static IWDirection GetExitDirection(int fromX, int fromY, int toX, int toY)
	{
		IWDirection dir = IWDirection.IWNone;
		if (toY > fromY)
			dir = IWDirection.IWNorth;
		else if (toY < fromY)
			dir = IWDirection.IWSouth;
		else if (toX > fromX)
			dir = IWDirection.IWWest;
		else if (toX < fromX)
			dir = IWDirection.IWEast;
		return dir;
	}

	/// <summary>
	/// Seeds the open list with every neighbour reachable from the side the player entered by, with
	/// each neighbour's distance to _routeTarget, which must be set. Unlike GetNextRouteCell, it
	/// does not leave out the entry side.
	/// </summary>
	private void PreparePathPool(TrafficWaypoint wp, IWCell c)
	{
		IWDirection entry = GetCellEntryFromWaypoint(wp, c);

		TrafficWaypoint[] entries = null;
		if (entry == IWDirection.IWEast) 
		{
			entries = c.TrafficEastEntries;
		}
		else if (entry == IWDirection.IWNorth) 
		{
			entries = c.TrafficNorthEntries;
		}
		else if (entry == IWDirection.IWSouth) 
		{
			entries = c.TrafficSouthEntries;
		}
		else if (entry == IWDirection.IWWest) 
		{
			entries = c.TrafficWestEntries;
		}

		IWPathData pd = null;
		if (c.IsExit(IWDirection.IWNorth) && IsExitAvailable(entries, c.TrafficNorthExits, c.Transf))
		{
			pd = new IWPathData(c.X, c.Y+1, IWDirection.IWSouth);
			pd.prev = null;
			pd.cd = _cells[pd.key];
			pd.distance = Math.Abs(_routeTarget.x - pd.X) + Math.Abs(_routeTarget.y - pd.Y);
			_pathPool.Add(pd);
			AddVisitedPath(pd);
		}
		if (c.IsExit(IWDirection.IWSouth) && IsExitAvailable(entries, c.TrafficSouthExits, c.Transf))
		{
			pd = new IWPathData(c.X, c.Y-1, IWDirection.IWNorth);
			pd.prev = null;
			pd.cd = _cells[pd.key];
			pd.distance = Math.Abs(_routeTarget.x - pd.X) + Math.Abs(_routeTarget.y - pd.Y);
			_pathPool.Add(pd);
			AddVisitedPath(pd);
		}
		if (c.IsExit(IWDirection.IWWest) && IsExitAvailable(entries, c.TrafficWestExits, c.Transf))
		{
			pd = new IWPathData(c.X+1, c.Y, IWDirection.IWEast);
			pd.prev = null;
			pd.cd = _cells[pd.key];
			pd.distance = Math.Abs(_routeTarget.x - pd.X) + Math.Abs(_routeTarget.y - pd.Y);
			_pathPool.Add(pd);
			AddVisitedPath(pd);
		}
		if (c.IsExit(IWDirection.IWEast) && IsExitAvailable(entries, c.TrafficEastExits, c.Transf))
		{
			pd = new IWPathData(c.X-1, c.Y, IWDirection.IWWest);
			pd.prev = null;
			pd.cd = _cells[pd.key];
			pd.distance = Math.Abs(_routeTarget.x - pd.X) + Math.Abs(_routeTarget.y - pd.Y);
			_pathPool.Add(pd);
			AddVisitedPath(pd);
		}
	}

	/// <summary>
	/// True when any non-null entry waypoint reaches any non-null exit inside the cell; the visited
	/// set is cleared for each pair tried.
	/// </summary>
	private bool IsExitAvailable(TrafficWaypoint[] wps, TrafficWaypoint[] exits, Transform parent)
	{
		foreach (TrafficWaypoint wp in wps) 
		{
			if (wp == null)
			{
				continue;
			}
			foreach (TrafficWaypoint ex in exits) 
			{
				if (ex == null)
				{
					continue;
				}
				_exitAvailableHelper.Clear();
				if (_IsExitAvailable(wp, ex, parent)) 
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Keys are "x_y_Side"; Dictionary.Add throws if the same cell side is queued twice between
	/// clears.
	/// </summary>
	private void AddVisitedPath(IWPathData pd)
	{
		string key = pd.key+"_"+pd.entry.ToString();
		_pathVisited.Add(key, true);
	}

	private bool IsPathVisited(string key, IWDirection entry)
	{
		key += "_"+entry.ToString();
		return _pathVisited.ContainsKey(key);
	}

	/// <summary>
	/// Depth-first search along destinations. A null destination, or one outside the parent
	/// transform, ends the scan of that waypoint with false instead of trying its remaining
	/// destinations.
	/// </summary>
	private bool _IsExitAvailable(TrafficWaypoint wp, TrafficWaypoint exit, Transform parent)
	{
		if (exit == wp)
		{
			return true;
		}
		if (_exitAvailableHelper.ContainsKey(wp))
		{
			return false;
		}
		_exitAvailableHelper.Add (wp, true);
		if (wp.Destinations != null)
		{
			foreach (TrafficWaypoint d in wp.Destinations)
			{
				if (exit == d)
				{
					return true;
				}
				if (d == null)
				{
					return false;
				}
				if (!SSTools.IsParentTransform(d.Transf, parent))
				{
					return false;
				}
				bool b = _IsExitAvailable(d, exit, parent);
				if (b) 
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Greedy best-first search: the pool is sorted in descending order of distance so the closest
	/// node sits last and is taken first. When the target cell and side are reached, the prev chain
	/// is reversed into a path from the first step after the start up to the target. Returns null
	/// once the pool runs out.
	/// </summary>
	private List<IWPathData> FindPathToTarget()
	{
		while (_pathPool.size > 0)
		{
			_pathPool.Sort(delegate(IWPathData left, IWPathData right) 
			{
				return right.distance - left.distance;
			});
			IWPathData pd = _pathPool[_pathPool.size-1];
			_pathPool.RemoveAt(_pathPool.size-1);

			if (pd.X == _routeTarget.x && pd.Y == _routeTarget.y && pd.entry == _routeTarget.entry)
			{
				List<IWPathData> path = new List<IWPathData>();
				string k = string.Empty;
				while (pd != null)
				{
					if (k.Length > 0)
					{
						k+= ", ";
					}
					k += pd.key;
					path.Add(pd);
					pd = pd.prev;
				}
				Debug.Log ("Path: "+k); 
				path.Reverse();
				return path;
			}
			else
			{
				Expand (pd);
			}
		}
		return null;
	}

	private void Expand(IWPathData parent)
	{
		// Uses the prefab's component so that cells without a live instance can still be expanded.
		IWCell c = _prefabs[parent.cd.prefabid].GetComponent<IWCell>();
		TrafficWaypoint[] entries = null;
		if (parent.entry == IWDirection.IWEast) 
		{
			entries = c.TrafficEastEntries;
		}
		else if (parent.entry == IWDirection.IWNorth) 
		{
			entries = c.TrafficNorthEntries;
		}
		else if (parent.entry == IWDirection.IWSouth) 
		{
			entries = c.TrafficSouthEntries;
		}
		else if (parent.entry == IWDirection.IWWest) 
		{
			entries = c.TrafficWestEntries;
		}
		if (c.IsExit(IWDirection.IWNorth) && IsExitAvailable(entries, c.TrafficNorthExits, c.Transf))
		{
			string k = parent.X+"_"+(parent.Y+1);
			if (!IsPathVisited(k, IWDirection.IWSouth))
			{
				// The target cell is entered only from the target's side, so the path arrives
				// facing its destination.
				if (k == _routeTarget.key)
				{
					if (_routeTarget.entry == IWDirection.IWSouth) 
					{
						AddNewPathData(parent, parent.X, parent.Y+1, IWDirection.IWSouth);
					}
				}
				else 
				{
					AddNewPathData(parent, parent.X, parent.Y+1, IWDirection.IWSouth);
				}
			}
		}
		if (c.IsExit(IWDirection.IWSouth) && IsExitAvailable(entries, c.TrafficSouthExits, c.Transf))
		{
			string k = parent.X+"_"+(parent.Y-1);
			if (!IsPathVisited(k, IWDirection.IWNorth))
			{
				if (k == _routeTarget.key)
				{
					if (_routeTarget.entry == IWDirection.IWNorth) 
					{
						AddNewPathData(parent, parent.X, parent.Y-1, IWDirection.IWNorth);
					}
				}
				else 
				{
					AddNewPathData(parent, parent.X, parent.Y-1, IWDirection.IWNorth);
				}
			}
		}
		if (c.IsExit(IWDirection.IWWest) && IsExitAvailable(entries, c.TrafficWestExits, c.Transf))
		{
			string k = (parent.X+1)+"_"+parent.Y;
			if (!IsPathVisited(k, IWDirection.IWEast))
			{
				if (k == _routeTarget.key)
				{
					if (_routeTarget.entry == IWDirection.IWEast) 
					{
						AddNewPathData(parent, parent.X+1, parent.Y, IWDirection.IWEast);
					}
				}
				else 
				{
					AddNewPathData(parent, parent.X+1, parent.Y, IWDirection.IWEast);
				}
			}
		}
		if (c.IsExit(IWDirection.IWEast) && IsExitAvailable(entries, c.TrafficEastExits, c.Transf))
		{
			string k = (parent.X-1)+"_"+parent.Y;
			if (!IsPathVisited(k, IWDirection.IWWest))
			{
				if (k == _routeTarget.key)
				{
					if (_routeTarget.entry == IWDirection.IWWest) 
					{
						AddNewPathData(parent, parent.X-1, parent.Y, IWDirection.IWWest);
					}
				}
				else 
				{
					AddNewPathData(parent, parent.X-1, parent.Y, IWDirection.IWWest);
				}
			}
		}
	}
	/// <summary>
	/// Links the new node to its parent for path rebuilding and marks its cell side as queued.
	/// </summary>
	private void AddNewPathData(IWPathData parent, int x, int y, IWDirection entry)
	{
		IWPathData pd = new IWPathData(x, y, entry);
		pd.prev = parent;
		pd.cd = _cells[pd.key];
		pd.distance = Math.Abs(_routeTarget.x - pd.X) + Math.Abs(_routeTarget.y - pd.Y);
		_pathPool.Add(pd);
		AddVisitedPath(pd);
	}

	/// <summary>
	/// Checks the sides in the order north, south, east, west. When no side matches it returns
	/// false, and entry is set to IWEast only so the out parameter has a value.
	/// </summary>
	private bool GetCellEntry(IWCell cell, TrafficWaypoint wp, out IWDirection entry)
	{
		if (cell.IsExit(IWDirection.IWNorth) && cell.IsNorthEntry(wp)) 
		{
			entry = IWDirection.IWNorth;
			return true;
		}
		else if (cell.IsExit(IWDirection.IWSouth) && cell.IsSouthEntry(wp))
		{
			entry = IWDirection.IWSouth;
			return true;
		}
		else if (cell.IsExit(IWDirection.IWEast) && cell.IsEastEntry(wp)) 
		{
			entry = IWDirection.IWEast;
			return true;
		}
		else if (cell.IsExit(IWDirection.IWWest) && cell.IsWestEntry(wp)) 
		{
			entry = IWDirection.IWWest;
			return true;
		}
		entry = IWDirection.IWEast;
		return false;
	}

	/// <summary>
	/// Sets a temporary target at c so that distances are measured from c, then restores the real
	/// target. The returned list is the internal _pathPool, so the next path call changes its
	/// contents.
	/// </summary>
	public BetterList<IWPathData> GetAdjacentCells(IWCell c, TrafficWaypoint w)
	{
		IWRouteData bak = _routeTarget;
		IWDirection dir = GetCellEntryFromWaypoint(w, c);
		_routeTarget = new IWRouteData(c.X, c.Y, dir);
		_pathVisited.Clear();
		_pathPool.Clear();
		PreparePathPool(w, c);
		_routeTarget = bak;

		return _pathPool;
	}

	/// <summary>
	/// Clears the static instance so it does not point at a destroyed manager.
	/// </summary>
	void OnDestroy()
	{
		_instance = null;
	}
}
