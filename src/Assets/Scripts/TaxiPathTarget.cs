/*
 * Waypoint leading to its sole next target; with zero or several, the path ends.
 */
using UnityEngine;

public class TaxiPathTarget : NPCMovementTarget {

    public override NPCMovementTarget GetNextTarget(NPCMovement npc) {
        if (NextTargets.Length == 1) {
            return NextTargets[0];
        }
        return null;
    }
}
