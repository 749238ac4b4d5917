/*
 * Turns four on-screen press-and-hold buttons into smoothed driving inputs. The press callbacks
 * registered in Start only record which buttons are held. Update ramps the steer, throttle and
 * brake values toward their targets each frame. GetInput reports those values, with handbrake
 * always 0, and Show(true) zeroes both the flags and the values.
 */
using UnityEngine;

public class ButtonPlayerInput : PlayerInput
{
    public GameObject SteerLeftObject;
    public GameObject SteerRightObject;
    public GameObject AccelObject;
    public GameObject BrakeObject;

    protected float _steerValue = 0;
    protected float _accelValue = 0;
    protected float _brakeValue = 0;

    protected bool _steerLeftActive = false;
    protected bool _steerRightActive = false;
    protected bool _accelActive = false;
    protected bool _brakeActive = false;

    protected override void Start()
    {
        base.Start();
        UIEventListener.Get(SteerLeftObject).onPress += OnSteerLeftPress;
        UIEventListener.Get(SteerRightObject).onPress += OnSteerRightPress;
        UIEventListener.Get(AccelObject).onPress += OnAccelPress;
        UIEventListener.Get(BrakeObject).onPress += OnBrakePress;
    }
    
	/// <summary>
	/// Steer lies in -1..1 and throttle and brake lie in 0..1, since MoveTowards never overshoots
	/// its target.
	/// </summary>
	public override void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput)
	{
        throttleInput = 0;
		steerInput = 0;
		brakeInput = 0;
		handbrakeInput = 0;
		
        brakeInput += _brakeValue;
        steerInput += _steerValue;
        throttleInput += _accelValue;
	}

    protected override void Update()
    {
        base.Update();

        // Left wins when both steer buttons are held. Full lock from centre takes 1 s and
        // returning to centre takes 0.5 s.
        if (_steerLeftActive)
        {
            _steerValue = Mathf.MoveTowards(_steerValue, -1, Time.deltaTime);
        } else
        if (_steerRightActive)
        {
            _steerValue = Mathf.MoveTowards(_steerValue, 1, Time.deltaTime);
        } else
        {
            _steerValue = Mathf.MoveTowards(_steerValue, 0, Time.deltaTime * 2.0f);
        }

        // Throttle reaches 1 in 0.5 s and falls to 0 in 0.25 s after release.
        if (!_accelActive)
        {
            _accelValue = Mathf.MoveTowards(_accelValue, 0, Time.deltaTime * 4.0f);
        } else
        {
            _accelValue = Mathf.MoveTowards(_accelValue, 1, Time.deltaTime * 2.0f);
        }

        // Brake reaches 1 in 0.8 s and falls to 0 in 0.25 s after release.
        if (!_brakeActive)
        {
            _brakeValue = Mathf.MoveTowards(_brakeValue, 0, Time.deltaTime * 4.0f);
        } else
        {
            _brakeValue = Mathf.MoveTowards(_brakeValue, 1, Time.deltaTime * 1.25f);
        }
    }

	/// <summary>
	/// Fires the inherited doors callback if one is assigned.
	/// </summary>
	public void OnDoorsButton()
    {
		if (_doorsAction != null)
        {
			_doorsAction();
        }
    }

    private void OnSteerLeftPress(GameObject go, bool state)
    {
        _steerLeftActive = state;
    }

    private void OnSteerRightPress(GameObject go, bool state)
    {
        _steerRightActive = state;
    }

    private void OnAccelPress(GameObject go, bool state)
    {
        _accelActive = state;
    }

    private void OnBrakePress(GameObject go, bool state)
    {
        _brakeActive = state;
    }
    
    /// <summary>
    /// Showing the controls drops any held state, so a press still active when they were hidden
    /// does not keep driving.
    /// </summary>
    public override void Show(bool show)
    {
        base.Show(show);
        if (show)
        {
            _accelValue = 0;
            _accelActive = false;
            _brakeValue = 0;
            _brakeActive = false;
            _steerLeftActive = false;
            _steerRightActive = false;
            _steerValue = 0;
        }
    }

}
