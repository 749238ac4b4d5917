using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// G10 in-game photo, G11 replay, G14 country level: played from the menu into the levels (LevelTests.Enter).
public class ReplayTests {
	[Fact]
	public void PhotoButtonWhileDrivingAndPausedSavesNumberedPhotosTheGalleryListsNewestFirst() {
		using (Play p = new Play(start: false)) {
			Directory.CreateDirectory(p.Data);
			// The existing PTS_3 makes the new photos PTS_4 and PTS_5, so the gallery holds 3.
			File.WriteAllText(Path.Combine(p.Data, "PTS_3.jpg"), "older");
			p.Start();
			LevelTests.Enter(p);
			BusGameManager gm = (BusGameManager)GameManager.Instance();
			Vector3 view = Camera.main.transform.position;
			Assert.Contains("[notification] Photo saved!", p.Do("click Photo", "wait 5"));   // after the notice before it, if any
			// The photo camera is put at the main camera's view and switched off once it has shot.
			Assert.Equal(view, gm.PhotoCamera.transform.position);
			Assert.False(gm.PhotoCamera.enabled);
			p.Do("key Escape", "click Photo", "wait 0.2");   // on the pause screen
			Assert.Equal(2, gm.Stats.Photos);
			// 1024 × 768 × 3 = 2,359,296 bytes.
			Assert.Equal(1024 * 768 * 3, new FileInfo(Path.Combine(p.Data, "PTS_5.jpg")).Length);

			Assert.Contains("Number: 1 / 3", p.Do("click Yes", "wait 2", "click Photos", "wait 1", "show"));
			Assert.Equal(1024 * 768 * 3, ((Texture2D)p.Find<UITexture>("Photo1").mainTexture).EncodeToJPG().Length);
		}
	}

	[Fact]
	public void AHitInFreeDriveReplaysTheBusAndTheWalkerWithTwoCamerasAPhotoAndContinueDrivesOnFromThere() {
		using (Play p = new Play()) {
			BusInputManager bus = LevelTests.Enter(p, "Mission4");   // free drive in the city
			BusGameManager gm = (BusGameManager)GameManager.Instance();
			// This is the walker nearest the bus at the spawn.
			NPCMovement walker = Object.FindObjectsOfType<NPCMovement>().OrderBy(n => (n.transform.position - bus.transform.position).sqrMagnitude).First();
			// sharp left onto the pavement where the walker waits; the replay shows 2 s after the hit
			Assert.Contains("Ohh no, you hit pedestian!", p.Do("axis Vertical 1", "axis Horizontal -1", "wait 2", "axis Horizontal 0"));
			Assert.Contains("ReplayCamera1(on) ReplayCamera2(off) Continue ReplayPhoto", p.Do("wait 2", "show"));
			Vector3 stopped = bus.transform.position;
			Assert.Same(bus.HitCameras[0], Camera.main);

			p.Do("slide ReplaySlider 0");
			Vector3 hit = bus.transform.position;
			// At slider 0 the walker is as it was at the hit: its skeleton root is 1 m above its
			// position.
			Assert.Equal(walker.transform.position + Vector3.up, walker.RH.SkeletonRoot.transform.position);   // standing, as at the hit
			Assert.True(hit.z < stopped.z - 3f);
			p.Do("slide ReplaySlider 0.5");
			Assert.InRange(bus.transform.position.z, hit.z + 1f, stopped.z - 1f);
			p.Do("slide ReplaySlider 1");
			Vector3 end = bus.transform.position;   // the last sample: one physics step before it stopped
			Assert.True((end - stopped).magnitude < 0.5f && (walker.RH.SkeletonRoot.transform.position - walker.transform.position).magnitude > 5f);   // flown

			p.Do("click ReplayCamera2", "click ReplayPhoto", "wait 0.2");
			Assert.Same(bus.HitCameras[1], Camera.main);
			// Switching to camera 2 deactivates the first hit camera.
			Assert.False(bus.HitCameras[0].gameObject.activeSelf);
			Assert.Equal(1, gm.Stats.Photos);   // the replay's view

			// The throttle is released before Continue, so the bus holds the replay's last
			// position until it drives again.
			Assert.Contains("buttons: Exit Photo Camera Doors", p.Do("axis Vertical 0", "click Continue", "show"));
			Assert.Same(gm.MainCamera, Camera.main);
			Assert.True((bus.transform.position - end).magnitude < 0.1f);
			p.Do("axis Vertical 1", "wait 1");
			Assert.True((bus.transform.position - end).magnitude > 1f);   // driving on from where it was
		}
	}

	[Fact]
	public void CountryMissionDoublesGainsShowsNoBannerAndHasItsOwnLowQualityFarClip() {
		using (Play p = new Play()) {
			p.Local.GameQuality = PTSQuality.eLow;
			BusInputManager bus = LevelTests.Enter(p, "Mission1#2");
			CountryGameManager gm = (CountryGameManager)GameManager.Instance();
			Assert.Equal(175f, gm.MainCamera.farClipPlane);
			// The list is null when nothing has subscribed to the event.
			Assert.DoesNotContain(StaticInterop._onBannerAdReady?.GetInvocationList() ?? new System.Delegate[0], d => d.Target is BusGameManager);
			// to the first stop (4 m beside the road at 100 m), doors open: 2 points for stopping there, doubled
			p.Do("axis Vertical 1", "wait 7.2", "axis Vertical -1", "wait 2.5", "axis Vertical 0", "wait 0.5", "click Doors", "wait 0.6");
			// Stopping at the stop is worth 2, doubled to 4 in the country.
			Assert.Equal(4, bus.Score);
			// Negative changes are not doubled.
			Assert.Equal(-1, gm.ChangeScore(-1));   // losses stay as they are
		}
	}
}
