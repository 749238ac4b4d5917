using UnityEngine;

// The vehicle prefabs the GameData vehicles name, and the passenger and sign prefabs the levels spawn, as the project's prefabs hold them.
public static partial class Scenes {
	public static GameObject BusPrefab() {
		return Prefab("CityBus", p => Vehicle<BusInputManager>(p, 12f, 3));
	}

	public static GameObject TaxiPrefab() {
		return Prefab("Taxi", p => TaxiParts(Vehicle<TaxiInputManager>(p, 4.5f, 1)));
	}

	// A player vehicle of that length (m), driven by T on the UnityCar parts: body, trigger, lights, sounds, the driving cameras
	// (0 follow, 1 driver's free view, 2 top, 3 door), the stop and replay cameras, the doors with the path to the seats and the exit.
	public static T Vehicle<T>(GameObject v, float length, int seats) where T : BusInputManager {
		float front = length / 2f;
		v.AddComponent<Rigidbody>().mass = 1000f * length;
		BoxCollider body = v.AddComponent<BoxCollider>();
		body.center = new Vector3(0f, 1.5f, 0f);
		body.size = new Vector3(2.5f, 3f, length);
		Drivetrain dt = v.AddComponent<Drivetrain>();
		dt.autoReverse = true;
		v.AddComponent<Axles>();
		v.AddComponent<CarDynamics>().centerOfMass = Go(v, "CenterOfMass").transform;
		v.AddComponent<BrakeLights>();
		v.AddComponent<TurnSignals>();
		ReverseLights rl = v.AddComponent<ReverseLights>();
		rl.ReverseMat = new Material((Shader)null) { name = "ReverseLights" };
		rl.InitialIntensity = 1f;
		v.AddComponent<CarCameras>();
		CameraSettings cs = v.AddComponent<CameraSettings>();
		cs.Distance = length + 4f;
		cs.Height = 5f;
		T im = v.AddComponent<T>();
		im.drivetrain = dt;
		Add<SteeringWheel>(v, "SteeringWheel");
		BoxCollider trigger = Add<BoxCollider>(v, "BusTrigger");
		trigger.tag = "IWTrigger";   // what the IW city's effect triggers react to
		trigger.isTrigger = true;
		trigger.center = body.center;
		trigger.size = body.size;
		trigger.gameObject.AddComponent<BusTrigger>().Bus = im;

		im.DrivingCameras = new[] {
			Place(Go(v, "FollowCamera"), 0f, 5f, -cs.Distance),
			Place(Go(v, "DriverCamera"), -0.6f, 2.4f, front - 1.5f),
			Place(Go(v, "TopCamera"), 0f, 20f, -8f, 60f),
			Place(Go(v, "DoorCamera"), 4f, 2.5f, front + 3f, 10f, 200f) };
		im.DrivingCameras[1].tag = "FirstPersonCamera";
		im.DrivingCameras[2].tag = "TopCamera";
		im.StopCameras = new[] { im.DrivingCameras[3], Place(Go(v, "StopCamera"), 5f, 3f, 0f, 10f, 270f) };
		im.ToCameraPos = Go(v, "ToCameraPos").transform;
		im.FromCameraPos = Go(v, "FromCameraPos").transform;
		// the replay after a hit: the vehicle's recorder and two hit cameras (one follows the person hit, one looks back at the front)
		SceneRecorder rec = v.AddComponent<SceneRecorder>();
		rec.Objects = new[] { v.transform };
		rec.Recursive = false;
		im.HitCameras = new[] { Cam(v, "HitCamera"), Place(Cam(v, "HitCamera2"), 5f, 3f, front + 8f, 10f, 210f) };
		im.HitCameras[0].gameObject.AddComponent<CameraSmoothFollow>().enabled = false;
		im.ReplayCameras = new[] { Cam(v, "ReplayCamera1"), Cam(v, "ReplayCamera2") };

		im.Headlamps = new[] { Lamp(v, "HeadlampLeft"), Lamp(v, "HeadlampRight") };
		im.InteriorLights = new[] { Add<Light>(v, "InteriorLight") };
		im.InteriorLights[0].enabled = false;
		GameObject mirrors = Go(v, "Mirrors");
		mirrors.SetActive(false);
		im.InteriorObjects = new[] { mirrors };
		MeshRenderer shell = Add<MeshRenderer>(v, "Body");
		im.ExteriorObjects = new[] { shell.gameObject };
		im.ShadowCasters = new Renderer[] { shell };
		im.Dashboard = Add<VehicleDashboard>(v, "Dashboard");
		GameObject needle = Go(im.Dashboard.gameObject, "Needle");
		needle.SetActive(false);
		im.Dashboard.Needles = new[] { needle };
		im.DoorsAnimator = Add<Animator>(v, "Doors");
		im.DoorsAudio = im.DoorsAnimator.gameObject.AddComponent<AudioSource>();
		im.DoorsAnimator.gameObject.AddComponent<BusDoorCallback>().Bus = im;   // the doors animation's event receiver
		im.AdditionalDoors = new Animator[0];
		im.HornAudio = Add<AudioSource>(v, "Horn");
		im.BodyParts = new string[0];
		im.DirectionPrefabs = new[] { Sign("ArrowLeft"), Sign("ArrowRight"), Sign("ArrowStraight") };
		im.FinishPrefab = Sign("Finish");

		// passengers: door → aisle → a seat; leaving: the exit (all at ground level: walkers keep their height)
		im.FinalTargets = new NPCMovementTarget[seats];
		for (int i = 0; i < seats; i++) {
			BusFinalTarget seat = Place(Add<BusFinalTarget>(v, "Seat" + (i + 1)), -0.6f, 0f, front - 3f - 1.5f * i);
			seat.Bus = im;
			seat.Sit = seat.SnapFinalTarget = true;
			seat.NextTargets = new NPCMovementTarget[0];
			im.FinalTargets[i] = seat;
		}
		BusPathFinderTarget aisle = Place(Add<BusPathFinderTarget>(v, "Aisle"), 0f, 0f, 0f);
		aisle.Bus = im;
		aisle.NextTargets = im.FinalTargets;
		BusDoorTarget door = Place(Add<BusDoorTarget>(v, "Door"), 1.4f, 0f, front - 1.5f);
		door.Bus = im;
		door.ChangeParent = true;
		door.Parent = v.transform;
		door.NextTargets = new NPCMovementTarget[] { aisle };
		im.BusDoorAreas = new NPCMovementTarget[] { door };
		BusDoorExitTarget exit = Place(Add<BusDoorExitTarget>(v, "Exit"), 2.5f, 0f, front - 1.5f);
		exit.Bus = im;
		exit.NextTargets = new NPCMovementTarget[0];
		im.LeaveTargets = new NPCMovementTarget[] { exit };
		return im;
	}

	// A waiting pedestrian the bus stops spawn.
	public static GameObject PassengerPrefab() {
		return Prefab("Passenger", p => {
			p.AddComponent<Tag>();
			Walker<NPCBusMovement>(p);
		});
	}

	// A sign shown in the world (direction arrows, the finish).
	static GameObject Sign(string name) {
		return Prefab(name, p => p.AddComponent<MeshRenderer>());
	}

	static T Place<T>(T c, float x, float y, float z, float pitch = 0f, float yaw = 0f) where T : Component {
		c.transform.localPosition = new Vector3(x, y, z);
		c.transform.localRotation = Quaternion.Euler(pitch, yaw, 0f);
		return c;
	}
	static Transform Place(GameObject go, float x, float y, float z, float pitch = 0f, float yaw = 0f) {
		return Place(go.transform, x, y, z, pitch, yaw);
	}

	// A replay camera: off until a replay; tagged MainCamera, as the one showing then is Camera.main (the replay photo takes its view).
	static Camera Cam(GameObject parent, string name) {
		Camera c = Add<Camera>(parent, name);
		c.tag = "MainCamera";
		c.gameObject.SetActive(false);
		return c;
	}

	static GameObject Lamp(GameObject parent, string name) {
		GameObject go = Add<Light>(parent, name).gameObject;
		go.SetActive(false);
		return go;
	}
}
