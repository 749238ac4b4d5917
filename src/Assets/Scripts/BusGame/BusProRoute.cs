/*
 * Builds a random bus route by walking the graph of traffic waypoints from Begin, one neighbour at
 * a time. Each step prefers an unvisited neighbour, or else one of the least visited ones. Visit
 * counts live in one RouteData per waypoint in _visited, which BuildRoute and FindNextRoute share.
 * A waypoint whose name contains "busstop" in any letter case counts as a stop. The walk ends once
 * a distance or stop limit is met after more than two non-stop waypoints. Optional marker objects
 * are spawned at each step and tinted along a colour gradient, and BuildRoute and Clear both reset
 * all of this state first.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One waypoint on the route. Revisits reuse the same instance, so it can appear several times in
/// the route list.
/// </summary>
public class RouteData
{
    public TrafficWaypoint wp;
    /// <summary>
    /// Number of times the route has stepped onto wp. It is 0 only for a fresh candidate that
    /// FindNextRoute has not yet handed back.
    /// </summary>
    public int visitcount;
    public RouteData parent;
    public bool Stop;

    public RouteData(TrafficWaypoint twp, RouteData rd, int vc)
    {
        wp = twp;
        parent = rd;
        visitcount = vc;
    }
}

public class BusProRoute : MonoBehaviour
{
    public TrafficWaypoint Begin;
    public TrafficWaypoint End;
    public float MaxDistance = 1000.0f;
    public int MaxStops = 10;
    public bool ShowVisualize;
    public GameObject Visualize;
    public Color VisStartColor;
    public Color VisEndColor;

    /// <summary>
    /// Maps each waypoint already reached to its single RouteData. Incrementing visitcount on that
    /// shared instance updates every route entry that points to it.
    /// </summary>
    Dictionary<TrafficWaypoint, RouteData> _visited = new Dictionary<TrafficWaypoint, RouteData>();
    List<RouteData> _route = new List<RouteData>();
    List<GameObject> _visualize = new List<GameObject>();
    HashSet<TrafficWaypoint> _available = new HashSet<TrafficWaypoint>();
    int _stopCount;

    public int StopCount { get { return _stopCount; } }
	
	/// <summary>
	/// wpStart is always Begin and wpFinish is the waypoint where a limit triggered. The returned
	/// list is the internal _route, which the next BuildRoute or Clear empties.
	/// </summary>
	public List<RouteData> BuildRoute(out TrafficWaypoint wpStart, out TrafficWaypoint wpFinish)
    {
        _visited.Clear();
        _available.Clear();
        _route.Clear();

        foreach (GameObject vis in _visualize)
        {
            DestroyImmediate(vis);
        }
        _visualize.Clear();

        _stopCount = 0;
        int stopTestCount = 0;
        TrafficWaypoint last = Begin;
        TrafficWaypoint currentStop = null;
        float distance = 0;
        wpStart = Begin;    

        // Add first WP
        RouteData rd = new RouteData(Begin, null, 1);
        // Begin starts with visitcount 1, so stepping back onto it counts as a revisit and loses
        // to any unvisited neighbour.
        _visited.Add(last, rd);
        _route.Add(rd);
        SpawnVisualize(last.transform);

        // Iterate discover waypoints us possible
        while (true)
        {
            // For current waypoint we need find next one - the best option that leads to new waypoints.
            RouteData curwp = FindNextRoute(last);
            
            // The loop exits only through the two limit checks below. Every waypoint reached must
            // have at least one destination for FindNextRoute to index into.
            _route.Add(curwp);
            curwp.visitcount++;
            // A fresh RouteData is registered on its first visit. Later visits get the stored one
            // back from FindNextRoute, so its count keeps growing.
            if (!_visited.ContainsKey(curwp.wp))
            {
                _visited.Add(curwp.wp, curwp);
            }
            // Route length is the sum of straight-line gaps between consecutive waypoints.
            distance += (last.transform.position - curwp.wp.transform.position).magnitude;

            last = curwp.wp;
            SpawnVisualize(last.transform);

            // Step of progression of the route
            if (last.name.ToLower().IndexOf("busstop") != -1) // Wp is busStop type.
			{
                // A stop is counted only if it differs from the last counted stop. Passing stop A,
                // some roads, then A again adds nothing and does not reset stopTestCount.
                if (currentStop != last)
                {
                    curwp.Stop = true;
                    _stopCount++;
                    stopTestCount = 0;
                    currentStop = last;
                }
			} else
			{
                stopTestCount++;
                float distAdv = -1.0f;
                if (MaxDistance >= 0) distAdv = MaxDistance;
                // A negative MaxDistance disables this limit. For example, with MaxDistance 1000,
                // once the total reaches 1000, at least one stop is counted and this is the third
                // non-stop waypoint since that stop, the route ends here.
                if (distAdv >= 0 && distance >= distAdv && stopTestCount > 2 && _stopCount > 0)
                {
                    wpFinish = last;
                    break;
				}
				// A negative MaxStops disables this limit. With MaxStops 10, the route ends on the
				// third non-stop waypoint after the tenth counted stop.
				if (MaxStops >= 0 && _stopCount >= MaxStops && stopTestCount > 2)
				{
                    wpFinish = last;
					break;
				}
            }
        }

        // The gradient fraction i/Count never reaches 1: four markers get 0, 0.25, 0.5 and 0.75.
        // The list is empty when ShowVisualize is off.
        for (int i = 0; i < _visualize.Count; ++i)
        {
            Renderer r = _visualize[i].GetComponentInChildren<Renderer>();
            r.material.color = Color.Lerp(VisStartColor, VisEndColor, (float)i / (float)_visualize.Count);
        }
        Debug.Log("BuildRoute: " + _stopCount + " stops");
        return _route;
    }

    /// <summary>
    /// Unvisited neighbours get a new RouteData with count 0 and beat every visited one, since
    /// stored counts are at least 1. Otherwise the neighbours sharing the lowest count are kept.
    /// For example, neighbour counts 2, 1, 1 leave the two 1s, and one of them is picked at random.
    /// </summary>
    RouteData FindNextRoute(TrafficWaypoint wp)
    {
        int mostVisitCount = int.MaxValue;

        // We need find options - that not visited or visited less count of visits.
        List<RouteData> rdAvailable = new List<RouteData>(4);

        foreach (TrafficWaypoint twp in wp.Destinations)
        {
            if (_visited.ContainsKey(twp))
            {
                RouteData rd = _visited[twp];
                if (mostVisitCount > rd.visitcount)
                {
                    mostVisitCount = rd.visitcount;
                    rdAvailable.Clear();
                    rdAvailable.Add(rd);
                }
                else if (mostVisitCount == rd.visitcount)
                {
                    rdAvailable.Add(rd);
                }
            }
            else
            {
                mostVisitCount = 0;
                RouteData rd = new RouteData(twp, null, 0);
                if (rdAvailable.Count > 0 && rdAvailable[0].visitcount > 0)
                {
                    rdAvailable.Clear();
                }
                rdAvailable.Add(rd);
            }
        }

        if (rdAvailable.Count > 1)
        {
            // The integer Random.Range excludes its upper bound, so any index of the list can come
            // back.
            return (rdAvailable[Random.Range(0, rdAvailable.Count)]);
        }
        else
        {
            return (rdAvailable[0]);
        }
    }

    void SpawnVisualize(Transform tf)
    {
        if (!ShowVisualize) return;
        GameObject go = Instantiate(Visualize, tf.position, tf.rotation) as GameObject;
        _visualize.Add(go);
    }

    /// <summary>
    /// Empties the same state BuildRoute resets and destroys the markers, without building a new
    /// route.
    /// </summary>
    public void Clear()
    {
        _visited.Clear();
        _available.Clear();
        _stopCount = 0;
        _route.Clear();
        foreach (GameObject vis in _visualize)
        {
            DestroyImmediate(vis);
        }
        _visualize.Clear();

    }
}
