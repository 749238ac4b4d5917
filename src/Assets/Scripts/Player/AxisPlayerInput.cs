using UnityEngine;

public class AxisPlayerInput : PlayerInput {
    
    public UISlider Steering;
    public UISlider Accelerator;
    public GameObject SteerObject;
    public GameObject AccelObject;

    protected bool _steeringActive = false;
    protected bool _accelActive = false;

    /// <summary>
    /// SteerObject and AccelObject must be assigned before Start, because the press handlers are
    /// hooked up here.
    /// </summary>
    protected override void Start() {
        base.Start();
        UIEventListener.Get( SteerObject ).onPress += OnSteerPress;
        UIEventListener.Get( AccelObject ).onPress += OnAccelPress;
    }

    public override void GetInput( out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput ) {
        throttleInput = 0f;
        steerInput = 0f;
        brakeInput = 0f;
        handbrakeInput = 0f;

        // Slider 0..1 maps to -1..1, with 0.5 as centre. For example, 0.25 becomes -0.5.
        float steering = Mathf.Lerp( -1.0f, 1.0f, Steering.value );
        float accel = Mathf.Lerp( -1.0f, 1.0f, Accelerator.value );

        // Dead zone: slider values between 0.45 and 0.55 give no input.
        if ( Mathf.Abs( steering ) < 0.1f ) {
            steering = 0f;
        }

        if ( Mathf.Abs( accel ) < 0.1f ) {
            accel = 0f;
        }

        // Throttle keeps the sign, so reversing the slider gives negative throttle and positive
        // brake together.
        throttleInput = throttleInput + accel;
        
        if ( accel < 0.0f ) {
            brakeInput = brakeInput + ( -accel );
        }

        steerInput = steerInput + steering;
    }

    protected override void Update() {
        base.Update();

        // This is a convenience aimed at mobile devices- when the virtual steering wheel is released it returns
        // to center and when the accelarator is released, it returns to idle speed.
        //
        // If you really want to use this with a controller or a wheel that has an axis instead of throttle pressure,
        // you'll probably want to override this for those cases
        if ( !_steeringActive )
            Steering.value = Mathf.MoveTowards( Steering.value, 0.5f, Time.deltaTime * 2.0f );

        // A full half-swing back to 0.5 takes 0.125 s here and 0.25 s for steering.
        if ( !_accelActive )
            Accelerator.value = Mathf.MoveTowards( Accelerator.value, 0.5f, Time.deltaTime * 4.0f );
    }

    protected override void OnDisable() {
        base.OnDisable();
    }

    protected override void OnEnable() {
        base.OnEnable();
    }

    public void OnDoorsButton() {
        if ( _doorsAction != null ) {
            _doorsAction();
        }
    }

    /// <summary>
    /// While pressed, Update stops recentring the slider.
    /// </summary>
    private void OnSteerPress( GameObject go, bool state ) {
        _steeringActive = state;
    }

    private void OnAccelPress( GameObject go, bool state ) {
        _accelActive = state;
    }
}
