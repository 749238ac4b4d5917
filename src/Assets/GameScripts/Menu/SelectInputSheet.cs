/*
 * Lets the player pick an input mode through toggles, each with a Tag that holds the mode number
 * and a notification text; the choice is saved only on Next, and only if it changed.
 */
using static SSTools;
using UnityEngine;

public class SelectInputSheet : MenuSheet {

	public UIToggle[] PlayerInput;
	
	
	private bool _changed;
	protected override void Start() {
		base.Start();
	}
	
	protected override void Update() {
		base.Update();
	}
	
	public override void ActivateSheet () {
		base.ActivateSheet ();
		_changed = false;
		PlayerInput[(int)_local.InputMode].value = true;
	}
	
	public void OnPlayerInputChanged () {
		// Only the toggle that turned on is handled.
		if (!UIToggle.current.value) {
			return;
		}
		// Toggle changes are ignored while the sheet isn't visible.
		if (!_sheetVisible) {
			return;
		}
		Tag tag = UIToggle.current.GetComponent<Tag>();
		_local.InputMode = (InputMode)tag.IntValue;
		_manager.Notification.Add(tag.StringValue);
		_changed = true;
	}

	public override void OnNextButton () {
		if (_changed) {
			_local.Save(_data);
		}
		base.OnNextButton ();
	}
}
