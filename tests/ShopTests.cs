using TapjoyUnity;
using UnityEngine;
using Xunit;

// M7 shop, M10 offers, M11 mission completed. Purchases recorded by a test stay with the store for the whole
// test run, so each test records its own products.
public class ShopTests {
	/// <summary>
	/// A property rather than a field, so every use finds the game data anew, including after
	/// p.Start().
	/// </summary>
	static GameDataProperties Data { get { return GameObject.Find("_GameData_").GetComponent<GameDataProperties>(); } }

	[Fact]
	public void TheReadyShopStartsAPurchaseThatNeverCompletesAndARecordedOneUnlocksAllCars() {
		using (Play p = new Play()) {
			string shop = p.Do("click Next", "wait 1", "click Shop", "wait 1", "show");
			Assert.Contains("notification: Unlock all missions", shop);
			Assert.Contains("Price: €1.99", p.Do("click com.jallerel.pts.cars", "wait 1", "show"));   // no store price: the shop's own
			// The restore finds nothing recorded, so the flags stay clear and ads stay on.
			Assert.Contains("[notification] Restoring purchases...", p.Do("click BuyCars", "click Restore", "wait 16"));
			Assert.Equal(0, p.Local.Flags);
			Assert.True(p.Local.IsAds());

			// Once the purchase is recorded, the next BuyCars completes.
			Unibiller.TestRecordPurchase("com.jallerel.pts.cars");
			Assert.Contains("All cars unlocked, thank you!", p.Do("click BuyCars", "wait 1"));
			Assert.False(p.Local.IsAds());
			// The restart shows that the unlock was saved and not only held in memory.
			p.Start();
			Assert.Equal(LocalPlayer.eAllCars, p.Local.Flags);
			Assert.Equal(501, p.Local.XP);
		}
	}

	[Fact]
	public void EachProductUnlocksWhatItsIdSaysAndTheUnlocksHoldAfterARestart() {
		using (Play p = new Play()) {
			p.Do("click Next", "wait 1", "click Shop", "wait 1");
			// These are recorded before the clicks, so each Buy completes on its first click.
			foreach (string id in new[] { "levels", "upgrades", "doublexp" })
				Unibiller.TestRecordPurchase("com.jallerel.pts." + id);
			string thanks = p.Do("click BuyLevels", "click BuyUpgrades", "click BuyDoubleXP", "wait 1");
			Assert.Contains("Double XP unlocked!, thank you!", thanks);
			Assert.Equal(0, p.Local.XP);
			p.Start();
			// Each product sets only its own flag, so the three together are the OR of their bits.
			Assert.Equal(LocalPlayer.eAllLevels | LocalPlayer.eAllUpgrades | LocalPlayer.eDoubleXP, p.Local.Flags);
			Assert.True(p.Local.IsDoubleXP());
			foreach (VehicleProperties v in Data.Vehicles) {
				Assert.Equal(550, v.XP);   // the dearest upgrade
				foreach (LevelProperties l in v.Levels)
					Assert.True(l.MaxMission >= l.Missions.Length - 1, v.Name + " " + l.Name);
			}
		}
	}

	[Fact]
	public void OffersFailAndACurrencyBalanceIsEarnedOnceAndSaved() {
		using (Play p = new Play()) {
			p.Do("click Next", "wait 1", "click Cars", "wait 1", "click Offers", "wait 1");
			Assert.Contains("Sorry no more offers, check back soon!", p.Do("click Video", "wait 1"));
			Assert.Contains("No videos at this moment", p.Do("click MoreOffers", "wait 6"));
			Assert.Contains("VideoText: Watch Video", p.Do("show"));

			// The balance is polled, and the first one seen is credited in full within 6 s.
			Tapjoy.TestSetCurrencyBalance("XP", 50);
			Assert.Contains("+50 XP", p.Do("wait 6"));
			Assert.Equal(50, p.Local.XP);
			p.Do("click Back", "wait 1");
			// Only the gain over the last balance seen is credited: 80 - 50 = 30.
			Tapjoy.TestSetCurrencyBalance("XP", 80);
			Assert.Contains("Earned +30 XP", p.Do("wait 1"));
			// The same balance of 80 again before the restart must not be credited twice. XP stays
			// 80 because TJXP saved the balance already earned.
			Tapjoy.TestSetCurrencyBalance("XP", 80);
			p.Start();
			Assert.Equal(80, p.Local.XP);
			Assert.Equal(80, p.Local.TJXP);
		}
	}

	// A race on the track won, on a save with the taxi and the track open (past the Rate sheet's 500 XP), the taxi 9 XP short
	// of its first upgrade.
	[Fact]
	public void AMissionPlaysItsCountersAdvancesAddsTheXPUploadsTheSaveAndGoesToCarsByTheRateSheet() {
		using (TestServer server = new TestServer())
		using (Play p = new Play(server.Url)) {
			// Only a profile with a password gets a SaveKey, and the upload after the mission
			// needs it.
			p.Do("click Next", "wait 1", "click ChangeName", "wait 1", "type Password pw", "click Save", "wait 1", "click Back", "wait 1");
			Assert.NotNull(p.Local.ActiveProfile.SaveKey);
			p.Local.XP = 600;
			VehicleProperties taxi = Data.GetVehicle(1);
			// 91 + 9 = 100, the taxi's first upgrade.
			taxi.XP = 91;
			// With MaxMission 0, completing the first mission raises it to 1.
			taxi.Levels[1].MaxMission = 0;
			p.Do("click Cars", "wait 1", "click Car#2", "wait 0.5", "click Next", "wait 1", "click Level#2", "wait 0.5", "click Mission1#2", "click Next", "wait 1.5");
			// Fetched once the mission is under way. s.XP and s.Distance are read only after the
			// counters end.
			Stats s = ((BusGameManager)GameManager.Instance()).Stats;
			string counting = p.Do("axis Vertical 1", "wait 22", "show");   // flat out: a finish in time
			Assert.Contains("New Upgrade Unlocked!", counting);
			Assert.Matches("XPGained: (\\d+)\nUpgradeXP: \\1\n", counting);   // past the upgrade both count the same gain
			string done = p.Do("wait 5", "show");
			Assert.Contains("sheet: Completed", done);
			Assert.Contains("XPGained: " + s.XP + "\nUpgradeXP: " + s.XP + "\n", done);
			Assert.Contains("Passengers: 0\nDistance: " + s.Distance + "\nAccidents: 0\n", done);
			Assert.DoesNotContain("Bonus", done);   // no ad is ever ready
			Assert.Equal(1, taxi.GetActiveLevel().ActiveMission);
			Assert.Equal(1, taxi.GetActiveLevel().MaxMission);

			Assert.Contains("Game saved to server!", p.Do("click Next", "wait 11"));   // after the queued unlock notifications
			Assert.Contains("sheet: Rate", p.Do("show"));
			// The gain goes to both the player and the taxi.
			Assert.Equal(600 + s.XP, p.Local.XP);
			Assert.Equal(91 + s.XP, taxi.XP);
			Assert.Contains("sheet: Cars", p.Do("click Later", "wait 1", "show"));
			p.Start();
			// Later still sets Rated, and that is saved.
			Assert.True(p.Local.Rated);
			Assert.Equal(600 + s.XP, p.Local.XP);
			Assert.Equal(1, Data.GetVehicle(1).GetActiveLevel().MaxMission);
		}
	}

	// The town's last mission, a free drive ended by Exit, Yes (no XP), opens the track; a race there finished too late.
	[Fact]
	public void AFailedMissionDoesNotAdvanceAndGoesToMissionsAndTheLastMissionOpensTheNextLevel() {
		using (Play p = new Play()) {
			p.Local.XP = 2500;   // the taxi open; no teaser (it shows sometimes below 2000 XP)
			// Rated skips the Rate sheet, so Back leads to Welcome.
			p.Local.Rated = true;
			p.Do("click Next", "wait 1");
			LevelProperties town = p.Find<LevelProperties>("Downtown"), race = town.UnlockLevel;
			// With MaxMission 3, Mission4 is the last one open.
			town.MaxMission = 3;
			p.Do("click Cars", "wait 1", "click Car#2", "wait 0.5", "click Next", "wait 1", "click Mission4", "click Next", "wait 1.5", "click Exit", "click Yes", "wait 2");
			Assert.Equal(0, race.MaxMission);
			Assert.Contains("sheet: Welcome", p.Do("wait 6", "click Back", "wait 1", "show"));
			Assert.Equal(2500, p.Local.XP);

			p.Do("click Cars", "wait 1", "click Next", "wait 1", "click Level#2", "wait 0.5", "click Mission1#2", "click Next", "wait 1.5");
			Stats s = ((BusGameManager)GameManager.Instance()).Stats;
			// Throttle, then 13 s coasting, then throttle again: the race ends, but too late.
			p.Do("axis Vertical 1", "wait 4", "axis Vertical 0", "wait 13", "axis Vertical 1", "wait 13.5");
			Assert.False(p.Local.ActiveMission.Success);
			Assert.Contains("sheet: Missions", p.Do("click Next", "wait 6", "show"));   // left before the counters end
			Assert.Equal(0, race.ActiveMission);
			// A failed mission still adds its XP.
			Assert.Equal(2500 + s.XP, p.Local.XP);
		}
	}
}
