using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Cell = System.ValueTuple<int, int, IWDirection>;   // x, y and the side come in by

// G3 taxi mission and G6 IW city: played from the menu into IWCity (the Taxi's Downtown, the bus's Uptown) and driven as a player
// following the route would, or off it.
public class CityTests {
	// Menu → Cars → the vehicle → Next → the level (all missions open) and mission → always day → Next; the vehicle.
	static T Enter<T>(Play p, int car, string level, params string[] pick) where T : BusInputManager {
		p.Local.XP = 600;
		p.Do("click Next", "wait 1");
		p.Find<LevelProperties>(level).MaxMission = 3;
		p.Do("click Cars", "wait 1", "click Car#" + car, "wait 0.5", "click Next", "wait 1");
		p.Do(pick);
		p.Do("click DayNight", "click Next", "wait 1.5");
		return Object.FindObjectsOfType<T>().Single();
	}

	static List<IWManager.IWRouteData> Route() {
		// Reads the private _route field by reflection, so renaming that field breaks these tests.
		// This returns the live list; callers that keep it across play copy it.
		return (List<IWManager.IWRouteData>)typeof(IWManager).GetField("_route", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(IWManager.Instance);
	}

	static Cell Next(Cell at, IWDirection side) {
		// North is y+1, south y−1, west x+1, east x−1. The new cell is entered by the opposite
		// side: (0, 0) going north gives (0, 1, South).
		IWDirection o = IWManager.GetOppositeDirection(side);
		return side == IWDirection.IWNorth ? (at.Item1, at.Item2 + 1, o) : side == IWDirection.IWSouth ? (at.Item1, at.Item2 - 1, o)
			: side == IWDirection.IWWest ? (at.Item1 + 1, at.Item2, o) : (at.Item1 - 1, at.Item2, o);
	}

	// Where the vehicle goes first: the cell beyond the side of the spawn cell it faces.
	static Cell Start(BusInputManager car) {
		// Dot > 0.9 takes the side whose outward direction is within about 26° of the heading.
		// First throws if the car faces none.
		return Next((0, 0, 0), Scenes.Sides.First(s => Vector3.Dot(Scenes.Out(s), car.transform.forward) > 0.9f));
	}

	static IWCell Prefab(Cell c) {
		return IWManager.Instance.CellPrefabs.Select(g => g.GetComponent<IWCell>()).First(k => k.PrefabId == IWManager.Instance.Cells[c.Item1 + "_" + c.Item2].prefabid);
	}

	// The shortest way over the map's cells, never back out the side come in by.
	static List<Cell> Way(Cell from, Cell to) {
		// Breadth-first over (x, y, side entered). The same cell entered by another side is a
		// separate state, so `to` must match its side too. prev[from] = from marks the start as
		// visited and ends the walk back.
		var prev = new Dictionary<Cell, Cell> { [from] = from };
		var open = new Queue<Cell>(new[] { from });
		// If `to` cannot be reached, the queue empties and Dequeue throws.
		while (!prev.ContainsKey(to)) {
			Cell at = open.Dequeue();
			foreach (IWDirection d in Scenes.Sides)
				if (d != at.Item3 && Prefab(at).IsExit(d) && !prev.ContainsKey(Next(at, d))) {
					prev[Next(at, d)] = at;
					open.Enqueue(Next(at, d));
				}
		}
		var way = new List<Cell> { to };
		// Walks prev back from `to` to `from`, building the way in order.
		while (!way[0].Equals(from))
			way.Insert(0, prev[way[0]]);
		return way;
	}

	// A point of the lane into the cell, so far in from its side.
	static Vector3 Point(Cell at, float along) {
		// Cell x_y sits at world (y, 0, x) times CellSize: 0_1 is at (CellSize, 0, 0).
		return new Vector3(at.Item2 * Scenes.CellSize, 0f, at.Item1 * Scenes.CellSize) + Scenes.Lane(at.Item3, along, 2f);
	}

	// Steers for the point at up to `top` m/s; with stop, brakes gently (passengers on board) to a standstill there.
	static void DriveTo(Play p, BusInputManager car, Vector3 point, float top, bool stop = false) {
		for (int i = 0; i < 300; i++) {
			// In the car's frame: z is ahead, x is to the right.
			Vector3 to = car.transform.InverseTransformPoint(point);
			float dist = new Vector2(to.x, to.z).magnitude, v = car.drivetrain.velo;
			// Stopping ends when nearly still and within 2 m or past the point. Otherwise it ends
			// within 5 m. At most 300 steps (30 s), without failing.
			if (stop ? v < 0.05f && (dist < 2f || to.z < 0f) : dist < 5f)
				break;
			// Braking starts at v²/7 + 1 m: 8 m out at 7 m/s, 29 m out at 14 m/s.
			float pedal = stop && dist < v * v / 7f + 1f ? -0.4f : v > top + 1f ? -0.2f : v < top ? 1f : 0f;
			// No steering while the point is behind, so the car doesn't circle at full lock.
			float steer = to.z > 0f ? Mathf.Clamp(Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg / 15f, -1f, 1f) : 0f;
			p.Do(string.Format(CultureInfo.InvariantCulture, "axis Horizontal {0}", steer), string.Format(CultureInfo.InvariantCulture, "axis Vertical {0}", pedal), "wait 0.1");
		}
		p.Do("axis Horizontal 0", "axis Vertical 0");
	}

	// Drives on (from the cell the vehicle is in or about to enter) into the route target's cell; arrows: the signs seen on the way.
	static void Serve(Play p, BusInputManager car, ref Cell at, IWManager.IWRouteData t, List<string> arrows = null) {
		// If the car is already inside the first cell of the way, that cell is skipped.
		bool inside = IWPlayer.Instance.Cell.GetKey() == at.Item1 + "_" + at.Item2;
		foreach (Cell c in Way(at, (t.x, t.y, t.entry)).Skip(inside ? 1 : 0)) {
			// 7 m/s in the target's cell, ready to stop; 15 m/s elsewhere.
			DriveTo(p, car, Point(c, Scenes.LaneEnd), c.Item1 == t.x && c.Item2 == t.y ? 7f : 15f);
			arrows?.AddRange(Arrows());
		}
		at = (t.x, t.y, t.entry);
		// `at` is left on the target, so the next call plans from there.
		DriveTo(p, car, Point(at, 36f), 7f);
	}

	static string[] Arrows() {
		return Host.SceneObjects.Where(g => g.name.StartsWith("Arrow") && g.name.EndsWith("(Clone)")).Select(g => g.name).ToArray();
	}

	static T Stop<T>(IWManager.IWRouteData t) where T : Component {
		// The destination reached from the target's entry side.
		return IWManager.Instance.Cells[t.key].cell.Destinations.First(d => d.AccessFrom == t.entry).Asset.GetComponent<T>();
	}

	[Fact]
	public void TaxiCustomersWaveGetInByTheStopRideToTheirDestinationAndWalkAwayUntilTheMissionIsDone() {
		using (Play p = new Play()) {
			TaxiInputManager taxi = Enter<TaxiInputManager>(p, 2, "Downtown");
			List<IWManager.IWRouteData> route = Route().ToList();
			Assert.Equal(4, route.Count);   // 2 customers: pickup, drop-off, pickup, drop-off
			Cell at = Start(taxi);
			NPCTaxiMovement customer = null;
			for (int i = 0; i < 4; i++) {
				Serve(p, taxi, ref at, route[i]);
				TaxiStopArea stop = Stop<TaxiStopArea>(route[i]);
				if (i % 2 == 0) {
					customer = stop.Passenger.GetComponent<NPCTaxiMovement>();
					Assert.True(customer.Wave && customer.gameObject.activeInHierarchy);
					Assert.Contains("You are going too fast!", p.Do("click Doors", "show"));
				}
				DriveTo(p, taxi, Point(at, Scenes.StopIn), 7f, true);
				float d = (taxi.transform.position - stop.SpawnPoint.position).magnitude;
				int score = taxi.Score;
				p.Do("click Doors");
				if (i % 2 == 0) {
					// 8 points plus Lerp(3, 0, d/6), truncated: 11 at the spawn point, 9 at 3 m,
					// and 8 at 6 m or more, since Lerp clamps.
					Assert.Equal(score + 8 + (int)Mathf.Lerp(3f, 0f, d / 6f), taxi.Score);   // the nearer, the more
					Assert.Equal(i / 2 + 1, ((BusGameManager)GameManager.Instance()).Stats.TaxiPassengers);
				}
				for (int w = 0; w < 20 && !customer.Safe; w++)
					p.Do("wait 0.5");
				// Seated children of the taxi after a pickup; unparented after a drop-off.
				Assert.Equal(i % 2 == 0 ? taxi.transform : null, customer.transform.parent);   // seated; out
				string s = p.Do("wait 2", "click Doors", "show");
				if (i == 1) {
					Assert.True((customer.transform.position - stop.SpawnPoint.position).magnitude < 1f);   // walked off to the stop
					Assert.Contains("1 more passanger to serve", s);
				}
			}
			string end = p.Do("wait 3", "show");
			Assert.Contains("sheet: Completed", end);
			Assert.Contains("Passengers: 2", end);
		}
	}

	[Fact]
	public void FreeDrivePlacesTheCellsAroundTheCarReleasesThoseLeftBehindAndWalkersWalk() {
		using (Play p = new Play()) {
			TaxiInputManager taxi = Enter<TaxiInputManager>(p, 2, "Downtown", "click Mission4");
			IWManager iw = IWManager.Instance;
			List<string> entered = new List<string>();
			iw.OnCellChanged += a => entered.Add(((IWCell)((object[])a)[0]).GetKey());
			Assert.Equal(9, iw.Cells.Count);   // the map
			p.Do("wait 1");
			Cell at = Start(taxi), behind = Next((0, 0, 0), at.Item3);
			System.Func<Cell, bool> placed = c => iw.Cells[c.Item1 + "_" + c.Item2].cell != null;
			Assert.True(Scenes.Sides.Select(s => Next((0, 0, 0), s)).Append((0, 0, IWDirection.IWNone)).All(placed));   // the spawn cell, its neighbours
			// Seven cells: the spawn cell, its four neighbours and two corners.
			Assert.Equal(7, iw.Cells.Count(c => c.Value.cell != null));   // and the corners of the one ahead: within 80 m
			Assert.Equal(new Vector3(108f, 0f, 0f), iw.Cells["0_1"].cell.transform.position);
			IWNPCMovement[] walkers = Object.FindObjectsOfType<IWNPCMovement>();
			float walked = 0f;
			for (int i = 0; i < 4; i++) {
				Vector3[] was = walkers.Select(w => w.transform.position).ToArray();
				p.Do("wait 0.5");
				walked += walkers.Select((w, k) => (w.transform.position - was[k]).magnitude).Sum();
			}
			Assert.True(walkers.Length > 0 && walked > 2f);   // to and fro between their targets

			DriveTo(p, taxi, Point(at, 20f), 15f);
			Assert.Equal(at.Item1 + "_" + at.Item2, entered.Last());
			DriveTo(p, taxi, taxi.transform.position + taxi.transform.forward * 150f, 15f);   // on, out of the city
			Assert.False(placed(behind));
			// Cells left behind are kept inactive under _cached_, not destroyed.
			Assert.Contains(Host.SceneObjects, g => g.name == "_cached_" && !g.activeSelf);
			Vector3 o = Scenes.Out(IWManager.GetOppositeDirection(at.Item3));
			// o flips each pass, so the taxi crosses the middle cell in alternate directions three
			// times.
			for (int k = 0; k < 3; k++, o = -o) {   // back through the middle cell, placed again each time with its two walkers, and out the other side
				Assert.False(placed((0, 0, 0)));
				// Full lock for 6 s turns the taxi back towards the city.
				p.Do("axis Horizontal 1", "axis Vertical 1", "wait 6");
				DriveTo(p, taxi, o * 40f, 15f);
				Assert.Equal(2, p.Do("show").Split('\n').Count(l => l.StartsWith("Walker")));
				DriveTo(p, taxi, -o * 240f, 15f);
			}
		}
	}

	[Fact]
	public void TheBusRouteIsSignedByArrowsToTheTerminalWhoseStopTakesPassengers() {
		using (Play p = new Play()) {
			BusInputManager bus = Enter<BusInputManager>(p, 1, "Uptown", "click Level#3", "click Mission1#3");
			List<IWManager.IWRouteData> route = Route();
			Assert.Equal(2, route.Count);
			Assert.All(route, t => Assert.Equal("0_1", t.key));   // the terminal
			Cell at = Start(bus);
			List<string> arrows = new List<string>();
			Serve(p, bus, ref at, route[0], arrows);
			Assert.NotEmpty(arrows);
			BusStopTriggerArea stop = Stop<BusStopTriggerArea>(route[0]);
			IWBusTerminal terminal = (IWBusTerminal)IWManager.Instance.Cells["0_1"].cell;
			Assert.True(stop.Passengers.Count > 0 && stop.StopEffect.activeSelf && terminal.EnterTurnRight.activeSelf);
			DriveTo(p, bus, Point(at, Scenes.StopIn), 7f, true);
			Assert.Matches(@"\d passengers? enter", p.Do("click Doors", "wait 1", "show"));
			Assert.True(((BusGameManager)GameManager.Instance()).Stats.BusPassengers > 0);
		}
	}

	// The taxi's first customer: the route (logged as built) leads east into the crossing there and north on. Taken south instead,
	// into the corner, the taxi is off the way: the next crossing finds a new way from there, which is signed and leads there.
	[Fact]
	public void ATaxiOffTheWayGetsANewWaySignedToItsCustomer() {
		using (Play p = new Play()) {
			TaxiInputManager taxi = Enter<TaxiInputManager>(p, 2, "Downtown");
			Assert.StartsWith("Target:-1_0_West, -1_1_South, 0_1_East, 1_1_East, 1_0_North [1_0 IN (IWNorth)", p.Log.First(l => l.StartsWith("Target:")));
			IWManager.IWRouteData t = new IWManager.IWRouteData(1, 0, IWDirection.IWNorth);
			Cell at = Start(taxi);
			DriveTo(p, taxi, Point(at, Scenes.LaneEnd), 15f);
			// The corner south of the first cell. The taxi is not inside it yet, so Serve keeps it
			// as the first step.
			at = Next(at, IWDirection.IWSouth);
			List<string> arrows = new List<string>();
			Serve(p, taxi, ref at, t, arrows);
			Assert.Equal("Path: 1_0, 1_1, 0_1, 0_0", p.Log.Single(l => l.StartsWith("Path: ")));   // from the corner's neighbour 0_-1
			Assert.Contains("ArrowRoundStraight(Clone)", arrows);   // north through the roundabout
			Assert.Contains("IW: UpdatePlayerCell - Target Reached", p.Log);
			Assert.True(Stop<TaxiStopArea>(t).Passenger.GetComponent<NPCTaxiMovement>().Wave);
		}
	}
}
