/*
 * Starts the menu scene from nothing and checks how the save is written, read back and rejected,
 * and how Escape leads back and out. Each test gets a fresh data folder, so the first start has no
 * save, and p.Start() restarts on the same folder.
 */
using System.IO;
using UnityEngine;
using Xunit;

// M1 start and save game, M13 back and exit.
public class StartTests {
	[Fact]
	public void FirstStartShowsCookiesSavesDefaultsAndLaterStartsLoadTheSave() {
		using (Play p = new Play()) {
			// No save exists yet, so this first load fails and the game starts from defaults.
			Assert.Contains("Unable to load saved data!", p.Log);
			Assert.Contains("sheet: Cookies", p.Do("show"));
			Assert.True(File.Exists(Path.Combine(p.Data, "playerprefs.json")));
			p.Do("click Next", "wait 1");
			string welcome = p.Do("show");
			Assert.Contains("sheet: Welcome", welcome);
			Assert.Contains(PTSGlobals.VERSION, welcome);
			Assert.Contains(p.Local.ActiveProfile.Name, welcome);

			p.Do("click Options", "wait 1", "click Low", "click Back", "wait 1");
			p.Start();
			Assert.DoesNotContain("Unable to load saved data!", p.Log);
			Assert.Equal(PTSQuality.eLow, p.Local.GameQuality);
			Assert.Contains("sheet: Welcome", p.Do("show"));
		}
	}

	[Fact]
	public void AnUnreadableSaveStartsAsNew() {
		using (Play p = new Play()) {
			// Malformed JSON is written to disk so that the next Start reads it.
			PlayerPrefs.SetString("save", "{not json");
			PlayerPrefs.Save();
			p.Start();
			Assert.Contains("Unable to load saved data!", p.Log);
			Assert.Contains("sheet: Cookies", p.Do("show"));
		}
	}

	[Fact]
	public void EscapeGoesBackToWelcomeThenTeaserThenQuits() {
		using (Play p = new Play()) {
			p.Do("click Next", "wait 1", "click Options", "wait 1", "key Escape", "wait 1");
			Assert.Contains("sheet: Welcome", p.Do("show"));
			p.Do("key Escape", "wait 1");
			Assert.Contains("sheet: Teaser", p.Do("show"));
			Assert.False(Host.QuitRequested);
			p.Do("wait 6");
			Assert.Contains("sheet: Quit", p.Do("show"));
			Assert.True(Host.QuitRequested);

			p.Start();
			// With this much XP, the first Escape on Welcome quits at once; no Teaser appears
			// before it.
			p.Local.XP = 1000000;
			p.Do("key Escape");
			Assert.True(Host.QuitRequested);
		}
	}
}
