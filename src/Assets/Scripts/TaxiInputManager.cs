/*
 * Runs taxi play on top of the bus driving logic: a client is set at a stop, picked up, driven to
 * a destination and dropped off, with scoring and mission counts. PerformDoorsAction switches on
 * rigidbody.isKinematic, opening the doors for a pickup or drop-off while the car is free and
 * closing them once the client is settled. Stops come either from random NPCSpawnLocation objects
 * through GetNextStopPoint and SpawnTaxiTarget, or from an IWManager route whose events reach
 * OnIWTargetReached. TaxiLeaveTarget calls FindNextLeaveTarget to walk a passenger out, and
 * OnHitContinue moves on after the client is knocked down.
 */
using UnityEngine;
using System.Collections.Generic;

public class TaxiInputManager : BusInputManager {
    public GameObject PassengerPrefab;
    public GameObject DestinationPrefab;
    public NPCMovementTarget TaxiEntryTarget;
    public NPCMovementTarget TaxiExitTarget;
    public bool Cabrio;

    public Transform PickupPos;
    public Transform DropoffPos;

    /// <summary>
    /// The current client, whether waiting, riding or leaving; in route mode it is null between
    /// fares.
    /// </summary>
    GameObject _targetNPC;
    /// <summary>
    /// Candidate stops, gathered in Start only when no IWManager is set; ActivateNextTarget does
    /// nothing while this is null.
    /// </summary>
    GameObject[] _npcSpawns;
    /// <summary>
    /// Where the current passenger gets out, set when the doors close after a pickup or by a route
    /// drop-off stop.
    /// </summary>
    Transform _dropOffLocation;
    /// <summary>
    /// Leave target nearest the drop-off; FindNextLeaveTarget releases the passenger when it gets
    /// there.
    /// </summary>
    NPCMovementTarget _exitDestination;
    /// <summary>
    /// Marker shown at the next pickup or drop-off, replaced whenever the stop changes.
    /// </summary>
    GameObject _destinationInstance;

    MissionProperties _mission;
    /// <summary>
    /// Clients picked up and clients knocked out; their sum is compared with the mission's
    /// MaxStops.
    /// </summary>
    int _pickupCount;
    int _deadCount;
    /// <summary>
    /// Set by PedestrianHit when the client is hit and cleared by OnHitContinue.
    /// </summary>
    bool _hitTarget;
    /// <summary>
    /// Point the taxi must stop within 6 units of before the doors will open.
    /// </summary>
    Vector3 _targetPosition;

    // Use this for initialization
    protected override void Start() {
        base.Start();

        _mission =_bgm.Local.ActiveMission;
        // Stops are set up for taxi missions or play without a mission; spawns are gathered only
        // when no route manager is set, since route mode gets its stops from OnIWTargetReached.
        if ((_mission && _mission.Mode == GameMode.eTaxi) || _mission == null) {
            if (_iw == null) {
                _npcSpawns = GameObject.FindGameObjectsWithTag("NPCSpawnLocation");
                Debug.Log("Spawns: " + _npcSpawns.Length.ToString());
            }
        }
    }

    protected override void FixedUpdate() {
        base.FixedUpdate();
    }

    protected override void Update() {
        base.Update();
    }

    /// <summary>
    /// A non-kinematic car means the doors are shut and this call tries to open them; a kinematic
    /// car means they are open and this call tries to close them and choose the next goal. Keeping
    /// the car kinematic holds it still while the doors are open.
    /// </summary>
    protected override void PerformDoorsAction() {
        if (_targetNPC == null) {
            return;
        }

        if (rigidbody.isKinematic == false) {
            // Doors refuse to open above 0.25 in drivetrain.velo; the active message is cancelled
            // first so the warning shows at once.
            if (drivetrain.velo > 0.25f) {
                _notification.CancelActiveMessage(true);
                _notification.Add("You are going too fast!", true);
            }
            else {
                float magn = (_transf.position - _targetPosition).magnitude;

                if (magn <= 6f) {
                    // Inside the range diff is 6 - magn, so stopping closer scores more: at 1.5
                    // units diff is 4.5, Lerp gives 2.25 and the cast adds 2; at exactly 6 units
                    // it adds 0.
                    float diff = magn > 6f ? magn - 6f : 6f - magn;
                    UpdateScore((int)Mathf.Lerp(0f, 3f, diff/6f));
                    DoorsAnimator.SetBool("OpenDoors", true);

                    if (_doorsCallback != null) {
                        _doorsCallback(true);
                    }

                    if (IsFirstPersonCamera()) {
                        ActivateFirstPersonObjects(false);
                    }

                    rigidbody.isKinematic = true;
                    if (_passengers.Count == 0) {
                        NPCMovement npc = _targetNPC.GetComponent<NPCMovement>();
                        npc.StopWave();

                        NPCMovementTarget best = null;
                        float minDist = float.MaxValue;
                        // Chooses the entry target that is cheapest to walk: the client's squared
                        // distance to it plus the squared segment sum of its chain from
                        // DistanceToEnter.
                        foreach (NPCMovementTarget t in FinalTargets) {
                            float dist = (t.transform.position - _targetNPC.transform.position).sqrMagnitude;
                            dist += DistanceToEnter(t);
                            if (dist < minDist) {
                                minDist = dist;
                                best = t;
                            }
                        }

                        // The hit trigger stays off while the client boards and rides, and Safe is
                        // cleared so the doors cannot close until the client is settled again.
                        npc.HitTrigger.enabled = false;
                        npc.SetTarget(best);
                        (npc as NPCTaxiMovement).Safe = false;
                        UpdateScore(8);
                        
                        _bgm.Stats.TaxiPassengers++;
                        _pickupCount++;
                    }
                    else {
                        NPCMovement npc = _passengers[0];
                        // Find closest leave target
                        NPCMovementTarget best = null;
                        float minDist = float.MaxValue;
                        // Every leave target loses ChangeParent and only the one nearest the
                        // drop-off gets it back, so only that target carries the flag.
                        foreach (NPCMovementTarget t in LeaveTargets) {
                            t.ChangeParent = false;
                            float dist = (t.transform.position - _dropOffLocation.position).sqrMagnitude;
                            if (dist < minDist) {
                                minDist = dist;
                                best = t;
                            }
                        }

                        _exitDestination = best;
                        best.ChangeParent = true;

                        (npc as NPCTaxiMovement).StartSitCarAnimation(false);
                        (npc as NPCTaxiMovement).Safe = false;
                        npc.GetComponent<NPCCharacterLookAt>().LookAtTarget = null;
                        // The passenger first walks to TaxiExitTarget; any TaxiLeaveTarget it
                        // reaches then asks FindNextLeaveTarget for the next step.
                        npc.SetTarget(TaxiExitTarget);
                        UpdateScore(8);
                    }

                    // Show Door Camera
                    FromCameraPos.position = MainCamera.transform.position;
                    FromCameraPos.rotation = MainCamera.transform.rotation;

                    // The door view tweens from the camera pose just saved in FromCameraPos to
                    // ToCameraPos; the main camera is then disabled, with its prior state kept in
                    // _activateMainCamera for closing.
                    TweenTransform tween = MainCamera.GetComponent<TweenTransform>();
                    tween.onFinished.Clear();
                    tween.from = FromCameraPos;
                    tween.to = ToCameraPos;
                    tween.PlayForward();

                    _activateMainCamera = MainCamera.enabled;
                    MainCamera.enabled = false;
                }
                else {
                    _notification.Add("You are too far!", true);
                }
            }
        }
        else if (rigidbody.isKinematic == true) {
            // The doors close only once the client's NPCTaxiMovement reports Safe.
            bool safeToLeave = _targetNPC.GetComponent<NPCTaxiMovement>().Safe;
            if (safeToLeave == true) {
                // Someone aboard means a pickup just finished, so a destination is chosen.
                if (_passengers.Count > 0) {
                    if (!_iw) {
                        Transform randomLocation = GetNextStopPoint();
                        _dropOffLocation = randomLocation;
                        _targetPosition = randomLocation.position;
                        if (_destinationInstance) {
                            DestroyImmediate(_destinationInstance);
                        }
                        _destinationInstance = Instantiate(DestinationPrefab, randomLocation.position, randomLocation.rotation) as GameObject;
                    }
                    else {
                        // Route mode leaves the drop-off unset and puts the target point 1000
                        // units up, so the doors stay shut until OnIWTargetReached supplies the
                        // drop-off stop.
                        _dropOffLocation = null;
                        _targetPosition = new Vector3(0f, 1000f, 0f);
                    }
                }
                else {
                    _targetNPC.GetComponent<NPCMovement>().HitTrigger.enabled = true;

                    if (_mission) {
                        // The mission ends once served plus knocked-out clients reach MaxStops; it
                        // is won if ReachFinish is set or no client was knocked out. With MaxStops
                        // 5, 3 pickups and 1 knockout, rem is 1 and the message is singular.
                        if (_pickupCount + _deadCount == _mission.MaxStops) {
                            _bgm.OnMissionCompleted(_mission.ReachFinish ? true : _deadCount == 0);
                        }
                        else {
                            if (!_iw) {
                                Transform nextStop = GetNextStopPoint();
                                SpawnTaxiTarget(nextStop);
                            }
                            else {
                                // Route mode resets the pickup stop and drops the client;
                                // OnIWTargetReached assigns the next one.
                                _iwPickupTaxiStop.Reset();
                                _targetNPC = null;
                            }
                            int rem = _mission.MaxStops - (_pickupCount + _deadCount);
                            _notification.Add(rem.ToString() + " more " + (rem == 1 ? "passanger" : "passangers") + " to serve", true);
                        }
                    }
                    else {
                        if (!_iw) {
                            Transform nextStop = GetNextStopPoint();
                            SpawnTaxiTarget(nextStop);
                        }
                        else {
                            _iwPickupTaxiStop.Reset();
                            _targetNPC = null;
                        }
                    }
                }

                // Reverses the door view and, when it finishes, re-enables the main camera only if
                // it was enabled when the doors opened.
                TweenTransform tween = MainCamera.GetComponent<TweenTransform>();
                tween.SetOnFinished(delegate() {
                    if (_activateMainCamera) {
                        MainCamera.enabled = true;
                    }
                });
                tween.PlayReverse();

                DoorsAnimator.SetBool("OpenDoors", false);

                if (_doorsCallback != null) {
                    _doorsCallback(false);
                }

                if (IsFirstPersonCamera()) {
                    ActivateFirstPersonObjects(true);
                }

                rigidbody.isKinematic = false;
                _notification.Add("Doors are closed, you can start driving!", true);
            }
            else {
                _notification.CancelActiveMessage(true);
                _notification.Add("Please wait! Passengers are still moving!", true);
            }
        }
    }

    /// <summary>
    /// Follows the first NextTargets link until a target has none, summing squared segment lengths;
    /// segments of 2 and 3 units give 13. The chain must end for the loop to stop.
    /// </summary>
    float DistanceToEnter(NPCMovementTarget t) {
        float dist = 0f;
        while (t.NextTargets.Length > 0) {
            dist += (t.NextTargets[0].transform.position - t.transform.position).sqrMagnitude;
            t = t.NextTargets[0];
        }
        return dist;
    }

    /// <summary>
    /// In route mode it subscribes to arrivals and, for a mission, builds a route with two
    /// destinations per stop before aiming at index 0.
    /// </summary>
    protected override void PrepareGameplay() {
        _iw = IWManager.Instance;
        if (_iw != null) {
            _iw.OnTargetReached += OnIWTargetReached;

			if(_bgm.Local.ActiveMission != null) {
                _iw.BuildRoute(_bgm.Local.ActiveMission.MaxStops * 2, IWDestinationType.IWDestination2, 2);
            }
            _iw.SetRouteTarget(0);
        }
    }

    /// <summary>
    /// Route index and route length from the last arrival; OnHitContinue uses them to skip ahead.
    /// </summary>
    int _iwIdx;
    int _iwMax;
    TaxiStopArea _iwPickupTaxiStop;
    /// <summary>
    /// The arg is an object array of the reached destination, route data, reached index and route
    /// length.
    /// </summary>
    private void OnIWTargetReached(object arg) {
        object[] vals = (arg as object[]);
        IWDestination idst = vals[0] as IWDestination;
        IWManager.IWRouteData route = vals[1] as IWManager.IWRouteData;
        int idx = (int)vals[2];
		int max = (int)vals[3];

		_iwMax = max;

        Debug.Log("OnIWTargetReached: " + idx.ToString() + ", " + (max - 1).ToString());
        TaxiStopArea taxiArea = idst.Asset.GetComponent<TaxiStopArea>();
        // With the car empty the stop is a pickup: it is initialized with a waving passenger
        // facing the taxi, who becomes the client and the only new passenger. With someone aboard,
        // the stop is initialized empty and becomes the drop-off point.
        if (taxiArea) {
            if (_passengers.Count == 0) {
                _iwPickupTaxiStop = taxiArea;
                taxiArea.Initialize(true);
                taxiArea.Passenger.GetComponent<NPCMovement>().Wave = true;
                taxiArea.Passenger.GetComponent<NPCCharacterLookAt>().LookAtTarget = _transf;

                _newpassengers.Clear();
                _newpassengers.Add(taxiArea.Passenger.GetComponent<NPCMovement>());

                _targetNPC = taxiArea.Passenger;
                _targetPosition = taxiArea.SpawnPoint.position;
            }
            else {
                taxiArea.Initialize(false);
                _dropOffLocation = taxiArea.SpawnPoint;
                _targetPosition = taxiArea.SpawnPoint.position;
            }
        }

        // Aims at the next route index, or clears the route after the last; with max 4, reaching
        // idx 3 clears it.
        if (idx + 1 < max) {
            _iwIdx = idx + 1;
	        _iw.SetRouteTarget(idx + 1);
        }
		else {
			_iw.ClearRoute();
		}
    }

	/// <summary>
	/// Draws random spawns until the path from _currentWaypoint to the spawn's parent
	/// TrafficWaypoint has more than five entries. _nextStop and _path are left set for that stop,
	/// and at least one spawn must meet the length or the loop keeps going.
	/// </summary>
	Transform GetNextStopPoint() {
		while(true) {
			int idx = Random.Range(0, _npcSpawns.Length);
			Transform target = _npcSpawns[idx].transform;
			_nextStop = target.parent.GetComponent<TrafficWaypoint>();

			_path.Clear();
			FindPath(_currentWaypoint, _nextStop);
			if (_path.Count > 5) {
				return target;
			}
		}
	}

    /// <summary>
    /// Acts only without a route manager and once Start has found spawns. An empty path starts a
    /// new fare; otherwise the car is at the pickup or drop-off, so the marker goes and the player
    /// is told to open the doors.
    /// </summary>
    public override void ActivateNextTarget() {
        if (_npcSpawns == null) {
            return;
        }

        if (_iw) {
            return;
        }

        if (_path.Count == 0) {
            Transform randomLocation = GetNextStopPoint();
            SpawnTaxiTarget(randomLocation);
        }
        else if (_passengers.Count == 0) {
            if (_destinationInstance) {
                Destroy(_destinationInstance);
            }

            _notification.Add("Destination reached, open door!", true);
            NPCMovement npc = _targetNPC.GetComponent<NPCMovement>();
            npc.StopWave();
        }
        else {
            if (_destinationInstance) {
                Destroy(_destinationInstance);
            }

            _notification.Add("Destination reached, open door!", true);
        }
    }

    /// <summary>
    /// Replaces any previous client with a new waiting one, makes it the only new passenger, and
    /// moves the marker and door target point there. DestroyImmediate removes the old marker before
    /// the new one is made in the same frame.
    /// </summary>
    void SpawnTaxiTarget(Transform spawntransf) {
        if (_targetNPC != null) {
            Destroy(_targetNPC);
        }

		_targetNPC = Instantiate(PassengerPrefab, spawntransf.position, spawntransf.rotation) as GameObject;
		_targetNPC.GetComponent<NPCMovement>().Wave = true;
		_targetNPC.GetComponent<NPCCharacterLookAt>().LookAtTarget = _transf;

        _newpassengers.Clear();
        _newpassengers.Add(_targetNPC.GetComponent<NPCMovement>());

        if (_destinationInstance) {
            DestroyImmediate(_destinationInstance);
        }
		_destinationInstance = Instantiate(DestinationPrefab, spawntransf.position, spawntransf.rotation) as GameObject;
        _targetPosition = spawntransf.position;
    }

    /// <summary>
    /// Acts only for the first passenger while a drop-off exists. At the exit destination the
    /// passenger is removed, marked Safe so the doors may close, and sent to the drop-off's target.
    /// Before that, the path to the exit destination is reversed and its second entry is returned.
    /// In all other cases it returns null.
    /// </summary>
    public NPCMovementTarget FindNextLeaveTarget(TaxiLeaveTarget current, NPCMovement npc) {
        if (_passengers[0] == npc && _dropOffLocation != null) {
            if (current == _exitDestination) {
                RemovePassenger(npc);
                (npc as NPCTaxiMovement).Safe = true;
                return _dropOffLocation.GetComponent<NPCMovementTarget>();
            }
            else {
                List<NPCMovementTarget> path = _FindPathToFinal(current, _exitDestination);
                path.Reverse();
                if (path.Count > 1) {
                    return path[1];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// There is no push while accelerating. Otherwise, above 450 in avg or on a one-in-three roll
    /// (the integer Random.Range returns 0 to 2), the passenger is pushed along fdir with strength
    /// 2 to 4 as avg rises to 1000. Above 1000 it also lifts: by 0.2 normally, or by 1.5 to 2 over
    /// avg/3000 in a cabrio. For example, avg 2000 in a cabrio gives strength 4 and a lift of about
    /// 1.83.
    /// </summary>
    protected override Vector3 CalculatePassengerForce(Vector3 fdir, float avg, float acc, NPCMovement npc) {
        if (acc > 0) {
            return Vector3.zero;
        }

        if (avg > 450f || Random.Range(0, 3) == 1) {
            Vector3 force = fdir.normalized * Mathf.Lerp(2f, 4f, avg / 1000f);
            force.y += avg > 1000f ? (Cabrio ? Mathf.Lerp(1.5f, 2f, avg / 3000f): 0.2f): 0f;
            return force;
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Only a hit on the current client counts: the client stops waving, counts as knocked out and
    /// flags OnHitContinue.
    /// </summary>
    protected override void PedestrianHit(NPCMovement npc) {
        base.PedestrianHit(npc);

        if (npc.gameObject == _targetNPC) {
            NPCTaxiMovement npctaxi = npc.GetComponent<NPCTaxiMovement>();
            npctaxi.StopWave();
            _notification.Add("You knocked out your client", true);
            _deadCount++;
            _hitTarget = true;
        }
    }

    /// <summary>
    /// In a mission a knocked-out client can end it by the same MaxStops rule as a drop-off.
    /// Otherwise, once the client is ragdolled, the next client is set up: a new random stop in
    /// free mode, or in route mode a reset pickup stop, and in a mission the route index moves one
    /// step on while more remain.
    /// </summary>
    protected override void OnHitContinue() {
        base.OnHitContinue();

        RagdollHelper ragdollhelper = _targetNPC != null ? _targetNPC.GetComponent<RagdollHelper>() : null;
        if (_mission) {
            if (_hitTarget == true) {
                _hitTarget = false;

                if (_pickupCount + _deadCount == _mission.MaxStops) {
                    _bgm.OnMissionCompleted(_mission.ReachFinish ? true : _deadCount == 0);
                }
                else {
                    if (ragdollhelper && ragdollhelper.Ragdolled) {
                        if (_iw) {
                            if (_iwIdx + 1 < _iwMax) {
                                _iwIdx++;
                                _iw.SetRouteTarget(_iwIdx);
                            }
                            _targetNPC = null;
                            _iwPickupTaxiStop.Reset();
                        }
                        else {
                            Transform nextStop = GetNextStopPoint();
                            SpawnTaxiTarget(nextStop);
                        }

                        int rem = _mission.MaxStops - (_pickupCount + _deadCount);
                        _notification.Add(rem.ToString() + " more " + (rem == 1 ? "passanger" : "passangers") + " to serve", true);
                    }
                }
            }
            else if (ragdollhelper && ragdollhelper.Ragdolled) {
                if (_iw == null) {
                    Transform nextStop = GetNextStopPoint();
                    SpawnTaxiTarget(nextStop);
                }
                else {
                    if (_iwIdx + 1 < _iwMax) {
                        _iwIdx++;
                        _iw.SetRouteTarget(_iwIdx);
                    }
                    _targetNPC = null;
                    _iwPickupTaxiStop.Reset();
                }
            }
        }
        else if (ragdollhelper && ragdollhelper.Ragdolled) {
            if (!_iw) {
                Transform nextStop = GetNextStopPoint();
                SpawnTaxiTarget(nextStop);
            }
            else {
                _iwPickupTaxiStop.Reset();
                _targetNPC = null;
            }
        }
    }
}
