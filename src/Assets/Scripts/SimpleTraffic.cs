/*
 * Drives an AI traffic car along a chain of waypoints using Unity physics. OnTriggerEnter advances
 * the target waypoint (_next) and the look-ahead waypoint (_forward) when the car reaches its
 * target, registers the car on the new target and sets its speed limit. Each physics step,
 * FixedUpdate snaps the car to the ground and eases its speed toward that limit. It then raycasts
 * ahead for other traffic and takes braking targets from UpdateTrafficObstacles, and it breaks
 * deadlocks between stopped cars using Depends and Priority. The resulting speed drives wheel
 * spin, engine audio and rigidbody velocity, while steering turns the car toward _next.
 */
using UnityEngine;

public class SimpleTraffic : MonoBehaviour {
    public Transform[] Wheels;
    public float WheelRadius = 0.25f;
    public float MaxSpeed;
    public LayerMask Ground;
    public LayerMask Traffic;
    public Transform RaycastOrigin;
    public Transform Raycast1;
    public Transform Raycast2;
    public float TravelDistance;
    public int Priority;
    public float BaseVolume = .2f;
    public float BasePitch = 1;
    public float GroundOffset = 1f;
    public Renderer Body;
    public int BodyColorSlot = 1;
    /// <summary>
    /// A negative value means no braking is recorded; UpdateTrafficObstacles resets it to -1 when
    /// no obstacle applies.
    /// </summary>
    private float _brakeAmount = -1;
    private Transform _transf;
    private Rigidbody _body;
    private TrafficWaypoint _next;
    private TrafficWaypoint _forward;
    private float _totalDistance;
    private float _speedLimit;
    private float _trafficCheckDistance;
    private float _speed;
    private float _distance;
    private float _fwddistance;
    private float _desiredSpeed;
    private bool _forced_drive;
    /// <summary>
    /// Which rule owns the current braking: 1 stop waypoint, 2 occupied priority of _next, 3
    /// occupied priority of _forward, 4 pedestrians, 0 none.
    /// </summary>
    private int _brakeType;
    private bool _visible = false;
    /// <summary>
    /// Time at which the traffic rays are cast again; until then _hit and _lastHit keep the
    /// previous result.
    /// </summary>
    private float _nextRay = 0;
    private RaycastHit _lastHit;
    private RaycastHit _groundHit;
    private bool _hit;
    private BusGameManager _bgm;

    private void Awake() {
        _transf = transform;
        _body = rigidbody;
    }
    private void Start() {
        // int.MaxValue marks the priority as unassigned. The first waypoint trigger replaces it
        // with Random.Range(0, int.MaxValue), which excludes the marker value.
        Priority = int.MaxValue;
        _bgm = GameManager.Instance() as BusGameManager;
    }

    private void FixedUpdate() {
        // The car stays idle until it enters its first waypoint trigger.
        if (_next == null) {
            return;
        }

        float prevSpeed = _desiredSpeed;

        // Places the car GroundOffset above the ground found within 5 units below it and tilts it
        // to the surface normal; if nothing is hit, the pose is kept.
        if (Physics.Raycast(_transf.position, -_transf.up, out _groundHit, 5f, Ground.value)) {
            _transf.position = _groundHit.point;
            _transf.Translate(_transf.up * GroundOffset, Space.World);
            _transf.rotation = Quaternion.FromToRotation(_transf.up, _groundHit.normal) * _transf.rotation;
        } 

        // _speed is km/h. Example: 10 m/s gives 36 km/h, so the check distance is Clamp(18, 5, 24)
        // = 18 m; at 60 km/h it is capped at 24.
        _speed = _desiredSpeed * 3.6f;
        _trafficCheckDistance = Mathf.Clamp(_speed / 2f, 5, 24);
        Vector3 forward = _transf.forward;
        Vector3 toNext = _next.Transf.position - _transf.position;
        float limitInMs = _speedLimit / 3.6f;
        // Slows toward the limit at 4 m/s² but speeds up toward it at only 2 m/s².
        if (_desiredSpeed > limitInMs) {
            _desiredSpeed = Mathf.MoveTowards(_desiredSpeed, limitInMs, Time.deltaTime * 4f);
        } else {
            _desiredSpeed = Mathf.MoveTowards(_desiredSpeed, limitInMs, Time.deltaTime * 2f);
        }

        if (_nextRay < Time.time) {
            // The rays are tried in order and the first one that hits fills _lastHit. They are
            // recast every 0.04 s while blocked and every 0.08 s while clear.
            if (Physics.Raycast(RaycastOrigin.position, forward, out _lastHit, _trafficCheckDistance, Traffic.value)
                || Physics.Raycast(Raycast1.position, forward, out _lastHit, _trafficCheckDistance, Traffic.value)
                || Physics.Raycast(Raycast2.position, forward, out _lastHit, _trafficCheckDistance, Traffic.value)) {
                _nextRay = Time.time + 0.04f;
                _hit = true;
            }
            else {
                _hit = false;
                _nextRay = Time.time + 0.08f;
            }
        }

        float newDesiredSpeed = -1;
        if (_hit) {
            // Distance bands: 10–14 m eases toward half speed, 3–10 m toward a quarter, 0.5–3 m
            // toward zero, and under 0.5 m stops at once. Obstacle results are applied only if
            // lower, and hits at 14 m or more leave speed unchanged here.
            if (_lastHit.distance < 14 && _lastHit.distance >= 10) {
                _desiredSpeed = Mathf.MoveTowards(_desiredSpeed, _desiredSpeed / 2, Time.deltaTime * 5);
                newDesiredSpeed = UpdateTrafficObstacles();
                if (newDesiredSpeed >= 0 && newDesiredSpeed < _desiredSpeed) {
                    _desiredSpeed = newDesiredSpeed;
                }
            }
            else if (_lastHit.distance < 10 && _lastHit.distance >= 3) {
                _desiredSpeed = Mathf.MoveTowards(_desiredSpeed, _desiredSpeed / 4, Time.deltaTime * 8);
                newDesiredSpeed = UpdateTrafficObstacles();
                if (newDesiredSpeed >= 0 && newDesiredSpeed < _desiredSpeed) {
                    _desiredSpeed = newDesiredSpeed;
                }
            }
            else if (_lastHit.distance < 3 && _lastHit.distance >= .5f) {
                _desiredSpeed = Mathf.MoveTowards(_desiredSpeed, 0, Time.deltaTime * 12);
                newDesiredSpeed = UpdateTrafficObstacles();
                if (newDesiredSpeed >= 0 && newDesiredSpeed < _desiredSpeed) {
                    _desiredSpeed = newDesiredSpeed;
                }
            }
            else if (_lastHit.distance < .5f) {
                _desiredSpeed = 0;
            }

            // Forced driving creeps toward 2 m/s through the obstacle and lasts until a step with
            // no hit clears it.
            if (_forced_drive) {
                _desiredSpeed = Mathf.MoveTowards(_desiredSpeed, 2, Time.deltaTime * .5f);
            }
            else if (_speed < .1f) // check for deadlock situation between two cars
            {
                // Deadlock check. If the other car is also stopped and this car is registered on
                // one of the other's priority waypoints, the other is waiting on us, so this car
                // moves; otherwise the higher Priority number moves.
                GameObject hitGo = GetRigidbodyGameObject(_lastHit.transform);
                if (hitGo != null) {
                    SimpleTraffic otherST = hitGo.GetComponent<SimpleTraffic>();
                    if (otherST && otherST._speed < .1f) {
                        if (otherST.Depends(this)) {
                            _forced_drive = true;
                        }
                        else
                            if (Priority > otherST.Priority)  // if the other vehicle has less priority than I do, force drive
                        {
                            _forced_drive = true;
                        }
                    }
                }
            }
        }
        else {
            _forced_drive = false;
            // With a clear road, an obstacle result replaces the speed outright; -1 means no rule
            // applied and the speed is kept.
            newDesiredSpeed = UpdateTrafficObstacles();
            if (newDesiredSpeed >= 0) {
                _desiredSpeed = newDesiredSpeed;
            }
        }

        if (_desiredSpeed > 0 && _visible) {
            float metersPerFrame = Time.deltaTime * _desiredSpeed;
            // Revolutions are distance over circumference. Example: 0.1 m with radius 0.25 is 0.1
            // / 1.571 = 0.064 revolutions, or about 23°.
            float wheelRotationThisFrame = metersPerFrame / (2 * Mathf.PI * WheelRadius);
            foreach (Transform wt in Wheels) {
                wt.Rotate(360 * wheelRotationThisFrame, 0, 0);
            }
        }

        // Audio changes only when the speed changed. Example: BaseVolume 0.2 at 10 m/s gives
        // volume 0.2 × the player's effect volume, and BasePitch 1 gives pitch 1.5.
        if (prevSpeed != _desiredSpeed) {
            if (audio) {
                audio.volume = Mathf.Clamp01(BaseVolume * _desiredSpeed / 10) * LocalPlayer.Instance().SoundFxVolume;
                audio.pitch = 0.5f + BasePitch * _desiredSpeed / 10;
            }
        }
        // Velocity uses the heading from the start of the step; angular velocity is zeroed so
        // collisions don't spin the car.
        _body.velocity = forward * _desiredSpeed;
        _body.angularVelocity = Vector3.zero;
        if (_desiredSpeed > .1f) {
            toNext.y = 0;
            // Turn rate is the angle times a factor per second, where the factor is 2 below 20
            // km/h and _speed/10 above. Example: 40 km/h and 30° off gives 120°/s; only the
            // horizontal direction is used.
            _transf.rotation = Quaternion.RotateTowards(_transf.rotation, Quaternion.LookRotation(toNext), Time.deltaTime * Vector3.Angle(toNext, forward) * (_speed > 20 ? _speed / 10 : 2));
        }

    }

	void OnTriggerEnter(Collider col)
	{
		TrafficWaypoint wp = col.GetComponent<TrafficWaypoint>();
		if(wp == null)
		{
			return;
		}
		// Waypoints facing 90° or more away from the car's heading are ignored.
		float angle = Vector3.Angle(_transf.forward, wp.transform.forward);
		if( angle >= 90)
		{
			return;
		}
		if(  _next == null)
		{
			if( Priority == int.MaxValue)
			{
				Priority = UnityEngine.Random.Range(0,int.MaxValue);
			}
			_next = wp;
        }
        // Only the current target waypoint advances the route; other triggers are ignored.
        if (_next != wp) {
            return;
        }
        TrafficWaypoint nextWaypoint;
        // The cached look-ahead becomes the new target and the one after it becomes the new
        // look-ahead. If either is missing, the car is reported to TrafficSystem as no longer
        // running.
        if (_forward != null) {
            nextWaypoint = _forward;
        }
        else {
            nextWaypoint = GetNextWaypoint(_next);
        }

        if (nextWaypoint) {
            _forward = GetNextWaypoint(nextWaypoint);
            if (_forward) {
                // This gap is used halved when checking priorities of the look-ahead waypoint.
                _fwddistance = (nextWaypoint.transform.position - _forward.transform.position).magnitude;
                UpdateNextWaypoint(nextWaypoint);
            }
            else {
                TrafficSystem.Instance().RemoveRunning(gameObject);
            }
        }
        else {
            _next = nextWaypoint;
            // final destination reached or no more waypoints
            TrafficSystem.Instance().RemoveRunning(gameObject);
        }


	}

    private TrafficWaypoint GetNextWaypoint(TrafficWaypoint wp) {
        return wp.GetNextWaypoint();
    }

    private void UpdateNextWaypoint(TrafficWaypoint waypoint) {
        // Registration must move before _next is reassigned, so that waypoint vehicle counts used
        // by other cars' priority checks stay correct.
        _next.RemoveSimpleVehicle(this);
        waypoint.AddSimpleVehicle(this);
        _next = waypoint;
        // Adds the finished leg's length; the new leg is measured from the car's current position.
        TravelDistance += _totalDistance;
        _totalDistance = (_next.transform.position - _transf.position).magnitude;
        // interpolate SpeedLimit with _forward
        if (_forward.SpeedLimit < _next.SpeedLimit) {
            float forwardsqrDistance = (_forward.transform.position - _next.transform.position).sqrMagnitude;
            if (forwardsqrDistance < 64) {
                _speedLimit = Mathf.Lerp(_forward.SpeedLimit, _next.SpeedLimit, forwardsqrDistance / 64);
            }
            else {
                _speedLimit = _next.SpeedLimit;
            }
        }
        else {
            _speedLimit = _next.SpeedLimit;
        }
    }

    /// <summary>
    /// Returns a braking target or -1. Rules are tried in order (stop, priorities of _next,
    /// priorities of _forward, pedestrians) and the first match returns. Only the no-match path
    /// updates _speedLimit and clears the brake state.
    /// </summary>
    private float UpdateTrafficObstacles() {
        float newDesiredSpeed = -1;
        _distance = (_next.Transf.position - RaycastOrigin.position).magnitude;
        if (_next.Stop) {
            float tti = GetTimeToImpact(_desiredSpeed, _distance);
            newDesiredSpeed = StopVehicleImpact(tti, 1);

            // Within 1 m of a stop waypoint the body is halted directly.
            if (_distance < 1) {
                _body.velocity = Vector3.zero;
                _body.angularVelocity = Vector3.zero;
                newDesiredSpeed = 0;
            }
            return newDesiredSpeed;
        }
        if (_next != null && _next.AdditionalPriorities != null && _next.AdditionalPriorities.Length > 0) {
            foreach (TrafficWaypoint wp in _next.AdditionalPriorities) {
                if (wp.GetSimpleVehicleCount() > 0) {
                    float tti = GetTimeToImpact(_desiredSpeed, _distance);
                    newDesiredSpeed = StopVehicleTime(tti, 2);
                    return newDesiredSpeed;
                }
            }
        }
        if (_forward != null && _forward.AdditionalPriorities != null && _forward.AdditionalPriorities.Length > 0) {
            foreach (TrafficWaypoint wp in _forward.AdditionalPriorities) {
                if (wp == null) {
                    continue;
                }
                if (wp.GetSimpleVehicleCount() > 0) {
                    // Adding half the gap to the following waypoint lengthens the time to impact,
                    // so braking is gentler.
                    float tti = GetTimeToImpact(_desiredSpeed, _distance + (_fwddistance / 2));
                    newDesiredSpeed = StopVehicleTime(tti, 3);
                    return newDesiredSpeed;
                }

            }
        }
        if (_next.Characters.Count > 0) {
            float tti = GetTimeToImpact(_desiredSpeed, _distance);
            newDesiredSpeed = StopVehicleImpact(tti, 4);
            return newDesiredSpeed;
        }
        // slow down before stopping or before crossings with pedestrians
        if (_forward != null) {
            // The limit is halved when the following waypoint is a stop or has pedestrians.
            if (_forward.Stop || _forward.Characters.Count > 0) {
                _speedLimit = _next.SpeedLimit / 2;
            }
            else {
                _speedLimit = _next.SpeedLimit;
            }
        }
        else {
            _speedLimit = _next.SpeedLimit;
        }
        _brakeAmount = -1;
        _brakeType = 0;
        return newDesiredSpeed;
    }

    /// <summary>
    /// The Lerp fraction is speed squared over distance times dt. Example: 10 m/s, 20 m and dt 0.02
    /// give tti 2 and fraction 0.1, so the result is 9 m/s.
    /// </summary>
    private float StopVehicleImpact(float tti, int type) {
        if (_brakeAmount < 0 || type != _brakeType) {
            _brakeAmount = _desiredSpeed / tti;
            _brakeType = type;
        }
        return Mathf.Lerp(_desiredSpeed, 0, (_desiredSpeed / tti * Time.deltaTime));
    }
    /// <summary>
    /// Subtracts speed/tti × dt. Example: 10 m/s, tti 2 and dt 0.02 give 9.9 m/s.
    /// </summary>
    private float StopVehicleTime(float brakeTime, int type) {
        if (_brakeAmount < 0 || _brakeType != type) {
            _brakeAmount = _desiredSpeed / brakeTime;
            _brakeType = type;
        }
        return Mathf.MoveTowards(_desiredSpeed, 0, (_desiredSpeed / brakeTime * Time.deltaTime));
    }
    /// <summary>
    /// A non-positive speed gives 10000 s, which means almost no braking. Zero distance gives 0,
    /// which makes the callers' step infinite, so Lerp and MoveTowards return 0 at once.
    /// </summary>
    private float GetTimeToImpact(float speed, float distance) {
        if (speed <= 0) {
            return 10000;
        }
        if (distance <= 0) {
            return 0;
        }
        return distance / speed;
    }

    /// <summary>
    /// True when other is registered on one of the priority waypoints of this car's target.
    /// </summary>
    private bool Depends(SimpleTraffic other) {
        if (_next == null || _next.AdditionalPriorities.Length == 0) {
            return false;
        }
        foreach (TrafficWaypoint ap in _next.AdditionalPriorities) {
            foreach (SimpleTraffic sv in ap.SimpleVehicles) {
                if (sv == other) {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// A kinematic body with the component disabled stops FixedUpdate and all movement until Resume
    /// reverses it.
    /// </summary>
    public void Suspend() {
        rigidbody.isKinematic = true;
        if (audio) {
            audio.enabled = false;
        }
        enabled = false;
    }

    public void Resume() {
        if (audio) {
            audio.enabled = true;
        }
        enabled = true;
        rigidbody.isKinematic = false;
    }

    /// <summary>
    /// Unregisters from the target so the car idles until it enters a new first waypoint; Priority
    /// is kept.
    /// </summary>
    public void Reset() {
        if (_next != null) _next.RemoveSimpleVehicle(this);
        _next = null;
        _forward = null;
    }

    public void SetVisible(bool visible) {
        _visible = visible;
    }

    /// <summary>
    /// Returns the nearest object at or above tf that has a rigidbody, or the root of the hierarchy
    /// if none does.
    /// </summary>
    public static GameObject GetRigidbodyGameObject(Transform tf) {
        Transform rootTf = tf;
        if (rootTf.rigidbody != null)
            return rootTf.gameObject;
        while (rootTf.parent != null) {
            if (rootTf.rigidbody != null) {
                return rootTf.gameObject;
            }
            rootTf = rootTf.transform.parent;
        }
        return rootTf.gameObject;
    }

    public bool IsDepending(Transform transf) {
        if(_next != null && SSTools.IsParentTransform(_next.Transf, transf))
        {
            return true;
        }
        if(_forward != null && SSTools.IsParentTransform(_forward.Transf, transf))
        {
            return true;
        }
        return false;
    }
}
