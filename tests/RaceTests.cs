using System.Linq;
using UnityEngine;
using Xunit;

// G4 checkpoint race and G5 free drive: played from the menu with the taxi on the Race level.
public class RaceTests {
	// Menu → Cars → the taxi → Next → the Race level (opened) → the mission → Next (with XP: straight to the level).
	static TaxiInputManager Enter(Play p, string mission, int race = -1) {
		// 600 XP covers the taxi's 500, and XP above 0 skips the input sheet.
		p.Local.XP = 600;
		p.Do("click Next", "wait 1");
		LevelProperties level = p.Find<LevelProperties>("Race");
		level.MaxMission = 3;
		// This picks the race to spawn at, and -1 leaves the choice random.
		level.Missions[0].SpawnPoint = race;
		p.Do("click Cars", "wait 1", "click Car#2", "wait 0.5", "click Next", "wait 1", "click Level#2", "wait 0.5", "click " + mission, "click Next", "wait 1.5");
		Assert.Equal("Race", Application.loadedLevelName);
		return Object.FindObjectsOfType<TaxiInputManager>().Single();
	}

	[Fact]
	public void CheckpointsInTimeAddTimeAndRewardsTheClockTurnsRedAndTheFinishCompletes() {
		using (Play p = new Play()) {
			TaxiInputManager taxi = Enter(p, "Mission1#2", 1);   // the second race, from (200, 400) southwards
			Assert.True((taxi.transform.position - new Vector3(200f, 0f, 400f)).magnitude < 0.5f);
			UILabel time = p.Find<UILabel>("Time");
			p.Do("axis Vertical 1", "wait 5");   // through the start line (20 m): its reward, 12 s to the next
			Assert.Equal(1, taxi.Score);
			// The 12 s go to the next checkpoint, counted from the start line, which the taxi
			// crosses a second or so in.
			Assert.InRange(float.Parse(time.text), 10f, 11.5f);
			Assert.Equal(Color.white, time.color);
			p.Do("wait 6.5");
			Assert.InRange(float.Parse(time.text), 0f, 5f);
			Assert.Equal(Color.red, time.color);
			p.Do("wait 3");   // the second checkpoint (200 m): 8 s more and its reward
			// The start line's reward is 1, so the second checkpoint's is 4 - 1 = 3.
			Assert.Equal(4, taxi.Score);
			Assert.InRange(float.Parse(time.text), 8f, 12f);
			p.Do("wait 6");   // the finish (380 m): 3 and 2 per second left
			Assert.Contains("sheet: Completed", p.Do("show"));
			Assert.True(p.Local.ActiveMission.Success);
			Stats s = p.Local.ActiveProfile.GetNextStats();
			// The finish pays 3 plus 2 per whole second left. For example, 9 s left gives 4 + 3 +
			// 18 = 25.
			Assert.Equal(4 + 3 + 2 * Mathf.RoundToInt(float.Parse(time.text)), s.XP);   // the clock stopped at the finish
			Assert.Equal(1, s.GameCount);
			Assert.InRange(s.Distance, 370, 400);
		}
	}

	[Fact]
	public void AFinishTooLateFailsWithTheRewardsOnlyAndOnlyTheActiveCheckpointShows() {
		using (Play p = new Play()) {
			TaxiInputManager taxi = Enter(p, "Mission1#2");   // a random race
			CheckpointRace race = ((BusGameManager)GameManager.Instance()).Races.Single(r => (r.Spawn.position - taxi.transform.position).magnitude < 0.5f);
			Checkpoint[] cps = race.Checkpoints;
			// Only the first checkpoint is active at the start.
			Assert.True(cps[0].gameObject.activeSelf && cps.Skip(1).All(c => !c.gameObject.activeSelf));
			// Standing for 30 s runs the clock out before the finish.
			p.Do("axis Vertical 1", "wait 4", "axis Vertical 0", "wait 30", "axis Vertical 1", "wait 30");
			Assert.Contains("sheet: Completed", p.Do("show"));
			Assert.False(p.Local.ActiveMission.Success);
			// A late finish pays the checkpoints' rewards but not the finish's reward or any time
			// bonus.
			Assert.Equal(cps.Take(cps.Length - 1).Sum(c => c.Reward), p.Local.ActiveProfile.GetNextStats().XP);
		}
	}

	[Fact]
	public void FreeDriveCountsTheDistanceAndEscapeYesShowsItOnTheCompletedSheet() {
		using (Play p = new Play()) {
			TaxiInputManager taxi = Enter(p, "Mission4");
			Assert.DoesNotContain("Time:", p.Do("show"));
			p.Do("axis Vertical 1", "wait 4", "axis Vertical 0", "wait 1");
			float distance = taxi.TravelDistance;
			int score = taxi.Score;
			Assert.True(distance > 20f);
			Assert.Contains("QuitText", p.Do("key Escape", "show"));
			p.Do("click Yes", "wait 2");
			Assert.Contains("sheet: Completed", p.Do("show"));
			Stats s = p.Local.ActiveProfile.GetNextStats();
			// In free drive the distance is rounded to whole metres, and XP equals the score.
			Assert.Equal(Mathf.RoundToInt(distance), s.Distance);
			Assert.Equal(score, s.XP);
			Assert.True(s.PlayTime >= 5);
			Assert.Equal(1, s.GameCount);
			Assert.Contains("Distance: " + s.Distance, p.Do("wait 6", "show"));
		}
	}
}
