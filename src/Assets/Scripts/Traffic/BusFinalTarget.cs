/*
 * Settles a passenger at its final spot in the bus: after the base finish it disables the
 * character controller if present, hands over the hand IK transforms and sets the Sit animator
 * flag.
 */
using UnityEngine;

public class BusFinalTarget : NPCMovementTarget {
    public BusInputManager Bus;
    public Transform RightHandIK;
    public Transform LeftHandIK;
    public bool Sit = false;

    //--------------------------------------------------------------------
    public override void Finish( NPCMovement npc ) {
        base.Finish( npc );

        var chrCtrl = npc.GetComponent<CharacterController>();
        if ( chrCtrl ) {
            chrCtrl.enabled = false;
        }

        npc.LeftHandIK = LeftHandIK;
        npc.RightHandIK = RightHandIK;
        npc.SetAnimatorVariable( "Sit", Sit );
    }
}
