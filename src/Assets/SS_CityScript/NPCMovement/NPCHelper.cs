/*
 * Forwards Unity's renderer visibility callbacks to the assigned NPC's SetVisible.
 */
using UnityEngine;

public class NPCHelper : MonoBehaviour 
{
	public IWNPCMovement NPC = null;

	private void OnBecameVisible() 
	{
		NPC.SetVisible(true);
	}
	
	private void OnBecameInvisible() 
	{
		NPC.SetVisible(false);
	}
}
