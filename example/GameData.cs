/*
 * Builds the GameData prefab: a GameDataProperties object with two vehicles, the bus and the taxi.
 * Vehicle gives each one three paints and four upgrades as child objects. Level adds a level under
 * a vehicle with one MissionProperties child per tuple. Levels are chained through UnlockLevel:
 * City, then Country, then Uptown for the bus, and Downtown, then Race for the taxi.
 */
using UnityEngine;

// The GameData prefab: vehicles with their levels (and missions), paints and upgrades, as the project's prefab holds them.
public static partial class Scenes {
	/// <summary>
	/// The index also sets each upgrade's sprite name (Upgrade0 to Upgrade3) and its cost.
	/// </summary>
	static readonly string[] _upgrades = { "6th Gear", "Good Luck", "Brakes", "Power" };   // BusGameManager reads them by index

	public static GameObject GameDataPrefab() {
		return Prefab("GameData", p => {
			p.AddComponent<GameDataProperties>();

			// The bus costs nothing to unlock; the taxi, below, costs 500.
			VehicleProperties bus = Vehicle(p, 0, "City Bus", "Bus", 0);
			bus.Prefab = BusPrefab();
			LevelProperties city = Level(bus, 0, "City", "BusPro",
				(GameMode.eBus, "Drive the route: 3 stops", 3, 0), (GameMode.eBus, "Drive the route: 5 stops", 5, 0),
				(GameMode.eBus, "Drive the line: 2 stops", -1, 0), (GameMode.eFreedrive, "Free drive in the city", -1, 0));
			city.Missions[2].SpawnPoint = 0;   // the level's manual line 0 (no stop count: MaxStops -1)
			LevelProperties country = city.UnlockLevel = Level(bus, 1, "Country", "Country",
				(GameMode.eBus, "Country route: 3 stops", 3, 0), (GameMode.eBus, "Country route: 5 stops", 5, 0),
				(GameMode.eBus, "Country route: 8 stops", 8, 0), (GameMode.eFreedrive, "Free drive in the country", -1, 0));
			country.UnlockLevel = Level(bus, 2, "Uptown", "IWCity",   // the IW city's bus terminal
				(GameMode.eBus, "Terminal route: 2 stops", 2, 0), (GameMode.eBus, "Terminal route: 3 stops", 3, 0),
				(GameMode.eBus, "Terminal route: 4 stops", 4, 0), (GameMode.eFreedrive, "Free drive uptown", -1, 0));

			VehicleProperties taxi = Vehicle(p, 1, "Taxi", "Taxi", 500);
			taxi.Prefab = TaxiPrefab();
			LevelProperties town = Level(taxi, 0, "Downtown", "IWCity",
				(GameMode.eTaxi, "Drive 2 passengers", 2, 0), (GameMode.eTaxi, "Drive 4 passengers", 4, 0),
				(GameMode.eTaxi, "Drive 6 passengers", 6, 0), (GameMode.eFreedrive, "Free drive downtown", -1, 0));
			town.UnlockLevel = Level(taxi, 1, "Race", "Race",
				(GameMode.eRace, "Reach the finish", -1, 0), (GameMode.eRace, "Reach the finish", -1, 0),
				(GameMode.eRace, "Reach the finish", -1, 0), (GameMode.eFreedrive, "Free drive on the track", -1, 0));
			// The race level has day and night switching turned off.
			town.UnlockLevel.DayNight = false;
		});
	}

	static VehicleProperties Vehicle(GameObject data, int id, string name, string sprite, int unlockCost) {
		VehicleProperties v = Add<VehicleProperties>(data, name);
		v.ID = id;
		v.Name = name;
		v.SpriteName = sprite;
		v.UnlockCost = unlockCost;
		string[] paints = { "Default", "Red", "Blue" };
		for (int i = 0; i < paints.Length; i++) {
			PaintProperties pp = Add<PaintProperties>(v.gameObject, paints[i] + " Paint");
			pp.Name = paints[i] + " paint";
			pp.SpriteName = "Paint" + paints[i];
			// Paint costs go 0, 200, 400, so the Default paint is free.
			pp.UnlockCost = i * 200;
			pp.PaintData = new CustomPaintData[0];
		}
		for (int i = 0; i < _upgrades.Length; i++) {
			UpgradeProperties up = Add<UpgradeProperties>(v.gameObject, _upgrades[i]);
			up.Name = _upgrades[i];
			up.SpriteName = "Upgrade" + i;
			// Upgrade costs rise by 150: 100, 250, 400 and 550.
			up.UnlockCost = 100 + i * 150;
		}
		return v;
	}

	// A level with its missions: (mode, description, MaxStops, MinimumScore).
	static LevelProperties Level(VehicleProperties v, int id, string name, string scene, params (GameMode, string, int, int)[] missions) {
		LevelProperties l = Add<LevelProperties>(v.gameObject, name);
		l.LevelID = id;
		l.Name = name;
		l.SceneName = scene;
		l.Missions = new MissionProperties[missions.Length];
		for (int i = 0; i < missions.Length; i++) {
			MissionProperties m = l.Missions[i] = Add<MissionProperties>(l.gameObject, "Mission" + (i + 1));
			(m.Mode, m.Description, m.MaxStops, m.MinimumScore) = missions[i];
			if (scene == "IWCity")
				m.SpawnPoint = 0;   // the IW city's missions start in its cell 0_0
		}
		return l;
	}
}
