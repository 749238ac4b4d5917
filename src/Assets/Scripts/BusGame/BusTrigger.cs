/*
 * Keeps the bus's current stop in step with the stop trigger areas it enters and leaves, and
 * passes waypoint hits to the bus, starting or finishing its route at the game manager's begin and
 * end waypoints.
 */
using UnityEngine;

public class BusTrigger : MonoBehaviour 
{
	public BusInputManager Bus;
	

	
	void OnTriggerExit(Collider other)
	{
		BusStopTriggerArea bs = other.GetComponent<BusStopTriggerArea>();
		// Leaving some other stop keeps the current stop set.
		if (bs == Bus.BusStop)
		{
			Bus.BusStop = null;
		}
	}
	
	void OnTriggerEnter(Collider col)
	{
		BusStopTriggerArea bs = col.GetComponent<BusStopTriggerArea>();
		if (bs)
		{
			Bus.BusStop = bs;
		} else
		{
            TrafficWaypoint wp = col.GetComponent<TrafficWaypoint>();
            if (wp)
            {
                BusGameManager gameManager = GameManager.Instance() as BusGameManager;
                if (wp == gameManager.BeginRoute)
                {
                    Bus.StartBusRoute();
                } else if (wp == gameManager.EndRoute)
                {
                    Bus.FinishBusRoute();
                }

                Bus.OnBusTrigger(col);
            }
		}
	}
}
