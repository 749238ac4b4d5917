/*
 * Drives a player vehicle on top of CarController by feeding player input into the physics,
 * tracking distance travelled and score, applying the chosen paint, and switching driving cameras
 * along with first-person objects. When the vehicle hits a pedestrian in party, taxi or free-drive
 * mode, it records the scene for two seconds. It then freezes the vehicle, NPCs and traffic, shows
 * a replay slider with replay cameras, and undoes all of this when the continue button is clicked.
 * Awake caches UI references from the BusGameManager, and Initialize must then supply the input
 * source that GetInput reads. The file also holds paint data types, a particle tuner driven by
 * movement speed, and two pedestrian components.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/* PTSInputManager is the main manager for player vehicles:
 * 
 * - Controller and player logic
 * - HUD setup
 */
public class PTSInputManager : CarController
{
    /// <summary>
    /// Replay cameras used after a pedestrian hit; index 0 is the one shown first, and
    /// OnHitCameraChanged picks an entry by the toggle's Tag value.
    /// </summary>
    public Camera[]         HitCameras;

	public GameObject[]		Headlamps;										// headlamp objects

    public VehicleDashboard Dashboard;                                      // dashboard UI reference and steering wheel

	public GameObject[]		InteriorObjects;								// first person gauges, mirrors, ...
	public GameObject[]		ExteriorObjects;								// outside objects not visible in first person

	public Renderer[]		ShadowCasters;									// shadow casting renderers

	/// <summary>
	/// SetCamera treats index 0 as the follow camera and index 1 as the free camera; every other
	/// index is a fixed position, whose tag can make it a top camera.
	/// </summary>
	public Transform[]		DrivingCameras;									// camera where the camera script will be attached
    protected BusGameManager _bgm;
    protected PlayerInput           _input;

    /// <summary>
    /// True from the start of a hit recording until OnHitContinue; while it is set, further hit
    /// pedestrians join the running recording instead of starting a new one.
    /// </summary>
    protected bool                  _recording;
    protected float                 _recordStartTime;
    protected GameObject            _replayGUI;

    protected UILabel               _scoreLabel;
    protected UILabel               _speedLabel;
    protected bool                  _replay;

    /// <summary>
    /// Recorders taking part in the current hit replay: the first hit pedestrian, this vehicle,
    /// then any late joiners.
    /// </summary>
    protected List<SceneRecorder>   _recorders = new List<SceneRecorder>();
    
    /// <summary>
    /// Starts as the smooth-follow component from Awake and is reassigned by SetCamera to whichever
    /// camera component is in charge.
    /// </summary>
    protected MonoBehaviour         MainCamera;                             // standard or free driving camera
    protected Transform             _transf;
    protected UISlider              _rec_slider;
    protected SSNotification        _notification;

    protected int                   _score = 0;
    public float TravelDistance {
        get { return _travelDistance; }
    }
    /// <summary>
    /// Stored internally multiplied by 31 and divided back on read, e.g. setting 5 stores 155 and
    /// reading returns 155 / 31 = 5.
    /// </summary>
    public int Score {
        get { return _score / 31; }
        set { _score = value * 31; }
    }
    
    /// <summary>
    /// Summed from per-frame displacement in Update, so it is the length of the driven path rather
    /// than the straight-line distance from the start.
    /// </summary>
    protected float                 _travelDistance = 0;                                // total distance travelled
    protected float                 _distanceScore = 0;
    protected Vector3               _prevPos;
    
    protected TrafficWaypoint       _currentWaypoint;

	protected int					_cam = 0;										// currently used driving position

    /// <summary>
    /// Flare taken from a headlamp when a top camera removes the flares, kept so later SetCamera
    /// calls can put it back.
    /// </summary>
    private Flare                   _flare = null;

    public TrafficWaypoint Waypoint {
        get { return _currentWaypoint; }
    }

    protected void Awake()
    {
        _transf = transform;
        _bgm = GameManager.Instance().GetComponent<BusGameManager>();
        MainCamera = _bgm.MainCamera.GetComponent<CameraSmoothFollow>();
        _notification = _bgm.Notification;
        _scoreLabel = _bgm.ScoreLabel;
        _scoreLabel.text = _score.ToString();
        _speedLabel = _bgm.SpeedLabel;
        _replayGUI = _bgm.Replay;
        _rec_slider = _bgm.ReplaySlider;
        // Subscribed once here, so dragging the replay slider scrubs every recorder in _recorders.
        _rec_slider.onChange.Add(new EventDelegate(OnReplaySliderChanged));
    }

    protected override void Start()
    {
        base.Start();
        // Seeds the previous position so the first Update adds only the movement made since Start.
        _prevPos = _transf.position;
        _replayGUI.SetActive(false);
    }

	protected override void Update()
	{
        // update travel distance
        float dist = (_transf.position - _prevPos).magnitude;
        _travelDistance += dist;
        _prevPos = _transf.position;

		base.Update();
	}

	protected override void FixedUpdate()
	{
		base.FixedUpdate();
	}

    /// <summary>
    /// Wires the steering wheel and turn-signal callback, paints the vehicle unless paint 0 is
    /// active, binds the free camera and selects the starting camera; a camera index beyond
    /// DrivingCameras falls back to 0.
    /// </summary>
    public virtual void Initialize(VehicleProperties vp, PlayerInput input, int Cam)
    {
        _input = input;
        SteeringWheel sw = GetComponentInChildren<SteeringWheel>();
        if (sw != null)
        {
            sw.carController = this;
        }
        TurnSignals turnsignals = GetComponent<TurnSignals>();
        if (turnsignals)
        {
            turnsignals.SetSignalsCallback(OnTurnSignals);
        }

        // Read before the paint check, so ActivePaint must be a valid index into Paints even when
        // it is 0.
        PaintProperties paint = vp.Paints[vp.ActivePaint];

        if (vp.ActivePaint > 0)         // apply the paint unless the default one is active
        {
            Material DirLeftmat = null;
            Material DirRightmat = null;

            // The search parent persists across paint entries: a miss under the root switches to
            // the joint's connected body, and a miss there switches back to the root. For example,
            // a renderer missing from the root but found on a trailer leaves later entries
            // searching the trailer first.
            Transform parent = _transf;
            foreach (CustomPaintData pd in paint.PaintData)
            {
                Transform tobj = SSTools.FindChildTransform(pd.RendererObject, parent, true);
                if (tobj == null)
                {
                    if (parent != _transf)
                    {
                        parent = _transf;
                        tobj = SSTools.FindChildTransform(pd.RendererObject, parent, true);
                    }
                    else
                    {
                        ConfigurableJoint joint = transform.GetComponent<ConfigurableJoint>();
                        if (joint != null && joint.connectedBody != null)
                        {
                            parent = joint.connectedBody.transform;
                            tobj = SSTools.FindChildTransform(pd.RendererObject, parent, true);
                        }
                    }
                }
                if (tobj != null)
                {
                    Renderer t = tobj.GetComponent<Renderer>();

                    Material[] mats = t.materials;

                    // Puts the paint material into the slot this entry names.
                    mats[pd.MaterialSlot] = paint.Mat;

                    // The first PaintData entry is treated as the tail-light renderer; its brake,
                    // reverse and direction slots get the paint's texture, and those materials are
                    // handed to the light components.
                    if (pd == paint.PaintData[0])       // tail lights
                    {
                        if (vp.BrakePaintSlot >= 0)
                        {
                            mats[vp.BrakePaintSlot].mainTexture = paint.Mat.mainTexture;
                            GetComponent<BrakeLights>().Initialize(mats[vp.BrakePaintSlot]);
                        }
                        if (vp.ReversePaintSlot >= 0)
                        {
                            mats[vp.ReversePaintSlot].mainTexture = paint.Mat.mainTexture;
                            GetComponent<ReverseLights>().Initialize(mats[vp.ReversePaintSlot]);
                        }
                        if (vp.DirLeftSlot >= 0 && vp.DirRightSlot >= 0)
                        {
                            mats[vp.DirLeftSlot].mainTexture = paint.Mat.mainTexture;
                            mats[vp.DirRightSlot].mainTexture = paint.Mat.mainTexture;
                            // Kept so the extra sections below can reuse these same
                            // direction-light material instances.
                            DirLeftmat = mats[vp.DirLeftSlot];
                            DirRightmat = mats[vp.DirRightSlot];
                            GetComponent<TurnSignals>().Initialize(mats[vp.DirLeftSlot], mats[vp.DirRightSlot]);
                            if (Dashboard != null)
                            {
                                Dashboard.Initialize(mats[vp.DirLeftSlot], mats[vp.DirRightSlot]);
                            }
                        }
                    }

                    // The array from materials is worked on and then assigned back, which is what
                    // puts the changed slots onto the renderer.
                    t.materials = mats;
                }
            
            }

            // change material based on extra sections in vehicle
            if (vp.Sections != null && vp.Sections.Length > 0)
            {
                // Each section walks one joint further down the chain from the root: the first
                // uses the root's connected body, the second that body's connected body, and so
                // on. Every link must therefore carry a ConfigurableJoint with a connected body.
                parent = _transf;
                foreach(ExtraSection es in vp.Sections)
                {
                    // PaintDataIdx picks which renderer name from the paint's data is searched for
                    // inside this section.
                    CustomPaintData pd = paint.PaintData[es.PaintDataIdx];
                    ConfigurableJoint joint = parent.GetComponent<ConfigurableJoint>();
                    parent = joint.connectedBody.transform;
                    Transform tobj = SSTools.FindChildTransform(pd.RendererObject, parent, true);
                    if (tobj != null)
                    {
                        Renderer t = tobj.GetComponent<Renderer>();

                        Material[] mats = t.materials;

                        if (es.BrakePaintSlot >= 0)
                        {
                            mats[es.BrakePaintSlot].mainTexture = paint.Mat.mainTexture;
                            GetComponent<BrakeLights>().Initialize(mats[es.BrakePaintSlot]);
                        }
                        if (es.ReversePaintSlot >= 0)
                        {
                            mats[es.ReversePaintSlot].mainTexture = paint.Mat.mainTexture;
                            GetComponent<ReverseLights>().Initialize(mats[es.ReversePaintSlot]);
                        }

                        if (es.DirLeftSlot >= 0 && es.DirRightSlot >= 0)
                        {
                            // When the tail lights supplied direction materials, the section
                            // shares those instances; otherwise its own slots only get the paint
                            // texture.
                            if (DirLeftmat != null && DirRightmat != null)
                            {
                                mats[es.DirLeftSlot] = DirLeftmat;
                                mats[es.DirRightSlot] = DirRightmat;
                            }
                            else
                            {
                                mats[es.DirLeftSlot].mainTexture = paint.Mat.mainTexture;
                                mats[es.DirRightSlot].mainTexture = paint.Mat.mainTexture;
                            }
                            GetComponent<TurnSignals>().Initialize(mats[es.DirLeftSlot], mats[es.DirRightSlot]);
                            if (Dashboard != null)
                            {
                                Dashboard.Initialize(mats[es.DirLeftSlot], mats[es.DirRightSlot]);
                            }
                        }

                        t.materials = mats;
                    }
                }
            }
        }

        // bind free camera to this controller
        CameraFreeView fv = MainCamera.GetComponent<CameraFreeView>();
        // Lets the free camera know which controller it is viewing.
        if (fv != null)
        {
            fv.Controller = this;
        }

        if (Cam >= DrivingCameras.Length)
        {
            // if this vehicle doesn't have that camera, take the first
            Cam = 0;
        }
        // SetCamera returns the index it actually applied.
        _cam = SetCamera(Cam);
    }


    /// <summary>
    /// The callback argument is expected to be an object array of three bools, forwarded as-is to
    /// the input.
    /// </summary>
    private void OnTurnSignals(object arg)
    {
        object[] args = arg as object[];
        _input.SetDirLights((bool)args[0], (bool)args[1], (bool)args[2]);
    }

    /// <summary>
    /// Only throttle, brake, steering and handbrake come from the player; the gear stays at the
    /// drivetrain's current gear, the clutch is 0 and the engine is never started from here.
    /// </summary>
    protected override void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput, 
		                             out float clutchInput, out bool startEngineInput, out int targetGear)
	{
        _input.GetInput(out throttleInput, out brakeInput, out steerInput, out handbrakeInput);

        targetGear = drivetrain.gear;
        clutchInput = 0;
        startEngineInput = false;
	}

    public virtual void OnBusTrigger(Collider col) { 
    }

    /// <summary>
    /// A hit counts only when the collider's parent carries NPCMovement and the vehicle body is not
    /// kinematic, so nothing registers while the replay freeze is on.
    /// </summary>
    protected virtual void OnTriggerEnter(Collider col)
    {
        Transform npc_trans = col.transform.parent;
        if (npc_trans != null)
        {
            NPCMovement npc = npc_trans.GetComponent<NPCMovement>();
            if (npc && !rigidbody.isKinematic)
            {
                OnNPCHit(npc_trans.gameObject);
                return;
            }
        }
    }
    
    /// <summary>
    /// Accepts only a waypoint that differs from the current one and faces within 90 degrees of the
    /// vehicle's heading, then stores it as current. For example, a waypoint turned 45° away is
    /// taken, while one at 120° or the same waypoint passed twice returns false.
    /// </summary>
    protected bool CheckValidWaypoint(TrafficWaypoint tw)
    {
        if (tw == null)
        {
            return false;
        }
        if (tw == _currentWaypoint)
        {
            return false;   // has already been checked
        }
        float a = Vector3.Angle(_transf.forward, tw.Transf.forward);
        if (a >= 90f)
        {
            // wrong direction, ignore this waypoint
            return false;
        }

        _currentWaypoint = tw;
        return true;
    }

    /// <summary>
    /// Hook for subclasses; called before the pedestrian is marked dead.
    /// </summary>
    protected virtual void PedestrianHit(NPCMovement npc)
    {
        // pedestrian has been hit by bus
    }

    /// <summary>
    /// Skips NPCs without a ragdoll helper or whose helper already reports ragdolled, then kills
    /// the NPC and pushes its hips along the vehicle's forward with half the drivetrain velocity
    /// (velocity 20 gives a force of 10).
    /// </summary>
    private void OnNPCHit(GameObject other)
    {
        NPCMovement npc = other.GetComponent<NPCMovement>();
        if (npc != null && npc.RH != null && !npc.RH.Ragdolled)
        {
            PedestrianHit( npc);

            npc.SetDead(true);

            // add force based on bus velocity to NPCs ragdoll
            npc.RH.AddForce(_transf.TransformDirection(Vector3.forward) * drivetrain.velo / 2f, "Hips");

            // start recording of hit animation & show slider with two pedestrian cameras
            // which rotate around the hit person
            if (_bgm.GetGameMode() == GameMode.eParty 
                || _bgm.GetGameMode() == GameMode.eTaxi || _bgm.GetGameMode() == GameMode.eFreedrive)
            {
                // A first hit clears old recorders and records the pedestrian and this vehicle
                // from time 0; OnHitRecordFinished is scheduled two seconds later.
                if (!_recording)
                {
                    SceneRecorder recTarget = other.GetComponent<SceneRecorder>();
                    SceneRecorder recBus = GetComponent<SceneRecorder>();
                    if (recTarget != null && recBus != null)
                    {
                        _replay = true;
                        _recording = true;
                        _recorders.Clear();
                        _recorders.Add(recTarget);
                        _recorders.Add(recBus);
                        recTarget.Record(0);
                        recBus.Record(0);
                        _recordStartTime = Time.time;
                        vp_Timer.In(2f, OnHitRecordFinished, 1, 0f);
                    }
                }
                else
                {
                    // object just joined replay
                    SceneRecorder other_rec = other.GetComponent<SceneRecorder>();
                    if (other_rec)
                    {
                        // A late joiner starts with a negative offset, e.g. a hit 0.5 s after
                        // recording began calls Record(-0.5).
                        other_rec.Record(_recordStartTime - Time.time);
                        _recorders.Add(other_rec);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Freezes NPCs and traffic, stops each recorder and makes its ragdoll kinematic, stops the
    /// vehicle, then swaps the main camera for the first hit camera and shows the replay UI.
    /// </summary>
    protected virtual void OnHitRecordFinished()
    {
        _bgm.SuspendNPCs();
        _bgm.SuspendTraffic();
        foreach(SceneRecorder rec in _recorders)
        {
            rec.Stop();

            NPCMovement npc = rec.GetComponent<NPCMovement>();
            if (npc != null && npc.RH != null)
            {
                npc.RH.setKinematic(true);
            }
        }

        // The cast succeeds only while the free camera is the active one.
        if (MainCamera as CameraFreeView != null)
        {
            ActivateFirstPersonObjects(false);
        }

        // Velocities are cleared before the body turns kinematic.
        rigidbody.velocity = Vector3.zero;                      // stop bus
        rigidbody.angularVelocity = Vector3.zero;
        rigidbody.isKinematic = true;                           // disable physics for bus

        PrepareHitReplay();

        _replayGUI.SetActive(true);
        MainCamera.gameObject.SetActive(false);
        HitCameras[0].gameObject.SetActive(true);               // activate first pedestrian replay camera

        _bgm.EnableCharacter(false, true);
    }


    /// <summary>
    /// UIProgressBar.current is the slider raising the event; its value goes to every recorder as
    /// the time to show.
    /// </summary>
    private void OnReplaySliderChanged()
    {
        foreach (SceneRecorder rec in _recorders)
        {
            rec.ShowTime(UIProgressBar.current.value);
        }
    }

    /// <summary>
    /// Shows only the first hit camera and gives each replay toggle with a matching camera a single
    /// OnHitCameraChanged listener, forcing the first toggle on. Leftover toggles are hidden and
    /// unset, continuing from where the first loop stopped. For example, 2 hit cameras and 4
    /// toggles show toggles 0 and 1 and hide 2 and 3.
    /// </summary>
    private void PrepareHitReplay()
    {
        int i = 0;
        for (i = 0; i < HitCameras.Length; i++)
        {
            HitCameras[i].gameObject.SetActive(i == 0);
            if (_bgm.ReplayCameras.Length <= i)
            {
                continue;
            }
            _bgm.ReplayCameras[i].gameObject.SetActive(true);
            UIToggle toggle = _bgm.ReplayCameras[i];
            // Cleared before adding so repeated replays don't stack listeners; the continue button
            // below is handled the same way.
            toggle.onChange.Clear();
            toggle.onChange.Add(new EventDelegate(OnHitCameraChanged));
            if (!toggle.value && i == 0)
            {
                toggle.value = true;
            }
        }
        for (; i < _bgm.ReplayCameras.Length; i++)
        {
            _bgm.ReplayCameras[i].gameObject.SetActive(false);
            _bgm.ReplayCameras[i].value = false;
        }
        UIButton replayContinue = _bgm.ReplayContinue;
        replayContinue.onClick.Clear();
        replayContinue.onClick.Add(new EventDelegate(OnHitContinue));
    }

    /// <summary>
    /// The toggle's Tag value must be a valid index into HitCameras.
    /// </summary>
    private void OnHitCameraChanged() {
        Tag tag = UIToggle.current.GetComponent<Tag>();
        HitCameras[tag.IntValue].gameObject.SetActive(UIToggle.current.value);
    }

    /// <summary>
    /// Undoes OnHitRecordFinished: restores the main camera, moves recorders to the end of the
    /// replay, frees ragdolls, re-enables vehicle physics with zero velocity and resumes the
    /// character, NPCs and traffic.
    /// </summary>
    protected virtual void OnHitContinue()
    {
        foreach (Camera cam in HitCameras)
        {
            cam.gameObject.SetActive(false);
        }
        MainCamera.gameObject.SetActive(true);

        foreach (SceneRecorder rec in _recorders)
        {
            // 1 is the value the replay slider reaches at its end.
            rec.ShowTime(1f);
            RagdollHelper rh = rec.GetComponent<RagdollHelper>();
            if (rh) rh.setKinematic(false);
        }

        if (MainCamera as CameraFreeView != null)
        {
            ActivateFirstPersonObjects(true);
        }

        _recorders.Clear();
        _recording = false;
        _replayGUI.SetActive(false);
        rigidbody.isKinematic = false;                          // enable physics for bus
        rigidbody.velocity = Vector3.zero;
        rigidbody.angularVelocity = Vector3.zero;
        _replay = false;
        
        _bgm.EnableCharacter(true, true);
        _bgm.ResumeNPCs();
        _bgm.ResumeTraffic();                                   
    }

    /// <summary>
    /// The game manager may adjust the change first; only a positive result is doubled under double
    /// XP, and the total is clamped at 0. For example, +10 becomes +20 and takes 5 to 25, while -30
    /// from 10 ends at 0.
    /// </summary>
    public void UpdateScore(int change) { 
        change = _bgm.ChangeScore(change);
        if (change > 0 && LocalPlayer.Instance().IsDoubleXP())
        {
            change *= 2;
        }
        Score += change;
        if (Score < 0)
            Score = 0;
        _scoreLabel.text = Score.ToString();
        TweenScale tw = _scoreLabel.GetComponent<TweenScale>();
        tw.ResetToBeginning();
        tw.PlayForward();
    }

    /// <summary>
    /// Intensity 2 and range 35 are set on every lamp's light on each call, also when hiding.
    /// </summary>
    public void ShowHeadlamps(bool show)
    {
        foreach (GameObject hl in Headlamps)
        {
            hl.SetActive(show);
            if (hl.light)
            {
                hl.light.intensity = 2f;
                hl.light.range = 35f;
            }
        }
    }

	public int ActiveCamera {
		get { return _cam; }
	}

	/// <summary>
	/// Cycles with wrap-around, e.g. with 3 positions _cam 2 becomes 3 % 3 = 0; with one or no
	/// positions it returns 0 and leaves _cam unchanged.
	/// </summary>
	public virtual int ChangeCamera() {
		if (DrivingCameras.Length <= 1)
			return 0;

		++_cam; 
		_cam = _cam % DrivingCameras.Length;
		SetCamera(_cam);

		return _cam;
	}

	public virtual int GetMaxCameras() {
		return DrivingCameras.Length;
	}
	
	/// <summary>
	/// True when the current driving position is tagged ShowMirrors.
	/// </summary>
	public virtual bool IsFirstPersonCamera() {
		return DrivingCameras[_cam].tag == "ShowMirrors";
	}

	public virtual int GetActiveCamera() {
		return _cam;
	}

	/// <summary>
	/// First-person objects follow the FirstPersonCamera tag for every index, and a saved flare is
	/// restored on active lamps before the camera mode is chosen. Index 1 parents the free view to
	/// the vehicle, index 0 unparents the smooth follow, and any other index copies a fixed pose
	/// and parents to the vehicle.
	/// </summary>
	public int SetCamera(int Cam)
	{
		CameraSmoothFollow smFollow = MainCamera.GetComponent<CameraSmoothFollow>();
		CameraFreeView freeView = MainCamera.GetComponent<CameraFreeView>();
		CameraTopFollow topFollow = MainCamera.GetComponent<CameraTopFollow>();

		bool FirstPerson = DrivingCameras[Cam].tag == "FirstPersonCamera";
        
        ActivateFirstPersonObjects(FirstPerson);

		foreach (GameObject hl in Headlamps)		// re-add flare for headlamps
		{
			if (hl.activeSelf && _flare)
			{
				hl.light.flare = _flare;
			}
		}

		if (Cam == 1) // free cam
		{
			MainCamera = freeView;
			MainCamera.transform.parent = _transf;		// parent transform of driving position
			freeView.Target = DrivingCameras[Cam];
			freeView.enabled = true;
			smFollow.enabled = false;
			topFollow.enabled = false;
			return 1;
		}

		if (Cam == 0) // follow cam
		{
			smFollow.enabled = true;
			freeView.enabled = false;
			topFollow.enabled = false;
			MainCamera = smFollow;
			MainCamera.transform.parent = null;
			smFollow.Target = _transf;
			// Distance and height come from the absolute local offset, e.g. a position of (0, 3,
			// -8) gives distance 8 and height 3.
			smFollow.Distance = Mathf.Abs(DrivingCameras[Cam].localPosition.z);
			smFollow.Height   = Mathf.Abs(DrivingCameras[Cam].localPosition.y);
			smFollow.Reset();
			return 0;
		}

		// fixed cameras
		freeView.enabled = false;
		smFollow.enabled = false;
		// All three camera components are looked up on one object, so moving MainCamera's
		// transform moves that camera whichever component is current.
		MainCamera.transform.position = DrivingCameras[Cam].position;
		MainCamera.transform.rotation = DrivingCameras[Cam].rotation;

		MainCamera.transform.parent = _transf;			// parent transform of driving position


        if (DrivingCameras[Cam].tag == "TopCamera")
        {
            topFollow.enabled = true;
			foreach (GameObject hl in Headlamps)		// remove flare for headlamps
			{
				if (hl.activeSelf)
				{
                    if (_flare == null)
                    {
                        // Only the first flare met is saved, and that one flare is later restored
                        // to every active lamp.
                        _flare = hl.transform.light.flare;
                    }

					hl.transform.light.flare = null;
				}
			}

            MainCamera = topFollow;
        }
        else
        {
            topFollow.enabled = false;
        }

		return Cam;
	}

	/// <summary>
	/// First person shows the interior, hides the exterior and dashboard-independent shadows on the
	/// listed renderers, and turns on the dashboard needles; false does the opposite.
	/// </summary>
	protected void ActivateFirstPersonObjects(bool active)
	{
		foreach (GameObject obj in InteriorObjects)
			obj.SetActive(active);
		
		foreach (GameObject obj in ExteriorObjects)
			obj.SetActive(!active);

        if (Dashboard)
        {
		    Dashboard.ShowNeedles(active);
        }

		foreach (Renderer rend in ShadowCasters)
		{
			rend.receiveShadows = !active;
			rend.castShadows = !active;
		}
	}

	/// <summary>
	/// Flips each lamp on its own, so the return value reflects only the first lamp, and is false
	/// when there are none.
	/// </summary>
	public bool ChangeHeadlights()
	{
		foreach (GameObject hl in Headlamps)
		{
			hl.SetActive(!hl.activeSelf);
		}
		
		if (Headlamps.Length > 0 && Headlamps[0].activeSelf)
			return true;

		return false;
	}
}

/// <summary>
/// Names a child renderer and the material slot on it that receives a paint.
/// </summary>
[Serializable]
public class CustomPaintData {
	public int MaterialSlot;
	public string RendererObject;
}

public class PaintProperties : MonoBehaviour {
	public string        Name;
	public int           UnlockCost;
	public string		 SpriteName;

	public Material      Mat;                       // material of this paint
	
	public CustomPaintData[] PaintData;
    private VehicleProperties _vehicle;

    public VehicleProperties Vehicle {
        get { return _vehicle; }
    }

    private void Awake()
    {
        // Vehicle is found in the parents once at Awake.
        _vehicle = GetComponentInParent<VehicleProperties>();
    }


	public object Data		{
		get
		{
			// The getter returns a new empty list each time and the setter discards its value.
			List<int> ret = new List<int>();

			return ret;
		}
		set
		{}
	}

}

/// <summary>
/// Tunes a particle system from how fast its object moves.
/// </summary>
public class ParticleVeloManager : MonoBehaviour
{
    private Vector3 _pos;
    private Transform _transf;
    private ParticleSystem _ps;
    private float _prevSpd = 0;

    void Start()
    {
        _transf = transform;
        _ps = particleSystem;
        _pos = _transf.position;
    }

    void FixedUpdate()
    {
        // Speed is this step's displacement over the frame time, averaged with the previous
        // smoothed value.
        float vel = (_pos - _transf.position).magnitude / Time.deltaTime;
        vel += _prevSpd;
        vel /= 2.0f;
        _prevSpd = vel;
        _pos = _transf.position;
        // Lerp clamps its factor, so every effect saturates at 5 units per second; 2.5 gives
        // factor 0.5, gravity 0.85, lifetime 2 and emission 200.
        _ps.gravityModifier = Mathf.Lerp(0.2f, 1.5f, vel / 5f);
        _ps.startLifetime = Mathf.Lerp(3f, 1f, vel / 5f);
        _ps.emissionRate = Mathf.Lerp(100, 300, vel / 5f);
    }
}

/// <summary>
/// Holds waypoint links and the opposite side; its handlers have no body.
/// </summary>
public class PedestrianCrossing : MonoBehaviour
{
    public TrafficWaypoint[]        NotifyWaypoints;
    public TrafficWaypoint[]        CheckWaypoints;
    public PedestrianCrossing       OtherSide;


    void Start()
    {
	}

	void OnTriggerEnter(Collider col)
	{
	}

	void OnTriggerStay(Collider col)
	{
	}

	void OnTriggerExit(Collider col)
	{
	}
}

public class PedestrianLogic : MonoBehaviour
{
    void Start()
    {
	}

	void Update()
	{
	}

	/// <summary>
	/// Logs the name of every collider entering the trigger.
	/// </summary>
	void OnTriggerEnter(Collider col) 
	{
        Debug.Log("PedestrianLogic:" + col.name);
	}
}
