/*
 * Component holding one mission's settings and its run result in Success; Level reads
 * LevelProperties from the direct parent on each access.
 */
using UnityEngine;

public class MissionProperties : MonoBehaviour {
	
	public string Description;
	public GameMode Mode = GameMode.eFreedrive;
	public bool ReachFinish = true;
	public int MinimumScore;
	public int SpawnPoint = -1;
	public int MaxStops = -1;
	public int MaxDistance = -1;

	private bool _success;
	
	public bool Success {
		get { return _success; }
		set { _success = value; }
	}
	
	/// <summary>
	/// Copies only the settings fields; Success keeps this object's own value.
	/// </summary>
	public void CopyFrom(MissionProperties m) {
		Description = m.Description;
		Mode = m.Mode;
		ReachFinish = m.ReachFinish;
		MinimumScore = m.MinimumScore;
		SpawnPoint = m.SpawnPoint;
		MaxStops = m.MaxStops;
		MaxDistance = m.MaxDistance;
	}
	
	public LevelProperties Level {
		get { return transform.parent.GetComponent<LevelProperties>(); }
	}
}
