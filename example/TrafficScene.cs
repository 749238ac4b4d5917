using UnityEngine;

// BusPro's traffic sublevel (BusGameManager.TrafficSubLevel, loaded additively when traffic is on), as its scene file would hold
// it, on the level's roads (waypoints found by position): the traffic system with its cars, a spawn of UnityCar-driven cars, the
// lights of the crossing on the south street and of the west street before its junction, the give-ways and the speed limits.
public static partial class Scenes {
	public const int TrafficLayer = 11;

	static void RegisterTraffic() {
		Host.RegisterScene("BusPro_Traffic", () => {
			TrafficSystem ts = Add<TrafficSystem>(null, "TrafficSystem");
			ts.VehicleLimit = 2;
			ts.RemoveOtherDirection = -120f;   // cars driving away ahead go beyond 120 m: past the west street's lights
			ts.BodyColors = new[] { Paint("Red"), Paint("Blue"), Paint("White") };
			ts.Vehicles = new GameObject[6];
			for (int i = 0; i < ts.Vehicles.Length; i++)
				ts.Vehicles[i] = TrafficCar(i + 1);

			TrafficSpawn spawn = Add<TrafficSpawn>(null, "TrafficSpawn");
			spawn.Vehicles = new[] { LogicCarPrefab() };
			spawn.SpawnPoint = Waypoint(120f, 240f).transform;
			spawn.MaxVehicles = 2;

			TrafficManager lights = Add<TrafficManager>(null, "Crossing");
			lights.transform.position = P(80f, 0f);
			lights.Sets = new[] {
				new TrafficSet { Lights = new[] { Light(lights.gameObject, "LightEast", 4f), Light(lights.gameObject, "LightWest", -4f) }, Waypoints = new[] { Waypoint(80f, 0f) } },
				new TrafficSet { Lights = new TrafficLight[0], Waypoints = new TrafficWaypoint[0] } };   // the pedestrians' turn
			// the west street's lights (the pedestrians' turn first); the waypoint before their stop line gives way to it
			TrafficManager west = Add<TrafficManager>(null, "WestLights");
			west.transform.position = P(0f, 100f);
			west.CycleTime = 13f;
			west.Sets = new[] {
				new TrafficSet { Lights = new TrafficLight[0], Waypoints = new TrafficWaypoint[0] },
				new TrafficSet { Lights = new[] { Light(west.gameObject, "LightNorth", 4f) }, Waypoints = new[] { Waypoint(0f, 100f) } } };
			Waypoint(0f, 80f).AdditionalPriorities = new[] { Waypoint(0f, 100f) };

			Waypoint(20f, 120f).AdditionalPriorities = new[] { Waypoint(0f, 100f), Waypoint(0f, 120f) };
			// through a corner at 15 km/h, on the way to it 30; after it, cars head for the next waypoint itself (no turning in)
			foreach (TrafficWaypoint w in Object.FindObjectsOfType<TrafficWaypoint>())
				foreach (TrafficWaypoint d in w.Destinations)
					foreach (TrafficWaypoint after in d.Destinations)
						if (Vector3.Angle(d.transform.position - w.transform.position, after.transform.position - d.transform.position) > 30f) {
							d.SpeedLimit = 15f;
							w.SpeedLimit = System.Math.Min(w.SpeedLimit, 30f);
							after.TurnInCoeff = 0f;
						}
		});
	}

	static TrafficWaypoint Waypoint(float x, float z) {
		foreach (TrafficWaypoint wp in Object.FindObjectsOfType<TrafficWaypoint>())
			if ((wp.transform.position - P(x, z)).sqrMagnitude < 1f)
				return wp;
		return null;
	}

	static Material Paint(string name) {
		return new Material((Shader)null) { name = name };
	}

	// A light pole beside the crossing (x across the road) with its three lamps.
	static TrafficLight Light(GameObject parent, string name, float x) {
		TrafficLight l = Place(Add<TrafficLight>(parent, name), x, 0f, 0f);
		l.RedLight = Add<Light>(l.gameObject, "Red").gameObject;
		l.YellowLight = Add<Light>(l.gameObject, "Yellow").gameObject;
		l.GreenLight = Add<Light>(l.gameObject, "Green").gameObject;
		return l;
	}

	// A car of the traffic system: moved by SimpleTraffic, looking ahead with three rays for other traffic.
	static GameObject TrafficCar(int n) {
		GameObject car = Go(null, "TrafficCar" + n);
		Body(car);
		car.AddComponent<AudioSource>();
		SimpleTraffic st = car.AddComponent<SimpleTraffic>();
		st.Traffic = 1 << TrafficLayer;
		st.RaycastOrigin = Place(Go(car, "RaycastOrigin"), 0f, 0.7f, 3f);
		st.Raycast1 = Place(Go(car, "Raycast1"), -0.8f, 0.7f, 3f);
		st.Raycast2 = Place(Go(car, "Raycast2"), 0.8f, 0.7f, 3f);
		st.Wheels = new Transform[4];
		for (int i = 0; i < 4; i++)
			st.Wheels[i] = Place(Go(car, "Wheel" + (i + 1)), i % 2 == 0 ? -0.8f : 0.8f, 0.3f, i < 2 ? 1.3f : -1.3f);
		st.Body = Add<MeshRenderer>(car, "Body");
		st.Body.sharedMaterials = new[] { Paint("Glass"), Paint("Paint") };
		st.Body.gameObject.AddComponent<SimpleTrafficHelper>();
		car.SetActive(false);   // parked until the system spawns it
		return car;
	}

	// The TrafficSpawn's car: TrafficLogic drives it on the UnityCar parts (no automatic reverse: braking only stops it).
	static GameObject LogicCarPrefab() {
		return Prefab("TrafficLogicCar", p => {
			Body(p);
			p.AddComponent<Drivetrain>();
			p.AddComponent<Axles>();
			p.AddComponent<CarDynamics>();
			p.AddComponent<SoundController>();
			TrafficLogic tl = p.AddComponent<TrafficLogic>();
			tl.Layer = 1 << TrafficLayer;
			tl.RaycastOrigin = Place(Go(p, "RaycastOrigin"), 0f, 0.7f, 3f);
			tl.Suspendables = new GameObject[0];
			Add<TrafficLogicHelper>(p, "Body");
		});
	}

	static void Body(GameObject car) {
		car.layer = TrafficLayer;
		car.AddComponent<Rigidbody>();
		BoxCollider box = car.AddComponent<BoxCollider>();
		box.center = new Vector3(0f, 0.75f, 0f);
		box.size = new Vector3(1.8f, 1.5f, 4.2f);
	}
}
