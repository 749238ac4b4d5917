/*
 * On arrival at the bus door, runs the base finish and then registers the NPC as a bus passenger.
 */
using UnityEngine;

public class BusDoorTarget : BusPathFinderTarget {

    //--------------------------------------------------------------------
    public override void Finish( NPCMovement npc ) {
        base.Finish( npc );
        Bus.AddPassenger( npc );
    }
}
