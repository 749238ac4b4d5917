// Stand-in for the Unity engine (UnityEngine): Time, the game clock the host's frame loop advances.
namespace UnityEngine {
	public static class Time {
		static float _deltaTime;
		internal static bool _inFixed;
		internal static float _levelLoadTime;

		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float deltaTime { get { return _inFixed ? fixedDeltaTime : _deltaTime; } }
		public static float unscaledDeltaTime { get; private set; }
		/// <summary>
		/// In fixed steps, time stays frame time here; Unity returns fixedTime.
		/// </summary>
		public static float time { get; private set; }
		public static int frameCount { get; private set; }
		public static float realtimeSinceStartup { get; private set; }   // the host's clock: the unscaled frames since the start
		public static float timeSinceLevelLoad { get { return time - _levelLoadTime; } }

		internal static void Advance(float frame) {
			unscaledDeltaTime = frame;
			realtimeSinceStartup += frame;
			_deltaTime = frame * timeScale;
			time += _deltaTime;
			frameCount++;
		}
		internal static void Reset() {
			_deltaTime = unscaledDeltaTime = time = _levelLoadTime = realtimeSinceStartup = 0f;
			frameCount = 0;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
			_inFixed = false;
		}
	}
}
