/*
 * Drives a bus on top of the shared vehicle input manager: it turns speed and heading changes into
 * forces on passengers, runs the stop-and-board cycle at bus stops, and steers the player toward
 * the next stop. Each FixedUpdate averages recent accelerations and turning forces. If they stay
 * too high while passengers ride, it ragdolls and records them, then runs OnRecordFinished,
 * PrepareReplay and OnReplayContinue before driving resumes. FixedUpdate also calls
 * UpdatePassengerLogic, which makes the rigidbody kinematic while stopped at a stop and uses that
 * same flag to choose cameras and block door closing. Stops come from a preset route walked by
 * ActivateNextTarget on waypoint triggers, or from IWManager events when no route exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BusInputManager : PTSInputManager
{
	/// <summary>
	/// Search node for FindPath: each node keeps the node it was reached from, so the route can be
	/// rebuilt by walking parent links back to the start.
	/// </summary>
	public class PathFinderData
	{
		public PathFinderData parent;
		public TrafficWaypoint wp;

		public PathFinderData(PathFinderData p, TrafficWaypoint w)
		{
			parent = p;
			wp = w;
		}
	}

    #region Variables

    /// <summary>
    /// Ring buffer of the last 20 per-step accelerations. FixedUpdate writes into it at _accIdx
    /// modulo its length and averages the whole buffer each step.
    /// </summary>
    protected List<float> _accList = new List<float>(new float[20]);
    /// <summary>
    /// Drivetrain speed from the previous FixedUpdate, used to turn speed change into acceleration.
    /// It is zeroed whenever physics resumes after a freeze.
    /// </summary>
    protected float _prevVelocity = 0f;
    protected int _accIdx = 0;
    /// <summary>
    /// Turning force computed in the previous physics step. The next step adds it to both the push
    /// direction and the danger average.
    /// </summary>
    protected float _sideForce = 0f;
    /// <summary>
    /// Local rotation from the previous physics step; its angle to the current rotation measures
    /// how sharply the bus is turning.
    /// </summary>
    protected Quaternion _prevRot = Quaternion.identity;
    /// <summary>
    /// NPCs currently riding the bus. Only AddPassenger and RemovePassenger change it; leavers stay
    /// listed until RemovePassenger runs.
    /// </summary>
    protected List<NPCMovement> _passengers = new List<NPCMovement>();
    /// <summary>
    /// Waypoint the guidance path leads to: the next route stop, or _bgm.EndRoute once the route is
    /// done. FinishBusRoute only counts a finish while it equals EndRoute.
    /// </summary>
    protected TrafficWaypoint _nextStop;
    /// <summary>
    /// First branching waypoint ahead on _path. A direction arrow is spawned there, and reaching it
    /// clears both the field and the arrow.
    /// </summary>
    protected TrafficWaypoint _nextIntersection;
    protected List<TrafficWaypoint> _path;
    protected List<BusRouteData> _route;
    /// <summary>
    /// Stop served last. The BusStop setter ignores it, so the stop just left is not armed again.
    /// </summary>
    protected BusStopTriggerArea _prevBusStop = null;
    /// <summary>
    /// Index into _route of the next stop ActivateNextTarget will hand out.
    /// </summary>
    protected int _stopidx;
    protected BusRouteData _busRouteData;
    protected GameObject _targetInstance;
    protected GameObject _finishInstance;
    /// <summary>
    /// Stop currently armed for boarding. The BusStop setter sets it, and UpdatePassengerLogic
    /// clears it once the bus departs.
    /// </summary>
    protected BusStopTriggerArea _busstop = null;
    /// <summary>
    /// Threshold for the averaged, scaled acceleration that FixedUpdate treats as dangerous for
    /// passengers.
    /// </summary>
    public float _dangerForce = 300f;
    /// <summary>
    /// Time.time when the danger threshold was first crossed, or 0 when it is not currently
    /// crossed.
    /// </summary>
    protected float _overForceStartTime = 0f;
    protected vp_Timer _recordTimer;
    protected vp_Timer _spawnDirTimer;
    protected GameObject _confirmDialog;
    protected bool _started = false;
    protected bool _confirmed = false;
    /// <summary>
    /// Passengers boarded since the last FinishBusRoute, reported and reset there.
    /// </summary>
    protected int _roundPassengers = 0;
    protected float _lastPassengerHitTime = 0f;
    /// <summary>
    /// Records that the stop marker was hidden for a replay, so the continue handlers can show it
    /// again.
    /// </summary>
    protected bool _stopEffectActive = false;
    /// <summary>
    /// Parent transform of the last waypoint triggered. A change means a new road section, and the
    /// path ahead is checked again.
    /// </summary>
    protected Transform _roadSection;
    /// <summary>
    /// Seat assignment: each passenger maps to one FinalTargets entry, so no two passengers are
    /// sent to the same target.
    /// </summary>
    protected Dictionary<NPCMovement, NPCMovementTarget> _npc2seat = new Dictionary<NPCMovement, NPCMovementTarget>();
    protected SSTools.CallbackArg _doorsCallback = null;
    public NPCMovementTarget[] BusDoorAreas;
    public NPCMovementTarget[] FinalTargets;
    public NPCMovementTarget[] LeaveTargets;
    public Collider InteriorCollider;
    public Collider InteriorCollider2;
    public Collider EntryCollider;
    public Collider EntryCollider2;
    public Camera[] ReplayCameras;
    public Animator DoorsAnimator;
    public Animator[] AdditionalDoors;
    public Transform ToCameraPos;
    public Transform FromCameraPos;
    public string[] BodyParts;
    public float LiftForce = 0f;
    public Light[] InteriorLights;
    public AudioSource DoorsAudio;
    public AudioSource HornAudio;
    public GameObject RearSection;
    /// <summary>
    /// Earliest Time.time at which UpdatePassengerLogic does work again.
    /// </summary>
    protected float _updatePassengerTime;
    protected List<NPCMovement> _newpassengers = new List<NPCMovement>();
    protected List<NPCMovement> _leavingpassengers = new List<NPCMovement>();
    protected IWManager _iw;
    /// <summary>
    /// Index into StopCameras of the camera used while stopped.
    /// </summary>
    protected int _stopcam = 0;
    protected float _busstopWarningTime = 0f;
    protected List<BusStopTriggerArea> _visitedBusStops = new List<BusStopTriggerArea>();
    /// <summary>
    /// Caps how many NPCs may board at one stop. A negative value means only free FinalTargets
    /// limit it.
    /// </summary>
    public int MaxConcurrentPassengers = -1;
    /// <summary>
    /// Caps how many passengers may leave at one stop. A negative value means no cap.
    /// </summary>
    public int MaxConcurrentLeavers = -1;
    protected List<vp_Timer> _jointTimers = new List<vp_Timer>();
    public UnityEngine.Transform[] StopCameras;
    /// <summary>
    /// Whether the main camera component was enabled before the stop tween, so departure restores
    /// the same state.
    /// </summary>
    protected bool _activateMainCamera;
    public GameObject[] DirectionPrefabs;
    public GameObject FinishPrefab;
    /// <summary>
    /// Set when the doors are found open at speed. While it is set, departure from a stop does not
    /// wait for the doors to close or for throttle.
    /// </summary>
    protected bool _doorsOpenedDriving = false;

    #endregion

    #region Get/Set

    public float DangerForce { get { return _dangerForce; } set { _dangerForce = value; } }

    public List<BusRouteData> Route { get { return _route; } }

    public SSTools.CallbackArg DoorsNotify { set { _doorsCallback = value; } }

    /// <summary>
    /// Accepts a stop only if it matches the stop held in _busRouteData, is not _prevBusStop, and
    /// the bus faces within 70 degrees of the stop's forward. Any other non-null value is ignored
    /// and leaves _busstop unchanged. Null is ignored while the bus is kinematic, and otherwise
    /// also changes nothing.
    /// </summary>
    public BusStopTriggerArea BusStop {
        get { return _busstop; }

        set {
            // Don't reset the bus bus if the car is not moving anymore 
            // and the doors are open!
            if (value == null && rigidbody.isKinematic) {
                return;
            }

            if (value != null && _busRouteData != null && _busRouteData.BusStopTrigger == value) {
                if (_prevBusStop == value) {
                    return;
                }
                // Is the bus facing the correct direction?
                if (Vector3.Angle(_transf.forward, value.transform.forward) < 70f) {
                    _notification.Add("Bus stop, brake and when stopped open doors", false);
                    _busstop = value;
                }
            }
        }
    }

    #endregion

    #region UnityCallbacks

    /// <summary>
    /// Clears the acceleration history so values from before the component was disabled do not feed
    /// the danger average. It then seeds the previous speed from the rigidbody's current speed.
    /// </summary>
    protected void OnEnable()
    {
        for (int i = 0; i < _accList.Count; i++)
        {
            _accList[i] = 0f;
        }
        _prevVelocity = rigidbody.velocity.magnitude;
        Screen.lockCursor = false;
    }

    protected void OnDisable()
    {
        Screen.lockCursor = false;
    }

    /// <summary>
    /// Cancels a pending arrow spawn so SpawnDirectionArrow does not run after this component is
    /// destroyed.
    /// </summary>
    void OnDestroy()
    {
        if (_spawnDirTimer)
        {
            _spawnDirTimer.Cancel();
        }
    }

    public override void Initialize(VehicleProperties vp, PlayerInput input, int cam)
    {
        base.Initialize(vp, input, cam);

        // Binds the door toggle, the left and right turn signals and the horn; the horn callback
        // receives a bool argument.
        _input.BindCallbacks(new SSTools.Callback(PerformDoorsAction), new SSTools.Callback(PerformDirLeftAction),
                             new SSTools.Callback(PerformDirRightAction), new SSTools.CallbackArg(PerformHornAction));

        // Starts the bus with a small forward velocity of 0.25 along its facing.
        rigidbody.velocity = _transf.forward * 0.25f;
    }

    /// <summary>
    /// The argument is true on press and false on release. Pressing alerts nearby NPCs through _bgm
    /// and loops the horn until release stops it.
    /// </summary>
    void PerformHornAction(object args)
    {
        bool val = (bool)args;

        if (HornAudio)
        {
            if (val)
            {
                _bgm.NotifyNPCHorn(HornAudio.transform);
                HornAudio.loop = true;
                HornAudio.Play();
            }
            else
            {
                HornAudio.Stop();
            }
        }
    }

    void PerformDirLeftAction()
    {
        TurnSignals dl = GetComponent<TurnSignals>();
        if (dl)
        {
            // Toggles the left signal and always switches the right one off.
            dl.SetDirLights(!dl.Left, false);
        }
    }

    void PerformDirRightAction()
    {
        TurnSignals dl = GetComponent<TurnSignals>();
        if (dl)
        {
            // Toggles the right signal and always switches the left one off.
            dl.SetDirLights(false, !dl.Right);
        }
    }

    void OnReplayCameraChanged()
    {
        // The toggle that fired carries a Tag whose IntValue is the index into ReplayCameras; that
        // camera follows the toggle's state.
        Tag tag = UIToggle.current.GetComponent<Tag>();
        ReplayCameras[tag.IntValue].gameObject.SetActive(UIToggle.current.value);
    }

    /// <summary>
    /// Undoes the accident setup from FixedUpdate and OnRecordFinished so driving can resume. It
    /// disables the interior colliders, restores cameras, resets the hand joints and restarts
    /// passenger animation. It then unfreezes physics from rest.
    /// </summary>
    void OnReplayContinue()
    {
        if (InteriorCollider)
        {
            InteriorCollider.enabled = false;
        }
        if (InteriorCollider2)
        {
            InteriorCollider2.enabled = false;
        }

        if (IsFirstPersonCamera())
        {
            ActivateFirstPersonObjects(true);
        }

        foreach (Camera cam in ReplayCameras)
        {
            cam.gameObject.SetActive(false);
        }
        MainCamera.gameObject.SetActive(true);

        foreach (NPCMovement npc in _passengers)
        {
            // It is easier to handle hinges here instead of in the recorders
            if (npc.RightHandIK != null)
            {
                // An existing hand joint is detached; if none exists, one is added with break
                // limits of 1000. CalculatePassengerForce later reads this joint with
                // GetComponent.
                HingeJoint hj = npc.RightHandIK.GetComponent<HingeJoint>();
                if (hj)
                {
                    hj.connectedBody = null;
                }
                else
                {
                    hj = npc.RightHandIK.gameObject.AddComponent<HingeJoint>();
                    hj.breakForce = 1000f;
                    hj.breakTorque = 1000f;
                }
            }
            if (npc.LeftHandIK != null)
            {
                HingeJoint hj = npc.LeftHandIK.GetComponent<HingeJoint>();
                if (hj)
                {
                    hj.connectedBody = null;
                }
                else
                {
                    hj = npc.LeftHandIK.gameObject.AddComponent<HingeJoint>();
                    hj.breakForce = 1000f;
                    hj.breakTorque = 1000f;
                }
            }
            SceneRecorder rec = npc.GetComponent<SceneRecorder>();
            // Shows each recording at time 0, so passengers return to their pose from when
            // recording began.
            rec.ShowTime(0f);
            npc.Animator.enabled = true;
        }
        _recorders.Clear();
        _replayGUI.SetActive(false);

        rigidbody.isKinematic = false;
        if (RearSection != null)
        {
            RearSection.rigidbody.isKinematic = false;
        }
        rigidbody.velocity = Vector3.zero;
        rigidbody.angularVelocity = Vector3.zero;
        // With speed zeroed and the history cleared, the first step after unfreezing cannot
        // measure a large deceleration from the pre-crash speed and trigger again at once.
        _prevVelocity = 0f;
        _prevRot = _transf.rotation;
        for (int i = 0; i < _accList.Count; i++)
        {
            _accList[i] = 0f;
        }
        _replay = false;

        // Shows the stop marker again if OnRecordFinished hid it.
        if (_busstop && _stopEffectActive)
        {
            _busstop.StopEffect.SetActive(true);
            _stopEffectActive = false;
        }

        // PrepareReplay lit the interior at night; this turns those lights back off.
        if (_bgm.Night)
        {
            foreach (var light in InteriorLights)
            {
                light.enabled = false;
            }
        }
        _bgm.ShowDriverCamera(true);
        _bgm.EnableCharacter(true, true);
    }

    /// <summary>
    /// After the base hit-replay continue, clears motion history the same way OnReplayContinue
    /// does. It restores the stop marker and detaches the hit camera follow.
    /// </summary>
    protected override void OnHitContinue()
    {
        base.OnHitContinue();

        _prevVelocity = 0f;
        _prevRot = _transf.rotation;
        for (int i = 0; i < _accList.Count; i++)
        {
            _accList[i] = 0f;
        }

        if (_busstop && _stopEffectActive)
        {
            _busstop.StopEffect.SetActive(true);
            _stopEffectActive = false;
        }

        _bgm.ShowDriverCamera(true);
        CameraSmoothFollow csf = HitCameras[0].GetComponent<CameraSmoothFollow>();
        if (csf)
        {
            csf.Target = null;
            csf.enabled = false;
        }
    }

    /// <summary>
    /// Hides the stop marker during the hit replay and points the first hit camera at the Hips of
    /// the first recorder. This expects _recorders to hold at least one entry here.
    /// </summary>
    protected override void OnHitRecordFinished()
    {
        base.OnHitRecordFinished();

        _bgm.ShowDriverCamera(false);
        if (_busstop && _busstop.StopEffect.activeSelf)
        {
            _stopEffectActive = true;
            _busstop.StopEffect.SetActive(false);
        }
        CameraSmoothFollow csf = HitCameras[0].GetComponent<CameraSmoothFollow>();
        if (csf)
        {
            csf.Target = SSTools.FindChildTransform("Hips", _recorders[0].transform, true);
            csf.enabled = true;
        }
    }

    /// <summary>
    /// Sets the same "OpenDoors" bool on the main door animator and on every additional door
    /// animator.
    /// </summary>
    protected void ActivateDoorsAnimation(bool open)
    {
        if (DoorsAnimator)
        {
            DoorsAnimator.SetBool("OpenDoors", open);
        }
        foreach (Animator anim in AdditionalDoors)
        {
            anim.SetBool("OpenDoors", open);
        }
    }

    /// <summary>
    /// Toggles the doors from the animator's current "OpenDoors" state. It does nothing during a
    /// replay or without a door animator. While stopped with open doors, it refuses to close until
    /// IsSafeToCloseDoors passes. The notify callback receives the new state, true meaning opening.
    /// </summary>
    protected virtual void PerformDoorsAction()
    {
        if (_replay)
        {
            return;
        }

        if (DoorsAnimator == null)
        {
            return;
        }

        bool doorsOpen = DoorsAnimator.GetBool("OpenDoors");
        if (rigidbody.isKinematic && doorsOpen && !IsSafeToCloseDoors())
        {
            _notification.CancelActiveMessage(true);
            _notification.Add("Please wait! Passengers are still moving!", false);
            return;
        }

        if (DoorsAudio && !DoorsAudio.isPlaying)
        {
            DoorsAudio.PlayDelayed(0.1f);
        }

        // doorsOpen false means the doors are about to open. Opening at near standstill clears the
        // flag so the throttle rule applies on departure.
        if (!doorsOpen && drivetrain.velo < 0.25f)
        {
            _doorsOpenedDriving = false;
        }

        if (_doorsCallback != null)
        {
            _doorsCallback.Invoke(!doorsOpen);
        }

        ActivateDoorsAnimation(!doorsOpen);
    }

    /// <summary>
    /// Runs at most every 0.5 s and only with an armed stop. It has two phases keyed on the
    /// rigidbody's kinematic flag. While moving, open doors near the stop freeze the bus, score the
    /// stop, and start boarding and leaving. While frozen, once everyone has settled it unfreezes
    /// the bus, marks the stop visited and reverses the camera tween.
    /// </summary>
    void UpdatePassengerLogic()
    {
        if (_replay)
        {
            return;
        }

        if (_updatePassengerTime > Time.time)
        {
            return;
        }
        _updatePassengerTime = Time.time + 0.5f;

        if (DoorsAnimator == null)
        {
            return;
        }

        if (_busstop == null)
        {
            return;
        }

        // Doors count as open only once the animator is not mid-transition on layer 0, so boarding
        // waits until the doors have finished opening.
        bool doorsOpen = DoorsAnimator.GetBool("OpenDoors") && !DoorsAnimator.IsInTransition(0);

        if (!rigidbody.isKinematic)
        {
            if (!doorsOpen)
            {
                return;
            }
            else if (drivetrain.velo > 0.25f)
            {
                _doorsOpenedDriving = true;
                return;
            }

            // Distance to the stop is measured from the center of mass when one is set, otherwise
            // from the bus origin.
            Transform tf = GetComponent<CarDynamics>().centerOfMass;
            if (tf == null)
            {
                tf = _transf;
            }

            // User has not choosen bus stop or extreme close to real bus stop?
            float sqrDist = (tf.position - _busstop.transform.position).sqrMagnitude;
            // Compares squared distance against 10 m squared. The warning appears only when nearly
            // stopped and at most once per second.
            if (sqrDist > 10f * 10f)
            {
                if (drivetrain.velo < 0.25f && _busstopWarningTime < Time.time)
                {
                    _busstopWarningTime = Time.time + 1f;                
                    _notification.Add("You are too far!", false);
                }                
                return;
            }

            // When real close to bus stop, display score based on distance
            float dist = (_transf.position - _busstop.transform.position).magnitude;
            float diff = dist > 6f ? dist - 6f : 6f - dist;
            UpdateScore((int)Mathf.Lerp(3f, 0f, (diff / 6f)));

            // Special logic for the buses, make them kinematic
            rigidbody.isKinematic = true;
            if (RearSection != null)
            {
                RearSection.rigidbody.isKinematic = true;
            }

            if (IsFirstPersonCamera())
            {
                ActivateFirstPersonObjects(false);
            }

            // Free seats are FinalTargets minus passengers aboard, optionally capped. For example,
            // 12 targets with 9 aboard give 3; with MaxConcurrentPassengers 2, the result is 2.
            int maxPassengers = FinalTargets.Length - _passengers.Count;
            if (MaxConcurrentPassengers >= 0 && MaxConcurrentPassengers < maxPassengers)
            {
                maxPassengers = MaxConcurrentPassengers;
            }

            // Door areas are reset before Enter picks which waiting NPCs walk to them.
            foreach (var tg in BusDoorAreas)
            {
                tg.Reset();
            }
            _newpassengers = _busstop.Enter(BusDoorAreas, maxPassengers);

            _roundPassengers += _newpassengers.Count;
            _bgm.Stats.BusPassengers += _newpassengers.Count;

            foreach (var npc in _newpassengers)
            {
                // Boarding NPCs move to layer 21 with their hit trigger disabled. On departure,
                // leaving passengers are put back on layer 10 with the trigger enabled.
                npc.gameObject.layer = 21;
                npc.HitTrigger.enabled = false;
            }

            _busstop.StopEffect.SetActive(false);

            if (EntryCollider)
            {
                EntryCollider.enabled = false;
            }

            if (EntryCollider2)
            {
                EntryCollider2.enabled = false;
            }

            // Must run after Enter, because ActivateLeaveBus counts the NPCs just chosen to board
            // when sizing free spots at the stop.
            _leavingpassengers = ActivateLeaveBus();

            // Builds a summary such as "2 passengers enter, 1 passenger depart", with singular or
            // plural wording per count.
            if (_leavingpassengers.Count > 0 || _newpassengers.Count > 0)
            {
                string msg = String.Empty;

                if (_newpassengers.Count > 0)
                {
                    if (_newpassengers.Count == 1)
                    {
                        msg += _newpassengers.Count.ToString() + " passenger enter";
                    }
                    else
                    {
                        msg += _newpassengers.Count.ToString() + " passengers enter";
                    }
                }

                if (_leavingpassengers.Count > 0)
                {
                    if (msg.Length > 0)
                    {
                        msg += ", ";
                    }
                    if (_leavingpassengers.Count == 1)
                    {
                        msg += _leavingpassengers.Count.ToString() + " passenger depart";
                    }
                    else
                    {
                        msg += _leavingpassengers.Count.ToString() + " passengers depart";
                    }
                }
                _notification.Add(msg, false);

                // Tweens from the main camera's current pose to the selected stop camera. The main
                // camera component is disabled during the stop, and its previous state is saved
                // for departure.
                FromCameraPos.position = MainCamera.transform.position;
                FromCameraPos.rotation = MainCamera.transform.rotation;                
                TweenTransform tt = MainCamera.GetComponent<TweenTransform>();
                tt.onFinished.Clear();
                tt.from = FromCameraPos;
                tt.to = StopCameras[_stopcam];
                tt.PlayForward();
                _activateMainCamera = MainCamera.enabled;
                MainCamera.enabled = false;

                if (_bgm.Night)
                {
                    foreach (var light in InteriorLights) {
                        light.enabled = true;
                    }
                }
            }
            else
            {
                _notification.Add("No one wants to enter or exit!", false);
            }

            _bgm.UpdateUICamera();
        }
        else
        {
            // Frozen phase: the bus stays kinematic until IsSafeToCloseDoors passes.
            bool safe = IsSafeToCloseDoors();

            if (safe)
            {
                // Don't leave your hands on the steering wheel while closing doors!!
                if (!_doorsOpenedDriving && doorsOpen && drivetrain.throttle < 0.5f)
                {
                    return;
                }

                if (IsFirstPersonCamera())
                {
                    ActivateFirstPersonObjects(true);
                }

                rigidbody.isKinematic = false;
                if (RearSection != null)
                {
                    RearSection.rigidbody.isKinematic = false;
                }

                // Recording the stop as previous stops the BusStop setter from arming it again
                // when its trigger is touched on the way out.
                _visitedBusStops.Add(_busstop);
                _prevBusStop = _busstop;
                _busstop = null;
                _newpassengers.Clear();
                foreach (var npc in _leavingpassengers)
                {
                    npc.gameObject.layer = 10;
                    npc.HitTrigger.enabled = true;
                }

                if (EntryCollider)
                {
                    EntryCollider.enabled = true;
                }

                if (EntryCollider2)
                {
                    EntryCollider2.enabled = true;
                }
                _leavingpassengers.Clear();
                _notification.Add("You can start driving!", false);

                TweenTransform tt = MainCamera.GetComponent<TweenTransform>();
                // The main camera is re-enabled only after the reverse tween ends, and only if it
                // was enabled before the stop.
                tt.SetOnFinished(delegate()
                {
                    if (_activateMainCamera)
                    {
                        MainCamera.enabled = true;
                    }
                });
                tt.PlayReverse();

                if (_bgm.Night)
                {
                    foreach (var light in InteriorLights)
                    {
                        light.enabled = false;
                    }
                }

                // At a terminal stop, shows the exit turn arrow: left for stops on the opposite
                // side, right otherwise.
                IWCustomStop ba = _prevBusStop.GetComponent<IWCustomStop>();
                if (ba != null)
                {
                    IWBusTerminal bt = ba.GetComponentInParent<IWBusTerminal>();
                    if (bt != null)
                    {
                        bt.ResetDirectionArrows();
                        if (ba.OppositeSide)
                        {
                            bt.ExitTurnLeft.SetActive(true);
                        }
                        else
                        {
                            bt.ExitTurnRight.SetActive(true);
                        }
                    }
                }

                _bgm.UpdateUICamera();
            }
            // Trying to leave the bus stop while passengers are still walking (opening doors)
            else if (drivetrain.throttle > 0.5f)
            {
                if (_leavingpassengers.Count > 0 || _newpassengers.Count > 0)
                {
                    if (_busstopWarningTime < Time.time)
                    {
                        _busstopWarningTime = Time.time + 2f;
                        _notification.CancelActiveMessage(true);
                        _notification.Add("Please wait! Passengers are still moving!", false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns false while any passenger aboard or boarding still has an enabled
    /// CharacterController. It also returns false while any leaver is still parented to the bus, or
    /// while the stop camera tween is playing. Checks stop at the first failure.
    /// </summary>
    bool IsSafeToCloseDoors()
    {
        bool safe = true;
        foreach (NPCMovement npc in _passengers)
        {
            CharacterController cc = npc.GetComponent<CharacterController>();
            if (cc.enabled)
            {
                safe = false;
                break;
            }
        }
        if (safe)
        {
            foreach (NPCMovement npc in _newpassengers)
            {
                CharacterController cc = npc.GetComponent<CharacterController>();
                if (cc.enabled)
                {
                    safe = false;
                    break;
                }
            }
        }
        if (safe)
        {
            foreach (NPCMovement npc in _leavingpassengers)
            {
                if (npc.transform.parent == _transf)
                {
                    safe = false;
                    break;
                }
            }
        }
        if (safe)
        {
            TweenTransform doorTween = MainCamera.GetComponent<TweenTransform>();
            safe = !doorTween.enabled;
        }

        return safe;
    }

    protected override void Start()
    {
        base.Start();

        // Seeds the previous position, an empty guidance path and the first route index before
        // PrepareGameplay reads the route.
        _prevPos = _transf.position;
        _path = new List<TrafficWaypoint>();
        _stopidx = 0;

        PrepareGameplay();
    }

    /// <summary>
    /// With a preset route, targets come from ActivateNextTarget. Without one, IWManager events
    /// drive the stops. Free drive ends up listening only to cell changes, while other modes listen
    /// to target events.
    /// </summary>
    protected virtual void PrepareGameplay()
    {
        _route = _bgm.GetRoute();
        if (_route == null || _route.Count == 0)
        {
            _iw = IWManager.Instance;
            _iw.OnTargetReached += new SSTools.CallbackArg(OnIWTargetReached);
            _iw.OnNextTarget += new SSTools.CallbackArg(OnIWNextTarget);
            // The city setup (regular setup without traffic rules) is handled when the cell change is triggered.
            if (_bgm.GetGameMode() == GameMode.eFreedrive)
            {
                _iw.OnTargetReached -= OnIWTargetReached;
                _iw.OnNextTarget -= OnIWNextTarget;
                _iw.OnCellChanged += OnIWCellChanged;
            }
        }
    }

    /// <summary>
    /// Argument is an object array: destination and route data. When the destination lies within
    /// 120 m, its stop is initialized with passengers and marked, if it needs a reset.
    /// </summary>
    void OnIWNextTarget(object arg)
    {
        object[] args = arg as object[];
        IWDestination dest = args[0] as IWDestination;
        IWManager.IWRouteData rd = args[1] as IWManager.IWRouteData;

        Vector3 distVector = _transf.position - dest.Asset.Transf.position;
        if (distVector.sqrMagnitude < 120f * 120f)
        {
            BusStopTriggerArea busstop = dest.Asset.GetComponentInChildren<BusStopTriggerArea>();
            if (busstop != null && busstop.Reset)
            {
                busstop.Initialize(_bgm.Passengers);
                busstop.StopEffect.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Argument is an object array: the entered cell and the previous waypoint. It picks the first
    /// terminal destination reachable from that waypoint within depth 2 and clears _prevBusStop. It
    /// stores that destination in _busRouteData so the BusStop setter will accept it. It then
    /// prepares terminals in adjacent cells entered from the matching side.
    /// </summary>
    void OnIWCellChanged(object arg)
    {
        object[] args = arg as object[];
        IWCell cell = args[0] as IWCell;
        TrafficWaypoint prev = args[1] as TrafficWaypoint;

        if (cell.EnableDestinations)
        {
            foreach (IWDestination dest in cell.Destinations)
            {
                // Search for the accessto the bus stop asset
                if (dest.Type == IWDestinationType.IWDestination1 && // Bus termoinal
                    dest.Asset != null && 
                    IsWaypointsConnected(prev, dest.Waypoint, 2)) // Make sure that bus stop is on the same side of the road!
                {
                    BusStopTriggerArea busstop = dest.Asset.GetComponentInChildren<BusStopTriggerArea>();
                    _prevBusStop = null;
                    if (busstop != null && busstop.Reset)
                    {
                        busstop.Initialize(_bgm.Passengers);
                        busstop.StopEffect.SetActive(true);
                        
                        // _busRouteData is created once and then updated in place. This happens
                        // whether or not the stop needed a reset, so the latest stop always
                        // becomes the one accepted.
                        if (_busRouteData == null)
                        {
                            _busRouteData = new BusRouteData(dest.Waypoint, busstop);
                        }
                        else
                        {
                            _busRouteData.BusStopTrigger = busstop;
                            _busRouteData.BusStopWaypoint = dest.Waypoint;
                        }                        
                    }
                    else if (_busRouteData == null)
                    {
                        _busRouteData = new BusRouteData(dest.Waypoint, busstop);
                    }
                    else
                    {
                        _busRouteData.BusStopTrigger = busstop;
                        _busRouteData.BusStopWaypoint = dest.Waypoint;
                    }
                    break;
                }
            }
        }

        // Set the start AI cell bus stops

        BetterList<IWManager.IWPathData> adjacentCells = _iw.GetAdjacentCells(cell, prev);
        foreach (var paths in adjacentCells)
        {
            if (paths.cd.cell == null)
            {
                continue;
            }
            IWCell ncell = paths.cd.cell;

            if (ncell.EnableDestinations)
            {
                foreach (IWDestination dest in ncell.Destinations)
                {
                    // Search for the accessto the bus stop asset
                    if (dest.Type == IWDestinationType.IWDestination1 && // Bus terminal
                        dest.Asset != null &&
                        paths.entry == dest.AccessFrom)
                    {
                        BusStopTriggerArea busstop = dest.Asset.GetComponentInChildren<BusStopTriggerArea>();
                        // Adjacent-cell stops are only initialized and marked; they do not replace
                        // the stop held in _busRouteData.
                        if (busstop != null && busstop.Reset)
                        {
                            busstop.Initialize(_bgm.Passengers);
                            busstop.StopEffect.SetActive(true);
                        }
                        break;
                    }
                }

            }
        }
    }

    /// <summary>
    /// Argument is an object array: destination, route data, current target index and target count.
    /// It arms the destination's stop, lights the entry turn arrow, and then moves on to the next
    /// target or ends the route.
    /// </summary>
    private void OnIWTargetReached(object arg)
    {
        object[] args = arg as object[];
        IWDestination dest = args[0] as IWDestination;
        IWManager.IWRouteData rd = args[1] as IWManager.IWRouteData;
        int curtarget = (int)args[2];
        int maxtarget = (int)args[3];

        Debug.Log("OnIWTargetReached: " + curtarget + ", " + maxtarget);
        BusStopTriggerArea busstop = dest.Asset.GetComponentInChildren<BusStopTriggerArea>();
        _prevBusStop = null;
        if (busstop != null)
        {
            if (busstop.Reset)
            {
                busstop.Initialize(_bgm.Passengers);
            }
            // The stop marker is shown even when the stop did not need re-initializing.
            busstop.StopEffect.SetActive(true);

            // Light up turn activiting
            IWCustomStop bsa = dest.Asset as IWCustomStop;
            if (bsa != null)
            {
                IWBusTerminal bt = dest.Asset.GetComponentInParent<IWBusTerminal>();
                if (bt != null)
                {
                    if (bsa.OppositeSide)
                    {
                        bt.EnterTurnLeft.SetActive(true);
                    }
                    else
                    {
                        bt.EnterTurnRight.SetActive(true);
                    }
                }
            }

            if (_busRouteData == null)
            {
                _busRouteData = new BusRouteData(dest.Waypoint, busstop);
            }
            else
            {
                _busRouteData.BusStopTrigger = busstop;
                _busRouteData.BusStopWaypoint = dest.Waypoint;
            }
        }

        // For example, with 4 targets, reaching index 2 sets target 3; reaching index 3 ends the
        // route, since 4 is not less than 4.
        if (curtarget + 1 < maxtarget)
        {
            _iw.SetRouteTarget(curtarget + 1);
        }
        else
        {
            // The route is completed...				
            _iw.ClearRoute();
            // The finish point is two waypoints past the last destination along first
            // destinations, and it becomes the guidance target.
            _bgm.EndRoute = GetNextWaypoint(dest.Waypoint, 2);
            _nextStop = _bgm.EndRoute;

            // An existing finish instance is destroyed here; a new one is created at the end
            // waypoint only when none exists.
            if (_finishInstance)
            {
                UnityEngine.Object.DestroyImmediate(_finishInstance);
            }
            else
            {
                _finishInstance = UnityEngine.Object.Instantiate(FinishPrefab, _bgm.EndRoute.Transf.position, _bgm.EndRoute.Transf.rotation) as GameObject;
            }
        }
    }

    /// <summary>
    /// Follows the first destination up to steps times and stops early at a waypoint with no
    /// destinations. With steps 2 on A→B→C it returns C; on A→B with B a dead end, it returns B.
    /// </summary>
    private TrafficWaypoint GetNextWaypoint(TrafficWaypoint wp, int steps)
    {
        while (steps > 0)
        {
            if (wp.Destinations != null && wp.Destinations.Length > 0)
            {
                wp = wp.Destinations[0];
                steps--;
            }
            else
            {
                break;
            }
        }
        return wp;
    }

    /// <summary>
    /// Escape or Backspace skip this frame's base update entirely. Space toggles the doors unless a
    /// replay is running.
    /// </summary>
    protected override void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            return;
        }

        if (Input.GetKeyDown(KeyCode.Space) && !_replay)
        {
            PerformDoorsAction();
        }
        // Dirty workaroun on IPhone
        else if (Input.GetKeyDown(KeyCode.Backspace))
        {
            return;
        }

        base.Update();
    }

    /// <summary>
    /// Acceleration is speed change over the step: 10 to 9.8 in 0.02 s gives -10. The average over
    /// the 20-step buffer is made positive and scaled by 65. The push vector is forward times that
    /// average times -acceleration, so braking pushes passengers forward and speeding up pushes
    /// them back.
    /// </summary>
    protected override void FixedUpdate()
    {
        float velo = drivetrain.velo;
        float acc = (velo - _prevVelocity) / Time.deltaTime;
        _accList[_accIdx % _accList.Count] = acc;
        _accIdx++;

        float avg = 0f;
        foreach (float f in _accList)
        {
            avg += f;
        }
        avg /= _accList.Count;
        avg = Mathf.Abs(avg);

        avg *= 65f;

        Vector3 fdir = _transf.TransformDirection(Vector3.forward) * avg * acc * -1f;
        // Adds the previous step's turning force to the danger measure after it has been used to
        // size the forward push.
        avg += _sideForce;

        // Prepare turning leftright forces
        float angle = Quaternion.Angle(_transf.localRotation, _prevRot) * 4f;
        if (angle > 2)
        {
            if (steerInput > 0f)
            {
                Vector3 forceLeft = _transf.TransformDirection(Vector3.left) * _sideForce;
                fdir += forceLeft;
            }
            else
            {
                Vector3 forceRight = _transf.TransformDirection(Vector3.right) * _sideForce;
                fdir += forceRight;
            }
            // Radius from speed and angle gives v²/r = 2v·sin(angle), times 70. For example, speed
            // 10 and scaled angle 6° give sin 0.1045, radius 47.8, v²/r 2.09, and a side force of
            // about 146.
            float rad = _prevVelocity / (2f * Mathf.Sin(Mathf.Deg2Rad * angle));
            _sideForce = ((_prevVelocity * _prevVelocity) / rad) * 70f;
        }
        else
        {
            _sideForce = 0f;
        }
        _prevRot = _transf.localRotation;

        float velodiff = Mathf.Abs(acc);
        // Triggers when one step's acceleration magnitude exceeds 125 or the average reaches
        // DangerForce. It acts only with passengers aboard and no recording running. A spike over
        // 125 or an average over 1.5×DangerForce acts at once; otherwise the excess must last over
        // 0.1 s. With 300: 460 acts at once, while 320 must persist.
        if (velodiff > 125f || avg >= _dangerForce)
        {            
            if (_passengers.Count > 0 && !_recording)
            {
                if (_overForceStartTime == 0f)
                {
                    _overForceStartTime = Time.time;
                }
                if ((Time.time - _overForceStartTime) > 0.1f || avg > (_dangerForce * 1.5f) || velodiff > 125f)
                {
                    // Nothing happens while kinematic, which covers being stopped at a stop and an
                    // ongoing replay.
                    if (rigidbody.isKinematic == false)
                    {
                        int causeOfInjuries = 0;
                        _jointTimers.Clear();
                        List<AccidentData> ads = new List<AccidentData>();
                        foreach (NPCMovement npc in _passengers)
                        {
                            // Forces are computed for every passenger; only those over 0.1 squared
                            // magnitude count as injuries. Each injury costs one point and adds
                            // one crash.
                            Vector3 npcForce = CalculatePassengerForce(fdir, avg, acc, npc);
                            if (npcForce.sqrMagnitude > 0.1f)
                            {
                                causeOfInjuries++;
                            }
                            ads.Add(new AccidentData(npcForce, npc));
                        }

                        if (causeOfInjuries > 0)
                        {
                            _notification.Add("Dangerous situation, passengers harmed!", false);
                            UpdateScore(-1 * causeOfInjuries);
                            _bgm.Stats.CrashCount += causeOfInjuries;

                            if (InteriorCollider)
                            {
                                InteriorCollider.enabled = true;
                            }
                            if (InteriorCollider2)
                            {
                                InteriorCollider2.enabled = true;
                            }

                            rigidbody.isKinematic = true;
                            if (RearSection != null)
                            {
                                RearSection.rigidbody.isKinematic = true;
                            }

                            // All passengers are recorded, harmed or not, so the replay shows
                            // everyone. Harmed ones are ragdolled on layer 14 and pushed at the
                            // Hips or at a random listed body part. The replay starts 2 s later in
                            // OnRecordFinished.
                            _replay = true;
                            foreach (AccidentData ad in ads)
                            {
                                SceneRecorder rec = ad.npc.GetComponent<SceneRecorder>();
                                rec.enabled = true;
                                rec.Record(0f);
                            }

                            foreach (AccidentData ad in ads)
                            {
                                if (ad.force.sqrMagnitude > 0.1f)
                                {
                                    RagdollHelper hlp = ad.npc.GetComponent<RagdollHelper>();
                                    NGUITools.SetLayer(hlp.SkeletonRoot, 14);
                                    hlp.Ragdolled = true;
                                    if (BodyParts.Length == 0)
                                    {
                                        hlp.AddForce(ad.force, "Hips");
                                    }
                                    else
                                    {
                                        hlp.AddForce(ad.force, BodyParts[UnityEngine.Random.Range(0, BodyParts.Length)]);
                                    }
                                }
                            }

                            _recordTimer = vp_Timer.In(2f, OnRecordFinished);
                        }

                        // Reset after every evaluated event, including one where nobody was
                        // harmed, so the 0.1 s window starts again.
                        _overForceStartTime = 0f;
                    }
                }
            }
            else
            {
                _overForceStartTime = 0f;
            }
        }
        else
        {
            _overForceStartTime = 0f;
        }

        _prevVelocity = velo;

        UpdatePassengerLogic();

        base.FixedUpdate();
    }

    /// <summary>
    /// Ends the accident capture: it cancels the pending hand-release timers, returns ragdolls to
    /// layer 10 and stops them ragdolling. It then disables animators, stops each recorder and
    /// queues it for replay. Finally it swaps the main camera for the replay UI.
    /// </summary>
    void OnRecordFinished()
    {
        foreach (vp_Timer t in _jointTimers)
        {
            if (t != null)
            {
                t.Cancel();
            }
        }
        _jointTimers.Clear();

        foreach (NPCMovement npc in _passengers)
        {
            RagdollHelper hlp = npc.GetComponent<RagdollHelper>();
            NGUITools.SetLayer(hlp.SkeletonRoot, 10);
            hlp.Ragdolled = false;

            npc.Animator.enabled = false;

            SceneRecorder rec = npc.GetComponent<SceneRecorder>();
            rec.Stop();
            _recorders.Add(rec);
        }

        MainCamera.gameObject.SetActive(false);
        _replayGUI.SetActive(true);

        PrepareReplay();

        if (_busstop && _busstop.StopEffect.activeSelf)
        {
            _stopEffectActive = true;
            _busstop.StopEffect.SetActive(false);
        }

        _bgm.ShowDriverCamera(false);
        _bgm.EnableCharacter(false, true);
    }

    /// <summary>
    /// Base magnitude is Lerp(2, 6, avg/600) along the push direction; avg 300 gives 4. Each hand
    /// IK, each seat target and the lift then adjust it in that order. A later zero overrides
    /// earlier scaling, and later scaling cannot restore a zero.
    /// </summary>
    protected virtual Vector3 CalculatePassengerForce(Vector3 fdir, float avg, float acc, NPCMovement npc)
    {
        Vector3 npcforce = fdir.normalized * Mathf.Lerp(2f, 6f, avg / 600f);

        if (npc.RightHandIK != null)
        {
            // Range(0, 2) returns 0 or 1, so below 350 each hand grabs with even odds. A grab ties
            // the hand to the lower arm with the IK transform's existing hinge and takes a quarter
            // off the force. A miss zeroes the force.
            if (avg > 350f || UnityEngine.Random.Range(0, 2) == 1)
            {
                Transform rh = npc.RightHandIK;
                HingeJoint hj = rh.GetComponent<HingeJoint>();
                hj.connectedBody = GameManager.FindChildTransform("LoArm_R", npc.transform).rigidbody;
                npcforce *= 0.75f;
                // The grab releases after Lerp(3, 0.08, avg/1000) seconds; avg 500 gives about
                // 1.54 s, so harder events release sooner.
                _jointTimers.Add(vp_Timer.In(Mathf.Lerp(3f, 0.08f, avg / 1000f), delegate()
                {
                    hj.connectedBody = null;
                }));
            }
            else
            {
                npcforce = Vector3.zero;
            }
        }
        if (npc.LeftHandIK != null)
        {
            if (avg > 350f || UnityEngine.Random.Range(0, 2) == 1)
            {
                Transform lh = npc.LeftHandIK;
                HingeJoint hj = lh.GetComponent<HingeJoint>();
                hj.connectedBody = GameManager.FindChildTransform("LoArm_L", npc.transform).rigidbody;
                npcforce *= 0.75f;
                _jointTimers.Add(vp_Timer.In(Mathf.Lerp(3f, 0.08f, avg / 1000f), delegate()
                {
                    hj.connectedBody = null;
                }));
            }
            else
            {
                npcforce = Vector3.zero;
            }
        }

        // A passenger whose last target is a bus final target uses the same odds. Sitting during
        // positive acceleration gives no force, otherwise the force takes a quarter off; a miss
        // gives zero. Any other last target also gives zero.
        if (npc.LastTarget != null)
        {
            BusFinalTarget ft = npc.LastTarget as BusFinalTarget;
            if (ft)
            {
                if (avg > 350f || UnityEngine.Random.Range(0, 2) == 1)
                {
                    if (ft.Sit && acc > 0f)
                    {

                        npcforce = Vector3.zero;
                    }
                    else
                    {
                        npcforce *= 0.75f;
                    }
                }
                else
                {
                    npcforce = Vector3.zero;
                }
            }
            else
            {
                npcforce = Vector3.zero;
            }
        }

        if (LiftForce > 0f)
        {
            // Lift is Lerp(L, 2L, avg/3000) upward. Because it is added last, a zeroed passenger
            // still ends with an upward force and can count as harmed in FixedUpdate.
            npcforce.y += Mathf.Lerp(LiftForce, LiftForce * 2f, avg / 3000f);
        }

        return npcforce;      
    }

    /// <summary>
    /// Shows only the first bus replay camera. For each bus camera it shows the matching UI toggle,
    /// rewires its change handler and turns the first toggle on. The loop indexes
    /// _bgm.ReplayCameras with every bus camera index, then hides surplus toggles. It also wires
    /// the continue button and lights the interior at night.
    /// </summary>
    void PrepareReplay()
    {
        int i = 0;
        for (i = 0; i < ReplayCameras.Length; i++)
        {
            ReplayCameras[i].gameObject.SetActive(i == 0);
            if (_bgm.ReplayCameras.Length <= i)
            {
                _bgm.ReplayCameras[i].gameObject.SetActive(false);
            }
            _bgm.ReplayCameras[i].gameObject.SetActive(true);

            UIToggle tg = _bgm.ReplayCameras[i];
            tg.onChange.Clear();
            tg.onChange.Add(new EventDelegate(OnReplayCameraChanged));
            if (!tg.value && i == 0)
            {
                tg.value = true;
            }
        }
        for (; i < _bgm.ReplayCameras.Length; i++)
        {
            _bgm.ReplayCameras[i].gameObject.SetActive(false);
        }

        UIButton ub = _bgm.ReplayContinue;
        ub.onClick.Clear();
        ub.onClick.Add(new EventDelegate(OnReplayContinue));

        if (IsFirstPersonCamera())
        {
            ActivateFirstPersonObjects(false);
        }

        if (_bgm.Night) {
            foreach (var light in InteriorLights) {
                light.enabled = true;
            }
        }
    }

    /// <summary>
    /// Handles a waypoint trigger: it reports the movement and applies the stop-line penalty. Then,
    /// without IWManager, it advances guidance: it clears a reached arrow, takes the next target
    /// when needed and checks the path on a new road section. Finally it schedules an arrow for the
    /// next branching waypoint.
    /// </summary>
    public override void OnBusTrigger(Collider col)
    {
        base.OnBusTrigger(col);

        TrafficWaypoint wp = col.GetComponent<TrafficWaypoint>();
        if (!CheckValidWaypoint(wp))
        {
            return;
        }

        if (_bgm != null)
        {
            _bgm.NotifyMovement(wp);
        }
        Transform rs = wp.transform.parent;
        // Penalizes reaching a stop-flagged waypoint that is the current waypoint or one of its
        // direct destinations.
        if (wp.Stop && IsWaypointsConnected(_currentWaypoint, wp))
        {
            _notification.Add("You have to stop before traffic light!", true); 
            UpdateScore(-1);
        }

        // IMap handles lights
        if (_iw != null)
        {
            return;
        }

        // change direction
        if (_nextIntersection == wp)
        {
            _nextIntersection = null;
            UnityEngine.Object.Destroy(_targetInstance);
        }
        // Get next target
        if (_currentWaypoint == _nextStop || _nextStop == null)
        {
            ActivateNextTarget();
        }

        if (_nextStop != null)
        {
            bool nexfound = false;
            if (_roadSection != rs)
            {
                _roadSection = rs;
                // Check if actual target is on the way we are going
                if (_nextIntersection != null)
                {
                    // Walks _path in order. If the current waypoint comes first, the marked
                    // intersection is still ahead. If the intersection comes first, it is behind,
                    // so it is cleared and a new path is searched.
                    foreach (TrafficWaypoint w in _path)
                    {
                        if (w == _currentWaypoint)
                        {
                            nexfound = true;
                            break;
                        }
                        else if (_nextIntersection == w)
                        {
                            _nextIntersection = null;
                            nexfound = false;
                            break;
                        }
                    }
                }
                // Recalculate new path to final bus stop (end of terminal)
                if (!nexfound)
                {
                    if (_path != null)
                    {
                        _path.Clear();
                    }
                    FindPath(_currentWaypoint, _nextStop);
                }
            }

            string dir = null;
            if (_nextIntersection == null && _path != null)
            {
                // For path A, B, C, D, E with current B and C branching, the next intersection is
                // C and dir is D's name.
                for (int idx = 0; idx < _path.Count; idx++)
                {
                    if (_path[idx] == _currentWaypoint)
                    {
                        idx++;
                        for (; idx < _path.Count; idx++)
                        {
                            if (_path[idx].Destinations.Length > 1)
                            {
                                _nextIntersection = _path[idx];
                                if (idx + 1 < _path.Count)
                                {
                                    // The name of the waypoint after the intersection carries the
                                    // direction; SpawnDirectionArrow looks for "Left" or "Right"
                                    // in it.
                                    dir = _path[idx+1].name;
                                    break;
                                }
                            }
                        }
                        break;
                    }
                }

                // Do we have an intesection with a direction?
                if (_nextIntersection != null && dir != null)
                {
                    if (_spawnDirTimer)
                    {
                        _spawnDirTimer.Cancel();
                    }
                    // The arrow appears after a 1 s delay, and a newer schedule cancels an older
                    // pending one.
                    _spawnDirTimer = vp_Timer.In(1f, new vp_Timer.ArgCallback(SpawnDirectionArrow), new object[] { _nextIntersection, dir });
                }
            }
        }
    }

    /// <summary>
    /// Walks the preset route. Each call arms the next stop's marker and adopts its precomputed
    /// path. After the last stop it targets the end waypoint, places the finish sign and searches a
    /// path to it. It then clears the route so later calls return immediately.
    /// </summary>
    public virtual void ActivateNextTarget()
    {
        if (_route.Count == 0)
        {
            return;
        }

        // Clear the previous target
        _nextStop = null;

        if (_route.Count > _stopidx)
        {
            _nextStop = _route[_stopidx].BusStopWaypoint;
            _busRouteData = _route[_stopidx];
            _busRouteData.BusStopTrigger.StopEffect.SetActive(true);
            _path = _route[_stopidx].Path;
            _stopidx++;
        }
        else
        {
            Debug.Log("Route Completed");
            _stopidx = 0;
            _nextStop = _bgm.EndRoute;
            // Render the finish sign

            if (_finishInstance)
            {
                UnityEngine.Object.DestroyImmediate(_finishInstance);
            }
            else
            {
                _finishInstance = UnityEngine.Object.Instantiate(FinishPrefab, _nextStop.transform.position, _nextStop.transform.rotation) as GameObject;
            }
            _path.Clear();
            FindPath(_currentWaypoint, _nextStop);
            _route.Clear();
        }

        // Destroy the intersection direction sign
        if (_nextIntersection != null)
        {
            _nextIntersection = null;
            UnityEngine.Object.Destroy(_targetInstance);
        }
    }

    /// <summary>
    /// Waypoints already expanded by the current search.
    /// </summary>
    private HashSet<TrafficWaypoint> _checked = new HashSet<TrafficWaypoint>();
    /// <summary>
    /// Search queue: nodes are appended while _FindPath iterates, which makes the search
    /// breadth-first.
    /// </summary>
    private LinkedList<PathFinderData> _available = new LinkedList<PathFinderData>();

    /// <summary>
    /// Breadth-first search from start to end. The found route is appended to _path, so callers
    /// clear it first. If start equals end, or end is unreachable, _path is left unchanged.
    /// </summary>
    protected void FindPath(TrafficWaypoint start, TrafficWaypoint end)
    {
        _checked.Clear();
        _available.Clear();

        if (start == end)
        {
            return;
        }

        _available.AddLast(new PathFinderData(null, start));

        _FindPath(end);
    }

    private bool _FindPath(TrafficWaypoint end)
    {
        // Appending during forward iteration visits nodes in order of hop count, so the first
        // match is a route with the fewest waypoints. A waypoint can be queued more than once
        // before it is expanded, but it is expanded only once it is in _checked.
        for (LinkedListNode<PathFinderData> node = _available.First; node != null; node = node.Next)
        {
            PathFinderData item = node.Value;
            if (item.wp == end)
            {
                // Walks parent links from end back to start and then reverses; for S→A→E the
                // result is S, A, E.
                while (item != null)
                {
                    _path.Add(item.wp);
                    item = item.parent;
                }
                _path.Reverse();
                return true;
            }

            _checked.Add(item.wp);

            foreach (TrafficWaypoint destination in item.wp.Destinations)
            {
                if (_checked.Contains(destination))
                    continue;

                _available.AddLast(new PathFinderData(item, destination));
            }
        }
        return false;
    }

    /// <summary>
    /// Free spots are the stop's waiting spots minus its listed passengers, plus those just chosen
    /// to board. For example, 6 spots, 5 listed and 3 boarding give 4. Each rider leaves unless
    /// Range(0, 3) returns 2, so two in three leave, until spots or the leaver cap run out.
    /// </summary>
    private List<NPCMovement> ActivateLeaveBus()
    {
        List<NPCMovement> passengers = new List<NPCMovement>();
        int spots = _busstop.WaitingSpots.Length - _busstop.Passengers.Count + _newpassengers.Count;
        foreach (NPCMovement npc in _passengers)
        {
            if (spots == 0)
            {
                break;
            }
            if (MaxConcurrentLeavers >= 0 && MaxConcurrentLeavers <= passengers.Count)
            {
                break;
            }
            if (UnityEngine.Random.Range(0, 3) > 1)
            {
                continue;
            }

            // Leavers walk to the nearest leave target with hands released and seated pose off.
            // Their CharacterController is enabled, which makes IsSafeToCloseDoors wait for them.
            passengers.Add(npc);
            npc.SetTarget(FindClosestLeaveTarget(npc));
            npc.LeftHandIK = null;
            npc.RightHandIK = null;
            npc.SetAnimatorVariable("Sit", false);

            CharacterController cc = npc.GetComponent<CharacterController>();
            if (cc)
            {
                cc.enabled = true;
            }

            RagdollHelper rh = npc.GetComponent<RagdollHelper>();
            if (rh)
            {
                rh.UpdateColliders();
            }
            spots--;
        }
        return passengers;
    }

    /// <summary>
    /// Returns the leave target with the smallest squared distance, or null when there are none.
    /// </summary>
    private NPCMovementTarget FindClosestLeaveTarget(NPCMovement npc)
    {
        Vector3 npcPos = npc.transform.position;
        NPCMovementTarget closest = null;
        float dist = Single.MaxValue;

        for (int i = 0; i < this.LeaveTargets.Length; i++)
        {
            float newDist = (this.LeaveTargets[i].transform.position - npcPos).sqrMagnitude;
            if (newDist < dist)
            {
                closest = this.LeaveTargets[i];
                dist = newDist;
            }
        }

        return closest;
    }

    /// <summary>
    /// Argument is an object array: the waypoint and the direction name. It replaces any current
    /// arrow, choosing prefab 0 for "Left", 1 for "Right" and 2 otherwise, with Left checked first.
    /// The arrow is placed at "DirectionsPos" under the waypoint's grandparent with the waypoint's
    /// rotation.
    /// </summary>
    void SpawnDirectionArrow(object args)
    {
        object[] arr = args as object[];
        TrafficWaypoint wp = arr[0] as TrafficWaypoint;
        string dir = arr[1] as string;

        if (_targetInstance != null)
        {
            UnityEngine.Object.Destroy(_targetInstance);
        }

        GameObject go;
        if (dir.IndexOf("Left") >= 0)
        {
            go = DirectionPrefabs[0];
        }
        else if (dir.IndexOf("Right") >= 0)
        {
            go = DirectionPrefabs[1];
        }
        else
        {
            go = DirectionPrefabs[2];
        }

        Transform tf = SSTools.FindChildTransform("DirectionsPos", wp.transform.parent.parent, true);
        _targetInstance = UnityEngine.Object.Instantiate(go, tf.position, wp.transform.rotation) as GameObject;
    }

    /// <summary>
    /// Only NPCs chosen by the current boarding and not yet aboard are added. Each earns 3 points
    /// and is taken off the armed stop's list.
    /// </summary>
    public void AddPassenger(NPCMovement npc)
    {
        if (!_passengers.Contains(npc) && _newpassengers.Contains(npc))
        {
            _passengers.Add(npc);
            UpdateScore(3);
            if (_busstop)
            {
                _busstop.RemovePassenger(npc);
            }
        }
    }

    /// <summary>
    /// Frees the passenger's seat for others and earns 3 points. The NPC is handed to the armed
    /// stop, if there is one.
    /// </summary>
    public void RemovePassenger(NPCMovement npc)
    {
        if (_passengers.Contains(npc))
        {
            _passengers.Remove(npc);
            _npc2seat.Remove(npc);
            UpdateScore(3);
            if (_busstop)
            {
                _busstop.AddPassenger(npc);
            }
        }
    }

    /// <summary>
    /// On first call for an NPC, it assigns a random unused final target. It returns null when all
    /// are taken. It then finds a path from busTarget to that seat and returns the next step, or
    /// null when already there or no path exists.
    /// </summary>
    public NPCMovementTarget FindPassengerTarget(BusPathFinderTarget busTarget, NPCMovement npc)
    {
        // Select which final target that should be used by the NPC
        if (!_npc2seat.ContainsKey(npc))
        {
            List<NPCMovementTarget> freeTargets = new List<NPCMovementTarget>();
            foreach (var tg in FinalTargets)
            {
                if (!_npc2seat.ContainsValue(tg))
                {
                    freeTargets.Add(tg);
                }
            }

            if (freeTargets.Count > 0)
            {
                _npc2seat.Add(npc, freeTargets[UnityEngine.Random.Range(0, freeTargets.Count)]);
            }
        }

        if (!_npc2seat.ContainsKey(npc))
        {
            return null;
        }

        NPCMovementTarget final = _npc2seat[npc];
        List<NPCMovementTarget> route = _FindPathToFinal(busTarget, final);
        if (route == null)
        {
            return null;
        }
        route.Reverse();
        // The path comes back seat first; reversed, index 0 is busTarget, so index 1 is the next
        // target to walk to.
        return route.Count > 1 ? route[1] : null;
    }

    /// <summary>
    /// Depth-first search along NextTargets, returning the path with final first and current last.
    /// It keeps no visited set, so it relies on no cycle being reachable from current.
    /// </summary>
    protected List<NPCMovementTarget> _FindPathToFinal(NPCMovementTarget current, NPCMovementTarget final)
    {
        if (current == final)
        {
            return new List<NPCMovementTarget>() { final };
        }

        foreach (var es in current.NextTargets)
        {
            List<NPCMovementTarget> path = _FindPathToFinal(es, final);
            if (path != null)
            {
                path.Add(current);
                return path;
            }
        }

        return null;
    }

    public void StartBusRoute()
    {
        // Only sets the started flag; nothing shown here reads it.
        if (!_started)
        {
            _started = true;
        }
    }


    /// <summary>
    /// Counts only when the current target is the end waypoint. It awards 2 points, reports the
    /// round's passengers and resets round state. The mission passes unless an active mission needs
    /// more than the current score.
    /// </summary>
    public void FinishBusRoute()
    {
        if (_nextStop != _bgm.EndRoute)
        {
            return;
        }

        UpdateScore(2);
        _notification.Add("Round completed, passengers " + _roundPassengers, true);
        _roundPassengers = 0;
        _visitedBusStops.Clear();
        _bgm.ResetBusStops();

        bool passed = true;
        // Only complete the mission if the player has a high enough score
        MissionProperties mp = _bgm.Local.ActiveMission;
        if (mp != null && passed && mp.MinimumScore > _score)
        {
            passed = false;
        }

        _bgm.OnMissionCompleted(passed);
    }

    /// <summary>
    /// Costs one point. If the NPC's Tag points to a bus stop, it moves from that stop's waiting
    /// list to its knocked list.
    /// </summary>
    protected override void PedestrianHit(NPCMovement npc)
    {
        base.PedestrianHit(npc);

        _notification.Add("Ohh no, you hit pedestian!", false);
        UpdateScore(-1);

        // You are not allowed to drive while picking up people
        Tag tag = npc.GetComponent<Tag>();
        if (tag != null)
        {
            BusStopTriggerArea ba = tag.ObjectValue as BusStopTriggerArea;
            if (ba)
            {
                ba.RemovePassenger(npc);
                ba.AddKnockedPassenger(npc);
            }
        }
    }

    /// <summary>
    /// While stopped, cycles through the stop cameras; with 3 of them, index 2 wraps to 0. It also
    /// retargets the tween so the reverse tween on departure starts from the chosen view.
    /// </summary>
    public override int ChangeCamera()
    {
        if (rigidbody.isKinematic)
        {
            _stopcam++;
            _stopcam = _stopcam % StopCameras.Length;
            MainCamera.transform.position = StopCameras[_stopcam].position;
            MainCamera.transform.rotation = StopCameras[_stopcam].rotation;
            TweenTransform tt = MainCamera.GetComponent<TweenTransform>();
            tt.to = StopCameras[_stopcam];
            return _stopcam;
        }

        return base.ChangeCamera();
    }

    /// <summary>
    /// While stopped, the number of cameras is the number of stop cameras.
    /// </summary>
    public override int GetMaxCameras()
    {
        if (rigidbody.isKinematic)
        {
            return StopCameras.Length;
        }
        return base.GetMaxCameras();
    }

    /// <summary>
    /// While stopped, the active camera is the current stop camera index.
    /// </summary>
    public override int GetActiveCamera()
    {
        if (rigidbody.isKinematic)
        {
            return _stopcam;
        }
        return base.GetActiveCamera();
    }

    #endregion

    #region Help functions

    /// <summary>
    /// True when wp2 is wp1 or one of its direct destinations. A wp1 without destinations gives
    /// false, even when it equals wp2.
    /// </summary>
    public static bool IsWaypointsConnected(TrafficWaypoint wp1, TrafficWaypoint wp2)
    {
        if (wp1 == null || wp2 == null)
        {
            return false;
        }

        if (wp1.Destinations.Length == 0)
        {
            return false;
        }

        if (wp1 == wp2)
        {
            return true;
        }

        foreach (TrafficWaypoint wp in wp1.Destinations)
        {
            if (wp == wp2)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Follows single-destination chains without using up depth; each branch point spends one
    /// level. At depth 2, any straight run is followed, and after the first fork each branch is
    /// followed until its next fork, where depth 0 returns false. It assumes no loop of
    /// single-destination waypoints is reached.
    /// </summary>
    public static bool IsWaypointsConnected(TrafficWaypoint wp, TrafficWaypoint wpEnd, int depth)
    {
        if (wp == null || wpEnd == null)
        {
            return false;
        }

        if (depth == 0)
        {
            return false;
        }

        while (wp != null)
        {
            if (wp == wpEnd)
            {
                return true;
            }

            if (wp.Destinations != null && wp.Destinations.Length > 0)
            {
                if (wp.Destinations.Length > 1)
                {
                    for (int i = 0; i < wp.Destinations.Length; i++ )
                    {
                        bool res = IsWaypointsConnected(wp.Destinations[i], wpEnd, depth - 1);
                        if (res)
                        {
                            return res;
                        }
                    }
                    return false;
                }
                wp = wp.Destinations[0];
            }
            else 
            {
                return false;
            }
        }

        return false;
    }
    #endregion
}
