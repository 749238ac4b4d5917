using UnityEngine;

// A vehicle upgrade (gearbox, brakes, ...): unlocked by the vehicle's XP, switched on or off in the car menu.
public class UpgradeProperties : MonoBehaviour {
	public string Name;
	public string SpriteName;
	public int UnlockCost;
	public bool Active;

	private VehicleProperties _vehicle;

	public VehicleProperties Vehicle {
		get { return _vehicle; }
	}

	/// <summary>
	/// Vehicle is the nearest VehicleProperties on this object or a parent, and stays null until
	/// Awake runs.
	/// </summary>
	void Awake() {
		_vehicle = GetComponentInParent<VehicleProperties>();
	}
}
