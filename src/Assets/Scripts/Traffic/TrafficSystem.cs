/*
 * Keeps a pool of prebuilt vehicles around the player: the objects in Vehicles are deactivated at
 * start and activated at spawn points found by walking the waypoint graph ahead of the player's
 * waypoint. A timer runs OnSpawnTimer every TickInterval, and FixedUpdate returns distant or
 * passed vehicles to the pool. Vehicles move between _available and _running through the spawn
 * loop and RemoveRunning. Suspend and Resume stop and restart the timer and the running vehicles.
 */
using UnityEngine;

public class TrafficSystem : MonoBehaviour
{
	public int VehicleLimit = 5;
	
	public float TickInterval = 2;
	public float SpawnDistance = 50.0f;
	public float RemoveDistance = 140.0f;
	/// <summary>
	/// Compared with the player's offset along a vehicle's forward direction; -90 means the player
	/// is more than 90 m behind it.
	/// </summary>
	public float RemoveOtherDirection = -90.0f;

	public GameObject[] Vehicles;

	public bool CheckSpawnRay = false;
	public LayerMask SpawnOcclusionMask = 0;

	public Material[] BodyColors;
		
	protected Transform _vehicle;
	protected CarGameManager _cgm;
	/// <summary>
	/// Looked up from the CarGameManager and cached; while no local vehicle exists it stays null,
	/// and spawning and removal wait.
	/// </summary>
	protected Transform PlayerVehicle
	{
		get
		{
			if(_vehicle == null)
			{
				_cgm = GameManager.Instance() as CarGameManager;
				if(_cgm.LocalVehicle)
				{
					_vehicle = _cgm.LocalVehicle.transform;
				}
			}
			return _vehicle;
		}
	}

	protected vp_Timer _spawnTimer;

	protected BetterList<GameObject> _available = new BetterList<GameObject>(); 
	protected BetterList<GameObject> _running = new BetterList<GameObject>();
	protected BetterList<Transform> _spawns = new BetterList<Transform>();
	protected BetterList<GameObject> _tempList = new BetterList<GameObject>();
	/// <summary>
	/// Slots still free this tick; FindSpawns stops once it holds two points per free slot, e.g. 6
	/// for 3 slots.
	/// </summary>
	protected int _freeVehicles;


	protected float _nextRemove;

	void Start()
	{
		_instance = this;
		foreach(var go in Vehicles)
		{
			go.SetActive(false);
			_available.Add(go);
		}
		// First tick after 2 s.
		_spawnTimer = vp_Timer.In(2.0f,OnSpawnTimer,1,0.0f);
	}
		
	public void RemoveRunning(GameObject go)
	{
		if(go != null)
		{
			_running.Remove(go);
			_available.Add(go);
			// Reset clears the vehicle's waypoint state before it waits in the pool.
			go.GetComponent<SimpleTraffic>().Reset();
			go.SetActive(false);
		}
	}

	void FixedUpdate()
	{
		// Checks run at most every 0.5 s and only once the player vehicle is known.
		if(_nextRemove > Time.time || !PlayerVehicle)
		{
			return;
		}
		_nextRemove = Time.time + 0.5f;
		
		foreach(var go in _running)
		{
			Vector3 toPlayer = PlayerVehicle.position - go.transform.position;
			if(toPlayer.sqrMagnitude > (RemoveDistance * RemoveDistance))
			{
				RemoveRunning(go);
				// At most one vehicle is removed per check, since RemoveRunning changes _running
				// while it is being iterated.
				break;
			}

			float playerAhead = Vector3.Dot(toPlayer,go.transform.forward);
			if(playerAhead < RemoveOtherDirection)
			{
				RemoveRunning(go);
				break;
			}
		}
	}

	
	
	public static TrafficSystem Instance()
	{
		return _instance;
	}
	
	void OnDestroy()
	{
		if(_spawnTimer)
		{
			_spawnTimer.Cancel();
			_spawnTimer = null;
		}
		_instance = null;
	}

	private void OnSpawnTimer()
	{
		_spawns.Clear();
		// The next tick is scheduled first, so the timer keeps chaining.
		_spawnTimer = vp_Timer.In(TickInterval,OnSpawnTimer,1,0.0f);
		_freeVehicles = VehicleLimit - _running.size;
		if(_freeVehicles > 0 && PlayerVehicle)
		{
			TrafficWaypoint wp = (GameManager.Instance() as CarGameManager).GetPlayerVehicleWaypoint();
			if(wp)
				FindSpawns(wp,PlayerVehicle,0.0f);
		}

		if(_spawns.size > 0)
		{
			// Fills up to VehicleLimit; a candidate that is no longer safe is dropped and the loop
			// moves on, so fewer cars may appear than slots are free.
			for(int i = _running.size; i < VehicleLimit;i++)
			{
				if(_available.size == 0) break;
				if(_spawns.size == 0) break;
				int index = Random.Range(0, _spawns.size); 

				Transform spwn = _spawns[index];
				if(!IsSafeSpawn(spwn))
				{
					_spawns.RemoveAt(index);
					continue;
				}

				int spawnIndex = index;
				index = Random.Range(0, _available.size);
				GameObject go = _available[index];
				SimpleTraffic vl = go.GetComponent<SimpleTraffic>();
				_available.RemoveAt(index);
				vl.transform.position = spwn.position;
				vl.transform.rotation = spwn.rotation;
				_spawns.RemoveAt(spawnIndex);
				vl.Resume();
				// Keeps half of the body's speed, pointed along the spawn point's forward.
				vl.rigidbody.velocity = vl.transform.forward * vl.rigidbody.velocity.magnitude / 2.0f;

				if(BodyColors.Length > 0)
				{
					Material[] mats = vl.Body.materials;
					// Replaces only the material in BodyColorSlot with a random colour.
					mats[vl.BodyColorSlot] = BodyColors[Random.Range(0,BodyColors.Length)];
					vl.Body.materials = mats;
				}
				
				go.SetActive(true);
				_running.Add(go);
			}
		}
	}
	
	/// <summary>
	/// Follows Destinations from wp adding up ground distance, and adds a waypoint and its opposite
	/// lane to the shared _spawns once far enough; at forks it recurses into each branch with the
	/// distance so far. With CheckSpawnRay, points past SpawnDistance are used only when hidden
	/// from the player, and past twice SpawnDistance only if nothing was found yet.
	/// </summary>
	private BetterList<Transform> FindSpawns(TrafficWaypoint wp,Transform player, float distance)
	{
		TrafficWaypoint next = wp;
		while(true)
		{
			if((_spawns.size / 2) >= _freeVehicles)
			{
				return _spawns;
			}
			if(distance > SpawnDistance)
			{
				if(CheckSpawnRay)
				{
					if(distance > (SpawnDistance*2))
					{
						if(_spawns.size == 0)
						{
							if(IsSafeSpawn(next.Transf)) _spawns.Add(next.Transf);
							if((next.Opposite != null) && IsSafeSpawn(next.Opposite.Transf))
								_spawns.Add(next.Opposite.Transf);
						}
						return _spawns;
					}
					else
					if(!IsPlayerVisible(player,next.Transf)) 
					{
						if(IsSafeSpawn(next.Transf)) _spawns.Add(next.Transf);
						if((next.Opposite != null) && IsSafeSpawn(next.Opposite.Transf) && 
						   !IsPlayerVisible(player,next.Opposite.Transf))
							_spawns.Add(next.Opposite.Transf);
						return _spawns;
					}
				}
				else
				{
					if(IsSafeSpawn(next.Transf)) _spawns.Add(next.Transf);
					if((next.Opposite != null) && IsSafeSpawn(next.Opposite.Transf)) _spawns.Add(next.Opposite.Transf);
					return _spawns;
				}
			}
			
			if(next.Destinations != null && next.Destinations.Length > 0 &&
			   next.Destinations[0] != null)
			{
				if(next.Destinations.Length > 1)
				{
					foreach(var w in next.Destinations)
					{
						// Each call fills the same _spawns, so results from all branches
						// accumulate.
						FindSpawns(w,player,distance + CalcSimpleDistance(w.Transf.position,next.Transf.position));
					}
					return _spawns;
				}
				else
				{
					TrafficWaypoint n = next.Destinations[0];
					distance += CalcSimpleDistance(n.Transf.position,next.Transf.position);
					next = n;
					
					// With ray checks on, any hidden point more than 16 units along the route is
					// taken as soon as it is reached.
					if(distance > 16.0f && CheckSpawnRay && !IsPlayerVisible(player,next.Transf))
					{
						if(IsSafeSpawn(next.Transf)) _spawns.Add(next.Transf);
						if( (next.Opposite != null) && IsSafeSpawn(next.Opposite.Transf) &&
						   !IsPlayerVisible(player,next.Opposite.Transf))
							_spawns.Add(next.Opposite.Transf);
						return _spawns;
					}
				}
			}
			else
			{
				return _spawns;
			}
		}
	}

	private float CalcSimpleDistance(Vector3 p1, Vector3 p2)
	{
		// Manhattan distance in the ground plane, ignoring height: from (0,0) to (3,4) it is 7.
		return Mathf.Abs(p1.x - p2.x) + Mathf.Abs(p1.z - p2.z);
	}
	
	/// <summary>
	/// Safe means no running vehicle within 8 m and the player more than 10 m away.
	/// </summary>
	private bool IsSafeSpawn(Transform tf)
	{
		foreach(var go in _running)
		{
			float dist = (go.transform.position - tf.position).sqrMagnitude;
			if(dist < (8.0f * 8.0f)) 
			{
				return false;
			}
		}
		return ((PlayerVehicle.position - tf.position).sqrMagnitude > 100.0f);
	}
	
	private bool IsPlayerVisible(Transform player,Transform spwn)
	{
		Vector3 vec = player.position - spwn.position;
		
		// A hit on the occlusion mask, with the ray stopping 1 m short of the player, means the
		// point is hidden; debug lines show hidden points in blue and visible ones in red for one
		// second.
		if(Physics.Raycast(spwn.position,vec,vec.magnitude - 1.0f,SpawnOcclusionMask.value))
		{
			Debug.DrawLine(spwn.position,player.position,Color.blue,1.0f);
			return false;
		}
		Debug.DrawLine(spwn.position,player.position,Color.red,1.0f);
		return true;		
	}

	public void Suspend()
	{
		if(_spawnTimer != null)
		{
			_spawnTimer.Cancel();
			_spawnTimer = null;
		}
		foreach(var go in _running)
		{
			SimpleTraffic vl = go.GetComponent<SimpleTraffic>();
			vl.Suspend();
		}
	}
	
	public void Resume()
	{
		_spawnTimer = vp_Timer.In(TickInterval,OnSpawnTimer,1,0.0f);
		foreach(var go in _running)
		{
			SimpleTraffic vl = go.GetComponent<SimpleTraffic>();
			vl.Resume();
		}
	}

	private static TrafficSystem _instance = null;

	public void ReleaseCell(Transform transf)
	{
		// Matches are collected first because RemoveRunning changes _running.
		_tempList.Clear();
		foreach(var go in _running)
		{
			SimpleTraffic vl = go.GetComponent<SimpleTraffic>();
			if(vl.IsDepending(transf))
			{
				_tempList.Add(go);
			}
		}
		for(int i = 0; i < _tempList.size; i++)
		{
			RemoveRunning(_tempList[i]);
		}
	}
}
