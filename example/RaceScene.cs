using UnityEngine;

// The Race level (day only: its DayNight is off): a track loop with two checkpoint races on its long straights, each with
// its spawn (tagged SpawnPoint, also the free drive's start) and its checkpoints (the start line, then time and reward ones).
public static partial class Scenes {
	static void RegisterRace() {
		Host.RegisterScene("Race", () => {
			// the races first: their Start hides the checkpoints before the game manager's Start shows the first one
			CheckpointRace[] races = {
				Race("Race1", P(0, 0), 0f, (20, 0, 1), (120, 10, 2), (220, 5, 3), (380, 7, 5)),
				Race("Race2", P(200, 400), 180f, (20, 0, 1), (200, 12, 3), (380, 8, 5)) };
			BusGameManager gm = Level<BusGameManager>(false);
			gm.Races = races;
			gm.LocalSpawnPoints = new[] { races[0].Spawn.gameObject, races[1].Spawn.gameObject };
			Roads(25f, new[] { P(0, 0), P(0, 400), P(200, 400), P(200, 0) });
		});
	}

	// A race from the spawn straight ahead (yaw): checkpoints (metres ahead, TimeLimit, Reward), each a trigger across the road.
	static CheckpointRace Race(string name, Vector3 spawn, float yaw, params (float, float, int)[] checkpoints) {
		CheckpointRace race = Add<CheckpointRace>(null, name);
		Transform t = race.transform;
		t.position = spawn;
		t.rotation = Quaternion.Euler(0f, yaw, 0f);
		race.Spawn = Place(Go(race.gameObject, "Spawn"), 0f, 0f, 0f);
		race.Spawn.tag = "SpawnPoint";
		race.Checkpoints = new Checkpoint[checkpoints.Length];
		for (int i = 0; i < checkpoints.Length; i++) {
			Checkpoint cp = race.Checkpoints[i] = Place(Add<Checkpoint>(race.gameObject, "Checkpoint" + i), 0f, 2f, checkpoints[i].Item1);
			(cp.TimeLimit, cp.Reward) = (checkpoints[i].Item2, checkpoints[i].Item3);
			BoxCollider box = cp.gameObject.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.size = new Vector3(12f, 6f, 2f);
		}
		return race;
	}
}
