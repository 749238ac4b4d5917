/*
 * Ends a boarding passenger's path; with ChangeParent set, it seats the passenger at this
 * transform under Parent, starts the sitting animation and adds it to Bus.
 */
using UnityEngine;

public class TaxiDoorTarget : BusPathFinderTarget {

    public override NPCMovementTarget GetNextTarget(NPCMovement npc) {
        return null;
    }

    public override void Finish(NPCMovement npc) {
		if(ChangeParent) {
	        npc.transform.position = transform.position;
			npc.transform.rotation = transform.rotation;
	        npc.transform.parent = Parent;
	        (npc as NPCTaxiMovement).StartSitCarAnimation(true);
            Bus.AddPassenger(npc);
		}
    }
}
