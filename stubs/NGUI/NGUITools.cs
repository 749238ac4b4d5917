// Stand-in for NGUI (UI asset): NGUITools helpers, UICamera (press state, drags) and UIEventListener.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static class NGUITools {
	// Instantiates the prefab under the parent, with the parent's layer and an identity local transform.
	public static GameObject AddChild(GameObject parent, GameObject prefab) {
		GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab);
		go.name = prefab.name;
		if (parent != null) {
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	public static T AddMissingComponent<T>(GameObject go) where T : Component {
		T comp = go.GetComponent<T>();
		return comp != null ? comp : go.AddComponent<T>();
	}

	public static T FindInParents<T>(GameObject go) where T : Component {
		return go == null ? null : FindInParents<T>(go.transform);
	}
	public static T FindInParents<T>(Transform t) where T : Component {
		for (; t != null; t = t.parent) {
			T comp = t.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}

	/// <summary>
	/// compatibilityMode is ignored here. NGUI's version uses it when activating the object.
	/// </summary>
	public static void SetActive(GameObject go, bool state, bool compatibilityMode = true) {
		if (go != null) go.SetActive(state);
	}

	public static void SetLayer(GameObject go, int layer) {
		go.layer = layer;
		Transform t = go.transform;
		for (int i = 0; i < t.childCount; i++) SetLayer(t.GetChild(i).gameObject, layer);
	}

	// A click on the object, as NGUI's UICamera delivers it: nothing when the object is inactive or its UIButton
	// is disabled, else the message OnClick to the MonoBehaviours on it (UIButton, UIToggle, UIEventListener act on it).
	internal static void Click(GameObject go) {
		if (!go.activeInHierarchy) return;
		UIButton button = go.GetComponent<UIButton>();
		if (button != null && !button.isEnabled) return;
		Host.SendMessage(go, "OnClick");
	}

	// A method by name and parameter types at any access level, in the type or its base classes.
	internal static MethodInfo FindMethod(Type type, string name, Type[] parameters) {
		const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		for (Type t = type; t != null; t = t.BaseType) {
			MethodInfo m = t.GetMethod(name, flags, null, parameters, null);
			if (m != null) return m;
		}
		return null;
	}
}

public static class UICamera {
	static readonly HashSet<GameObject> _pressed = new HashSet<GameObject>();

	public static bool IsPressed(GameObject go) { return _pressed.Contains(go); }

	// Host: a touch goes down on (or up from) the object: it counts as pressed, and it gets the message OnPress(bool).
	public static void Press(GameObject go, bool pressed) {
		if (pressed) _pressed.Add(go);
		else _pressed.Remove(go);
		if (go.activeInHierarchy) Host.SendMessage(go, "OnPress", pressed);
	}

	// Host: a touch drags across the object by delta: it gets the messages OnDrag(Vector2), one per move of at most 50,
	// then OnDragEnd as the touch lifts.
	public static void Drag(GameObject go, Vector2 delta) {
		int moves = Math.Max(1, (int)Math.Ceiling(delta.magnitude / 50f));
		for (int i = 0; i < moves && go.activeInHierarchy; i++) Host.SendMessage(go, "OnDrag", delta / moves);
		if (go.activeInHierarchy) Host.SendMessage(go, "OnDragEnd");
	}
}

public class UIEventListener : MonoBehaviour {
	public delegate void VoidDelegate(GameObject go);
	public delegate void BoolDelegate(GameObject go, bool state);

	public VoidDelegate onClick;
	public BoolDelegate onPress;

	public static UIEventListener Get(GameObject go) { return NGUITools.AddMissingComponent<UIEventListener>(go); }

	void OnClick() { if (onClick != null) onClick(gameObject); }
	void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }
}
