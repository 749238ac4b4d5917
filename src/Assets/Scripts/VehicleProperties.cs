using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

// Extra trailer/joint section of a vehicle: material slots of its lights (-1 = none).
[Serializable]
public class ExtraSection {
	public int PaintDataIdx = -1;
	public int BrakePaintSlot = -1;
	public int ReversePaintSlot = -1;
	public int DirLeftSlot = -1;
	public int DirRightSlot = -1;
}

// One vehicle of the game data: its unlock cost and XP, its levels (with missions), paints and upgrades
// (children of this object, collected at Awake when not set), and the player's saved state of it (Data).
public class VehicleProperties : MonoBehaviour {
	public int ID;
	public string Name;
	public string SpriteName;
	public int UnlockCost;
	public int XP;
	public GameObject Prefab;

	public int BrakePaintSlot = -1;
	public int ReversePaintSlot = -1;
	public int DirLeftSlot = -1;
	public int DirRightSlot = -1;
	public ExtraSection[] Sections;

	public LevelProperties[] Levels;
	public PaintProperties[] Paints;
	public UpgradeProperties[] Upgrades;

	public int ActiveLevel;
	public int ActivePaint;
	[HideInInspector]
	public int DataIdx;

	/// <summary>
	/// Arrays set in the inspector are kept; only a null or empty one is filled from the children,
	/// inactive ones included, in hierarchy order. The saved "levels" and "upgrades" lists are
	/// matched to these arrays by position.
	/// </summary>
	void Awake() {
		if (Levels == null || Levels.Length == 0)
			Levels = GetComponentsInChildren<LevelProperties>(true);
		if (Paints == null || Paints.Length == 0)
			Paints = GetComponentsInChildren<PaintProperties>(true);
		if (Upgrades == null || Upgrades.Length == 0)
			Upgrades = GetComponentsInChildren<UpgradeProperties>(true);
	}

	/// <summary>
	/// ActiveLevel is not range-checked, so a saved value outside Levels throws here.
	/// </summary>
	public LevelProperties GetActiveLevel() {
		return Levels[ActiveLevel];
	}

	// A successful mission: the next mission of the active level opens (and is selected);
	// after the level's last mission its UnlockLevel opens.
	public void AdvanceMission() {
		LevelProperties level = GetActiveLevel();
		int next = level.ActiveMission + 1;
		if (next < level.Missions.Length) {
			level.ActiveMission = next;
			if (level.MaxMission < next)
				level.MaxMission = next;
		}
		else if (level.UnlockLevel != null && level.UnlockLevel.MaxMission < 0) {
			level.UnlockLevel.MaxMission = 0;
			level.UnlockLevel.ActiveMission = 0;
		}
	}

	// Saved state: { id, xp, level, paint, levels: [LevelProperties.Data...], upgrades: [bool...] }
	public object Data {
		get {
			// ID is written but the setter never reads it back. Order matters: the lists follow
			// the array order, so reordering child objects mismatches older saves.
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("id", ID);
			data.Add("xp", XP);
			data.Add("level", ActiveLevel);
			data.Add("paint", ActivePaint);
			List<object> levels = new List<object>();
			foreach (LevelProperties l in Levels)
				levels.Add(l.Data);
			data.Add("levels", levels);
			List<object> upgrades = new List<object>();
			foreach (UpgradeProperties u in Upgrades)
				upgrades.Add(u.Active);
			data.Add("upgrades", upgrades);
			return data;
		}
		set {
			// Anything that is not a dictionary is ignored. A missing key leaves its field
			// unchanged. Entries beyond either array are dropped, and level entries with fewer
			// than three items are skipped.
			IDictionary data = value as IDictionary;
			if (data == null)
				return;
			if (data.Contains("xp"))
				XP = SSTools.GetDictInt("xp", data);
			if (data.Contains("level"))
				ActiveLevel = SSTools.GetDictInt("level", data);
			if (data.Contains("paint"))
				ActivePaint = SSTools.GetDictInt("paint", data);
			IList levels = data.Contains("levels") ? data["levels"] as IList : null;
			for (int i = 0; levels != null && i < levels.Count && i < Levels.Length; i++) {
				IList l = levels[i] as IList;
				if (l != null && l.Count >= 3)
					Levels[i].Data = l;
			}
			IList upgrades = data.Contains("upgrades") ? data["upgrades"] as IList : null;
			for (int i = 0; upgrades != null && i < upgrades.Count && i < Upgrades.Length; i++)
				Upgrades[i].Active = upgrades[i] is bool && (bool)upgrades[i];
		}
	}
}
