/// <summary>
/// Movement target whose next target for an arriving NPC is chosen by the assigned Bus.
/// </summary>
public class BusPathFinderTarget : NPCMovementTarget
{
    public BusInputManager Bus;
    
	public override NPCMovementTarget GetNextTarget(NPCMovement npc)
	{
		return(Bus.FindPassengerTarget(this, npc));
	}
	
}
