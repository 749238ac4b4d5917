using System.Linq;
using UnityEngine;
using Xunit;

// G7 traffic: BusPro's traffic sublevel, played from the menu; the bus stands at its start on the west street, facing north.
public class TrafficTests {
	static BusGameManager Enter(Play p, bool traffic = true) {
		// A fixed seed makes spawns and timings repeat from run to run.
		UnityEngine.Random.InitState(1);
		p.Do("click Next", "wait 1");
		// Set after the first sheet and before the level loads, which is when traffic is created
		// or left out.
		p.Local.Traffic = traffic;
		p.Do("click Cars", "wait 1", "click Next", "wait 1", "click Mission1", "click Next", "wait 1", "click Axis", "click Next", "wait 1");
		return (BusGameManager)GameManager.Instance();
	}

	static SimpleTraffic[] Cars() {
		// Sorted northmost first, so cars[0] is the car furthest ahead of the north-facing bus.
		return Object.FindObjectsOfType<SimpleTraffic>().OrderByDescending(c => c.transform.position.z).ToArray();
	}

	static TrafficWaypoint At(float x, float z) {
		// Single throws unless exactly one waypoint lies within 1 m. The y coordinate counts too,
		// measured from 0.
		return Object.FindObjectsOfType<TrafficWaypoint>().Single(w => (w.transform.position - new Vector3(x, 0f, z)).magnitude < 1f);
	}

	[Fact]
	public void CarsSpawnAheadOfTheBusDriveOnAndAreRemovedFarAhead() {
		using (Play p = new Play()) {
			Enter(p);
			p.Do("wait 2");
			SimpleTraffic first = Cars().Single();
			Vector3 at = first.transform.position;
			Assert.InRange(at.z, 55f, 70f);   // the waypoint 60 m along the road ahead
			p.Do("wait 22.5");   // on when the west street's lights turn green
			Assert.False(first.gameObject.activeSelf);   // more than 120 m ahead of the bus
			Assert.Contains(Cars(), c => c.transform.position.z < at.z + 10f);   // the next one
		}
	}

	[Fact]
	public void LightsCycleCarsStopAtStopWaypointsGiveWayAndKeepToTheVehicleLimit() {
		using (Play p = new Play()) {
			Enter(p);
			TrafficLight light = p.Find<TrafficLight>("LightEast"), west = p.Find<TrafficLight>("LightNorth");
			TrafficWaypoint crossing = At(80f, 0f), line = At(0f, 100f);
			Assert.True(light.GreenLight.activeSelf && !light.RedLight.activeSelf && !crossing.Stop);
			Assert.True(west.RedLight.activeSelf && line.Stop);   // the west street's lights: the pedestrians' turn first
			p.Do("wait 11.5");
			SimpleTraffic[] cars = Cars();
			Assert.InRange(cars[0].transform.position.z, 90f, 96f);   // heading to the stop line
			Assert.InRange(cars[1].transform.position.z, 70f, 80f);   // so slowed down before (0, 80), well behind it
			// Slowed but still moving, not stopped.
			Assert.InRange(cars[1].rigidbody.velocity.magnitude, 0.1f, 2.5f);
			p.Do("wait 2.5");
			Assert.InRange(cars[0].transform.position.z, 95f, 98f);   // at the stop line
			Assert.Equal(0f, cars[0].rigidbody.velocity.magnitude);
			p.Do("wait 3.5");
			Assert.True(west.GreenLight.activeSelf && !line.Stop);
			Assert.True(cars[0].transform.position.z > 100f && cars[1].transform.position.z > 85f);
			Assert.Equal(2, Cars().Length);   // no more than VehicleLimit
			Assert.True(light.RedLight.activeSelf && !light.GreenLight.activeSelf && crossing.Stop);   // the pedestrians' turn
		}
	}

	[Fact]
	public void NoTrafficWhenOffSuspendResumeAndRemovedCarsLeaveTheirWaypoints() {
		using (Play p = new Play()) {
			Enter(p, false);
			p.Do("wait 3");
			Assert.Empty(Object.FindObjectsOfType<TrafficSystem>());
			Assert.Empty(Cars());

			p.Start();
			BusGameManager gm = Enter(p);
			p.Do("wait 4");
			// After 4 s exactly one car exists. Its place is taken once suspended.
			gm.SuspendTraffic();
			SimpleTraffic car = Cars().Single();
			Vector3 at = car.transform.position;
			p.Do("wait 3");
			Assert.Equal(at, car.transform.position);
			Assert.Single(Cars());   // none spawned meanwhile
			gm.ResumeTraffic();
			p.Do("wait 2.2");
			Assert.True(car.transform.position.z > at.z + 1f);
			Assert.Equal(2, Cars().Length);

			// Single throws unless exactly one waypoint holds the car.
			TrafficWaypoint to = Object.FindObjectsOfType<TrafficWaypoint>().Single(w => w.SimpleVehicles.Contains(car));
			TrafficSystem.Instance().RemoveRunning(car.gameObject);
			Assert.DoesNotContain(car, to.SimpleVehicles);
		}
	}

	[Fact]
	public void TheSpawnsCarKeepsToTheSpeedLimitsOfItsLaneToWhereItEnds() {
		using (Play p = new Play()) {
			Enter(p);
			At(160f, 240f).Destinations = new TrafficWaypoint[0];   // the lane the spawn's car sets off on (east on the top street) ends at the corner
			TrafficLogic car = null;
			// At most 200 × 0.25 s = 50 s. The loop ends once the car passes x 155, near the
			// lane's end at 160.
			for (int i = 0; i < 200 && (car == null || car.transform.position.x < 155f); i++) {
				p.Do("wait 0.25");
				// Read again each step, since no car exists until the spawn makes one.
				car = Object.FindObjectsOfType<TrafficLogic>().FirstOrDefault();
			}
			Assert.InRange(car.Speed, 13f, 16f);   // from (140, 240) on, down to the last waypoint's 15 km/h
			// A lane with no destinations must end the drive without throwing.
			Assert.DoesNotContain(p.Log, l => l.StartsWith("NullReferenceException"));
		}
	}
}
