/*
 * Drives one upgrade toggle. Initialize shows it locked or sets it from the upgrade's Active
 * state. Toggling writes Active back and passes [this, value] to the optional callback. Clicking a
 * locked toggle reports the XP still needed.
 */
using static SSTools;
using UnityEngine;

public class VehicleUpgradeHelper : MonoBehaviour {

	public UISprite Face;
	public GameObject Locked;
	private CallbackArg _onUpgradeChanged;
	private UpgradeProperties _props;
	private SSNotification _notification;
	
	public UpgradeProperties UpgradeProperties { get { return _props; } }

	void Start () {
		
	}
	
	void Update () {
	
	}
	
	public void Initialize (SSNotification notification, UpgradeProperties up, bool locked, CallbackArg onUpgradeChanged = null) {
		_notification = notification;
		_props = up;
		_onUpgradeChanged = onUpgradeChanged;
		if (locked) {
			GetComponent<UIToggle>().value = false;
		}
		else {
			GetComponent<UIToggle>().value = up.Active;
		}
		Face.gameObject.SetActive(!locked);
		Locked.SetActive(locked);
		GetComponent<UIButton>().isEnabled = !locked;
	}
	
	public void OnUpgradeChanged () {
		// Toggle events that come before Initialize supplies the properties are ignored.
		if (_props == null) {
			return;
		}
		if (UIToggle.current.value) {
			Face.color = Color.yellow;
		}
		else {
			Face.color = Color.white;
		}
		_props.Active = UIToggle.current.value;
		if (_onUpgradeChanged != null) {
			_onUpgradeChanged(new object[] { this, UIToggle.current.value });
		}
	}
	
	public void OnLockClicked() {
		if (_props == null) {
			return;
		}
		// For example, a cost of 500 with vehicle XP 350 reports "150 XP short".
		int xpshort = _props.UnlockCost - _props.Vehicle.XP;
		_notification.Add(xpshort + " XP short");
	}
}
