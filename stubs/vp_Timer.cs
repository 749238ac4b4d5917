// Stand-in for vp_Timer (UFPS timer utility): delayed and repeating callbacks on the engine's scaled game clock.
using System.Collections.Generic;
using UnityEngine;

// A pending timer; `if (timer)` is false once it is cancelled or has finished.
public class vp_Timer : Object {
	public delegate void Callback();
	public delegate void ArgCallback(object arg);

	Callback _callback;
	ArgCallback _argCallback;
	object _arg;
	int _left;          // calls still to come; 0 = repeat forever
	float _interval, _due;

	// The first call comes after delay, then one every interval (< 0: the delay) until iterations calls were made (0 = forever).
	public static vp_Timer In(float delay, Callback callback, int iterations = 1, float interval = -1f) {
		return Start(new vp_Timer { _callback = callback }, delay, iterations, interval);
	}
	public static vp_Timer In(float delay, ArgCallback callback, object arg, int iterations = 1, float interval = -1f) {
		return Start(new vp_Timer { _argCallback = callback, _arg = arg }, delay, iterations, interval);
	}

	public void Cancel() {
		_destroyed = true;
		if (_runner) _runner._timers.Remove(this);
	}

	static Runner _runner;

	static vp_Timer Start(vp_Timer timer, float delay, int iterations, float interval) {
		if (!_runner) {
			var go = new GameObject("vp_Timer") { hideFlags = HideFlags.HideAndDontSave };
			DontDestroyOnLoad(go);
			_runner = go.AddComponent<Runner>();
		}
		timer._left = iterations;
		timer._interval = interval < 0f ? delay : interval;
		timer._due = Time.time + delay;
		_runner._timers.Add(timer);
		return timer;
	}

	void Tick() {
		if (_destroyed || Time.time < _due) return;
		if (_left == 1) Cancel();
		else {
			if (_left > 1) _left--;
			_due += _interval;
		}
		if (_callback != null) _callback();
		else _argCallback(_arg);
	}

	// The hidden object that ticks the timers each frame; its list goes with it when it is destroyed (Host.Reset).
	class Runner : MonoBehaviour {
		internal readonly List<vp_Timer> _timers = new List<vp_Timer>();

		void Update() {
			foreach (vp_Timer t in _timers.ToArray()) t.Tick();
		}
	}
}
