using UnityEngine;

// Added by BusGameManager to a spawned player vehicle that has no BusInputManager (which would drive
// the indicators): it blinks the hazard lights for a moment after the spawn, then removes itself.
public class VehicleSpawnHelper : MonoBehaviour {
	public float HazardTime = 3f;

	private TurnSignals _signals;

	void Start() {
		_signals = GetComponent<TurnSignals>();
		if (_signals)
			_signals.SetDirLights(true, true);
	}

	void Update() {
		HazardTime -= Time.deltaTime;
		if (HazardTime <= 0f) {
			if (_signals)
				_signals.SetDirLights(false, false);
			Destroy(this);
		}
	}
}
