using TapjoyUnity;
using UnityEngine;
using Xunit;

// M7 shop, M10 offers, M11 mission completed. Purchases recorded by a test stay with the store for the whole
// test run, so each test records its own products.
public class ShopTests {
	static GameDataProperties Data { get { return GameObject.Find("_GameData_").GetComponent<GameDataProperties>(); } }

	[Fact]
	public void TheReadyShopStartsAPurchaseThatNeverCompletesAndARecordedOneUnlocksAllCars() {
		using (Play p = new Play()) {
			string shop = p.Do("click Next", "wait 1", "click Shop", "wait 1", "show");
			Assert.Contains("notification: Unlock all missions", shop);
			Assert.Contains("Price: €1.99", p.Do("click com.jallerel.pts.cars", "wait 1", "show"));   // no store price: the shop's own
			Assert.Contains("[notification] Restoring purchases...", p.Do("click BuyCars", "click Restore", "wait 16"));
			Assert.Equal(0, p.Local.Flags);
			Assert.True(p.Local.IsAds());

			Unibiller.TestRecordPurchase("com.jallerel.pts.cars");
			Assert.Contains("All cars unlocked, thank you!", p.Do("click BuyCars", "wait 1"));
			Assert.False(p.Local.IsAds());
			p.Start();
			Assert.Equal(LocalPlayer.eAllCars, p.Local.Flags);
			Assert.Equal(501, p.Local.XP);
		}
	}

	[Fact]
	public void EachProductUnlocksWhatItsIdSaysAndTheUnlocksHoldAfterARestart() {
		using (Play p = new Play()) {
			p.Do("click Next", "wait 1", "click Shop", "wait 1");
			foreach (string id in new[] { "levels", "upgrades", "doublexp" })
				Unibiller.TestRecordPurchase("com.jallerel.pts." + id);
			string thanks = p.Do("click BuyLevels", "click BuyUpgrades", "click BuyDoubleXP", "wait 1");
			Assert.Contains("Double XP unlocked!, thank you!", thanks);
			Assert.Equal(0, p.Local.XP);
			p.Start();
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

			Tapjoy.TestSetCurrencyBalance("XP", 50);
			Assert.Contains("+50 XP", p.Do("wait 6"));
			Assert.Equal(50, p.Local.XP);
			p.Do("click Back", "wait 1");
			Tapjoy.TestSetCurrencyBalance("XP", 80);
			Assert.Contains("Earned +30 XP", p.Do("wait 1"));
			Tapjoy.TestSetCurrencyBalance("XP", 80);
			p.Start();
			Assert.Equal(80, p.Local.XP);
			Assert.Equal(80, p.Local.TJXP);
		}
	}

	// The state BusGameManager.OnMissionCompleted and StartLevelLoad leave, then the LevelLoader scene loads the menu.
	// (Set up by hand while the level scenes are being built; a real mission can replace it.)
	static VehicleProperties EndMission(Play p, int xp, bool success) {
		VehicleProperties v = Data.GetVehicle(p.Local.VehicleID);
		p.Local.ActiveMission = v.GetActiveLevel().Missions[v.GetActiveLevel().ActiveMission];
		p.Local.ActiveMission.Success = success;
		Stats s = p.Local.ActiveProfile.AddStats();
		s.XP = xp;
		s.Distance = 1234;
		s.GameCount = 1;
		s.BusPassengers = 12;
		s.CrashCount = 2;
		s.PlayTime = 300;
		p.Local.MenuMode = MenuMode.eCompleted;
		p.Local.Save(Data);
		PTSGlobals.NextLevelName = "menu";
		Host.LoadScene("LevelLoader");
		p.Do("wait 1");
		return v;
	}

	[Fact]
	public void AMissionPlaysItsCountersAdvancesAddsTheXPUploadsTheSaveAndGoesToCarsByTheRateSheet() {
		using (TestServer server = new TestServer())
		using (Play p = new Play(server.Url)) {
			p.Do("click Next", "wait 1", "click ChangeName", "wait 1", "type Password pw", "click Save", "wait 1");
			Assert.NotNull(p.Local.ActiveProfile.SaveKey);
			p.Local.XP = 600;
			VehicleProperties bus = EndMission(p, 300, true);
			string done = p.Do("wait 6", "show");
			Assert.Contains("sheet: Completed", done);
			Assert.Contains("XPGained: 300\n", done);
			Assert.Contains("Passengers: 12\nDistance: 1234\nAccidents: 2\n", done);
			Assert.Contains("New Upgrade Unlocked!", done);
			Assert.DoesNotContain("Bonus", done);   // no ad is ever ready
			Assert.Equal(1, bus.GetActiveLevel().ActiveMission);
			Assert.Equal(1, bus.GetActiveLevel().MaxMission);

			Assert.Contains("Game saved to server!", p.Do("click Next", "wait 11"));   // after the queued unlock notifications
			Assert.Contains("sheet: Rate", p.Do("show"));
			Assert.Equal(900, p.Local.XP);
			Assert.Equal(300, bus.XP);
			Assert.Contains("sheet: Cars", p.Do("click Later", "wait 1", "show"));
			p.Start();
			Assert.True(p.Local.Rated);
			Assert.Equal(900, p.Local.XP);
			Assert.Equal(1, Data.GetVehicle(0).GetActiveLevel().MaxMission);
		}
	}

	[Fact]
	public void AFailedMissionDoesNotAdvanceAndGoesToMissionsAndTheLastMissionOpensTheNextLevel() {
		using (Play p = new Play()) {
			p.Do("click Next", "wait 1");
			p.Local.XP = 2500;   // no teaser (it shows sometimes below 2000 XP)
			p.Local.Rated = true;
			VehicleProperties bus = EndMission(p, 50, false);
			Assert.Contains("sheet: Missions", p.Do("click Next", "wait 6", "show"));   // left before the counters end
			Assert.Equal(0, bus.GetActiveLevel().ActiveMission);
			Assert.Equal(2550, p.Local.XP);

			bus.GetActiveLevel().ActiveMission = bus.GetActiveLevel().MaxMission = 3;
			EndMission(p, 0, true);
			Assert.Equal(0, bus.GetActiveLevel().UnlockLevel.MaxMission);
			Assert.Contains("sheet: Welcome", p.Do("wait 6", "click Back", "wait 1", "show"));
			Assert.Equal(2550, p.Local.XP);
		}
	}
}
