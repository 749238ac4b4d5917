/*
 * Marks a spot that NPC agents walk to and counts the agents holding it; IsAvailable compares that
 * count with AgentLimit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NPCAgentTarget : MonoBehaviour {

	public int AgentLimit = 1;
	
	HashSet<NPCAgent> _agents = new HashSet<NPCAgent>();
	
	public bool IsAvailable() {
		return _agents.Count < AgentLimit; 
	}
	
	public bool IsAgentTarget(NPCAgent agent) {
		return _agents.Contains(agent);
	}
	
	/// <summary>
	/// Does not check the limit; a duplicate add returns false and counts once.
	/// </summary>
	public bool AddAgent(NPCAgent agent) {
		return _agents.Add(agent);
	}
	
	public bool RemoveAgent(NPCAgent agent) {
		return _agents.Remove(agent);
	}
	
	public int GetAgentCount() {
		return _agents.Count;
	}
}
