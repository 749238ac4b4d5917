// Stand-in for NGUI (UI asset): the controls (UIButton, UIToggle, UIProgressBar, UISlider, UIInput); the host clicks, sets or submits them and they fire their EventDelegates with `current` set.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour {
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();
	public Color defaultColor = Color.white;
	/// <summary>
	/// Here this is a plain field. NGUI's UIButton.isEnabled is a property that also reads and
	/// switches the button's collider.
	/// </summary>
	public bool isEnabled = true;

	// Host: a touch on the button (see NGUITools.Click).
	public void Click() { NGUITools.Click(gameObject); }

	void OnClick() {
		if (!enabled) return;
		UIButton prev = current;
		current = this;
		EventDelegate.Execute(onClick);
		current = prev;
	}
}

public class UIToggle : MonoBehaviour {
	public static UIToggle current;
	static readonly List<UIToggle> _active = new List<UIToggle>();

	public int group;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	bool _value;

	// Setting a new value fires onChange; switching on a toggle of a group switches the others of the group off first.
	public bool value {
		get { return _value; }
		set {
			if (_value == value) return;
			if (value && group != 0)
				foreach (UIToggle t in _active.ToArray())
					if (t != this && t.group == group) t.value = false;
			_value = value;
			UIToggle prev = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = prev;
		}
	}

	// Host: a touch on the toggle (see NGUITools.Click).
	public void Click() { NGUITools.Click(gameObject); }

	// A toggle of a group that is on stays on; otherwise it flips.
	void OnClick() {
		if (enabled && !(group != 0 && _value)) value = !_value;
	}

	void OnEnable() { _active.Add(this); }
	void OnDisable() { _active.Remove(this); }
}

public class UIProgressBar : MonoBehaviour {
	public static UIProgressBar current;

	public List<EventDelegate> onChange = new List<EventDelegate>();
	float _value = 1f;

	// Clamped to 0..1; a new value fires onChange.
	public float value {
		get { return _value; }
		set {
			value = Mathf.Clamp01(value);
			if (_value == value) return;
			_value = value;
			UIProgressBar prev = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = prev;
		}
	}
}

public class UISlider : UIProgressBar { }

public class UIInput : MonoBehaviour {
	public static UIInput current;

	public string defaultText = "";
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();
	string _value = "";

	// A new value fires onChange.
	public string value {
		get { return _value; }
		set {
			value = value ?? "";
			if (_value == value) return;
			_value = value;
			Fire(onChange);
		}
	}

	// Host: the player confirms the text.
	public void Submit() { Fire(onSubmit); }

	// Host: the player taps the field (it gains the focus), types the text and confirms it (submit; the focus goes).
	public void Type(string text) {
		OnSelect(true);
		value = text;
		Submit();
		OnSelect(false);
	}

	// Called with the message OnSelect when the field gains or loses the keyboard focus.
	protected virtual void OnSelect(bool isSelected) { }

	void Fire(List<EventDelegate> list) {
		UIInput prev = current;
		current = this;
		EventDelegate.Execute(list);
		current = prev;
	}
}
