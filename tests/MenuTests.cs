/*
 * Each test drives the menu sheets through Play.Do clicks, drags and slides, setting XP, level and
 * vehicle data directly to reach locked or unlocked states, and checks the text shown, the Local
 * settings and the files in the data folder. Saved state is checked by calling Start again and
 * reading the values back; level and vehicle data are looked up anew with Find after each restart.
 */
using System.IO;
using UnityEngine;
using Xunit;

// M4 car selection, M5 missions and level loading, M6 options, M9 photo gallery.
public class MenuTests {
	// The level scene was asked for and loaded.
	static void AssertAskedFor(Play p, string level) {
		// NextLevelName shows the level was asked for, and the first line of show names the scene
		// actually loaded.
		Assert.Equal(level, PTSGlobals.NextLevelName);
		Assert.StartsWith("scene: " + level + "\n", p.Do("show"));
	}

	[Fact]
	public void CarsLockByXPAndSaveTheVehiclePaintAndUpgrades() {
		using (Play p = new Play()) {
			p.Do("click Next", "wait 1");
			VehicleProperties bus = p.Find<VehicleProperties>("City Bus");
			// Paint and upgrade locks weigh against the vehicle's XP, the vehicle lock against the
			// player's: upgrade 550 - 250 = 300 short, paint 400 - 250 = 150 short, taxi 500 - 100
			// = 400 short.
			p.Local.XP = 100;
			bus.XP = 250;
			string s = p.Do("click Cars", "wait 1", "click Upgrade4Locked", "wait 0.5", "click Paint3Locked", "wait 0.5", "click Paint2", "wait 0.5", "click Upgrade1", "wait 0.5");
			Assert.Contains("300 XP short", s);   // upgrade 550, bus XP 250
			Assert.Contains("150 XP short", s);   // paint 400
			Assert.Contains("Red paint", s);
			Assert.Contains("6th Gear", s);
			s = p.Do("click Car#2", "wait 0.5", "show");   // the taxi, 500 XP
			Assert.Contains("400 XP short", s);
			Assert.Contains("Next(disabled)", s);
			Assert.Contains("Paint1(off)(disabled)", s);   // a locked vehicle's paints are locked
			// The locked taxi is shown but not selected, so the chosen vehicle stays the bus.
			Assert.Equal(0, p.Local.VehicleID);
			Assert.Contains("sheet: Shop", p.Do("click Unlock", "wait 1", "show"));
			Assert.Contains("sheet: Offers", p.Do("click Back", "wait 1", "click Offers", "wait 1", "show"));

			// 500 XP meets the taxi's price, so clicking it now selects it.
			p.Local.XP = 500;
			Assert.Contains("Taxi", p.Do("click Back", "wait 1", "click Car#2", "wait 0.5"));
			Assert.Equal(1, p.Local.VehicleID);
			p.Do("click Back", "wait 1");
			p.Start();
			Assert.Equal(1, p.Local.VehicleID);
			bus = p.Find<VehicleProperties>("City Bus");
			// Paint2 was clicked, stored as ActivePaint 1, and Upgrade1 as the first upgrade, both
			// kept across the restart.
			Assert.Equal(1, bus.ActivePaint);
			Assert.True(bus.Upgrades[0].Active);
		}
	}

	[Fact]
	public void MissionsLockChooseSetNightAndTheFirstGameAsksForControls() {
		using (Play p = new Play()) {
			p.Do("click Next", "wait 1");
			LevelProperties city = p.Find<LevelProperties>("City");
			// With MaxMission 1 the second mission can still be chosen but the third is disabled;
			// choosing Mission2 stores ActiveMission 1.
			city.MaxMission = 1;
			string s = p.Do("click Cars", "wait 1", "click Next", "wait 1", "show");
			Assert.Contains("Drive the route: 3 stops", s);
			Assert.Contains("Level: City", s);
			Assert.Contains("Mission3(off)(disabled)", s);
			Assert.Contains("Drive the route: 5 stops", p.Do("click Mission2", "wait 0.5"));
			Assert.Equal(1, city.ActiveMission);

			s = p.Do("click Level#2", "wait 0.5", "show");   // Country: locked until City is done
			Assert.Contains("Level: Country", s);
			Assert.Contains("Next(disabled)", s);
			// Back on the first level, so the Next used later is enabled again.
			p.Do("click Level", "wait 0.5");
			Assert.Contains("Always Day", p.Do("click DayNight", "wait 0.5"));
			Assert.Contains("Always Night", p.Do("click DayNight", "wait 0.5"));
			Assert.Contains("Automatic Day / Night", p.Do("click DayNight", "wait 0.5"));
			// The setting cycles Always Day, Always Night, Automatic; these two clicks after
			// Automatic give Always Day and then Always Night, hence the night scene and DayTime 2
			// after the restart.
			p.Do("click DayNight", "wait 0.5", "click DayNight", "wait 0.5");

			Assert.Contains("sheet: SelectInput", p.Do("click Next", "wait 1", "show"));   // XP 0: the controls first
			Assert.Contains("Tilt controls", p.Do("click Tilt", "wait 0.5"));
			p.Do("click Next", "wait 1");
			AssertAskedFor(p, "BusPro_Night");
			Assert.Equal(InputMode.eTilt, p.Local.InputMode);

			p.Start();
			Assert.Equal(InputMode.eTilt, p.Local.InputMode);
			city = p.Find<LevelProperties>("City");
			Assert.Equal(2, city.DayTime);
			Assert.Equal(1, city.ActiveMission);
		}
	}

	[Fact]
	public void PlayersWithXPGoStraightToTheLevel() {
		using (Play p = new Play()) {
			// Any XP above zero skips the controls sheet; one DayNight click gives Always Day, so
			// the plain day scene is asked for.
			p.Local.XP = 10;
			p.Do("click Next", "wait 1", "click Cars", "wait 1", "click Next", "wait 1", "click DayNight", "click Next", "wait 1");
			AssertAskedFor(p, "BusPro");
		}
	}

	[Fact]
	public void OptionsApplyAndAreSavedWhenTheSheetCloses() {
		using (Play p = new Play()) {
			p.Do("click Next", "wait 1", "click Options", "wait 1");
			Assert.DoesNotContain("ResetGame", p.Do("show"));   // not a beta
			string s = p.Do("slide Music 0.25", "slide SoundFx 0.5", "click Buttons", "wait 0.5", "click High", "wait 0.5", "click NoTraffic", "wait 0.5", "click Force512");
			Assert.Contains("Buttons controls", s);
			Assert.Contains("High quality", s);
			Assert.Contains("Traffic 'Off'", s);
			Assert.Equal(0.25f, p.Find<AudioSource>("_GameManager_").volume);
			Assert.True(PTSGlobals.Force512MB);
			p.Do("click Back", "wait 1");
			// The High quality choice takes effect as level 1 once the sheet closes.
			Assert.Equal(1, QualitySettings.GetQualityLevel());

			p.Start();
			Assert.Equal(0.25f, p.Local.MusicVolume);
			Assert.Equal(0.5f, p.Local.SoundFxVolume);
			Assert.Equal(InputMode.eButtons, p.Local.InputMode);
			Assert.Equal(PTSQuality.eHigh, p.Local.GameQuality);
			Assert.False(p.Local.Traffic);

			// Only in a beta does the Options sheet offer ResetGame; after resetting, the restart
			// finds no saved data.
			PTSGlobals.Beta = true;
			Host.LoadScene("menu");
			p.Do("wait 1", "click Options", "wait 1", "click ResetGame");
			p.Start();
			Assert.Contains("Unable to load saved data!", p.Log);
		}
	}

	[Fact]
	public void GalleryListsNewestFirstBrowsesRoundDeletesAndReloadsOnReturn() {
		using (Play p = new Play(start: false)) {
			// Play starts later, so the photos exist before the game first reads the folder; they
			// are written out of order and each holds its own name text.
			Directory.CreateDirectory(p.Data);
			foreach (int n in new[] { 2, 10, 9, 4, 7, 5 })
				File.WriteAllText(Path.Combine(p.Data, "PTS_" + n + ".jpg"), "photo" + n);
			p.Start();
			p.Do("click Next", "wait 1", "click Photos", "wait 1");
			UITexture photo = p.Find<UITexture>("Photo1");
			// The photo shown first is 10, not 9, so the list is ordered by the number in the
			// name, highest first, not by text or by write order (5 was written last).
			Assert.Equal("photo10", System.Text.Encoding.ASCII.GetString(((Texture2D)photo.mainTexture).EncodeToJPG()));
			Assert.Contains("Number: 1 / 6", p.Do("show"));

			// Delete removes the shown photo's file and lowers the count.
			Assert.Contains("Number: 1 / 5", p.Do("click Delete", "wait 1", "show"));
			Assert.False(File.Exists(Path.Combine(p.Data, "PTS_10.jpg")));
			p.Do("click Back", "wait 1", "click Photos", "wait 1");
			Assert.True(photo.mainTexture != null);   // the textures are freed when the sheet closes
			Assert.Equal("photo9", System.Text.Encoding.ASCII.GetString(((Texture2D)photo.mainTexture).EncodeToJPG()));

			// three items show five photos: the one left behind goes round to the other end with the next photo
			string on = p.Do("drag PhotoList -100 0", "wait 1", "drag PhotoList -100 0", "wait 1", "show");
			Assert.Contains("Number: 4 / 5", on);
			Assert.DoesNotContain("Number: 1 / 5", on);
			Assert.Equal("photo4", System.Text.Encoding.ASCII.GetString(((Texture2D)photo.mainTexture).EncodeToJPG()));
			// Dragging back past the first photo wraps round to the last one.
			Assert.Contains("Number: 5 / 5", p.Do("drag PhotoList 300 0", "wait 1", "show"));   // back past the first

			// Five deletes empty the gallery, so the sheet shows its empty message instead of
			// photos.
			p.Do("click Delete", "click Delete", "click Delete", "click Delete", "click Delete", "click Back", "wait 1");
			Assert.Contains("No images in gallery", p.Do("click Photos", "wait 1"));
		}
	}

	// The mission completed sheet's counters: one with nothing to count (no crashes) ends instead of ticking forever;
	// the XP counter counts on past the taxi's unlock at 500 XP as the (bus) upgrade counter does.
	[Fact]
	public void ACounterWithNothingToCountStops() {
		using (Play p = new Play()) {
			Stats stats = p.Local.ActiveProfile.AddStats();
			stats.Distance = 3;
			stats.XP = 45;
			p.Local.XP = 480;
			// With the completed mode and a mission set, reloading the menu opens straight on the
			// mission completed sheet for these stats.
			p.Local.MenuMode = MenuMode.eCompleted;
			p.Local.ActiveMission = p.Find<MissionProperties>("Mission1");
			Host.LoadScene("menu");
			string counting = p.Do("wait 2.5", "show");
			// 480 plus the mission's 45 XP passes the taxi's 500, so the unlock shows while the
			// counters are still running.
			Assert.Contains("Taxi Unlocked!", counting);
			Assert.Matches("XPGained: (\\d+)\nUpgradeXP: \\1\n", counting);
			p.Do("wait 2.5");
			// After five seconds each counter shows its final value, and the accidents counter,
			// with nothing to count, has stopped its tween.
			Assert.Equal("45", p.Find<UILabel>("XPGained").text);
			Assert.Equal("3", p.Find<UILabel>("Distance").text);
			Assert.False(p.Find<TweenScale>("Accidents").enabled);
		}
	}
}
