using System.Linq;
using UnityEngine;

// What the BusPro level holds besides the roads and stops (see LevelScene.cs): the manual line and the pedestrians; and the
// ragdoll every walker (pedestrian or passenger) falls as.
public static partial class Scenes {
	/// <summary>
	/// Each point stands for one stop: the waypoint and the stop trigger nearest to it are paired
	/// up. Stops keep array order, so the middle street's stop is served before the top street's.
	/// </summary>
	static BusGameManager BusPro(BusGameManager gm) {
		// the line the missions with a SpawnPoint and no stop count drive: down the east street, right into the middle
		// street's stop, round by the west street to the top street's stop, on to its end
		ManualBusRoute line = new ManualBusRoute { Start = Nearest<TrafficWaypoint>(P(160, 200)), End = Nearest<TrafficWaypoint>(P(140, 240)) };
		line.Stops = new[] { P(80, 120), P(80, 240) }.Select(s => new ManualStopData {
			Waypoint = Nearest<TrafficWaypoint>(s), Stop = Nearest<BusStopTriggerArea>(s) }).ToArray();
		gm.gameObject.AddComponent<ManualRoutes>().Routes = new[] { line };
		Pedestrian(gm, P(-6, 8), P(-6, 20));
		Pedestrian(gm, P(60, 113), P(100, 113));
		return gm;
	}

	/// <summary>
	/// Scans every live object of type T and compares squared distances, which give the same order
	/// as real distances. With no such object, First throws.
	/// </summary>
	static T Nearest<T>(Vector3 p) where T : Component {
		return Object.FindObjectsOfType<T>().OrderBy(c => (c.transform.position - p).sqrMagnitude).First();
	}

	// A pedestrian walking (NavMeshAgent) from target to target, facing on at each, and looking at the player's view (the main
	// camera, behind the bus) within 40 m.
	static void Pedestrian(BusGameManager gm, params Vector3[] targets) {
		GameObject p = Go(null, "Pedestrian");
		p.layer = 10;
		p.AddComponent<NavMeshAgent>().speed = 1.5f;
		p.AddComponent<Animator>();
		Material skin = new Material((Shader)null) { name = "Skin" };
		NPCMovement npc = p.AddComponent<NPCMovement>();
		// Skins and Clothes share one array. NPCAgent.Awake writes one of them into material slot
		// 0 and one into slot 1, so Body needs two material slots.
		npc.Skins = npc.Clothes = new[] { skin };
		Add<SkinnedMeshRenderer>(p, "Body").sharedMaterials = new[] { skin, skin };
		npc.HitTrigger = Add<CapsuleCollider>(p, "HitTrigger");
		npc.HitTrigger.isTrigger = true;
		Ragdoll(p);
		p.transform.position = targets[0];   // once its parts are on (a new child stays where it was made: at the origin)
		NPCCharacterLookAt look = p.AddComponent<NPCCharacterLookAt>();
		look.LookAtTarget = gm.MainCamera.transform;
		look.LookAtDistance = 40f;
		p.AddComponent<NPCAgent>().Destinations = targets.Select((t, i) => {
			Transform target = Add<NPCAgentTarget>(null, "PedestrianTarget").transform;
			target.position = t;
			// Each target faces the next one, and the last wraps round to the first. The agent
			// turns to that facing on arrival before it moves on.
			target.rotation = Quaternion.LookRotation(targets[(i + 1) % targets.Length] - t);
			return target;
		}).ToArray();
	}

	// The ragdoll a walker falls as: the skeleton (tagged Skeleton; kinematic until ragdolled) with the hips and the head, and the
	// recorder of its replays.
	static void Ragdoll(GameObject p) {
		p.AddComponent<RagdollHelper>();
		GameObject hips = Go(p, "Hips"), head = Go(hips, "Head");
		// NPCAgent.Awake takes the first direct child tagged Skeleton as the skeleton root, so the
		// hips must be a direct child of the walker.
		hips.tag = head.tag = "Skeleton";
		hips.transform.localPosition = Vector3.up;
		head.transform.localPosition = Vector3.up * 0.7f;
		hips.AddComponent<Rigidbody>();
		p.AddComponent<SceneRecorder>().Objects = new[] { p.transform };
	}
}
