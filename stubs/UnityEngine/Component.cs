// Stand-in for the Unity engine (UnityEngine): Component, Behaviour, MonoBehaviour and coroutines with their yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class Component : Object {
		internal GameObject _gameObject;
		internal bool _awoken, _live;    // Awake was called; OnEnable was called and OnDisable not since

		public GameObject gameObject { get { return _gameObject; } }
		public Transform transform { get { return _gameObject.transform; } }
		public string tag { get { return _gameObject.tag; } set { _gameObject.tag = value; } }

		public T GetComponent<T>() where T : Component { return _gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() where T : Component { return _gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component { return _gameObject.GetComponentsInChildren<T>(includeInactive); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return _gameObject.GetComponentsInChildren(type, includeInactive); }
		public T GetComponentInParent<T>() where T : Component { return _gameObject.GetComponentInParent<T>(); }

		public Rigidbody rigidbody { get { return _gameObject.rigidbody; } }
		public Collider collider { get { return _gameObject.collider; } }
		public Light light { get { return _gameObject.light; } }
		public AudioSource audio { get { return _gameObject.audio; } }
		public Camera camera { get { return _gameObject.camera; } }
		public ParticleSystem particleSystem { get { return _gameObject.particleSystem; } }
		public Renderer renderer { get { return _gameObject.renderer; } }

		internal virtual bool IsEnabled { get { return true; } }
		internal virtual void EngineUpdate() { }   // an engine component's own work each frame
	}

	public class Behaviour : Component {
		internal bool _enabled = true;
		public bool enabled {
			get { return _enabled; }
			set { if (_enabled == value) return; _enabled = value; if ((object)_gameObject != null) Host.Sync(_gameObject); }
		}
		internal override bool IsEnabled { get { return _enabled; } }
	}

	public class MonoBehaviour : Behaviour {
		internal bool _started;

		public Coroutine StartCoroutine(IEnumerator routine) {
			if (!gameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(this, routine);
			Host._coroutines.Add(c);
			c.Advance();
			return c;
		}
		public void StopAllCoroutines() { Host.StopCoroutines(this); }
	}

	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction {
		internal readonly float _seconds;
		public WaitForSeconds(float seconds) { _seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public class AsyncOperation : YieldInstruction {
		public bool isDone { get; internal set; }
	}

	// A running coroutine: a stack of iterators (nested ones run to completion) and what the top one waits for.
	public sealed class Coroutine : YieldInstruction {
		internal readonly MonoBehaviour _owner;
		internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
		object _wait;
		int _frame;
		float _until;
		internal bool _done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { _owner = owner; _stack.Push(routine); }

		internal void Stop() { _done = true; _stack.Clear(); }
		internal bool WaitsForEndOfFrame { get { return _wait is WaitForEndOfFrame; } }

		// Whether it may go on in the coroutine phase (after Update) of this frame.
		internal bool Ready {
			get {
				if (_done || _wait is WaitForEndOfFrame || Time.frameCount <= _frame) return false;
				switch (_wait) {
					case WaitForSeconds _: return Time.time >= _until - 1e-5f;
					case WWW w: return w.isDone;
					case Coroutine c: return c._done;
					case AsyncOperation op: return op.isDone;
					default: return true;
				}
			}
		}

		// Runs the top iterator up to its next wait.
		internal void Advance() {
			while (!_done) {
				IEnumerator top = _stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Host.LogException(e); Stop(); return; }
				if (!more) {
					_stack.Pop();
					if (_stack.Count > 0) continue;
					_done = true;
					foreach (Coroutine waiting in Host._coroutines.ToArray()) if (waiting._wait == this && !waiting._done) waiting.Advance();
					return;
				}
				object y = top.Current;
				if (y is IEnumerator nested) { _stack.Push(nested); continue; }
				_wait = y;
				_frame = Time.frameCount;
				if (y is WaitForSeconds s) _until = Time.time + s._seconds;
				return;
			}
		}
	}
}
