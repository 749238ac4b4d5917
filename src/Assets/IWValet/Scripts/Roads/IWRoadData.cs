/*
 * Pairs a travel direction with the traffic waypoint it belongs to.
 */
using UnityEngine;

public class IWRoadData 
{
    public IWDirection direction;
    public TrafficWaypoint waypoint;
}
