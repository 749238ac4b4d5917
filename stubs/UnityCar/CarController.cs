// Stand-in for the UnityCar vehicle physics asset: CarController, driving the car with a plain kinematic model.
using System;
using UnityEngine;

public abstract class CarController : MonoBehaviour {
	public Drivetrain drivetrain;
	public float steerInput;
	public float topSpeed = 25f;		// m/s at powerMultiplier 1 (reverse: a third of it)
	public float acceleration = 3f;	// m/s² at full throttle
	public float braking = 8f;			// m/s² at full brake
	Axles _axles;

	protected virtual void Start() {
		drivetrain = GetComponent<Drivetrain>();
		_axles = GetComponent<Axles>();
	}

	protected virtual void Update() { }

	protected abstract void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput,
		out float clutchInput, out bool startEngineInput, out int targetGear);

	// One fixed step: read the input, change the speed along the forward axis, turn, move.
	protected virtual void FixedUpdate() {
		float throttle, brake, steer, handbrake, clutch;
		bool startEngine;
		int gear;
		GetInput(out throttle, out brake, out steer, out handbrake, out clutch, out startEngine, out gear);
		throttle = Mathf.Clamp01(throttle);	// pedals: 0..1
		brake = Mathf.Clamp01(brake);
		steerInput = steer;
		drivetrain.gear = gear;

		float dt = Time.fixedDeltaTime;
		Rigidbody rb = rigidbody;
		if (rb != null && rb.isKinematic) {   // a kinematic body is held where it is (the bus at a stop, after a crash)
			drivetrain.velo = 0f;
			drivetrain.throttle = throttle;
			return;
		}
		bool physical = rb != null;
		float v = physical ? Vector3.Dot(rb.velocity, transform.forward) : drivetrain.velo;
		int dir = Math.Sign(drivetrain.gear);
		if (drivetrain.autoReverse) {
			// automatic: holding the brake at a standstill engages reverse, where brake drives and throttle brakes
			if (Mathf.Abs(v) < 0.5f) {
				if (dir > 0 && brake > 0.5f && throttle < 0.1f) drivetrain.gear = drivetrain.firstReverse;
				else if (dir < 0 && throttle > 0.1f) drivetrain.gear = 1;
				dir = Math.Sign(drivetrain.gear);
			}
			if (dir < 0) { float t = throttle; throttle = brake; brake = t; }
		}
		if (dir != 0) {
			float top = topSpeed * drivetrain.powerMultiplier * (dir < 0 ? 1f / 3f : 1f);
			v = dir * Math.Min(v * dir + throttle * acceleration * dt, top);
		}
		v = Mathf.MoveTowards(v, 0f, ((brake + handbrake) * braking + (throttle > 0f ? 0f : 0.5f)) * dt);

		float maxSteer = _axles != null ? _axles.frontAxle.maxSteeringAngle : 30f;
		transform.Rotate(0f, steer * maxSteer * Mathf.Clamp(v / 5f, -1f, 1f) * dt, 0f);
		if (physical) rb.velocity = transform.forward * v;
		else transform.position += transform.forward * (v * dt);
		drivetrain.velo = v;
		drivetrain.throttle = throttle;
	}
}
