/*
 * Runs the game against a live server process and checks what the menus print. xUnit builds a new
 * instance of the class for each test, so every test gets its own TestServer, and Dispose kills it
 * when the test ends. Most tests first seed the server through TestServer's helpers, standing in
 * for other devices. They then start Play on the server's Url, click through the menu sheets, and
 * assert on the notifications and sheet text that the commands return. The last test uses Play's
 * default address, loopback port 9, so every request fails.
 */
using System;
using System.Text.Json.Nodes;
using Xunit;

// M2 server profile and save game, M3 change name, M8 leaderboards, M12 stats sync: the game against the server stand-in.
public class ServerTests : IDisposable {
	const string Salt = "YOUR_API_SALT";   // APIManager.Offset
	readonly TestServer _server = new TestServer();

	public void Dispose() { _server.Dispose(); }

	[Fact]
	public void WelcomeSavesTheProfileAndAServerSaveOfAnotherDeviceIsLoadedOrOverwritten() {
		JsonObject alice = _server.Profile("Alice", "pw");
		string save = "{\"xp\":777,\"flags\":0,\"tjxp\":0,\"rated\":false,\"vehicle\":0,\"data\":{\"Vehicles\":[]}}";
		// The serial is derived from the save text, Alice's save key and the salt, so the game
		// finds a server save written by another device.
		_server.Send("/ptsauth/putsave/", new JsonObject { ["id"] = (int)alice["id"], ["save"] = save, ["ss"] = LocalPlayer.GetSaveSerial(save, (string)alice["savekey"], Salt) });
		using (Play p = new Play(_server.Url)) {
			string welcome = p.Do("click Next", "wait 6", "show");
			Assert.Contains("[notification] Connected to server!\n[notification] Saved", welcome);
			Assert.Contains("ProfileName: Player2", welcome);

			p.Do("click ChangeName", "wait 1", "type Name Alice", "type Password pw", "click Save", "wait 1");
			Assert.Contains("sheet: SelectSave", p.Do("show"));
			Assert.Contains("Server save game loaded!", p.Do("click Load", "wait 1"));
			Assert.Equal(777, p.Local.XP);

			p.Start();   // the server save is still the other device's: the welcome sheet offers it again
			Assert.Contains("sheet: SelectSave", p.Do("show"));
			Assert.Contains("Saved to server!", p.Do("click Keep", "wait 1"));
			// After Keep, the local save is the one on the server, so this start goes straight to
			// Welcome without offering a choice.
			p.Start();
			Assert.Contains("sheet: Welcome", p.Do("show"));
		}
	}

	[Fact]
	public void ChangeNameRefusesShortAndTakenNamesKeepsAFreeOneAndUploadsTheSaveWithAPassword() {
		_server.Profile("Bob");
		using (Play p = new Play(_server.Url)) {
			p.Do("click Next", "wait 1", "click ChangeName", "wait 1");
			Assert.Contains("Profile name must be at least 3 characters!", p.Do("type Name ab", "click Save", "wait 11"));
			// The server profile was made as "Bob", so the typed "bob" being refused shows that
			// the taken check ignores case.
			Assert.Contains("Sorry 'bob' is taken!", p.Do("type Name bob", "click Save", "wait 1"));
			Assert.Equal("Player2", p.Local.ActiveProfile.Name);
			Assert.Contains("Success!", p.Do("type Name Carol", "click Save", "wait 1"));
			p.Start();
			Assert.Equal("Carol", p.Local.ActiveProfile.Name);

			// A password alone is enough: saving it uploads the save, which sets SaveKey.
			p.Do("click ChangeName", "wait 1", "type Password pw", "click Save");
			Assert.Contains("Saved to server!", p.Do("wait 6"));
			Assert.NotNull(p.Local.ActiveProfile.SaveKey);
			p.Do("key Escape", "wait 1", "type NameInput Dave", "wait 1");   // the welcome sheet's name field
			Assert.Equal("Dave", p.Local.ActiveProfile.Name);
		}
	}

	[Fact]
	public void LeaderboardsShowRankedPagesTheNextRowsAndThePlayersOwnPage() {
		// Profile Pi gets XP 1000·i, distance 1500·i m and play time 3600+i s. P30 leads with
		// 30000 XP, 45000 m (45km 0m) and 3630 s (01:00:30).
		for (int i = 1; i <= 30; i++)
			_server.Stats(_server.Profile("P" + i), 1000 * i, 1500 * i, 3600 + i);
		using (Play p = new Play(_server.Url)) {
			p.Do("click Next", "wait 1");
			Profile me = p.Local.ActiveProfile;
			// 15500 XP puts the player between P15 and P16: P16 to P30 rank above, so the player
			// is 16th. Counting on, P15 is 17th and P7 is 25th.
			_server.Stats(new JsonObject { ["id"] = me.ID, ["uniqueid"] = me.UniqueId, ["token"] = me.Token }, 15500, 0, 0);
			string top = p.Do("click Leaderboards", "wait 1", "show");
			Assert.Contains("Player: 1. P30\nScore: 30000", top);
			Assert.DoesNotContain("25. ", top);
			Assert.Contains("Player: 25. P7", p.Do("drag XPView 0 2000", "wait 1", "drag XPView 0 300", "show"));
			string mine = p.Do("click XPShowMe", "wait 1", "show");
			Assert.Contains("Player: [ffff00]16. " + me.Name + "[-]\nScore: 15500", mine);
			Assert.Contains("XPShowMe: Show Top", mine);
			Assert.Contains("Player: 1. P30", p.Do("click XPShowMe", "wait 1", "show"));
			Assert.Contains("Score: 45km 0m", p.Do("click DistanceBoard", "wait 1", "show"));
			Assert.Contains("Score: 01:00:30", p.Do("click PlayTimeBoard", "wait 1", "show"));
		}
	}

	[Fact]
	public void StatsLeftByMissionsArePostedOneAtATimeAndDroppedWhenRefused() {
		using (Play p = new Play(_server.Url)) {
			p.Do("click Next", "wait 1");
			// No other profiles are on this server, so the two entries together, 300 + 200, make
			// the player first with 500.
			p.Local.ActiveProfile.AddStats().XP = 300;   // as two finished missions leave them
			p.Local.ActiveProfile.AddStats().XP = 200;
			GameDataProperties data = p.Find<GameDataProperties>("_GameData_");
			p.Local.Save(data);
			p.Start();
			p.Do("wait 3");
			Assert.Empty(p.Local.ActiveProfile.Stats);
			Assert.Contains("Player: [ffff00]1. " + p.Local.ActiveProfile.Name + "[-]\nScore: 500", p.Do("click Leaderboards", "wait 1", "show"));

			p.Local.ActiveProfile.Token = "stale";   // errToken: dropped, not sent again
			p.Local.ActiveProfile.AddStats().XP = 100;
			p.Local.Save(data);
			p.Start();
			p.Do("wait 3");
			Assert.Empty(p.Local.ActiveProfile.Stats);
			// Still 500: the 100 XP entry was never counted.
			Assert.Contains("Score: 500", p.Do("click Leaderboards", "wait 1", "show"));
		}
	}

	[Fact]
	public void WithoutAServerRequestsFailAndTheMenuGoesOn() {
		using (Play p = new Play()) {
			Assert.DoesNotContain("Connected to server!", p.Do("click Next", "wait 1"));
			string name = p.Do("click ChangeName", "wait 1", "type Name Zed", "click Save", "wait 1", "show");
			Assert.DoesNotContain("Success!", name);
			// The name sheet stays open with its Save and Back buttons.
			Assert.Contains("buttons: Save Back\n", name);
			Assert.Contains("XPShowMe: Show Me", p.Do("click Back", "wait 1", "click Leaderboards", "wait 1", "show"));
		}
	}
}
