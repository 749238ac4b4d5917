// Stand-in for the UnityCar vehicle physics asset: the car's parts, holding their fields.
using System;
using UnityEngine;

public class Drivetrain : MonoBehaviour {
	public int firstReverse = -1;		// gears: firstReverse (-1) backs, 0 neutral, 1 and up drive forward
	public int gear = 1;
	public bool autoReverse;			// host-set for player cars: brake at a standstill selects reverse
	public float powerMultiplier = 1f;
	public float shiftTime = 0.5f;
	public float throttle;
	public float velo;					// signed speed along the car's forward axis, m/s
}

[Serializable]
public class Axle {
	public float brakeFrictionTorque = 1500f;
	public float maxSteeringAngle = 33f;
}

public class Axles : MonoBehaviour {
	public Axle frontAxle = new Axle();
	public Axle rearAxle = new Axle();
}

public class CarDynamics : MonoBehaviour {
	public Transform centerOfMass;
	public void SetBrakes() { }		// brake torques are not modelled
}

public class BrakeLights : MonoBehaviour {
	public Material brakeMaterial;
	public void Initialize(Material m) { brakeMaterial = m; }
}

public class SteeringWheel : MonoBehaviour {
	public CarController carController;
}

public class SoundController : MonoBehaviour { }

public class CarCameras : MonoBehaviour { }
