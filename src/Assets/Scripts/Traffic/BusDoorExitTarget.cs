/*
 * Hands a passenger leaving the bus to the bus's current stop and returns that stop's free waiting
 * target as its next goal.
 */
using UnityEngine;

public class BusDoorExitTarget : NPCMovementTarget {
    public BusInputManager Bus;

    //--------------------------------------------------------------------
    public override NPCMovementTarget GetNextTarget( NPCMovement npc ) {
        // With no stop, returns null before the passenger is removed.
        if ( Bus.BusStop == null ) {
            return null;
        }

        Bus.RemovePassenger( npc );

        var busStop = Bus.BusStop;
        busStop.AddPassenger( npc );

        var target = busStop.GetFreeWaitTarget();
        return target;
    }
}
