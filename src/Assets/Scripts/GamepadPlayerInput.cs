/*
 * Turns gamepad throttle, brake and steering axes into vehicle input, with handbrake always 0. It
 * also fires the bound door, indicator and horn callbacks from button events.
 */
using UnityEngine;

public class GamepadPlayerInput : PlayerInput
{
    private bool _brake = false;
    private bool _throttle = false;

    /// <summary>
    /// Each pedal axis maps from -1..1 to 0..1 as (raw + 1) / 2; for example, raw 0.4 gives 0.7. A
    /// pedal gives 0 until its axis has once moved past 0.1, and that latch never resets. Steering
    /// under 0.2 either way becomes 0.
    /// </summary>
    public override void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput)
    {
        throttleInput = 0.0f;
        steerInput = 0.0f;           
        brakeInput = 0.0f;
        handbrakeInput = 0.0f;

        float raw = Input.GetAxisRaw("ThrottleAxis");

        if (Mathf.Abs(raw)>0.1f) 
        {
            _throttle = true;
        }

        raw += 1.0f;

        if (_throttle)                 
        {
            throttleInput = Mathf.Lerp(0.0f, 1.0f, raw / 2.0f);
        }

        raw = Input.GetAxisRaw("BrakeAxis");

        if (Mathf.Abs(raw)>0.1f) 
        {
            _brake = true;
        }

        raw += 1.0f; 
        if (_brake)
        {
            brakeInput = Mathf.Lerp(0.0f, 1.0f, raw / 2.0f);
        }

        steerInput += Input.GetAxisRaw("SteeringAxis");

        if (Mathf.Abs(steerInput) < 0.2f) 
        {
            steerInput = 0.0f;
        }
    }

    public override void BindCallbacks(SSTools.Callback doorsAction, SSTools.Callback dirleft, SSTools.Callback dirright, SSTools.CallbackArg horn)
    {
        base.BindCallbacks(doorsAction, dirleft, dirright, horn);
    }

    protected override void Update()
    {
        base.Update();

        if (Input.GetButtonDown("DirLeft")) 
        {
            this._DirLeftAction();
        }

        if (Input.GetButtonDown("DirRight"))
        {
            this._DirRightAction();
        }

        if (Input.GetButtonDown("Doors"))
        {
            this._doorsAction();
        }

        if (Input.GetButtonDown("Horn"))
        {
            this._HornAction(true);
        }

        // Horn gets true on press and false on release, so the callback sees both ends of a hold.
        if (Input.GetButtonUp("Horn"))
        {
            this._HornAction(false);
        }
    }
}
