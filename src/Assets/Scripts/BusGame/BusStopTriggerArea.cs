/*
 * Runs the crowd of NPC passengers waiting at one bus stop. It spawns or reuses them at waiting
 * spots, hands some to the bus in Enter, and takes them back through AddPassenger. It also tracks
 * those knocked into ragdolls. A passenger's Tag points back to this stop while it belongs here
 * and is cleared when the bus takes it. On disable, waiting passengers are parked in a cache for
 * the next Initialize, knocked ones are stood back up, and Reset reads true until Initialize runs
 * again.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Pairs a stop's waypoint with its trigger area and an optional waypoint path.
/// </summary>
public class BusRouteData
{
    public TrafficWaypoint BusStopWaypoint;
    public BusStopTriggerArea BusStopTrigger;
    public List<TrafficWaypoint> Path;

    public BusRouteData(TrafficWaypoint wp, BusStopTriggerArea bsta, List<TrafficWaypoint> path = null)
    {
        BusStopTrigger = bsta;
        BusStopWaypoint = wp;
        Path = path;
    }
}

public class BusStopTriggerArea : MonoBehaviour 
{
	List<NPCMovement> _passengers;
	List<NPCMovement> _knockedPassengers;
	
	public NPCMovement[] Avatars;
	public NPCMovementTarget[] WaitingSpots;
	public GameObject StopEffect;

	Transform _transf;
	float _visTime = 0.0f;
	bool _reset = false;
	bool _visible = true;
	/// <summary>
	/// Deactivated passengers kept from OnDisable. Initialize reuses them before instantiating new
	/// ones.
	/// </summary>
	BetterList<NPCMovement> _passengerCache = new BetterList<NPCMovement>();
	
	public List<NPCMovement> Passengers { get { return(_passengers); } }
	public bool Reset { get { return(_reset); } }
	
	void Awake()
	{
		_knockedPassengers = new List<NPCMovement>();
		_passengers = new List<NPCMovement>();
		_transf = transform;
		_reset = true;
		StopEffect.SetActive(false);
	}

    /// <summary>
    /// The camera distance is checked every fifth frame, and at most once per 0.5 s after a toggle.
    /// Squared distance is compared against 60*60, so NPCs hide beyond 60 units and reappear inside
    /// it.
    /// </summary>
    void Update()
    {
		// Makes sense to temporary disable renders when Camera is not in area
		if (Time.frameCount % 5 == 0 && Camera.main != null && Time.time > _visTime)
		{
			float dist = (Camera.main.transform.position - _transf.position).sqrMagnitude;
			
			if (_visible && dist > (60*60))
			{
				_visTime = Time.time + 0.5f;
				_visible = false;
				foreach (NPCMovement npc in _passengers)
				{
					npc.gameObject.SetActive(false);
				}
		        foreach (NPCMovement npc in _knockedPassengers)
		        {
		            npc.gameObject.SetActive(false);
                }
			}

			if (!_visible && dist < (60*60))
			{
				_visTime = Time.time + 0.5f;
				_visible = true;
				foreach (NPCMovement npc in _passengers)
				{
					npc.gameObject.SetActive(true);
				}
		        foreach (NPCMovement npc in _knockedPassengers)
		        {
		            npc.gameObject.SetActive(true);
                }
			}
		}
    }

	
	/// <summary>
	/// Tries to place up to four passengers: the first always, each other one with chance 2/3,
	/// since Random.Range(0, 3) yields 0, 1 or 2. The passengers prefab array is used only when the
	/// cache is empty. Each placed NPC's LastTarget marks its spot as taken for later
	/// GetFreeWaitTarget calls.
	/// </summary>
	public void Initialize(GameObject[] passengers)
	{
		for (int i = 0; i < 4; i++)
		{
			if (i == 0 || Random.Range(0, 3) < 2)
			{
				NPCMovementTarget start = GetFreeWaitTarget();
				if (start)
				{
					if (_passengerCache.Count > 0)
					{
						NPCMovement npc = _passengerCache.Pop();
						npc.LastTarget = start;
						npc.transform.position = start.transform.position;
						npc.transform.rotation = start.transform.rotation;
						npc.gameObject.SetActive(true);
						_passengers.Add(npc);
					}
                            else
                            {
					    int pindex = Random.Range(0, passengers.Length);
					    GameObject go = Instantiate(passengers[pindex], start.transform.position, start.transform.rotation) as GameObject;
					    // During the Halloween special event, about half of newly instantiated
					    // NPCs get their "Hat" child switched on.
					    if ((PTSGlobals.Special & SpecialEvents.HalloweenEvent) != 0 && Random.Range(0, 2) == 0)
					    {
                            Transform hat = SSTools.FindChildTransform("Hat", go.transform, true);
                            if (hat != null)
                            {
                                hat.gameObject.SetActive(true);
                            }
					    }
					    go.transform.parent = transform;
					    NPCMovement npc = go.GetComponent<NPCMovement>();
					    npc.LastTarget = start;
					    _passengers.Add(npc);

					    Tag tag = npc.GetComponent<Tag>();
					    tag.ObjectValue = this;
                        }
                    }
                }
            }		
			// Clearing _reset marks this stop as populated; OnDisable sets it again.
			_reset = false;
	}
	
	/// <summary>
	/// Chooses passengers in list order: the first always, each later one with chance 2/3, until
	/// availableRoom reaches 0. Each chosen NPC gets a random bus target. The chosen NPCs stay in
	/// _passengers until RemovePassenger is called. For example, with availableRoom 0 the result is
	/// empty.
	/// </summary>
	public List<NPCMovement> Enter(NPCMovementTarget[] targets, int availableRoom)
	{
		List<NPCMovement> passengers = new List<NPCMovement>();

		for (int i = 0; i < Passengers.Count; i++)
		{
			NPCMovement npc = Passengers[i];
			if (availableRoom == 0) return(passengers);

			if (i == 0 || Random.Range(0, 3) < 2)
			{
				passengers.Add(npc);
				npc.SetTarget(targets[Random.Range(0, targets.Length)]);
				availableRoom--;
			}
		}

		return(passengers);
	}

    /// <summary>
    /// Remove passenger from list, when passenger spawn on bus.
    /// </summary>
    public void RemovePassenger(NPCMovement npc)
    {
        npc.GetComponent<Tag>().ObjectValue = null;
		_passengers.Remove(npc);
	}

    /// <summary>
    /// Add passenger to list when passenger get out of bus
    /// </summary>
    public void AddPassenger(NPCMovement npc)
    {
		// Duplicates are ignored. A returning passenger is reparented under the stop and tagged
		// with it again.
		if (!_passengers.Contains(npc))
        {
            npc.GetComponent<Tag>().ObjectValue = this;
			_passengers.Add(npc);
            npc.transform.parent = transform;
		}
	}

	public void AddKnockedPassenger(NPCMovement npc)
	{
		if (!_knockedPassengers.Contains(npc))
		{
			_knockedPassengers.Add(npc);
		}
	}

	/// <summary>
	/// Stands each knocked NPC back up at a free spot: ragdoll off, collider on, skeleton back on
	/// layer 10. It then adds the NPC as a waiting passenger. The knocked list itself is left
	/// untouched, and OnDisable clears it afterward.
	/// </summary>
	public void ResetKnockedPassengers()
	{
		foreach (NPCMovement npc in _knockedPassengers)
		{
		    NPCMovementTarget start = GetFreeWaitTarget();
		    if (start == null)
		        break;
		    
		    Tag tag = npc.GetComponent<Tag>();
		    tag.ObjectValue = this;
				    
			RagdollHelper rh = npc.GetComponent<RagdollHelper>();
			rh.Ragdolled = false;
			npc.collider.enabled = true;
			NGUITools.SetLayer(rh.SkeletonRoot, 10);
	
			npc.transform.position = start.transform.position;
			npc.transform.rotation = start.transform.rotation;
			npc.LastTarget = start;
			AddPassenger(npc);
		}
	}
	
	/// <summary>
	/// Removes the spots held by current passengers' LastTarget. For example, with 4 spots and 3
	/// passengers, the single remaining spot is returned. When all spots are held, a random spot is
	/// returned and may be shared.
	/// </summary>
	public NPCMovementTarget GetFreeWaitTarget()
	{
		List<NPCMovementTarget> available = new List<NPCMovementTarget>(WaitingSpots);
		foreach (NPCMovement npc in _passengers)
		{
			available.Remove(npc.LastTarget);
		}
		if (available.Count == 0)
		{
			available.Add(WaitingSpots[Random.Range(0, WaitingSpots.Length)]);
		}

        return available[Random.Range(0, available.Count)];
	}
	
	/// <summary>
	/// Waiting passengers are cached and cleared before the knocked ones are restored. This way the
	/// restored NPCs pick from all free spots and become the new _passengers.
	/// </summary>
	void OnDisable()
	{
		_reset = true;
		StopEffect.SetActive(false);
		foreach (NPCMovement npc in _passengers)
		{
			_passengerCache.Add(npc);
			npc.gameObject.SetActive(false);
		}
		_passengers.Clear();
		ResetKnockedPassengers();
		_knockedPassengers.Clear();	
	}
}
