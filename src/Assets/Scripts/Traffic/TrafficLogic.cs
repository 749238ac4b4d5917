/*
 * Drives an AI car along a chain of TrafficWaypoint triggers by feeding throttle, brake and
 * steering into the CarController base through GetInput. FixedUpdate steers toward the current
 * waypoint. It lets CheckTrafficObstacles handle stop flags, characters and intersection
 * priorities, and otherwise runs UpdateSpeed against the speed limit. It then raycasts ahead to
 * brake for other vehicles and breaks standstills by Priority. OnTriggerEnter advances the
 * waypoint chain, and UpdateNextWaypoint moves the car's registration to each new waypoint.
 */
using UnityEngine;
using System.Collections.Generic;

public class TrafficLogic : CarController
{
	/// <summary>
	/// _next is the waypoint being driven to, _prev the one just passed, and _forward the one after
	/// _next, used as a lookahead for speed limits and for the next hand-over.
	/// </summary>
	private TrafficWaypoint _next;
	private TrafficWaypoint _prev;
	private TrafficWaypoint _forward;

	public  Transform RaycastOrigin;
		
	public float TravelDistance; 
	/// <summary>
	/// Starts at int.MaxValue and is replaced by a random value at the first waypoint; when two
	/// stopped cars block each other, the one with the larger value moves first.
	/// </summary>
	public int Priority;

	public float AccelerationTime = 8.0f;
	public float LightBrakeTime = 5.0f;
	public float StrongBrakeTime = 2.0f;
	
	public LayerMask Layer = -1;

	public float HitDetectionOffset = 2.0f;
	
	private CarControlStub _control;
	/// <summary>
	/// Current speed in km/h rounded to one decimal; _speedLimit is compared against this value.
	/// </summary>
	private float _speed; 
	private float _distance;
	public float Speed { get { return _speed; } }
	public float Distance { get { return _distance; } }

	/// <summary>
	/// Straight-line length of the current leg, measured when _next was chosen; used for the
	/// turn-in test and added to TravelDistance at the next hand-over.
	/// </summary>
	private float _totalDistance;

	private float TrafficCheckDistance = 25.0f;

	private TrafficSpawn _spawn;

	private float _speedLimit;
	
	/// <summary>
	/// Set when this car chose to creep out of a standstill; it keeps 0.25 throttle on while
	/// something is still hit ahead and is cleared once nothing is.
	/// </summary>
	private bool _forced_drive;
	private bool _stopped;

	public GameObject[] Suspendables;
	private Transform _transf;

	/// <summary>
	/// Holds only the audio sources that were playing when Suspend ran, so Resume re-enables just
	/// those.
	/// </summary>
	private List<AudioSource> _audioState = new List<AudioSource>();

	protected override void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput, out float clutchInput, out bool startEngineInput, out int targetGear)
	{
		handbrakeInput = 0f;
		clutchInput = 0f;
		targetGear = drivetrain.gear;
		startEngineInput = false;
		steerInput = _control.steerInput;

		// Near standstill, on the step where brake or throttle first rises from zero, both pedals
		// are output as zero; the values from _control pass through from the next step on.
		if(drivetrain.velo <= 0.5f)
		{
			if(_control.brakeInput > 0.0f && _lastControl.brakeInput == 0.0f)
			{
				brakeInput = 0.0f;
				throttleInput = 0.0f;
			}
			else
			if(_control.motorInput > 0.0f && _lastControl.motorInput == 0.0f)
			{
				brakeInput = 0.0f;
				throttleInput = 0.0f;
			}
			else
			{
				throttleInput = _control.motorInput;
				brakeInput = _control.brakeInput;
			}
		}
		else
		{
			throttleInput = _control.motorInput;
			brakeInput = _control.brakeInput;
		}
		
		// Stored after output so the next call can detect that rising edge.
		_lastControl.brakeInput = _control.brakeInput;
		_lastControl.motorInput = _control.motorInput;		
	}
	
	CarControlStub _lastControl;

	protected override void Start()
	{
		base.Start();

		// Both stubs must exist before the first FixedUpdate, which writes into _control.
		_control = new CarControlStub();
		_lastControl = new CarControlStub();

		if(RaycastOrigin == null)
		{
			RaycastOrigin = transform;
		}

		Priority = int.MaxValue;
		// Steering is scaled against this angle, so an angle error equal to the front axle's
		// maximum gives full lock.
		_control.steerMax = GetComponent<Axles>().frontAxle.maxSteeringAngle;
		
		_transf = transform;
		_stopped = true;
	}

	protected override void FixedUpdate()
	{
		if(_next != null)
		{
			// drivetrain.velo is multiplied by 3.6, converting m/s to km/h.
			_speed = (float)System.Math.Round( drivetrain.velo * 3.6,1);
			// The look-ahead is two seconds of travel kept between 5 and 30 m: 36 km/h is 10 m/s,
			// so 20 m; 90 km/h would give 50 m and is clamped to 30.
			TrafficCheckDistance = Mathf.Clamp(_speed/3.6f * 2f,5f,30f);

			Vector3 forward = _transf.TransformDirection(Vector3.forward);
			Vector3 toOther = _next.transform.position - RaycastOrigin.position;

			_distance = toOther.magnitude;
			// Positive when the waypoint lies to the right of the car's heading.
			float angle = SidedAngle(forward,toOther);
			
			// Current waypoint is not turning, use next
			if((_totalDistance * _next.TurnInCoeff) > _distance)
			{
				// Once the remaining distance drops below the TurnInCoeff share of the leg, the
				// car steers to match the waypoint's facing instead of its position, e.g. a 20 m
				// leg with coefficient 0.3 switches inside 6 m.
				angle = SidedAngle(forward,_next.transform.TransformDirection(Vector3.forward));
			}

			// A 3 degree dead zone keeps the car from twitching on straight roads.
			if(System.Math.Abs(angle) < 3.0f)
			{
				_control.steerInput = 0.0f;
			}
			else
			{
				// Lerp clamps its factor, so the magnitude is the angle over steerMax capped at 1:
				// 10 degrees against a 30 degree maximum gives 0.33.
				_control.steerInput = Mathf.Lerp(0.0f,1.0f,System.Math.Abs(angle)/_control.steerMax);
				_control.steerInput = angle > 0.0f ? _control.steerInput : -_control.steerInput;
				_control.steerInput = Mathf.Clamp(_control.steerInput,-1,1 );
			}

			// Stop flags, characters and busy intersections take over the pedals completely; the
			// base update still runs so the car keeps being simulated.
			if(CheckTrafficObstacles())
			{
				base.FixedUpdate();
				return;
			}

			_control.gearInput = 1;
			// Pedals are first set toward the speed limit; the obstacle handling below may then
			// override them.
			UpdateSpeed();

			Ray ray = new Ray(RaycastOrigin.position,forward);
			RaycastHit rch = new RaycastHit();

			bool obstacleAhead = false;
			// Tries a ray straight ahead, then one toward the waypoint so vehicles around a bend
			// are found; the second is only cast if the first misses.
			if(Physics.Raycast(ray,out rch,TrafficCheckDistance,Layer.value) || Physics.Raycast(new Ray(RaycastOrigin.position,toOther),out rch,TrafficCheckDistance,Layer.value))
			{
				if(!SSTools.IsParentTransform(rch.transform,_transf))
				{
					obstacleAhead = true;

					/* Controlling speed by distance */
					var other = GetRigidbodyGameObject(rch.transform);
					// After subtracting HitDetectionOffset, anything closer than 1.5 m means full
					// brake.
					float distToOther = rch.distance - HitDetectionOffset;
					if(distToOther < 1.5f)
					{
						_control.motorInput = 0.0f;
						_control.brakeInput = 1.0f;
					}
					else if(other.rigidbody != null)
					{
						Vector3 otherForward = other.transform.TransformDirection(Vector3.forward);
						bool sameDir = Vector3.Angle(forward,otherForward) < 90.0f;
	
						float mySpeed = _speed / 3.6f;
						float yourSpeed = other.rigidbody.velocity.magnitude;
						
						// Length of the difference between the two velocity vectors; for a car
						// heading the same way its speed is subtracted once more before the time
						// to impact is taken.
						float angleSpeed = (forward * mySpeed - yourSpeed * otherForward).magnitude;
						float tti = GetTimeToImpact( (sameDir ? (angleSpeed - yourSpeed) : angleSpeed) , distToOther);
						
						// Throttle fades in only when impact is more than 0.4 s away and never
						// rises above its current value; brake is full at 0.5 s or less and off at
						// 1.5 s or more, so 1.0 s gives half brake.
						_control.motorInput = System.Math.Min(Mathf.Lerp(0.0f,1.0f,tti-0.4f),_control.motorInput);
						_control.brakeInput = Mathf.Lerp(1.0f,0.0f,tti - 0.5f);
					}
	
					if(_speed < 2f)
					{
						_control.brakeInput = 0f;
						_control.motorInput = 0f;
					}
	
					if(_forced_drive)
					{
						_control.motorInput = 0.25f;
						_control.brakeInput = 0.0f;
					}
					else
					if(drivetrain.velo < 0.1f && other.rigidbody)
					{
						// When both cars stand still, this one creeps forward if the other is
						// waiting on it through its intersection priorities, or if this car's
						// Priority is larger; _forced_drive keeps that throttle on later steps.
						if(other.rigidbody.velocity.sqrMagnitude < 0.1f)
						{
							var t = other.GetComponent<TrafficLogic>();
							if(t != null)
							{
								if(t.Depends(this))
								{
									_control.motorInput = 0.25f;
									_control.brakeInput = 0.0f;
									_forced_drive = true;
								}
								else
								if(Priority > t.Priority)
								{
									_control.motorInput = 0.25f;
									_control.brakeInput = 0.0f;
									_forced_drive = true;
								}
							}
						}
					}
				}
			}
			if(!obstacleAhead)
			{
				_forced_drive = false;
			}
						
			// UpdateSpeed and the code above can leave the pedals outside 0 to 1, so both are
			// clamped before the base class reads them.
			_control.brakeInput = Mathf.Clamp01(_control.brakeInput);
			_control.motorInput = Mathf.Clamp01(_control.motorInput);
		}
		base.FixedUpdate();
	}
	
	/// <summary>
	/// Returns true when it has set the pedals itself and normal speed control must be skipped.
	/// Occupied priority waypoints are checked first, then the Stop flag, then characters on the
	/// waypoint; otherwise it only lowers _speedLimit when the single following waypoint is
	/// blocked.
	/// </summary>
	private bool CheckTrafficObstacles()
	{
		if(_next != null && _next.AdditionalPriorities != null && _next.AdditionalPriorities.Length > 0)
		{
			// Wait till intersection is free
			foreach(var wp in _next.AdditionalPriorities)
			{
				// Any vehicle registered at a linked waypoint makes this car brake progressively
				// over StrongBrakeTime.
				if(wp.GetPriorityVehicleCount() > 0)
				{
					StopVehicleTime(StrongBrakeTime);
					return true;
				}
			}
		}
		
		if(_next.Stop)
		{
			float tti = GetTimeToImpact(_speed / 3.6f,_distance);
			StopVehicleImpact(tti);

			if(_speed < 1f)
			{
				_control.brakeInput = 0f;
			}

			// Within 0.7 m of a stop waypoint the body is pinned in place.
			if(_distance < 0.7f)
			{
				rigidbody.velocity = Vector3.zero;
				rigidbody.angularVelocity = Vector3.zero;
				_control.motorInput = 0f;
				_control.brakeInput = 0f;
			}
			return true;
		}
		else if(_next.Characters.Count > 0)
		{
			float tti = GetTimeToImpact(_speed / 3.6f,_distance);
			StopVehicleImpact(tti);
			return true;			
		}
		else
		if(_next.Destinations != null && _next.Destinations.Length == 1)
		{
			// Slow down because future waypoint may block intersection
			if( _next.Destinations[0].Stop || _next.Destinations[0].Characters.Count > 0)
			{
				// Halves the limit, e.g. 50 becomes 25, while the following waypoint is blocked.
				_speedLimit = _next.SpeedLimit / 2f;
			}
			else
			{
				_speedLimit = _next.SpeedLimit;
			}
		}
		return false;
	}

	private void StopVehicleImpact(float tti)
	{
		_control.gearInput = 0;
		_control.motorInput = 0.0f;
		// Full brake at 1 s or less to impact, none at 3 s or more, half at 2 s.
		_control.brakeInput = Mathf.Lerp(1.0f,0.0f,(tti - 1.0f)/2.0f);
	}

	private void StopVehicleTime(float brakeTime)
	{
		_control.gearInput = 0;
		_control.motorInput = 0.0f;
		// Adds one step's share per call, so the brake goes from 0 to full in brakeTime seconds.
		_control.brakeInput += (Time.deltaTime / brakeTime);
		_control.brakeInput = Mathf.Clamp01(_control.brakeInput);
	}

	private float GetTimeToImpact(float speed, float distance)
	{
		// 10000 s stands for no approach at all; a zero or negative distance counts as impact now.
		if(speed <= 0.0f) return 10000.0f;
		if(distance <= 0.0f) return 0.0f;

		return distance / speed;
	}
	
	/// <summary>
	/// Below the limit the throttle rises to full over AccelerationTime; above 120 % of it (60 for
	/// a limit of 50) the brake rises over StrongBrakeTime; in between both decay over
	/// LightBrakeTime. FixedUpdate clamps the results.
	/// </summary>
	private void UpdateSpeed()
	{
		if(_speed < _speedLimit)
		{
			/* Accelerate */
			_control.motorInput += Time.deltaTime / AccelerationTime;
			// Release brake
			_control.brakeInput = 0.0f;
		}
		else
		/* Slow down */
		if(_speed > _speedLimit * 1.2)
		{
			_control.motorInput = 0.0f;
			_control.brakeInput += Time.deltaTime / StrongBrakeTime;
		}
		else
		/* Release all */
		{
			_control.brakeInput -= Time.deltaTime / LightBrakeTime;
			_control.motorInput -= Time.deltaTime / LightBrakeTime;
		}
	}

	/// <summary>
	/// Walks up the parents to the first transform with a rigidbody, returning the root's object if
	/// none has one.
	/// </summary>
	public static GameObject GetRigidbodyGameObject(Transform tf)
	{
		Transform trf = tf;
		if(trf.rigidbody != null) return trf.gameObject;

		while(trf.parent != null)
		{
			trf = trf.transform.parent;
			if(trf.rigidbody != null) return trf.gameObject;
		}
		return trf.gameObject;
	}

	/// <summary>
	/// Signed angle in degrees between the two vectors flattened onto the ground plane, positive
	/// when vec2 points to the right of vec1.
	/// </summary>
	public static float SidedAngle(Vector3 vec1,Vector3 vec2)
	{
		Vector3 forward = vec1;
		forward.y = 0f;
		Vector3 right = Vector3.Cross(Vector3.up,forward); 

		Vector3 dir = vec2;
		dir.y = 0f;
		
		float angle = Vector3.Angle(dir,forward);
		float sign = Vector3.Dot(dir,right) > 0.0f ? 1f : -1f;
		float result = sign * angle;
		return result;
	}
	
	void OnTriggerEnter(Collider col)
	{
		var wp = col.GetComponent<TrafficWaypoint>();
		
		if(wp == null)
			return;

		// Waypoints facing 90 degrees or more away from the car are ignored.
		float angle = Vector3.Angle(_transf.forward,wp.transform.forward);
		if(angle >= 90.0f)
			return;

		
		// The first waypoint reached adopts the car and gives it a random Priority.
		if(_next == null)
		{
			if(Priority == int.MaxValue)
				Priority = Random.Range(0,int.MaxValue);
			_next = wp;
		}
			
		// Right waypoint
		if(_next != wp) return;
		
		// Reaching _next moves the target one step on, taking the cached lookahead if present,
		// otherwise asking _next.
		TrafficWaypoint future;
		
		if(_forward != null) 
		{
			future = _forward;
		}
		else
		{
			future = _next.GetNextWaypoint();			
		}
		
		if(future)
		{
			_forward = future.GetNextWaypoint();
			UpdateNextWaypoint(future);
		}
		else
		{
			// Without a following waypoint the car unregisters and _next becomes null, which stops
			// FixedUpdate from steering or controlling speed.
			_next.RemovePriorityVehicle(this);
			_next = future;
		}
	}
	
	private void UpdateNextWaypoint(TrafficWaypoint waypoint)
	{
		// The registration moves from the old target to the new one before the switch, so each
		// waypoint lists the cars heading to it.
		_next.RemovePriorityVehicle(this);
		waypoint.AddPriorityVehicle(this);
		
		_prev = _next;
		_next = waypoint;

		TravelDistance += _totalDistance;
		_totalDistance = (_next.transform.position - _transf.position).magnitude;

		// When the lookahead is slower and within about 7.07 m (squared distance 50), the limit is
		// blended toward it: limits 30 and 50 at squared distance 25 give 40.
		if(_forward != null && _forward.SpeedLimit < _next.SpeedLimit)
		{
			float dist = (_forward.transform.position - _transf.position).sqrMagnitude;
			if(dist < 50f)
			{
				_speedLimit = Mathf.Lerp(_forward.SpeedLimit,_next.SpeedLimit,(dist / 50f));
			}
			else
			{
				_speedLimit = _next.SpeedLimit;
			}
		}
		else
		{
			_speedLimit = _next.SpeedLimit;
		}
	}
	
	void OnDestroy()
	{
		if(_next != null)
		{
			_next.RemovePriorityVehicle(this);
		}

		if(_spawn != null)
		{
			_spawn.RemoveVehicle(gameObject);
		}
	}
	
	public void SetSpawn(TrafficSpawn ts)
	{
		_spawn = ts;
	}

	/// <summary>
	/// True when other is registered at any waypoint that this car's target lists in
	/// AdditionalPriorities.
	/// </summary>
	private bool Depends(TrafficLogic other)
	{
		if(_next == null || _next.AdditionalPriorities.Length == 0)
		{
			return false;
		}
		foreach(var ap in _next.AdditionalPriorities)
		{
			foreach(var vl in ap.Vehicles)
			{
				if(vl == other) return true;
			}
		}
		return false;
	}

	public void Suspend()
	{
		// Suspend makes the body kinematic and disables driving, sound and this script; Resume
		// undoes the same steps and turns physics back on last.
		rigidbody.isKinematic = true;
		GetComponent<Drivetrain>().enabled = false;
		GetComponent<CarDynamics>().enabled = false;
		GetComponent<Axles>().enabled = false;
		GetComponent<SoundController>().enabled = false;
		
		var sources = GetComponentsInChildren<AudioSource>();
		foreach(var source in sources)
		{
			if(source.isPlaying)
			{
				_audioState.Add(source);
				source.enabled = false;
			}
		}

		foreach(var x in Suspendables)
		{
			x.SetActive(false);
		}
		
		enabled = false;
	}

	public void Resume()
	{
		GetComponent<Drivetrain>().enabled = true;
		GetComponent<CarDynamics>().enabled = true;
		GetComponent<Axles>().enabled = true;
		GetComponent<SoundController>().enabled = true;

		foreach(var source in _audioState)
		{
			source.enabled = true;
		}
		_audioState.Clear();
		
		foreach(var x in Suspendables)
		{
			x.SetActive(true);
		}

		enabled = true;

		rigidbody.isKinematic = false;
	}
	
	public void Reset()
	{
		// Clears the waypoint chain so the next trigger hit starts a new one.
		_next = null;
		_prev = null;
		_forward = null;
	}
}
