using UnityEngine;
using System.Collections.Generic;

// A node of the road network: where traffic may go next, its speed limit and stop state, and which
// vehicles are heading to it (intersections check their AdditionalPriorities for waiting traffic).
public class TrafficWaypoint : MonoBehaviour {
	public TrafficWaypoint[] Destinations = new TrafficWaypoint[0];
	public TrafficWaypoint Opposite;										// the waypoint of the other lane
	public TrafficWaypoint[] AdditionalPriorities = new TrafficWaypoint[0];	// traffic there has priority over this one
	public float SpeedLimit = 50f;											// km/h
	public bool Stop;														// red light / stop line
	public float TurnInCoeff = 0.5f;										// share of the way after which cars turn towards the next one

	// pedestrians on the crossing at this waypoint; nothing in the game adds to it yet
	public List<GameObject> Characters = new List<GameObject>();

	private List<TrafficLogic> _vehicles = new List<TrafficLogic>();
	private List<SimpleTraffic> _simpleVehicles = new List<SimpleTraffic>();
	private Transform _transf;

	public Transform Transf {
		get {
			if (_transf == null)
				_transf = transform;
			return _transf;
		}
	}

	public IEnumerable<TrafficLogic> Vehicles { get { return _vehicles; } }
	public IEnumerable<SimpleTraffic> SimpleVehicles { get { return _simpleVehicles; } }

	public TrafficWaypoint GetNextWaypoint() {
		if (Destinations == null || Destinations.Length == 0)
			return null;
		// The int overload excludes the upper bound, so every destination is equally likely.
		return Destinations[Random.Range(0, Destinations.Length)];
	}

	public void AddPriorityVehicle(TrafficLogic v) {
		if (!_vehicles.Contains(v))
			_vehicles.Add(v);
	}

	public void RemovePriorityVehicle(TrafficLogic v) {
		_vehicles.Remove(v);
	}

	public int GetPriorityVehicleCount() {
		// Destroyed or deactivated vehicles are pruned before counting, so one that never
		// unregistered cannot block the waypoint forever.
		_vehicles.RemoveAll(v => !v || !v.gameObject.activeSelf);
		return _vehicles.Count;
	}

	public void AddSimpleVehicle(SimpleTraffic v) {
		if (!_simpleVehicles.Contains(v))
			_simpleVehicles.Add(v);
	}

	public void RemoveSimpleVehicle(SimpleTraffic v) {
		_simpleVehicles.Remove(v);
	}

	public int GetSimpleVehicleCount() {
		_simpleVehicles.RemoveAll(v => !v || !v.gameObject.activeSelf);
		return _simpleVehicles.Count;
	}

	// Shortest path (by distance) along Destinations from one waypoint to another, both included; null when unreachable.
	public static List<TrafficWaypoint> FindPath(TrafficWaypoint from, TrafficWaypoint to) {
		Dictionary<TrafficWaypoint, float> dist = new Dictionary<TrafficWaypoint, float>();
		Dictionary<TrafficWaypoint, TrafficWaypoint> prev = new Dictionary<TrafficWaypoint, TrafficWaypoint>();
		HashSet<TrafficWaypoint> done = new HashSet<TrafficWaypoint>();
		List<TrafficWaypoint> open = new List<TrafficWaypoint>();
		dist[from] = 0f;
		open.Add(from);
		while (open.Count > 0) {
			// A linear scan for the smallest distance instead of a heap, so the cost is quadratic
			// in visited waypoints.
			TrafficWaypoint cur = open[0];
			foreach (TrafficWaypoint w in open) {
				if (dist[w] < dist[cur])
					cur = w;
			}
			if (cur == to) {
				List<TrafficWaypoint> path = new List<TrafficWaypoint>();
				// Follows prev back to from, which has no entry; from == to yields just [from].
				for (TrafficWaypoint w = to; w != null; w = prev.ContainsKey(w) ? prev[w] : null)
					path.Insert(0, w);
				return path;
			}
			open.Remove(cur);
			done.Add(cur);
			if (cur.Destinations == null)
				continue;
			foreach (TrafficWaypoint next in cur.Destinations) {
				if (next == null || done.Contains(next))
					continue;
				float d = dist[cur] + (next.Transf.position - cur.Transf.position).magnitude;
				// A waypoint enters open on its first discovery; a shorter route later only
				// overwrites its distance and prev.
				if (dist.ContainsKey(next)) {
					if (d >= dist[next])
						continue;
				}
				else {
					open.Add(next);
				}
				dist[next] = d;
				prev[next] = cur;
			}
		}
		return null;
	}
}
