/*
 * Turns one typed line into an action on the running scene and returns the reply with any
 * notification texts that appeared while it ran. Run splits the line, Do picks the command, and
 * the input commands go through Act, which searches the active hierarchy (Active, then Tree) for a
 * matching object, runs its action and steps one frame. Each frame goes through Step, which calls
 * Poll; Poll compares every visible SSNotification's label text with _shown and queues new texts
 * in _notes. Run drains that queue with TakeNotes, so the notes always follow the command's own
 * reply.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

// The typed commands: each returns what to print, followed by the notifications that showed up meanwhile.
// Input commands (click, type, slide, drag, key) act and then run one frame, as a touch or key press happens within a frame.
public static class Commands {
	/// <summary>
	/// Each notification now visible, keyed to the text last noted for it; an entry is dropped once
	/// it is hidden, so the same text showing again is noted again.
	/// </summary>
	static readonly Dictionary<SSNotification, string> _shown = new Dictionary<SSNotification, string>();
	static readonly List<string> _notes = new List<string>();

	public static string Run(string line) {
		// The count of 3 keeps spaces in the last part: "type Name hello world" gives "type",
		// "Name", "hello world". A blank line gives no words and prints nothing.
		string[] w = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
		string result = w.Length == 0 ? "" : Do(w[0], w.Length > 1 ? w[1] : "", w.Length > 2 ? w[2] : "");
		// Commands that run no frame (axis, tilt, fps) still get one look at the notifications.
		Poll();
		string notes = TakeNotes();
		// A newline goes between the two only when both have text.
		return result.Length > 0 && notes.Length > 0 ? result + "\n" + notes : result + notes;
	}

	static string Do(string cmd, string name, string arg) {
		float value;
		switch (cmd) {
			case "show": return Show();
			case "click": return Act(name, "enabled button, toggle or pressable", go => {
				UIButton b = go.GetComponent<UIButton>();
				UIToggle t = go.GetComponent<UIToggle>();
				UIEventListener l = go.GetComponent<UIEventListener>();
				// An object with neither a button nor a toggle but with a press handler is
				// pressed, held for one frame and then released.
				if (b == null && t == null && l != null && l.onPress != null)
					return () => {   // a touch held for one frame
						UICamera.Press(go, true);
						Step();
						UICamera.Press(go, false);
					};
				// Null makes Act skip this object: there is neither a button nor a toggle, or the
				// button is disabled. A toggle without a button is always clickable.
				if (b == null ? t == null : !b.isEnabled)
					return null;
				return () => {
					if (b != null)
						b.Click();   // the message OnClick reaches the toggle too
					else
						t.Click();
				};
			});
			case "type": return Act(name, "input", go => {
				UIInput i = go.GetComponent<UIInput>();
				if (i == null)
					return null;
				return () => i.Type(arg);
			});
			case "slide":
				if (!Number(arg, out value))
					return "not a number: " + arg;
				return Act(name, "slider", go => {
					UIProgressBar s = go.GetComponent<UIProgressBar>();
					if (s == null)
						return null;
					return () => s.value = value;
				});
			case "drag":
				string[] d = arg.Split(' ');
				float dy;
				// The argument must be two numbers separated by one space, such as "0 -120".
				if (d.Length != 2 || !Number(d[0], out value) || !Number(d[1], out dy))
					return "not two numbers: " + arg;
				return Act(name, "scroll view", go => go.GetComponent<UIScrollView>() == null ? null : () => UICamera.Drag(go, new Vector2(value, dy)));
			case "key":
				KeyCode key;
				// The name must match a KeyCode member as written, such as Escape.
				if (!Enum.TryParse(name, out key))
					return "no such key: " + name;
				Host.PressKey(key);
				Step();
				return "";
			case "axis":
				if (!Number(arg, out value))
					return "not a number: " + arg;
				Host.SetAxis(name, value);
				return "";
			case "tilt":
				if (!Number(name, out value))
					return "not a number: " + name;
				Host.Acceleration = new Vector3(value, 0f, 0f);
				return "";
			case "fps":
				// Zero and negative rates are refused because the frame time is their reciprocal.
				if (!Number(name, out value) || value <= 0f)
					return "not a positive number: " + name;
				Host.FrameTime = 1f / value;
				return "";
			case "wait":
				if (!Number(name, out value))
					return "not a number: " + name;
				// At 30 fps, "wait 0.5" gives 0.5 / (1/30), which can come out a hair above 15 in
				// floats. Subtracting 0.001 before Ceiling keeps that at 15 frames instead of 16.
				// Max makes a zero or negative wait still run one frame.
				for (int i = Math.Max(1, (int)Math.Ceiling(value / Host.FrameTime - 0.001f)); i > 0; i--)
					Step();
				return "";
			case "quit": return "";
			default: return "unknown command: " + cmd + " (show, click NAME, type NAME TEXT, slide NAME VALUE, drag NAME DX DY, key KEYCODE, axis NAME VALUE, tilt X, fps N, wait SECONDS, quit)";
		}
	}

	static bool Number(string text, out float value) {
		// The invariant culture makes "0.5" parse the same whatever the machine's locale.
		return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
	}

	/// <summary>
	/// A poll after every frame catches a notification that shows for a single frame during a long
	/// wait.
	/// </summary>
	static void Step() {
		Host.Step();
		Poll();
	}

	// Finds the active object NAME (or the Nth of that name: NAME#N) that the action applies to, acts, then runs a frame.
	static string Act(string name, string what, Func<GameObject, Action> action) {
		// "OK#2" acts on the second matching "OK". Without a '#' past the first character, the
		// whole name is used and nth stays 1.
		int nth = 1, hash = name.LastIndexOf('#');
		string plain = hash > 0 && int.TryParse(name.Substring(hash + 1), out nth) ? name.Substring(0, hash) : name;
		foreach (GameObject go in Active()) {
			// Only objects whose action is not null count toward N, so a disabled button of the
			// same name does not use up a place.
			Action act = go.name == plain ? action(go) : null;
			if (act != null && --nth == 0) {
				act();
				Step();
				return "";
			}
		}
		return "no active " + what + " named " + name;
	}

	// Every active scene object, depth first in hierarchy order.
	static IEnumerable<GameObject> Active() {
		// Roots follow the order of Host.SceneObjects, and each root's tree is then walked depth
		// first.
		List<GameObject> roots = new List<GameObject>();
		foreach (GameObject go in Host.SceneObjects)
			if (go.transform.parent == null)
				roots.Add(go);
		foreach (GameObject root in roots)
			foreach (GameObject go in Tree(root.transform))
				yield return go;
	}

	static IEnumerable<GameObject> Tree(Transform t) {
		// An object that is off in itself hides its whole subtree, because Unity does not show
		// children of an inactive object.
		if (!t.gameObject.activeSelf)
			yield break;
		yield return t.gameObject;
		for (int i = 0; i < t.childCount; i++)
			foreach (GameObject go in Tree(t.GetChild(i)))
				yield return go;
	}

	static string Show() {
		StringBuilder sb = new StringBuilder("scene: " + Application.loadedLevelName);
		List<string> buttons = new List<string>();
		foreach (GameObject go in Active()) {
			MenuSheetManager msm = go.GetComponent<MenuSheetManager>();
			// The Unity object's bool conversion skips a sheet that is null or destroyed.
			if (msm != null && msm.ActiveSheet)
				sb.Append("\nsheet: " + msm.ActiveSheet.name);
		}
		foreach (GameObject go in Active()) {
			UILabel l = go.GetComponent<UILabel>();
			UIInput i = go.GetComponent<UIInput>();
			// An input shows its typed value. A label shows its text unless it belongs to a
			// notification, which is printed last, on its own line.
			string text = i != null ? i.value : l != null && go.GetComponent<SSNotification>() == null ? l.text : null;
			if (!string.IsNullOrEmpty(text))
				sb.Append("\n" + go.name + ": " + text);
			UIToggle t = go.GetComponent<UIToggle>();
			UIButton b = go.GetComponent<UIButton>();
			if (t != null || b != null)
				buttons.Add(go.name + (t != null ? (t.value ? "(on)" : "(off)") : "") + (b != null && !b.isEnabled ? "(disabled)" : ""));
		}
		if (buttons.Count > 0)
			sb.Append("\nbuttons: " + string.Join(" ", buttons));
		foreach (GameObject go in Active()) {   // in a level: the player's vehicle, the traffic and the walkers on foot
			PTSInputManager player = go.GetComponent<PTSInputManager>();
			if (player != null)
				sb.Append("\n" + go.name + ": " + go.transform.position + string.Format(CultureInfo.InvariantCulture, " {0:F1} m/s", player.drivetrain.velo));
			else if (go.GetComponent<TrafficLogic>() != null || go.GetComponent<SimpleTraffic>() != null
					|| go.GetComponent<NPCMovement>() != null && NGUITools.FindInParents<PTSInputManager>(go) == null)
				sb.Append("\n" + go.name + ": " + go.transform.position);
		}
		foreach (GameObject go in Active()) {
			SSNotification n = go.GetComponent<SSNotification>();
			string text = n != null ? go.GetComponent<UILabel>().text : null;
			if (!string.IsNullOrEmpty(text))
				sb.Append("\nnotification: " + text);
		}
		return sb.ToString();
	}

	// Notes every notification message that became visible since the last look.
	public static void Poll() {
		// Poll notes a text when its notification is newly visible or its text has changed. A
		// notification showing the same text again is not noted twice.
		HashSet<SSNotification> visible = new HashSet<SSNotification>();
		foreach (GameObject go in Active()) {
			SSNotification n = go.GetComponent<SSNotification>();
			string text = n != null ? go.GetComponent<UILabel>().text : null;
			if (string.IsNullOrEmpty(text))
				continue;
			visible.Add(n);
			string last;
			if (!_shown.TryGetValue(n, out last) || last != text)
				_notes.Add("[notification] " + text);
			_shown[n] = text;
		}
		// The keys are copied into a list first, because a dictionary cannot lose entries while it
		// is being enumerated.
		foreach (SSNotification n in new List<SSNotification>(_shown.Keys))
			if (!visible.Contains(n))
				_shown.Remove(n);
	}

	// The notifications noted since the last command (for the host's start).
	public static string TakeNotes() {
		// The queue is cleared once read, so each note is returned once.
		string notes = string.Join("\n", _notes);
		_notes.Clear();
		return notes;
	}
}
