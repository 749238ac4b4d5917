using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// G1 bus mission, G2 manual bus routes, G8 pedestrians: played from the menu in BusPro, the bus driven by the player's axes.
public class BusTests {
	// Menu → Cars → Next → the mission (all City missions open) → Next → Axis → Next: the bus at its start.
	static BusInputManager Enter(Play p, string mission) {
		// Seeds the engine's random numbers so the game's random choices repeat from run to run.
		UnityEngine.Random.InitState(1);
		p.Do("click Next", "wait 1", "click Cars", "wait 1");
		// Set before the next Next shows the level's missions, so that Mission3 can be clicked.
		p.Find<LevelProperties>("City").MaxMission = 3;
		p.Do("click Next", "wait 1", "click " + mission, "click Next", "wait 1", "click Axis", "click Next", "wait 1.5");
		// Single also checks that exactly one bus was spawned.
		return UnityEngine.Object.FindObjectsOfType<BusInputManager>().Single();
	}

	// The player's hands: steers towards the aim, at up to `speed` m/s (5 in a turn; gentle brakes: hard ones harm passengers)
	// until `done`; returns what showed meanwhile.
	static string Steer(Play p, BusInputManager bus, Func<Vector3> aim, Func<bool> done, Func<float> speed) {
		string shown = "";
		// At most 1000 steps of 0.1 s (100 s of game time). If `done` never holds, this returns
		// without failing, so callers assert afterwards.
		for (int t = 0; t < 1000 && !done(); t++) {
			Vector3 fw = bus.transform.forward, d = aim() - bus.transform.position;
			// Gives the angle a sign from the cross product's y: negative means the aim is to the
			// left. Steering is angle/15, clamped: 30° left gives -2, which clamps to -1 (full
			// lock); 7.5° right gives 0.5.
			float angle = Vector3.Angle(fw, d) * (Vector3.Cross(fw, d).y < 0f ? -1f : 1f);
			// More than 20° off the aim, the limit drops to 5 m/s whatever `speed` returns.
			float v = bus.drivetrain.velo, limit = Mathf.Abs(angle) > 20f ? 5f : speed();
			// Full throttle below the limit, a soft -0.3 brake more than 1 m/s over it, and
			// coasting in between. With a limit of 14: 13 gives 1, 14.5 gives 0, 15.5 gives -0.3.
			shown += p.Do(FormattableString.Invariant($"axis Horizontal {Mathf.Clamp(angle / 15f, -1f, 1f)}"), "axis Vertical " + (v < limit ? "1" : v > limit + 1f ? "-0.3" : "0"), "wait 0.1");
		}
		return shown;
	}

	// Along the road to `to`: through the waypoints FindPath gives after the last one passed, aiming 8 m ahead, slowing to 6 m/s
	// for a bend in the next three.
	static string Drive(Play p, BusInputManager bus, TrafficWaypoint to, Func<bool> done, float speed = 14f) {
		// Drops the waypoint the bus has already passed, except when that waypoint is the
		// destination, which must stay as the aim.
		List<Vector3> path = TrafficWaypoint.FindPath(bus.Waypoint, to).Skip(bus.Waypoint == to ? 0 : 1).Select(w => w.transform.position).ToList();
		return Steer(p, bus, () => {
			// The last point is never removed, so path[0] is always there and stays the aim even
			// within 8 m.
			while (path.Count > 1 && (path[0] - bus.transform.position).magnitude < 8f)
				path.RemoveAt(0);
			return path[0];
		}, done, () => {
			// The bus plus up to three waypoints: with four points, two bends are measured; with
			// two or fewer, none, and `speed` is used.
			List<Vector3> ahead = path.Take(3).Prepend(bus.transform.position).ToList();
			return Enumerable.Range(0, ahead.Count - 2).Any(i => Vector3.Angle(ahead[i + 1] - ahead[i], ahead[i + 2] - ahead[i + 1]) > 30f) ? 6f : speed;
		});
	}

	// Into the stop's area (or on `at`), slower for the last 50 m, a soft brake to a standstill, the doors open.
	static string Stop(Play p, BusInputManager bus, BusRouteData stop, Func<bool> at = null, float speed = 8f) {
		// Two legs. The first goes at full speed until the bus is within 50 m. The second rebuilds
		// the path from the waypoint the bus has reached by then and drives at `speed`.
		string shown = Drive(p, bus, stop.BusStopWaypoint, () => (bus.transform.position - stop.BusStopWaypoint.transform.position).magnitude < 50f)
			+ Drive(p, bus, stop.BusStopWaypoint, at ?? (() => bus.BusStop == stop.BusStopTrigger), speed);
		// A soft -0.4 brake, kept until below 0.25 m/s.
		p.Do("axis Horizontal 0", "axis Vertical -0.4");
		while (bus.drivetrain.velo > 0.25f)
			p.Do("wait 0.1");
		return shown + p.Do("axis Vertical 0", "click Doors", "wait 1");
	}

	// Closes the doors once they may close (the passengers have sat down or got off), and drives off.
	static string Leave(Play p, BusInputManager bus) {
		string shown = "";
		// Up to 60 waits of 0.5 s (30 s). Doors is clicked only while OpenDoors is set, so doors
		// already shut are not opened again.
		for (int i = 0; i < 60 && bus.rigidbody.isKinematic; i++)
			shown += p.Do("wait 0.5", bus.DoorsAnimator.GetBool("OpenDoors") ? "click Doors" : "");
		return shown;
	}

	static NPCMovement[] Aboard(BusInputManager bus) {
		return bus.GetComponentsInChildren<NPCMovement>();
	}

	[Fact]
	public void TheBusTakesPassengersAtItsStopsLetsSomeOffAndCompletesTheMission() {
		using (Play p = new Play()) {
			BusInputManager bus = Enter(p, "Mission1");
			BusGameManager gm = (BusGameManager)GameManager.Instance();
			List<BusRouteData> route = gm.GetRoute().ToList();
			Assert.Equal(3, route.Count);
			List<NPCMovement> knocked = null;
			int entered = 0, left = 0;
			foreach (BusRouteData stop in route) {
				BusStopTriggerArea area = stop.BusStopTrigger;
				Assert.True(area.StopEffect.activeSelf);   // the next stop shows
				Assert.NotEmpty(area.Passengers);
				int aboard = Aboard(bus).Length, score = bus.Score, before = gm.Stats.BusPassengers;
				// The second stop is deliberately missed. The knocked pedestrians come back only
				// once the mission is done, which the test checks at the end.
				if (stop == route[1]) {   // missed: up on the pavement into the waiting passengers, and on
					List<NPCMovement> waiting = area.Passengers.ToList();
					NPCMovement victim = waiting[0];
					Drive(p, bus, stop.BusStopWaypoint, () => (bus.transform.position - victim.transform.position).magnitude < 40f);
					Assert.Contains("Ohh no, you hit pedestian!", Steer(p, bus, () => victim.transform.position, () => victim.RH.Ragdolled, () => 6f));
					knocked = waiting.Where(n => n.RH.Ragdolled).ToList();
					// One point lost for each pedestrian knocked down.
					Assert.Equal(score - knocked.Count, bus.Score);
					Assert.Empty(knocked.Intersect(area.Passengers));
					continue;
				}
				Stop(p, bus, stop);
				Assert.False(area.StopEffect.activeSelf);
				if (stop == route[0])
					Assert.Contains("Please wait! Passengers are still moving!", p.Do("click Doors"));   // still boarding
				else {   // accelerating while they still board waits; once they sit, the bus drives off (the doors open)
					string leaving = p.Do("axis Vertical 1");
					for (int i = 0; i < 60 && bus.rigidbody.isKinematic; i++)
						leaving += p.Do("wait 0.5");
					leaving += p.Do("axis Vertical 0", "click Doors", "wait 2");
					Assert.Matches("Please wait! Passengers are still moving!(.|\n)*You can start driving!", leaving);
				}
				Leave(p, bus);
				Assert.False(bus.rigidbody.isKinematic);   // free to drive on
				// Got off = aboard before + got on − aboard now. For example, 4 + 3 − 5 gives 2.
				int inStop = gm.Stats.BusPassengers - before, outStop = aboard + inStop - Aboard(bus).Length;
				// With 3 on and 2 off: from 15 to 18.
				Assert.InRange(bus.Score - score, 3 * (inStop + outStop), 3 * (inStop + outStop) + 3);   // +3 each, up to 3 for the stop
				Assert.All(Aboard(bus), n => Assert.IsType<BusFinalTarget>(n.LastTarget));   // seated
				Assert.All(area.Passengers, n => Assert.Contains(n.LastTarget, area.WaitingSpots));   // waiting, or walking to wait
				entered += inStop;
				left += outStop;
			}
			Assert.True(entered > 0 && left > 0);
			Drive(p, bus, gm.EndRoute, () => gm.Stats.GameCount == 1);   // completed at the route's end
			// Vector3 == is approximate (within about 1e-5), so a small float error still counts
			// as standing on the spot.
			Assert.All(knocked, n => Assert.True(!n.RH.Ragdolled && route[1].BusStopTrigger.WaitingSpots.Any(s => s.transform.position == n.transform.position)));   // back at their stop
			// The trailing "\n" keeps, for example, 1 from matching 12.
			Assert.Contains("Passengers: " + entered + "\n", p.Do("axis Vertical 0", "wait 6", "show"));
			Assert.Equal(entered, p.Local.ActiveProfile.GetNextStats().BusPassengers);
		}
	}

	[Fact]
	public void TheLineMissionDrivesTheLevelsManualRouteStopByStopToItsEnd() {
		using (Play p = new Play()) {
			BusInputManager bus = Enter(p, "Mission3");
			BusGameManager gm = (BusGameManager)GameManager.Instance();
			ManualBusRoute line = gm.GetComponent<ManualRoutes>().Routes[0];
			List<BusRouteData> route = gm.GetRoute().ToList();
			Assert.True((bus.transform.position - line.Start.transform.position).magnitude < 1f);
			Assert.Same(line.Start, gm.BeginRoute);
			Assert.Same(line.End, gm.EndRoute);
			Assert.Equal(line.Stops.Select(s => s.Stop), route.Select(r => r.BusStopTrigger));
			Assert.Equal(TrafficWaypoint.FindPath(route[0].BusStopWaypoint, route[1].BusStopWaypoint), route[1].Path);
			bool right = false;   // the direction arrow before the turn into the first stop's street
			foreach (BusRouteData stop in route) {   // driven past, not stopped at
				Assert.True(stop.BusStopTrigger.StopEffect.activeSelf);
				// `right |=` comes before &&, so the arrow is looked for at every step and not
				// only at the waypoint. Once seen, it stays true.
				Drive(p, bus, stop.BusStopWaypoint, () => (right |= GameObject.Find("ArrowRight(Clone)") != null) && bus.Waypoint == stop.BusStopWaypoint);
			}
			Assert.True(right);
			Drive(p, bus, line.End, () => gm.Stats.GameCount == 1);   // completed at its end
			Assert.Equal(2, bus.Score);   // only the round's 2 points: the stops were missed
			Assert.Contains("Passengers: 0\n", p.Do("axis Vertical 0", "wait 6", "show"));
		}
	}

	[Fact]
	public void DoorsOpenOnlyNearTheStopAndAHardBrakeWithPassengersAboardHarmsThem() {
		using (Play p = new Play()) {
			BusInputManager bus = Enter(p, "Mission1");
			BusGameManager gm = (BusGameManager)GameManager.Instance();
			BusRouteData stop = gm.GetRoute()[0];
			Transform area = stop.BusStopTrigger.transform;
			// At 3 m/s, and stopped as soon as the bus counts as in the stop's area: inside it,
			// but still too far from the stop for the doors.
			Assert.Contains("You are too far!", Stop(p, bus, stop, speed: 3f));   // just into the area
			Assert.Equal(0, gm.Stats.BusPassengers);
			p.Do("click Doors", "axis Vertical 1");   // on, out of the area past the stop, and stopped: the stop stays the bus's
			// Until 12 m past the area's centre along the bus's heading, capped at 10 s.
			for (int i = 0; i < 100 && Vector3.Dot(bus.transform.position - area.position, bus.transform.forward) < 12f; i++)
				p.Do("wait 0.1");
			// A full brake here harms no one: the test asserted no passengers had boarded.
			p.Do("axis Vertical -1");
			while (bus.drivetrain.velo > 0.25f)
				p.Do("wait 0.1");
			Assert.Contains("You are too far!", p.Do("axis Vertical 0", "click Doors", "wait 1"));
			// The click shuts the doors, then the bus backs up.
			p.Do("click Doors", "axis Vertical -1", "wait 0.5");   // backed up to it
			for (int i = 0; i < 100 && (bus.transform.position - area.position).magnitude > 11f; i++)
				p.Do("wait 0.1");
			p.Do("axis Vertical 1");
			// Reversing shows as negative velo. Throttle forward until reverse speed falls below 1
			// m/s.
			for (int i = 0; i < 100 && bus.drivetrain.velo < -1f; i++)
				p.Do("wait 0.1");
			p.Do("axis Vertical 0", "wait 2");
			Assert.Contains("passengers enter", p.Do("click Doors", "wait 1"));
			Leave(p, bus);
			int aboard = Aboard(bus).Length, score = bus.Score;
			Assert.True(aboard > 0 && gm.Stats.BusPassengers == aboard);

			// Only up to above 9 m/s. The full brake next, with passengers aboard, is the hard
			// one.
			Drive(p, bus, gm.GetRoute()[1].BusStopWaypoint, () => bus.drivetrain.velo > 9f);
			Assert.Contains("Dangerous situation, passengers harmed!", p.Do("axis Vertical -1", "wait 1"));
			// One crash and one point lost for each passenger aboard.
			Assert.Equal(aboard, gm.Stats.CrashCount);
			Assert.Equal(score - aboard, bus.Score);
			Assert.Contains("ReplayCamera1(on) ReplayCamera2(off) Continue", p.Do("axis Vertical 0", "wait 2", "show"));   // the replay
			Assert.False(bus.enabled);
			Assert.Same(bus.ReplayCameras[0], Camera.main);
			p.Do("click ReplayCamera2");
			Assert.Same(bus.ReplayCameras[1], Camera.main);
			p.Do("click Continue", "axis Vertical 1", "wait 1");
			Assert.Same(gm.MainCamera, Camera.main);
			Assert.True(bus.enabled && bus.drivetrain.velo > 1f);
		}
	}

	[Fact]
	public void PedestriansWalkBetweenTheirTargetsLookAtTheBusAndFallWhenItHitsThem() {
		using (Play p = new Play()) {
			BusInputManager bus = Enter(p, "Mission1");
			NPCAgent walker = UnityEngine.Object.FindObjectsOfType<NPCAgent>().OrderBy(a => (a.transform.position - bus.transform.position).sqrMagnitude).First();
			// Starts with null so that the first target read counts as a change.
			List<NPCAgentTarget> went = new List<NPCAgentTarget> { null };
			Vector3 at = Vector3.zero;
			for (int i = 0; i < 200 && went.Count < 4; i++) {   // to one target, to the other and back
				p.Do("wait 0.2");
				if (walker.Target != went[went.Count - 1]) {
					went.Add(walker.Target);
					at = walker.transform.position;
				}
			}
			Assert.True(went[3] == went[1] && went[2] != went[1]);
			// `at` is where the walker stood when its target switched back, so it must have
			// reached went[2] first.
			Assert.True((at - went[2].transform.position).magnitude < 0.5f);   // set off back once there
			p.Do("wait 1");
			Assert.True(walker.Animator.GetFloat("Speed") > 1f && (walker.transform.position - at).magnitude > 1f);
			Transform head = walker.transform.Find("Hips/Head");
			// The head turns towards the camera, within 5°.
			Assert.True(Vector3.Angle(head.forward, Camera.main.transform.position - head.position) < 5f);

			RagdollHelper body = walker.GetComponent<RagdollHelper>();
			Assert.Contains("Ohh no, you hit pedestian!", Steer(p, bus, () => walker.transform.position, () => body.Ragdolled, () => 6f));
			// Ragdolled means the animator is off and the skeleton is driven by physics, not
			// kinematic.
			Assert.False(walker.Animator.enabled || body.SkeletonRoot.rigidbody.isKinematic);
		}
	}
}
