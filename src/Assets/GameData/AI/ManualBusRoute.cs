/*
 * Serializable bus route data: start and end waypoints, and stops that each pair a waypoint with a
 * stop trigger area.
 */
using System;
using UnityEngine;

[Serializable]
public class ManualStopData {
	public TrafficWaypoint Waypoint;
	public BusStopTriggerArea Stop;
}

[Serializable]
public class ManualBusRoute {
	public TrafficWaypoint Start;
    public TrafficWaypoint End;
	public ManualStopData[] Stops;
}
