/*
 * Acts as a waypoint that keeps a list of NPCs registered by Begin until Finish removes them, and
 * picks a random successor waypoint, or null when none exist.
 */
using UnityEngine;
using System.Collections.Generic;

public class NPCMovementTarget : MonoBehaviour 
{
	public NPCMovementTarget[] NextTargets = null;
	public bool ChangeParent = false;
	public Transform Parent = null;
	public bool SnapFinalTarget = false;
	public float MinDistance = 0.5f;
	
	protected List<NPCMovement> _npcs = new List<NPCMovement>();
	
	public virtual NPCMovementTarget GetNextTarget(NPCMovement npc)
	{
		if(NextTargets == null || NextTargets.Length == 0)
		{
			return null;
		}
		else
		{
			// Integer Random.Range excludes its upper bound, so each index from 0 to Length-1 can
			// be chosen.
			return NextTargets[Random.Range(0, NextTargets.Length)];
		}
	}
	
	public virtual void Finish(NPCMovement npc)
	{
		_npcs.Remove(npc);
	}
	
	public virtual void Begin(NPCMovement npc)
	{
		_npcs.Add(npc);
	}
	
	public virtual void Reset()
	{}

}
