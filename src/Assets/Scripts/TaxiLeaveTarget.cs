/*
 * Exit waypoint that asks Taxi for each next step and clears ChangeParent once a passenger
 * finishes at it.
 */
using UnityEngine;

public class TaxiLeaveTarget : NPCMovementTarget {
    public TaxiInputManager Taxi;

    public override NPCMovementTarget GetNextTarget(NPCMovement npc) {
        return Taxi.FindNextLeaveTarget(this, npc);
    }

    public override void Finish(NPCMovement npc) {
        base.Finish(npc);
        ChangeParent = false;
    }
}
