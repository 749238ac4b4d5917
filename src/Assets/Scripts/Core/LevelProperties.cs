/*
 * Holds a level's settings and mission list, and exposes its progress as a list of LevelID,
 * ActiveMission, MaxMission and DayTime through Data. Assigning Data clamps the mission indices to
 * the Missions array, and reaching the last mission opens the first mission of UnlockLevel.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class LevelProperties : MonoBehaviour
{
	public int LevelID;
	public string Name;
	public string SceneName;
	public int ActiveMission;
	public int MaxMission = -1;
	public bool DayNight = true;
	public bool Locked;
	public int DayTime;
	public LevelProperties UnlockLevel;
	public MissionProperties[] Missions;

	public IList Data
	{
		get
		{
			List<int> dataList = new List<int>(4)
			{
				LevelID,
				ActiveMission,
				MaxMission,
				DayTime,
			};
			return dataList;
		}

		set
		{
			LevelID = Convert.ToInt32(value[0]);

			ActiveMission = Convert.ToInt32(value[1]);
			// With three Missions, a stored 5 becomes 2 and a stored -1 becomes 0.
			if (ActiveMission >= Missions.Length)
			{
				ActiveMission = Missions.Length - 1;
			}
			if (ActiveMission < 0)
			{
				ActiveMission = 0;
			}

			MaxMission = Convert.ToInt32(value[2]);

			// The unlock level is touched only if it has no progress yet, which is shown by
			// MaxMission below 0.
			if (MaxMission >= Missions.Length)
			{
				MaxMission = Missions.Length - 1;
				if(UnlockLevel != null)
				{
					if(UnlockLevel.MaxMission < 0)
					{
						UnlockLevel.ActiveMission = 0;
						UnlockLevel.MaxMission = 0;
					}
				}
			}

			// A three-element list leaves DayTime unchanged.
			if(value.Count > 3)
			{
				DayTime = Convert.ToInt32(value[3]);
			}
		}
	}

	public void CopyLevelProps()
	{
	}
}
