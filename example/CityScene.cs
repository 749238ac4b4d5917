using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// The IW city (IWCity and IWCity_Night), as its scene file would hold it: the IW manager with its cell, asset, NPC and arrow
// prefabs (the map itself, src/Resources/map.json, lays out 3 x 3 cells: a roundabout in the middle, crossings on the sides, the
// bus terminal to the north, corners), the game manager, the text and effect managers. A cell (x, y) lies at world
// (y * 108, 0, x * 108): north is +X, west is +Z. The taxi's customer parts are here too.
public static partial class Scenes {
	public const float CellSize = 108f, LaneEnd = 48f, StopIn = 25f;
	public static readonly IWDirection[] Sides = { IWDirection.IWNorth, IWDirection.IWSouth, IWDirection.IWWest, IWDirection.IWEast };
	static readonly Material Road = new Material((Shader)null) { name = "Road" }, RoadDay = new Material(Road),
		RoadNight = new Material((Shader)null) { name = "RoadNight", color = new Color(0.2f, 0.2f, 0.3f) };

	static void RegisterCity() {
		Host.RegisterScene("IWCity", () => City(false));
		Host.RegisterScene("IWCity_Night", () => City(true));
	}

	static void City(bool night) {
		// first, so that its Start has loaded the map before the game manager's Start asks for the spawn
		IWManager iw = Add<IWManager>(null, "IWManager");
		iw.LoadMap = true;
		const IWDirection N = IWDirection.IWNorth, S = IWDirection.IWSouth, W = IWDirection.IWWest, E = IWDirection.IWEast;
		const IWDestinationType Bus = IWDestinationType.IWDestination1, Taxi = IWDestinationType.IWDestination2;
		iw.CellPrefabs = new[] {
			Cell<IWRoundabout>(1, N | S | W | E),                // the middle
			Cell<IWIntersection>(2, N | S | E, Taxi, S, N),      // the sides: taxi stops along their through roads, the terminal
			Cell<IWRTIntersection>(3, N | S | W, Taxi, S, N),
			Cell<IW4LineRTIntersection>(4, N | W | E, Taxi, E, W),
			Cell<IWBusTerminal>(5, S | W | E, Bus, E, W),
			Cell<IWCell>(6, E | S, Taxi, S),                     // the corners (the map leaves this stop out)
			Cell<IWCell>(7, W | S), Cell<IWCell>(8, E | N), Cell<IWCell>(9, W | N),
			Cell<IWOverpassIntersection>(10, N | S | W | E) };   // not in the map
		iw.Assets = new[] {
			Asset<IWAsset>(1, IWAssetType.eBuilding),
			Asset<IWCheckpoint>(2, IWAssetType.eCheckpoint, a => { a.FinishEffect = Go(a.gameObject, "FinishEffect"); Trigger(a.gameObject, 12f, 12f); }),
			Asset<IWCustomStop>(3, IWAssetType.eCustomStop, a => TerminalStop(a.gameObject)),
			Asset<IWCustomStop>(4, IWAssetType.eCustomStop, a => TaxiStop(a.gameObject)),
			Asset<IWText>(5, IWAssetType.eText, a => a.BaseMaterial = new Material((Shader)null) { name = "Sign" }),
			Asset<IWVehicle>(6, IWAssetType.eVehicle, a => {
				a.VehicleMesh = a.renderer;
				a.VehicleMesh.sharedMaterials = new Material[1];
				a.Mats = new[] { new Material((Shader)null) { name = "Red" }, new Material((Shader)null) { name = "Blue" } };
			}),
			Asset<IWStreetLight>(7, IWAssetType.eStreetLight, a => Add<Light>(a.gameObject, "Lamp")),
			Asset<IWXmasTree>(8, IWAssetType.eXmasTree, a => {
				a.LightsRenderer = a.renderer;
				a.Mats = new[] { new Material((Shader)null) { name = "LightsOn" }, new Material((Shader)null) { name = "LightsOff" } };
				a.LightsRenderer.sharedMaterials = new[] { Road, a.Mats[0] };
				a.MaterialSlot = 1;
			}),
			Asset<IWEffectTrigger>(9, IWAssetType.eEffectTrigger, a => Trigger(a.gameObject, 12f, 4f)) };
		iw.DirectionPrefabs = new[] { Sign("ArrowLeft"), Sign("ArrowRight"), Sign("ArrowStraight") };
		iw.NPCWaypoint = Prefab("IWNPCTarget", p => {
			p.AddComponent<MeshRenderer>();
			p.AddComponent<IWNPCTarget>().NextTargets = new NPCMovementTarget[0];
		});
		iw.NPCPrefabs = new[] { Prefab("Walker", p => {
			IWNPCMovement npc = Walker<IWNPCMovement>(p);
			p.transform.Find("Body").gameObject.AddComponent<NPCHelper>().NPC = npc;   // walks while its body is seen
		}) };

		IWGameManager gm = Level<IWGameManager>(night);
		gm.Passengers = new[] { PassengerPrefab() };
		// by night the roads take the night look (and get their own back when the level ends)
		gm.MatMaps = night ? new[] { new MaterialMap { Target = Road, Source = RoadNight, Default = RoadDay } } : new MaterialMap[0];

		IWTextManager text = Add<IWTextManager>(null, "IWTextManager");
		text.TextCamera = Add<Camera>(text.gameObject, "TextCamera");
		text.TextCamera.enabled = false;
		text.TextLabel = Label(text.gameObject, "TextLabel");
		IWEffectManager fx = Add<IWEffectManager>(null, "IWEffectManager");
		GameObject fog = Go(fx.gameObject, "Fog");
		fog.SetActive(false);
		fx.Effects = new[] { fog };
	}

	// World direction out of a cell's side.
	public static Vector3 Out(IWDirection side) {
		return side == IWDirection.IWNorth ? Vector3.right : side == IWDirection.IWSouth ? Vector3.left : side == IWDirection.IWWest ? Vector3.forward : Vector3.back;
	}

	// A point (cell-local) of the lane coming in by that side: `along` metres out from the middle, `right` metres to the right.
	public static Vector3 Lane(IWDirection side, float along, float right) {
		Vector3 o = Out(side);
		return o * along + new Vector3(-o.z, 0f, o.x) * right;
	}

	static TrafficWaypoint[] Ways(IWCell c, IWDirection side, bool entries) {
		if (side == IWDirection.IWNorth) return entries ? c.TrafficNorthEntries : c.TrafficNorthExits;
		if (side == IWDirection.IWSouth) return entries ? c.TrafficSouthEntries : c.TrafficSouthExits;
		if (side == IWDirection.IWWest) return entries ? c.TrafficWestEntries : c.TrafficWestExits;
		return entries ? c.TrafficEastEntries : c.TrafficEastExits;
	}

	// A cell prefab of kind T: at each exit side a lane each way (entry and exit waypoints, 48 m out, 2 m right of the way), every
	// entry joined to the other sides' exits (straight on first); a destination of that type for the traffic coming in by each of
	// `dests`, its waypoint beside its stop 25 m in; the arrow signs the kind shows (its GameObject fields: off, 3 m up).
	static GameObject Cell<T>(int id, IWDirection exits, IWDestinationType type = 0, params IWDirection[] dests) where T : IWCell {
		return Prefab("Cell" + id, p => {
			T c = p.AddComponent<T>();
			c.PrefabId = id;
			c.Exits = exits;
			Add<MeshRenderer>(p, "Road").sharedMaterials = new[] { Road };
			foreach (IWDirection d in Sides)
				if (c.IsExit(d)) {
					Ways(c, d, true)[0] = Waypoint(p, "In" + d, Lane(d, LaneEnd, 2f), -Out(d));
					Ways(c, d, false)[0] = Waypoint(p, "Out" + d, Lane(d, LaneEnd, -2f), Out(d));
				}
			Dictionary<IWDirection, TrafficWaypoint> stops = new Dictionary<IWDirection, TrafficWaypoint>();
			c.Destinations = new IWDestination[dests.Length];
			for (int i = 0; i < dests.Length; i++) {
				IWDirection d = dests[i];
				IWDestination dest = c.Destinations[i] = Add<IWDestination>(p, "Destination" + d);
				(dest.Type, dest.AccessFrom, dest.Waypoint) = (type, d, stops[d] = Waypoint(p, "Stop" + d, Lane(d, StopIn, 2f), -Out(d)));
				IWDestGenHelper gen = dest.gameObject.AddComponent<IWDestGenHelper>();
				(gen.DestType, gen.Percentage) = (type, 100);
			}
			foreach (IWDirection d in Sides) {
				TrafficWaypoint from = Ways(c, d, true)[0], stop;
				if (from == null)
					continue;
				if (stops.TryGetValue(d, out stop)) {
					from.Destinations = new[] { stop };
					from = stop;
				}
				List<TrafficWaypoint> to = new List<TrafficWaypoint>();
				foreach (IWDirection e in Sides)
					if (e != d && c.IsExit(e))
						to.Insert(e == IWManager.GetOppositeDirection(d) ? 0 : to.Count, Ways(c, e, false)[0]);
				from.Destinations = to.ToArray();
			}
			foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
				if (f.FieldType == typeof(GameObject)) {
					GameObject arrow = Add<MeshRenderer>(p, f.Name.StartsWith("Arrow") ? f.Name : "Arrow" + f.Name).gameObject;
					arrow.transform.localPosition = Vector3.up * 3f;
					arrow.SetActive(false);
					f.SetValue(c, arrow);
				}
			if (c is IWRoundabout r)
				r.Arrows = new[] { Sign("ArrowRoundRight"), Sign("ArrowRoundStraight"), Sign("ArrowRoundLeft"), Sign("ArrowRoundBack") };
		});
	}

	// A waypoint facing the way of its lane, with its trigger across the lane.
	static TrafficWaypoint Waypoint(GameObject cell, string name, Vector3 pos, Vector3 way) {
		TrafficWaypoint wp = Add<TrafficWaypoint>(cell, name);
		wp.transform.localPosition = pos;
		wp.transform.localRotation = Quaternion.LookRotation(way);
		Trigger(wp.gameObject, 10f, 2f);
		return wp;
	}

	static BoxCollider Trigger(GameObject go, float width, float depth) {
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3(width, 4f, depth);
		return box;
	}

	// A cell asset prefab of kind T with its mesh.
	static GameObject Asset<T>(int id, IWAssetType type, System.Action<T> more = null) where T : IWAsset {
		return Prefab("Asset" + id, p => {
			p.AddComponent<MeshRenderer>();
			T a = p.AddComponent<T>();
			(a.PrefabId, a.Type) = (id, type);
			if (more != null)
				more(a);
		});
	}

	// The terminal's bus stop (facing the way the bus comes, the road on its left): the trigger over the road, the stop effect and
	// three waiting spots back from the kerb.
	static void TerminalStop(GameObject stop) {
		BusStopTriggerArea area = stop.AddComponent<BusStopTriggerArea>();
		Trigger(stop, 8f, 16f).center = new Vector3(-5f, 0f, 0f);
		Waiting(area, stop, 3);
	}

	// A taxi stop (facing the way the taxi comes, the road on its left): the customer's spot on the kerb, where a passenger
	// dropped off walks to; the trigger over the road (on only while a customer is due), the effect.
	static void TaxiStop(GameObject stop) {
		TaxiStopArea area = stop.AddComponent<TaxiStopArea>();
		area.Passengers = new[] { CustomerPrefab() };
		NPCMovementTarget spot = Place(Add<NPCMovementTarget>(stop, "Spot"), 0f, 0f, 0f, 0f, 270f);
		spot.NextTargets = new NPCMovementTarget[0];
		area.SpawnPoint = spot.transform;
		area.Effect = Add<ParticleSystem>(stop, "TaxiEffect").gameObject;
		BoxCollider box = Trigger(stop, 8f, 12f);
		box.center = new Vector3(-5f, 0f, 0f);
		box.enabled = false;
	}

	// A walker: character controller, animator, body (two materials), the trigger it is hit by, its ragdoll.
	static T Walker<T>(GameObject p) where T : NPCMovement {
		p.layer = 10;
		p.AddComponent<CharacterController>();
		p.AddComponent<Animator>();
		Material skin = new Material((Shader)null) { name = "Skin" };
		T npc = p.AddComponent<T>();
		npc.Skins = npc.Clothes = new[] { skin };
		Add<SkinnedMeshRenderer>(p, "Body").sharedMaterials = new[] { skin, skin };
		CapsuleCollider hit = Add<CapsuleCollider>(p, "HitTrigger");
		hit.isTrigger = true;
		npc.HitTrigger = hit;
		Ragdoll(p);
		return npc;
	}

	// A taxi customer: a walker that looks at the taxi and sits in it.
	public static GameObject CustomerPrefab() {
		return Prefab("Customer", p => {
			Walker<NPCTaxiMovement>(p);
			p.AddComponent<NPCCharacterLookAt>();
			p.AddComponent<SitClipEvents>();
		});
	}

	// The taxi's parts for its customers: the back seat they get in to by the right door (in the car), the way out (that door, then
	// the kerb on either side, left there), the customer it spawns outside the city and the sign of where they wait.
	static TaxiInputManager TaxiParts(TaxiInputManager im) {
		GameObject v = im.gameObject;
		TaxiDoorTarget seat = Place(Add<TaxiDoorTarget>(v, "BackSeat"), 0.6f, 0.3f, -0.6f);
		(seat.Bus, seat.ChangeParent, seat.Parent, seat.NextTargets) = (im, true, v.transform, new NPCMovementTarget[0]);
		im.FinalTargets = new NPCMovementTarget[] { im.TaxiEntryTarget = seat };
		TaxiLeaveTarget door = Place(Add<TaxiLeaveTarget>(v, "DoorOut"), 1.8f, 0f, 0.6f);
		im.LeaveTargets = new NPCMovementTarget[] {
			Place(Add<TaxiLeaveTarget>(v, "KerbRight"), 3.5f, 0f, 0.6f), Place(Add<TaxiLeaveTarget>(v, "KerbLeft"), -3.5f, 0f, 0.6f) };
		(door.Taxi, door.NextTargets, im.TaxiExitTarget) = (im, im.LeaveTargets, door);
		foreach (TaxiLeaveTarget t in im.LeaveTargets)
			(t.Taxi, t.NextTargets) = (im, new NPCMovementTarget[0]);
		im.PassengerPrefab = CustomerPrefab();
		im.DestinationPrefab = Sign("TaxiSign");
		return im;
	}
}

// The events of a customer's car clips, as the animation clips hold them: a second after the Animator's SitCar turns on (the sit
// clip) OnCarSitCompleted, a second after it turns off (the stand clip) OnCarStandCompleted.
public class SitClipEvents : MonoBehaviour {
	bool _sit;
	float _at = -1f;

	void Update() {
		bool sit = GetComponent<Animator>().GetBool("SitCar");
		if (sit != _sit) {
			_sit = sit;
			_at = Time.time + 1f;
		}
		if (_at >= 0f && Time.time >= _at) {
			_at = -1f;
			NPCTaxiMovement npc = GetComponent<NPCTaxiMovement>();
			if (sit)
				npc.OnCarSitCompleted();
			else
				npc.OnCarStandCompleted();
		}
	}
}
