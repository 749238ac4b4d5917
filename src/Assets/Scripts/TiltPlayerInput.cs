/*
 * Mobile driving input: steering comes from device tilt, and throttle and brake come from two
 * on-screen buttons whose press events set flags. Update eases each value toward 1 while its
 * button is held and toward 0 when released, GetInput reports the values, and Show zeroes both
 * when shown.
 */
using UnityEngine;

public class TiltPlayerInput : PlayerInput {
    public GameObject AccelObject;
    public GameObject BrakeObject;

	protected float _accelValue;
	protected float _brakeValue;
	protected int _steerIdx;
    protected bool _accelActive = false;
    protected bool _brakeActive = false;
	protected float[] _steerVals = new float[10];

	// Use this for initialization
	protected override void Start () {
		base.Start();
        UIEventListener.Get(AccelObject).onPress += OnAccelPress;
        UIEventListener.Get(BrakeObject).onPress += OnBrakePress;
	}

	public override void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput) {
		throttleInput = 0f;
		steerInput = 0f;
		brakeInput = 0f;
		handbrakeInput = 0f;
		brakeInput += _brakeValue;
		throttleInput += _accelValue;
		// Sideways tilt is doubled and clamped, so a tilt of 0.5 already gives full steering.
		steerInput += Mathf.Clamp(Input.acceleration.x * 2f, -1f, 1f);
	}

	// Update is called once per frame
	protected override void Update () {
		// Held throttle reaches 1 in half a second and held brake in 0.8 seconds; either falls
		// back to 0 in a quarter second.
		base.Update();
        if (_accelActive == false) {
			_accelValue = Mathf.MoveTowards(_accelValue, 0f, Time.deltaTime * 4f);
		}
		else {
			_accelValue = Mathf.MoveTowards(_accelValue, 1f, Time.deltaTime * 2f);
		}
        if (_brakeActive == false) {
			_brakeValue = Mathf.MoveTowards(_brakeValue, 0f, Time.deltaTime * 4f);
		}
		else {
			_brakeValue = Mathf.MoveTowards(_brakeValue, 1f, Time.deltaTime * 1.25f);
		}
	}

	public void OnDoorsButton() {
		if (_doorsAction != null) {
			_doorsAction();
		}
	}

	void OnAccelPress(GameObject go, bool state) {
        _accelActive = state;
	}

	void OnBrakePress(GameObject go, bool state) {
        _brakeActive = state;
	}

	public override void Show(bool show) {
		base.Show(show);
        if (show) {
            _accelActive = false;
            _accelValue = 0f;
            _brakeActive = false;
            _brakeValue = 0f;
        }
	}
}
