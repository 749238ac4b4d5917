using System.Collections.Generic;
using UnityEngine;

// The level scenes, as their scene files would hold them. Builders for every level: Level (the game manager with the
// in-game UI, the player inputs and the cameras), Roads (a waypoint network of one-way loops), BusStop, BusLevel (all of it
// for a bus route). BusPro and Country are bus levels; their _Night variants have Night on.
public static partial class Scenes {
	static void RegisterLevels() {
		foreach (string night in new[] { "", "_Night" }) {
			bool n = night.Length > 0;
			// the city: an outer loop with a street through the middle (the upper block is a loop of its own)
			Host.RegisterScene("BusPro" + night, () => BusPro(BusLevel<BusGameManager>(n, 20f,
				new[] { new[] { P(0, 0), P(0, 120), P(0, 240), P(160, 240), P(160, 120), P(160, 0) }, new[] { P(160, 120), P(0, 120), P(0, 240), P(160, 240) } },
				P(0, 60), P(80, 240), P(80, 120), P(160, 60))).TrafficSubLevel = "BusPro_Traffic");
			// the country: a long loop with a village road across
			Host.RegisterScene("Country" + night, () => BusLevel<CountryGameManager>(n, 25f,
				new[] { new[] { P(0, 0), P(0, 300), P(400, 300), P(400, 0) }, new[] { P(0, 0), P(0, 150), P(400, 150), P(400, 0) } },
				P(0, 100), P(200, 300), P(200, 150), P(400, 50)));
		}
	}

	static Vector3 P(float x, float z) {
		return new Vector3(x, 0f, z);
	}

	// A bus level: Level<T> with BusProRoute and the passengers, the roads (see Roads), a bus stop at the waypoint nearest to
	// each stop point, the start (tagged SpawnPoint) at the first point, and the IW manager without a map (free drive asks it).
	public static T BusLevel<T>(bool night, float step, Vector3[][] loops, params Vector3[] stops) where T : BusGameManager {
		T gm = Level<T>(night);
		gm.gameObject.AddComponent<BusProRoute>();
		gm.Passengers = new[] { PassengerPrefab() };
		List<TrafficWaypoint> roads = Roads(step, loops);
		GameObject parent = Go(null, "BusStops");
		for (int i = 0; i < stops.Length; i++) {
			TrafficWaypoint near = roads[0];
			foreach (TrafficWaypoint wp in roads)
				if ((wp.transform.position - stops[i]).sqrMagnitude < (near.transform.position - stops[i]).sqrMagnitude)
					near = wp;
			BusStop(parent, near, i + 1);
		}
		roads[0].tag = "SpawnPoint";
		gm.LocalSpawnPoints = new[] { roads[0].gameObject };
		IWManager iw = Add<IWManager>(null, "IWManager");
		iw.CellPrefabs = iw.Assets = new GameObject[0];
		return gm;
	}

	// What every level holds: the game manager T (with PerformanceStats) on "_GameManager_", the light, the main camera (follow,
	// free view, top view) and the photo camera, the in-game UI (GameMenuHelper buttons, quit confirmation, score, speed and time
	// labels, notification, replay panel, overlay, stats label) and one PlayerInput object per input mode (InputMode order).
	public static T Level<T>(bool night) where T : BusGameManager {
		T gm = Add<T>(null, "_GameManager_");
		gm.GameDataPrefab = GameDataPrefab();
		gm.Night = night;
		gm.AdditiveLevels = new string[0];
		gm.Races = new CheckpointRace[0];
		gm.EffectMaterial = new Material((Shader)null);
		gm.EffectShaders = new[] { Shader.Find("Medium"), Shader.Find("Low") };
		PerformanceStats perf = gm.gameObject.AddComponent<PerformanceStats>();
		gm.DirectionalLight = Add<Light>(null, "Directional Light");
		gm.DirectionalLight.intensity = night ? 0.1f : 1f;

		GameObject cam = Go(null, "Main Camera");
		cam.tag = "MainCamera";
		gm.MainCamera = cam.AddComponent<Camera>();
		cam.AddComponent<AudioListener>();
		cam.AddComponent<CameraSmoothFollow>();
		cam.AddComponent<CameraFreeView>().enabled = false;
		cam.AddComponent<CameraTopFollow>().enabled = false;
		Tween<TweenTransform>(cam, 1f);   // to and from the stop cameras
		gm.PhotoCamera = Add<Camera>(null, "PhotoCamera");

		GameObject ui = Go(null, "UI Root");
		ui.AddComponent<UIPanel>();
		GameMenuHelper menu = Add<GameMenuHelper>(ui, "GameMenu");
		GameObject m = menu.gameObject;
		menu.ExitButton = Button(m, "Exit", null, null);
		menu.PausePhoto = Button(m, "Photo", null, null);
		menu.DriverCamera = Button(Go(m, "CameraPanel"), "Camera", null, null);
		menu.CameraName = Label(menu.DriverCamera.gameObject, "CameraName");
		menu.Headlights = Button(m, "Headlights", null, null);
		menu.DevCompleteMission = Button(m, "CompleteMission", null, null);
		GameObject quit = gm.QuitConfirm = Go(ui, "QuitConfirm");
		Label(quit, "QuitText", "Quit to the menu?");
		menu.QuitYes = Button(quit, "Yes", null, null);
		menu.QuitNo = Button(quit, "No", null, null);
		quit.SetActive(false);

		gm.ScoreLabel = Label(ui, "Score", "0");
		Tween<TweenScale>(gm.ScoreLabel.gameObject, 0.25f);
		gm.SpeedLabel = Label(ui, "Speed");
		gm.TimeLabel = Label(ui, "Time");
		gm.TimeLabel.gameObject.SetActive(false);
		gm.DebugLabel = Label(ui, "Debug");
		GameObject note = Go(ui, "Notification");
		note.AddComponent<UILabel>();
		Tween<TweenPosition>(note, 0.25f);
		gm.Notification = note.AddComponent<SSNotification>();
		gm.Replay = Go(ui, "Replay");
		gm.ReplaySlider = Slider(gm.Replay, "ReplaySlider");
		gm.ReplayCameras = new[] { Toggle(gm.Replay, "ReplayCamera1", 3, null, null, 0, "1"), Toggle(gm.Replay, "ReplayCamera2", 3, null, null, 1, "2") };
		gm.ReplayContinue = Button(gm.Replay, "Continue", null, null);
		menu.ReplayPhoto = Button(gm.Replay, "ReplayPhoto", null, null);
		gm.Replay.SetActive(false);
		GameObject overlay = Go(ui, "Overlay");
		overlay.AddComponent<UISprite>();
		gm.Overlay = Tween<TweenAlpha>(overlay, 0.5f);   // black → clear as the level shows
		gm.Overlay.from = 1f;
		gm.Overlay.to = 0f;
		perf.StatsLabel = Label(ui, "Stats");

		AxisPlayerInput axis = Controls<AxisPlayerInput>(ui, "AxisInput");
		axis.Steering = Slider(axis.gameObject, "Steering");
		axis.Accelerator = Slider(axis.gameObject, "Accelerator");
		axis.Steering.value = axis.Accelerator.value = 0.5f;
		axis.SteerObject = Touch(axis.Steering.gameObject, "Horizontal", 0f);
		axis.AccelObject = Touch(axis.Accelerator.gameObject, "Vertical", 0f);
		TiltPlayerInput tilt = Controls<TiltPlayerInput>(ui, "TiltInput");
		tilt.AccelObject = Pedal(tilt, "Accelerator", "Vertical", 1f);
		tilt.BrakeObject = Pedal(tilt, "Brake", "Vertical", -1f);
		ButtonPlayerInput buttons = Controls<ButtonPlayerInput>(ui, "ButtonInput");
		buttons.AccelObject = Pedal(buttons, "Accelerator", "Vertical", 1f);
		buttons.BrakeObject = Pedal(buttons, "Brake", "Vertical", -1f);
		buttons.SteerLeftObject = Pedal(buttons, "SteerLeft", "Horizontal", -1f);
		buttons.SteerRightObject = Pedal(buttons, "SteerRight", "Horizontal", 1f);
		gm.PlayerInput = new PlayerInput[] { axis, tilt, buttons };
		return gm;
	}

	// The on-screen controls of one input mode, with the doors, indicator and horn buttons every mode has.
	static T Controls<T>(GameObject ui, string name) where T : PlayerInput {
		T input = Add<T>(ui, name);
		GameObject go = input.gameObject;
		input.Doors = Button(go, "Doors", input, "OnDoorsButton").gameObject;
		input.DirLeft = Button(go, "DirLeft", input, "OnDirLeft").gameObject;
		input.DirLeft.AddComponent<UISprite>();
		input.DirRight = Button(go, "DirRight", input, "OnDirRight").gameObject;
		input.DirRight.AddComponent<UISprite>();
		input.Horn = Add<UISprite>(go, "Horn").gameObject;
		return input;
	}

	static GameObject Pedal(PlayerInput input, string name, string axis, float sign) {
		return Touch(Add<UISprite>(input.gameObject, name).gameObject, axis, sign);
	}

	static GameObject Touch(GameObject control, string axis, float sign) {
		AxisTouch t = control.AddComponent<AxisTouch>();
		t.Axis = axis;
		t.Sign = sign;
		return control;
	}

	// The road network: one-way loops through the corner points, a waypoint (with its trigger) every `step` metres, each
	// facing the way on and leading to the next; loops join where they pass the same point. Roads/Street<n>/Lane/<waypoint>,
	// with the DirectionsPos of the street's direction arrows at its end.
	public static List<TrafficWaypoint> Roads(float step, params Vector3[][] loops) {
		GameObject roads = Go(null, "Roads");
		Dictionary<(int, int), TrafficWaypoint> at = new Dictionary<(int, int), TrafficWaypoint>();
		List<TrafficWaypoint> all = new List<TrafficWaypoint>();
		foreach (Vector3[] loop in loops)
			for (int i = 0; i < loop.Length; i++) {
				Vector3 a = loop[i], b = loop[(i + 1) % loop.Length];
				int n = System.Math.Max(1, Mathf.RoundToInt((b - a).magnitude / step));
				GameObject lane = null;
				TrafficWaypoint prev = null;
				for (int k = 0; k <= n; k++) {
					Vector3 pos = Vector3.Lerp(a, b, (float)k / n);
					(int, int) key = (Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.z));
					TrafficWaypoint wp;
					if (!at.TryGetValue(key, out wp)) {
						if (lane == null) {
							GameObject street = Go(roads, "Street" + roads.transform.childCount);
							Go(street, "DirectionsPos").transform.position = b + Vector3.up * 5f;
							lane = Go(street, "Lane");
						}
						// the first one past a corner of its loop is named for the turn (the bus's direction arrows read it)
						float turn = Vector3.Cross(a - loop[(i + loop.Length - 1) % loop.Length], b - a).y;
						wp = at[key] = Add<TrafficWaypoint>(lane, "wp" + all.Count + (k != 1 ? "" : turn > 1f ? "Right" : turn < -1f ? "Left" : ""));
						wp.transform.position = pos;
						wp.transform.rotation = Quaternion.LookRotation(b - a);
						BoxCollider box = wp.gameObject.AddComponent<BoxCollider>();
						box.isTrigger = true;
						box.size = new Vector3(8f, 4f, 1f);
						all.Add(wp);
					}
					else if (k == n && i < loop.Length - 1 && Vector3.Angle(wp.transform.forward, b - a) > 45f)   // a road joining from the side: face between the ways in (vehicles pass a waypoint facing less than 90° off)
						wp.transform.rotation = Quaternion.LookRotation(wp.transform.forward + (b - a).normalized);
					if (prev != null && System.Array.IndexOf(prev.Destinations, wp) < 0) {
						List<TrafficWaypoint> to = new List<TrafficWaypoint>(prev.Destinations) { wp };
						prev.Destinations = to.ToArray();
					}
					prev = wp;
				}
			}
		return all;
	}

	// A bus stop on the right of the waypoint (renamed busstop<n>, as BusProRoute finds stops): BusStops/BusStop<n> with the
	// trigger area, five waiting spots (room for those getting off) and the stop effect.
	public static BusStopTriggerArea BusStop(GameObject parent, TrafficWaypoint wp, int n) {
		wp.name = "busstop" + n;
		GameObject stop = Go(parent, "BusStop" + n);
		BusStopTriggerArea area = Add<BusStopTriggerArea>(stop, "Area");
		BoxCollider box = area.gameObject.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3(8f, 4f, 16f);
		Waiting(area, stop, 5);
		stop.transform.position = wp.transform.position + wp.transform.right * 4f;
		stop.transform.rotation = wp.transform.rotation;
		return area;
	}

	// What a stop area holds: the stop effect and `spots` waiting spots 2 m apart, 3 m back from the kerb.
	static void Waiting(BusStopTriggerArea area, GameObject stop, int spots) {
		area.StopEffect = Add<ParticleSystem>(stop, "StopEffect").gameObject;
		area.Avatars = new NPCMovement[0];
		area.WaitingSpots = new NPCMovementTarget[spots];
		for (int i = 0; i < spots; i++) {
			area.WaitingSpots[i] = Place(Add<NPCMovementTarget>(stop, "Spot" + (i + 1)), 3f, 0f, 2f * i - (spots - 1), 0f, 270f);
			area.WaitingSpots[i].NextTargets = new NPCMovementTarget[0];
		}
	}
}

// The player's finger on an on-screen control, from the host's axis (`axis Vertical 1`): the control is held while the axis
// points its way (Sign 1 or -1; 0: either way); a held slider follows the axis (-1..1 → 0..1).
public class AxisTouch : MonoBehaviour {
	public string Axis;
	public float Sign;
	bool _held;

	void Update() {
		float v = Input.GetAxis(Axis);
		bool held = Sign == 0f ? v != 0f : v * Sign > 0f;
		if (held != _held)
			UICamera.Press(gameObject, _held = held);
		UISlider slider = GetComponent<UISlider>();
		if (held && slider != null)
			slider.value = 0.5f + v / 2f;
	}
}
