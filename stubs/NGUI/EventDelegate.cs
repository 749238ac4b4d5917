// Stand-in for NGUI (UI asset): EventDelegate, the callbacks that widgets fire (from code, or wired by method name as scene files do).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate {
	public delegate void Callback();

	UnityEngine.Object _owner;
	Callback _callback;

	public EventDelegate(Callback call) {
		_callback = call;
		_owner = call == null ? null : call.Target as UnityEngine.Object;
	}

	// A parameterless method of the target, found by name at any access level (as a scene file's wiring is).
	public EventDelegate(MonoBehaviour target, string methodName) {
		MethodInfo method = NGUITools.FindMethod(target.GetType(), methodName, Type.EmptyTypes);
		// This stub throws on an unknown name. NGUI's constructor only stores the name.
		if (method == null) throw new ArgumentException(target.GetType().Name + " has no method " + methodName + "()");
		_callback = (Callback)Delegate.CreateDelegate(typeof(Callback), target, method);
		_owner = target;
	}

	// Runs the callback unless it belongs to a destroyed object.
	public void Execute() {
		if ((object)_owner != null && !_owner) return;
		if (_callback != null) _callback();
	}

	// Runs a copy of the list, since the callbacks may change it.
	public static void Execute(List<EventDelegate> list) {
		if (list == null) return;
		foreach (EventDelegate d in list.ToArray())
			if (d != null) d.Execute();
	}
}
