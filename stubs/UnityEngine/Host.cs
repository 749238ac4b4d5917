// Stand-in for the Unity engine (UnityEngine): Host, the Unity player's part: scene registry, the frame loop and the lifecycle messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public static class Host {
		/// <summary>
		/// Step hands this same amount to Time.Advance every frame, however long the frame really
		/// took; the Unity player measures each frame's time instead.
		/// </summary>
		public static float FrameTime = 1f / 30f;
		public static Action<string> Log = Console.WriteLine;
		public static Vector3 Acceleration;
		public static Touch[] Touches = new Touch[0];
		public static string[] JoystickNames = new string[0];
		public static bool QuitRequested { get; internal set; }

		static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase);
		static readonly List<GameObject> _objects = new List<GameObject>();     // creation order; compacted at frame end
		static readonly List<GameObject> _pending = new List<GameObject>();     // held back during a build or a copy
		static int _hold;
		static List<MonoBehaviour> _toStart = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> _coroutines = new List<Coroutine>();
		static readonly List<(Object obj, float time)> _toDestroy = new List<(Object, float)>();
		static string _nextLevel;
		static readonly List<(string name, AsyncOperation op)> _additive = new List<(string, AsyncOperation)>();
		internal static readonly List<WWW> _requests = new List<WWW>();
		static float _fixedTime;

		public static void RegisterScene(string name, Action build) { _scenes[name] = build; }
		public static IEnumerable<GameObject> SceneObjects { get { return Live.ToArray(); } }
		internal static IEnumerable<GameObject> Live { get { return _objects.Where(go => !go._destroyed && !go._asset); } }

		public static GameObject Prefab(string name) {
			var go = new GameObject(name);
			go._asset = true;
			return go;
		}

		// Destroys the scene (but DontDestroyOnLoad objects) and builds the named one.
		public static void LoadScene(string name) {
			if (!_scenes.ContainsKey(name)) {
				Debug.LogError("Level '" + name + "' couldn't be loaded because it is not registered");
				return;
			}
			foreach (GameObject go in Live.ToArray())
				if (go.transform._parent == null && !go._keep) DestroyNow(go, true);
			Application._loadedLevelName = name;
			Time._levelLoadTime = Time.time;
			Build(name);
		}
		static void Build(string name) {
			Hold();
			try { _scenes[name](); }
			finally { Release(); }
		}
		internal static void LoadLater(string name) { _nextLevel = name; }
		internal static AsyncOperation LoadAdditiveLater(string name) {
			var op = new AsyncOperation();
			_additive.Add((name, op));
			return op;
		}

		public static void PressKey(KeyCode key) { Input._next.Add(key); }
		public static void SetAxis(string name, float value) { Input._axes[name] = value; }

		public static void Step() {
			foreach (WWW w in _requests.ToArray()) w.Wait();
			_requests.RemoveAll(w => w.isDone);
			Time.Advance(FrameTime);
			Input.NextFrame();
			StartPhase();
			_fixedTime += Time.deltaTime;
			while (_fixedTime >= Time.fixedDeltaTime - 1e-5f) {
				_fixedTime -= Time.fixedDeltaTime;
				Time._inFixed = true;
				Broadcast("FixedUpdate");
				Physics.Step(Time.fixedDeltaTime);
				Time._inFixed = false;
			}
			Broadcast("Update");
			foreach (Coroutine c in _coroutines.ToArray()) if (c.Ready) c.Advance();
			Broadcast("LateUpdate");
			foreach (Coroutine c in _coroutines.ToArray()) if (!c._done && c.WaitsForEndOfFrame) c.Advance();
			_coroutines.RemoveAll(c => c._done);
			while (true) {
				var due = _toDestroy.Where(d => d.time <= Time.time).ToList();
				if (due.Count == 0) break;
				_toDestroy.RemoveAll(d => d.time <= Time.time);
				foreach (var d in due) DestroyNow(d.obj, true);
			}
			if (_nextLevel != null) {
				string level = _nextLevel;
				_nextLevel = null;
				LoadScene(level);
			}
			// Additive loads asked for during a frame are built at the end of that same Step and
			// their operation reports isDone at once, where Unity loads them over later frames.
			while (_additive.Count > 0) {
				var (name, op) = _additive[0];
				_additive.RemoveAt(0);
				if (_scenes.ContainsKey(name)) Build(name);
				else Debug.LogError("Level '" + name + "' couldn't be loaded because it is not registered");
				op.isDone = true;
			}
			_objects.RemoveAll(go => go._destroyed || go._asset);
		}

		// For tests: an empty world at time zero, the device as it starts; the registered scenes stay.
		public static void Reset() {
			foreach (GameObject go in _objects) if (!go._asset) Kill(go, false);
			_objects.Clear();
			_pending.Clear();
			_hold = 0;
			_toStart.Clear();
			_coroutines.Clear();
			_toDestroy.Clear();
			_nextLevel = null;
			_additive.Clear();
			_requests.Clear();
			_fixedTime = 0f;
			Time.Reset();
			Input.Reset();
			Physics.Reset();
			PlayerPrefs.Forget();
			QuitRequested = false;
			FrameTime = 1f / 30f;
			Acceleration = Vector3.zero;
			JoystickNames = new string[0];
		}

		// Lifecycle
		internal static void Register(GameObject go) { _objects.Add(go); }
		internal static void NewBehaviour(MonoBehaviour mb) { _toStart.Add(mb); }
		internal static void Hold() { _hold++; }
		internal static void Release() {
			if (--_hold > 0) return;
			var list = _pending.Distinct().OrderBy(go => go.GetInstanceID()).ToList();
			_pending.Clear();
			foreach (GameObject go in list) if (!go._destroyed) Sync(go);
		}

		// Brings the components of an object in line with its state: Awake once active, OnEnable/OnDisable as it goes live or not.
		internal static void Sync(GameObject go) {
			if (_hold > 0) { _pending.Add(go); return; }
			for (int i = 0; i < go._components.Count; i++) {
				Component c = go._components[i];
				bool active = go.activeInHierarchy;
				if (active && !c._awoken) {
					c._awoken = true;
					if (c is MonoBehaviour) Call(c, "Awake");
					active = go.activeInHierarchy;
				}
				bool live = active && c.IsEnabled && !c._destroyed;
				if (live == c._live) continue;
				c._live = live;
				if (c is MonoBehaviour mb) {
					if (!active) StopCoroutines(mb);
					Call(c, live ? "OnEnable" : "OnDisable");
				}
			}
		}
		internal static void SyncTree(GameObject go) {
			Sync(go);
			foreach (Transform t in go.transform._children.ToArray()) SyncTree(t.gameObject);
		}
		internal static void StopCoroutines(MonoBehaviour mb) { foreach (Coroutine c in _coroutines) if (c._owner == (object)mb) c.Stop(); }

		static void StartPhase() {
			for (bool any = true; any;) {
				any = false;
				List<MonoBehaviour> batch = _toStart;
				_toStart = new List<MonoBehaviour>();
				foreach (MonoBehaviour mb in batch) {
					if (mb._destroyed || mb._started || mb._gameObject._asset) continue;
					if (!mb._live) { _toStart.Add(mb); continue; }
					mb._started = any = true;
					Call(mb, "Start");
				}
			}
		}

		// Sends a per-frame message to the started, active and enabled behaviours; engine components do their own frame work on "Update".
		static void Broadcast(string message) {
			for (int i = 0, n = _objects.Count; i < n; i++) {
				GameObject go = _objects[i];
				for (int j = 0; j < go._components.Count; j++) {
					Component c = go._components[j];
					if (!c._live) continue;
					if (c is MonoBehaviour mb) { if (mb._started) Call(mb, message); }
					else if (message == "Update") c.EngineUpdate();
				}
			}
		}

		// Sends a message to every behaviour of the active scene objects.
		internal static void SendToAll(string message) {
			foreach (GameObject go in Live.ToArray())
				if (go.activeInHierarchy) SendMessage(go, message);
		}
		internal static void SendMessage(GameObject go, string message, params object[] args) {
			foreach (Component c in go._components.ToArray()) if (c is MonoBehaviour && !c._destroyed) Call(c, message, args);
		}

		static readonly Dictionary<(Type, string), (MethodInfo method, int count)> _methods = new Dictionary<(Type, string), (MethodInfo, int)>();
		// Calls a message method found by name at any access level, in the class or its bases; an IEnumerator result runs as a coroutine.
		internal static void Call(Component c, string name, params object[] args) {
			Type type = c.GetType();
			if (!_methods.TryGetValue((type, name), out var found)) {
				for (Type t = type; t != typeof(MonoBehaviour) && found.method == null; t = t.BaseType)
					found.method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= args.Length);
				found.count = found.method?.GetParameters().Length ?? 0;
				_methods[(type, name)] = found;
			}
			if (found.method == null) return;
			try {
				object result = found.method.Invoke(c, found.count == 0 ? null : args.Take(found.count).ToArray());
				if (result is IEnumerator e) ((MonoBehaviour)c).StartCoroutine(e);
			}
			catch (TargetInvocationException e) { LogException(e.InnerException); }
		}
		internal static void LogException(Exception e) { Log(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace); }

		// Destroying
		internal static void DestroyLater(Object o, float delay) { if ((object)o != null) _toDestroy.Add((o, Time.time + delay)); }
		internal static void DestroyNow(Object o, bool messages) {
			if ((object)o == null || o._destroyed) return;
			if (o is GameObject go) {
				Kill(go, messages);
				go.transform._parent?._children.Remove(go.transform);
				go.transform._parent = null;
			}
			else if (o is Transform) Debug.LogError("Can't destroy Transform component of '" + o.name + "'");
			else if (o is Component c) {
				KillComponent(c, messages);
				c._gameObject._components.Remove(c);
			}
			else o._destroyed = true;
		}
		static void Kill(GameObject go, bool messages) {
			foreach (Component c in go._components.ToArray()) KillComponent(c, messages);
			foreach (Transform t in go.transform._children.ToArray()) Kill(t.gameObject, messages);
			go._destroyed = true;
		}
		static void KillComponent(Component c, bool messages) {
			if (c._destroyed) return;
			if (messages && c is MonoBehaviour) {
				if (c._live) Call(c, "OnDisable");
				if (c._awoken) Call(c, "OnDestroy");
			}
			c._live = false;
			c._destroyed = true;
			if (c is MonoBehaviour mb) StopCoroutines(mb);
		}
	}
}
