// Stand-in for the Unity engine (UnityEngine): Input, the state the host sets (keys pressed for one frame, axes, touches, tilt).
using System.Collections.Generic;

namespace UnityEngine {
	public enum KeyCode {
		Backspace = 8, Escape = 27, Space = 32,
	}
	public enum TouchPhase { Began, Moved, Ended, Canceled }
	public struct Touch {
		public int fingerId;
		public Vector2 position, deltaPosition;
		public TouchPhase phase;
	}

	public static class Input {
		internal static HashSet<KeyCode> _next = new HashSet<KeyCode>();
		static HashSet<KeyCode> _down = new HashSet<KeyCode>();
		internal static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();
		static Dictionary<string, float> _now = new Dictionary<string, float>(), _before = new Dictionary<string, float>();

		internal static void NextFrame() {
			_down = _next;
			_next = new HashSet<KeyCode>();
			_before = _now;
			_now = new Dictionary<string, float>(_axes);
		}
		internal static void Reset() {
			_next.Clear();
			_down.Clear();
			_axes.Clear();
			_now.Clear();
			_before.Clear();
		}

		public static bool GetKeyDown(KeyCode key) { return _down.Contains(key); }
		public static float GetAxis(string name) { return _axes.TryGetValue(name, out float v) ? v : 0f; }
		/// <summary>
		/// GetAxis is unsmoothed here, the same as GetAxisRaw, unlike Unity, whose GetAxis smooths
		/// key-driven axes.
		/// </summary>
		public static float GetAxisRaw(string name) { return GetAxis(name); }
		// A button is an axis the host sets: down in the frame it turned non-zero, up in the frame it turned zero.
		static bool Held(Dictionary<string, float> axes, string name) { return axes.TryGetValue(name, out float v) && v != 0f; }
		public static bool GetButtonDown(string name) { return Held(_now, name) && !Held(_before, name); }
		public static bool GetButtonUp(string name) { return !Held(_now, name) && Held(_before, name); }

		public static Vector3 acceleration { get { return Host.Acceleration; } }
		public static Touch[] touches { get { return Host.Touches; } }
		public static int touchCount { get { return Host.Touches.Length; } }
		public static string[] GetJoystickNames() { return Host.JoystickNames; }
	}
}
