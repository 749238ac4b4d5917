/*
 * Each test starts a Play session, walks the menu into a level through Enter, then feeds scripted
 * axis, tilt, touch, key and fps commands and checks the bus, the camera, the settings and the
 * text that Play.Do returns. Enter clicks through the sheets in a fixed order and opens every
 * mission of the first vehicle's levels before choosing one, so any mission can be picked without
 * playing the earlier ones. Host state such as joystick names or touches is set before the
 * commands that read it, and the touch test clears its touches in a finally block.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// G9 driving controls, G12 pause and quit, G13 performance: played from the menu into the BusPro and Country levels.
public class LevelTests {
	// Menu → Cars → Next → the mission (every one open; day, or night) → Next → the input sheet → Next; the bus once it drives.
	internal static BusInputManager Enter(Play p, string mission = "Mission1", string input = "Axis", bool night = false) {
		// The first Next leaves the opening sheet; Cars opens the vehicle sheet, whose level data
		// is changed next.
		p.Do("click Next", "wait 1", "click Cars", "wait 1");
		// Setting MaxMission to 3 before the Next that opens the mission list makes Mission2,
		// Mission3 and the other levels' missions, such as Mission1#2, clickable.
		foreach (LevelProperties l in p.Find<GameDataProperties>("_GameData_").Vehicles[0].Levels)
			l.MaxMission = 3;
		// One DayNight click gives Always Day, as MenuTests shows; only with night does a second
		// click follow, turning it into Always Night.
		p.Do("click Next", "wait 1", "click " + mission, "click DayNight", night ? "click DayNight" : "", "click Next", "wait 1", "click " + input, "click Next", "wait 1.5");
		// Single throws unless the level spawned exactly one bus, so a level that failed to load
		// fails here.
		return Object.FindObjectsOfType<BusInputManager>().Single();
	}

	[Theory]
	[InlineData("Axis"), InlineData("Tilt"), InlineData("Buttons"), InlineData("Gamepad")]
	public void EachInputModeDrivesAndSteersTheBus(string mode) {
		using (Play p = new Play()) {
			// A gamepad is shown to the game only by a joystick name, so that mode picks Axis on
			// the input sheet, and IsGamepad must follow the joystick list alone.
			Host.JoystickNames = mode == "Gamepad" ? new[] { "Pad" } : new string[0];
			BusInputManager bus = Enter(p, input: mode == "Gamepad" ? "Axis" : mode);
			Assert.Equal(mode == "Gamepad", ((BusGameManager)GameManager.Instance()).IsGamepad());
			// Every mode gets full throttle and full left steering on both the Vertical/Horizontal
			// and ThrottleAxis/SteeringAxis channels, so whichever channel a mode reads, it drives
			// forward and left; Tilt gets a left tilt in place of Horizontal.
			p.Do(mode == "Tilt" ? "tilt -0.5" : "axis Horizontal -1", "axis Vertical 1", "axis ThrottleAxis 1", "axis SteeringAxis -1", "wait 2");   // tilted left
			Assert.True(bus.transform.position.z > 3f);
			Assert.True(bus.transform.forward.x < -0.05f);   // turned left
		}
	}

	[Fact]
	public void BrakeSlowsTheBusAndHoldingItBacksWithReverseLights() {
		using (Play p = new Play()) {
			BusInputManager bus = Enter(p);
			Assert.DoesNotContain("Headlights", p.Do("show"));   // by day
			p.Do("axis Vertical 1", "wait 2");
			float speed = bus.drivetrain.velo;
			p.Do("axis Vertical -1", "wait 0.5");
			// Half a second of full brake must take at least 2 m/s off the speed reached, while
			// still rolling forward in first gear.
			Assert.InRange(bus.drivetrain.velo, 0.5f, speed - 2f);
			Assert.Equal(1, bus.drivetrain.gear);
			float z = bus.transform.position.z;
			// Holding the brake three seconds more shifts into reverse, so the speed turns
			// negative, the bus rolls back behind where braking began and the reverse lights
			// brighten.
			p.Do("wait 3");
			Assert.Equal(bus.drivetrain.firstReverse, bus.drivetrain.gear);
			Assert.True(bus.drivetrain.velo < -1f && bus.transform.position.z < z);
			Assert.True(bus.GetComponent<ReverseLights>().ReverseMat.GetFloat("_Intensity") > 1f);
		}
	}

	[Fact]
	public void DoorsIndicatorHornCameraAndHeadlightsActAndUpgradesChangeTheBus() {
		using (Play p = new Play()) {
			p.Do("click Next", "wait 1");
			// All upgrades are switched on before the level loads; the spawned bus is then
			// compared with the unmodified prefab.
			foreach (UpgradeProperties u in p.Find<GameDataProperties>("_GameData_").Vehicles[0].Upgrades)
				u.Active = true;
			BusInputManager bus = Enter(p, night: true), plain = Scenes.BusPrefab().GetComponent<BusInputManager>();
			Assert.Equal(plain.drivetrain.shiftTime / 2f, bus.drivetrain.shiftTime);
			Assert.Equal(plain.DangerForce * 3f, bus.DangerForce);
			Assert.Equal(1.25f, bus.drivetrain.powerMultiplier);
			Assert.True(bus.GetComponent<Axles>().frontAxle.brakeFrictionTorque > plain.GetComponent<Axles>().frontAxle.brakeFrictionTorque);

			// Night was chosen in Enter, so the headlamps start on and one click turns them off.
			Assert.True(bus.Headlamps.All(h => h.activeSelf));
			p.Do("click Headlights");
			Assert.True(bus.Headlamps.All(h => !h.activeSelf));

			p.Do("click Doors", "click DirLeft");
			Assert.True(bus.DoorsAnimator.GetBool("OpenDoors") && bus.DoorsAudio.isPlaying);
			Assert.True(bus.GetComponent<TurnSignals>().Left);
			Assert.Equal(Color.green, p.Find<UISprite>("DirLeft").color);   // lit at the first blink
			p.Do("click DirLeft", "click Doors");
			Assert.False(bus.GetComponent<TurnSignals>().Left || bus.DoorsAnimator.GetBool("OpenDoors"));

			Assert.False(bus.HornAudio.loop);
			p.Do("click Horn");   // pressed for a frame: it sounded (looping while held), and stopped
			Assert.True(bus.HornAudio.loop && !bus.HornAudio.isPlaying);

			Assert.Contains("CameraName: 3", p.Do("click Camera", "click Camera", "show"));
			Assert.Equal(bus.transform, Camera.main.transform.parent);   // the top camera rides on the bus
			Assert.Contains("CameraName: 1", p.Do("click Camera", "click Camera", "show"));
		}
	}

	// One finger drags the view (follow camera: orbit; driver camera: look) while the steering finger lifts; then the drag is
	// cancelled by the device and a new finger drags the view back.
	[Fact]
	public void AViewDragGoesOnWhileTheSteeringFingerLiftsAndANewOneFollowsACancelledDrag() {
		using (Play p = new Play()) {
			Enter(p);
			// Touches replaces every current touch with the given fingers, all at height 360, and
			// lets one frame run; called empty, it lifts all fingers.
			void Touches(params (int id, TouchPhase phase, float x, float dx)[] t) {
				Host.Touches = t.Select(f => new Touch { fingerId = f.id, phase = f.phase, position = new Vector2(f.x, 360f), deltaPosition = new Vector2(f.dx, 0f) }).ToArray();
				p.Do("wait 0");
			}
			// 30 frames: 10 moving by dx, then 20 held still, so the view must keep its turn once
			// the finger rests.
			void Drag(int id, float dx) {
				for (int i = 0; i < 30; i++)
					Touches((id, TouchPhase.Moved, 640f, i < 10 ? dx : 0f));   // 10 frames on, then held
			}
			try {
				// Each round starts with no fingers down; camera 1 is the starting one and a
				// single Camera click selects camera 2.
				foreach (string camera in new[] { "CameraName: 1", "CameraName: 2" }) {
					Touches();
					Assert.Contains(camera, p.Do(camera.EndsWith("2") ? "click Camera" : "wait 0", "show"));
					float yaw = Camera.main.transform.eulerAngles.y;
					// The difference is wrapped into -180..180: yaw 350 turned to 20 gives (20 -
					// 350 + 540) % 360 - 180 = 30.
					float Turned() { return (Camera.main.transform.eulerAngles.y - yaw + 540f) % 360f - 180f; }
					Touches((0, TouchPhase.Began, 640f, 0f), (1, TouchPhase.Began, 100f, 0f));   // the view; the steering
					Touches((0, TouchPhase.Moved, 640f, 0f), (1, TouchPhase.Ended, 100f, 0f));
					Drag(0, 30f);
					// Ten frames of 30 px must turn the view between 60 and 110 degrees, although
					// the steering finger lifted as the drag began.
					Assert.InRange(Turned(), 60f, 110f);
					// After the device cancels finger 0, finger 2 drags the other way, and the
					// view must come back within 15 degrees of where it started.
					Touches((0, TouchPhase.Canceled, 640f, 0f));
					Touches((2, TouchPhase.Began, 640f, 0f));
					Drag(2, -30f);
					Assert.InRange(Turned(), -15f, 15f);
				}
			}
			finally { Host.Touches = new Touch[0]; }
		}
	}

	[Fact]
	public void EscapePausesNoResumesAndYesQuitsDroppingTheMissionsStats() {
		using (Play p = new Play()) {
			BusInputManager bus = Enter(p);
			p.Do("click Photo", "wait 0.2");   // a photo counts in the game's stats
			Assert.Single(p.Local.ActiveProfile.Stats);
			// Throttle is held before Escape, so an unchanged position after a second proves the
			// pause, and movement after No proves the game resumed.
			p.Do("axis Vertical 1", "key Escape");
			Vector3 pos = bus.transform.position;
			Assert.Contains("QuitText", p.Do("wait 1", "show"));
			Assert.Equal(0f, Time.timeScale);
			Assert.Equal(pos, bus.transform.position);
			p.Do("click No", "wait 0.5");
			Assert.NotEqual(pos, bus.transform.position);
			p.Do("axis Vertical 0", "click Exit", "click Yes", "wait 2");
			Assert.Contains("sheet: Welcome", p.Do("show"));
			Assert.Empty(p.Local.ActiveProfile.Stats);   // dropped: only a free drive keeps its stats (RaceTests)
		}
	}

	[Fact]
	public void FpsShowsAndAMediumQualityGameSlowerThan20FpsFor3SecondsDropsToLow() {
		using (Play p = new Play()) {
			// Set before Enter so the counter shows in the level.
			PTSGlobals.ShowFPS = true;
			Enter(p, "Mission1#2");   // the country
			CountryGameManager gm = (CountryGameManager)GameManager.Instance();
			Assert.Contains("FPS 30", p.Do("wait 6", "show"));
			Assert.Equal(PTSQuality.eMedium, p.Local.GameQuality);
			// Three seconds at 10 fps is not yet enough to drop the quality; two seconds more is,
			// so the drop comes between three and five seconds after the rate falls.
			p.Do("fps 10", "wait 3");
			Assert.Equal(PTSQuality.eMedium, p.Local.GameQuality);
			Assert.Contains("FPS 10", p.Do("wait 2", "show"));
			Assert.Equal(PTSQuality.eLow, p.Local.GameQuality);
			// Low quality shortens the far clip plane, swaps in the second effect shader and sets
			// quality level 0.
			Assert.Equal(175f, gm.MainCamera.farClipPlane);
			Assert.Equal(gm.EffectShaders[1], gm.EffectMaterial.shader);
			Assert.Equal(0, QualitySettings.GetQualityLevel());
			// Options lists Low as the chosen quality after the level is left, so the drop
			// outlives the level.
			Assert.Contains("Low(on)", p.Do("click Exit", "click Yes", "wait 2", "click Options", "wait 1", "show"));
		}
	}
}
