/*
 * Moves a city NPC through a chain of movement targets using a CharacterController and an
 * Animator. SetTarget schedules a target after a random delay, and Update then steers toward it
 * and asks it for the next target on arrival. On the final target, the NPC turns to match its
 * rotation before finishing it and calling the stored callback. Root motion is applied through the
 * controller only while a target exists. With no target, the NPC idles and may wave when the main
 * camera is near.
 */
using UnityEngine;

public class NPCMovement : MonoBehaviour
{
	public bool    		Wave = false;
	public NPCMovementTarget Target;
	public float         Speed = 2;
	public float         IdleWaveDistance = 30;
	public float		 TurnSpeed = 180;
	public Material[]	 Skins;
	public Material[]	 Clothes;

	public Collider		HitTrigger = null;
	
	protected CharacterController _controller;
	protected Animator			  _animator;
	protected NPCMovementTarget _target;
	private NPCMovementTarget _lasttarget = null;
	protected Locomotion		  _loco;
	private vp_Timer 			  _startTimer;
	private vp_Timer			  _lockTimer;	
	private Transform _rightHandIK;
	private Transform _leftHandIK;
	protected Transform _transf;
	private bool _waving = false;
	private vp_Timer _waveTimer;
	private bool _setTargetWaited = false;

	protected bool _dead = false;
	protected RagdollHelper _rh;
	
	/// <summary>
	/// Dead moves the skeleton to layer 14, switches off the collider, hit trigger and animator,
	/// turns on the ragdoll, and drops the target and any pending position lock. Alive restores
	/// layer 10 only if the ragdoll was on.
	/// </summary>
	public virtual void SetDead(bool dead)
	{
		_dead = dead;

		if(_dead)
		{
			NGUITools.SetLayer(RH.SkeletonRoot, 14); // DEAD

			if(collider)
				collider.enabled = false;	

			
			HitTrigger.enabled = false;

			RH.Ragdolled = true;
			RH.SkeletonRoot.SetActive(true);
			Animator.enabled = false;
				
			if(_lockTimer)
			{
				_lockTimer.Cancel();
				_lockTimer = null;
			}
			

			_target = null;	
		}
		else
		{
			RagdollHelper rh = RH;
			if(rh)
			{
				if(rh.Ragdolled)
				{
					rh.Ragdolled = false;
					NGUITools.SetLayer(rh.SkeletonRoot, 10);					
				}
				collider.enabled = true;			
			}

			HitTrigger.enabled = true;			
			HitTrigger.transform.localPosition = Vector3.zero;

			Animator.enabled = true;						
		}
	}	
	

	public RagdollHelper RH
	{
		get
		{
			if(_rh == null)
			{
				_rh = GetComponent<RagdollHelper>();
			}
			
			return _rh;
		}
		
	}	

	public Transform LeftHandIK
	{
		get
		{
			return _leftHandIK;	
		}
		set
		{
			_leftHandIK = value;
		}


	}

	public Transform RightHandIK
	{
		get
		{
			return _rightHandIK;	
		}
		set
		{
			_rightHandIK = value;
		}
	}

	public void SetAnimatorVariable(string name, bool value)
	{
		_animator.SetBool(name, value);
	}

	public Animator Animator
	{
		get
		{
			if(_animator == null)
			{
				_animator = GetComponent<Animator>();
			}
			
			return _animator;
		}
	}

	public Transform Transf
	{
		get
		{
			return _transf;
		}
	}

	void Awake()
	{
		_transf = transform;
	}
	
	/// <summary>
	/// The callback and argument stay stored until this overload is called again; the one-argument
	/// SetTarget leaves them unchanged.
	/// </summary>
	public void SetTarget(NPCMovementTarget target, SSTools.CallbackArg finishCallback, object arg)
	{
		_finishCallback = finishCallback;
		_finishArg = arg;

		SetTarget(target);
	}

	private SSTools.CallbackArg _finishCallback;
	private object _finishArg;
	
	/// <summary>
	/// Cancels any pending start. A non-null target begins after a random 0 to 1.25 s delay, which
	/// staggers NPCs given targets together. Null clears the target at once.
	/// </summary>
	public void SetTarget(NPCMovementTarget target)
	{
		_setTargetWaited = false;
		if(_startTimer)
		{
			_startTimer.Cancel();
			_startTimer = null;
		}
		if(target != null)
			_startTimer = vp_Timer.In(Random.Range(0f, 1.25f), DoSetTarget, target);
		else
		{
			_target = target;	
		}
		
	}
	
	/// <summary>
	/// Retries every 0.1 s while base layer 0 is in, entering or leaving Waving. Once it has had to
	/// wait, it adds one more 0.1 s delay before applying the target.
	/// </summary>
	protected void DoSetTarget(object arg)
	{
		NPCMovementTarget target = arg as NPCMovementTarget;
		AnimatorStateInfo stateInfo = _animator.GetCurrentAnimatorStateInfo(0);
		AnimatorTransitionInfo trInfo = _animator.GetAnimatorTransitionInfo(0);
		AnimatorStateInfo nextStateInfo = _animator.GetNextAnimatorStateInfo(0);
		
		if(!(stateInfo.IsName("Waving") || nextStateInfo.IsName("Waving")
		     || trInfo.IsName("FromWavingToIdle") || trInfo.IsName("FromIdleToWaving")))
		{				
			if(_setTargetWaited)
			{
				_startTimer	= vp_Timer.In(0.1f, _SetTarget, target);
			}
			else
				_SetTarget(target);
		}
		else
		{
			_setTargetWaited = true;
			_startTimer	= vp_Timer.In(0.1f, DoSetTarget, target);
		}
	}

	protected void _SetTarget(object args)
	{
		_target = args as NPCMovementTarget;
		_target.Begin(this);			
		_lasttarget	= _target;		
	}


	public NPCMovementTarget LastTarget
	{
		get
		{
			return _lasttarget;	
		}
		set
		{
			_lasttarget = value;
		}
	}



	void Start()
	{
		Initialize();
	}

	void OnDestroy()
	{	
		if(_startTimer)
		{
			_startTimer.Cancel();
			_startTimer = null;
		}
		if(_lockTimer)
		{
			_lockTimer.Cancel();
			_lockTimer = null;
		}
		if(_waveTimer)
		{
			_waveTimer.Cancel();
			_waveTimer = null;
		}
	}
	
	protected virtual void Update()
	{
		if(_target != null)
		{
			Vector3 delta = _target.transform.position - _transf.position;
			if(delta.sqrMagnitude < _target.MinDistance*_target.MinDistance)
			{
				if(_target.ChangeParent && _transf.parent != _target.Parent)
				{
					_transf.parent = _target.Parent;
				}

				// A non-null next target chains straight on. Null marks the final stop: the NPC
				// stops walking, can slide onto the target at 2 units per second, and turns toward
				// the target's rotation.
				NPCMovementTarget t = _target.GetNextTarget(this);
				if(t != null)
				{
					_target.Finish(this);
					_target	= t;
					_target.Begin(this);
					_lasttarget	= _target;
				}
				else
				{
					_loco.Do(0, 0);
					
					if(_target.SnapFinalTarget)
					{
						_transf.position = Vector3.MoveTowards(_transf.position, _target.transform.position, Time.deltaTime*2);
					}
					
					bool snapFinished = !_target.SnapFinalTarget || (_transf.position - _target.transform.position).sqrMagnitude < 0.1f;
					_transf.rotation = Quaternion.RotateTowards(_transf.rotation, _target.transform.rotation, Time.deltaTime*TurnSpeed);
					
					// Finishes only within 2 degrees and, when snapping, within about 0.32 units
					// (0.1 squared). The callback runs after _target is cleared, so it can set a
					// new target.
					if(Quaternion.Angle(_transf.rotation, _target.transform.rotation) < 2 && snapFinished)
					{				
						_target.Finish(this);
						_target = null;						

						if(_finishCallback != null)
						{
							_finishCallback(_finishArg);
						}						
					}
				}
			}
			else
			{				
				// Converts the offset into local space, where Atan2(x, z) gives the signed heading
				// in degrees; a target directly to the right gives 90.
				Vector3 lDelta = Quaternion.Inverse(_transf.rotation)*delta;
				float angle = Mathf.Atan2(lDelta.x, lDelta.z)*180/3.14159f;
				// Skips turning within 5 degrees and caps each turn at TurnSpeed per second, e.g.
				// 3 degrees a frame at 180 and 60 fps. A smaller remaining angle is used as is, so
				// the turn does not overshoot.
				if(Mathf.Abs(angle) > 5)
				{
					float turnAngle = Time.deltaTime*TurnSpeed;
					if(Mathf.Abs(angle) < turnAngle)
					{
						turnAngle = angle;
					}
					else if(angle < 0)
					{
						turnAngle = -turnAngle;
					}
						
					_transf.Rotate(Vector3.up, turnAngle);
				}
				_loco.Do(Speed, angle);
				// If velocity stays below 0.2 for 0.25 s, the NPC is placed onto the target;
				// moving again cancels the pending placement.
				if(_controller.velocity.magnitude < 0.2f)
				{					
					if(!_lockTimer)
					{
						_lockTimer = vp_Timer.In(0.25f, ()=>{
							if(_target != null)
								_transf.position = _target.transform.position;
							_lockTimer = null;
						});
					}
				}
				else if(_lockTimer) // if moving, remove lock
				{
						_lockTimer.Cancel();
						_lockTimer = null;
				}
			}
		}
		else
		{
			if(_loco != null)
				_loco.Do(0, 0);
			
			// Near the camera, a wave is scheduled after 0.5 to 2 s. It plays only if no target
			// was set in the meantime, and the Wave flag is held for 0.25 s.
			if(Wave && !_waving)
			{
				if(Camera.main)
				{
					if((Camera.main.transform.position - _transf.position).sqrMagnitude <= IdleWaveDistance*IdleWaveDistance)
					{
						_waveTimer = vp_Timer.In(Random.Range(.5f, 2), ()=>{
							if(_target == null)	// allow wait while waving, to allow passable waits
							{
								_waving = true;
							_animator.SetBool("Wave", true);
							vp_Timer.In(.25f, ()=>{
								_waving = false;
								_animator.SetBool("Wave", false);
							});
							}
						});					
					}
				}
			}
		}
	}

	public void StopWave()
	{
		if(_waveTimer)
		{
			_waveTimer.Cancel();
			_waveTimer = null;
		}
		_waving = false;
		Wave = false;
		_animator.SetBool("Wave", false);
		_animator.CrossFade("Idle", .1f, 0);
	}
	
	/// <summary>
	/// A non-null Target begins immediately, without SetTarget's random delay. Outside low-memory
	/// mode, material slots 0 and 1 get a random skin and clothing. The animator then starts at a
	/// random normalized time.
	/// </summary>
	public void Initialize()
	{
		if(_controller == null)
		{
			_controller = GetComponent<CharacterController>();		
		}
		
		if(_loco == null)
		{
			_loco = new Locomotion(Animator);
		}
		
		if(Target)
		{
		    _target	= Target;
			_target.Begin(this);			
			_lasttarget	= _target;
		}
		
		
		SkinnedMeshRenderer smr = GetComponentInChildren<SkinnedMeshRenderer>();
		Material[] mats = smr.sharedMaterials;

		if(!(PTSGlobals.IsLowMemory()))
		{


			mats[0] = Skins[Random.Range(0,Skins.Length)];
			mats[1] = Clothes[Random.Range(0,Clothes.Length)];
			smr.sharedMaterials = mats;
		}
		
		_animator.speed = 1;
		_animator.ForceStateNormalizedTime(Random.Range(0, 2f));
	}

	/// <summary>
	/// Turns the frame's root-motion displacement into a velocity for SimpleMove; a zero deltaTime
	/// is skipped so the division cannot fail.
	/// </summary>
	protected virtual void OnAnimatorMove()
	{
		if(!CanAnimatorMove())
		{return;}
		if(Time.deltaTime == 0)
		{return;}
		_controller.SimpleMove(_animator.deltaPosition/Time.deltaTime);	
		_transf.rotation = _animator.rootRotation;
	}

	public virtual bool CanAnimatorMove()
	{
		if(_controller == null)
		{return false;}

		if(!_controller.enabled)
		{return false;}

		if(_target == null)
		{return false;}
		return true;
	}
			  
	/// <summary>
	/// Pins each hand that has an IK transform set to that transform, at full position and rotation
	/// weight.
	/// </summary>
	void OnAnimatorIK(int layerIndex)
	{
		// Hand IK
		if(_rightHandIK != null)
		{
			_animator.SetIKPosition(AvatarIKGoal.RightHand, _rightHandIK.position);
			_animator.SetIKPositionWeight(AvatarIKGoal.RightHand,1);
			
			_animator.SetIKRotation(AvatarIKGoal.RightHand, _rightHandIK.rotation);
			_animator.SetIKRotationWeight(AvatarIKGoal.RightHand,1);
		}
		
		if(_leftHandIK != null)
		{
			_animator.SetIKPosition(AvatarIKGoal.LeftHand, _leftHandIK.position);
			_animator.SetIKPositionWeight(AvatarIKGoal.LeftHand,1);
			
			_animator.SetIKRotation(AvatarIKGoal.LeftHand, _leftHandIK.rotation);
			_animator.SetIKRotationWeight(AvatarIKGoal.LeftHand,1);
		}
	}
	
}
