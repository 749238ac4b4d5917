/*
 * Drives a wandering pedestrian: a NavMeshAgent plans paths to randomly chosen NPCAgentTarget
 * slots, while the Animator's root motion sets the agent's velocity. Start launches
 * NavigateNextDestination, which waits a random delay, claims an available target and sets the
 * path. Update feeds the agent's desired velocity to Locomotion until the target is within
 * stopping distance, then turns to the target's facing and starts the next round. Wait pauses
 * movement for one second. Suspend and Resume switch the agent, animator and skeleton off and back
 * on, keeping the current destination for Resume.
 */
using System;
using System.Collections;
using UnityEngine;

public class NPCAgent : MonoBehaviour {
	
	public Transform[] Destinations;

	Transform _currentDestination;
	NPCAgentTarget _target;
	
	Transform _transf;
	bool _waiting;
	RagdollHelper _ragdoll;
	NavMeshAgent _agent;
	Animator _animator;
	Locomotion _loco;
	bool _initialized;
	GameObject _skeletonRoot;
	bool _suspended;

	public float DestinationDelayMin = 1f;
	public float DestinationDelayMax = 5f;

	void Awake() {
		_transf = transform;
		_animator = GetComponent<Animator>();
		_loco = new Locomotion(_animator);
		_agent = GetComponent<NavMeshAgent>();
		_ragdoll = GetComponent<RagdollHelper>();

		// Uses the first direct child tagged Skeleton; Suspend and Resume toggle it, so the
		// character needs such a child.
		for (int i=0; i<_transf.childCount; i++) {
			if (_transf.GetChild(i).tag == "Skeleton") {
				_skeletonRoot = _transf.GetChild(i).gameObject;
				break;
			}
		}

		NPCMovement mv = GetComponent<NPCMovement>();
		SkinnedMeshRenderer skin = GetComponentInChildren<SkinnedMeshRenderer>();

		// Picks a random skin for material slot 0 and random clothes for slot 1. The renderer
		// needs at least two slots and both arrays need at least one entry, and reassigning the
		// array is what applies the change.
		Material[] mat = skin.sharedMaterials;
		mat[0] = mv.Skins[UnityEngine.Random.Range(0, mv.Skins.Length)];
		mat[1] = mv.Clothes[UnityEngine.Random.Range(0, mv.Clothes.Length)];
		skin.sharedMaterials = mat;
	}

	public Animator Animator {
		get { return _animator; }
	}
	
	void Start() {
		StartNavigation();
	}
	
	public void Initialize() {
		_initialized = true;
	}
		
	void Update() {

		if (!_initialized) {
			Initialize();
		}

		if (_suspended) return;

		if (_animator == null) {
			return;
		}
		
		// While waiting, the agent keeps its path but the animation is driven to a standstill.
		if (_waiting) {
			_loco.Do(0, 0);
			return;
		}
		
		if (IsMoving()) {
			float speed = _agent.desiredVelocity.magnitude;
			// The desired velocity is rotated into local space, and Atan2(x, z) gives the heading
			// in degrees: for example, local (1,0,0), straight to the right, gives 90, and
			// straight ahead gives 0.
			Vector3 vd = Quaternion.Inverse(_transf.rotation) * _agent.desiredVelocity;
	        float dir = Mathf.Atan2(vd.x, vd.z) * 180.0f / 3.14159f;
			
			_loco.Do(speed, dir);
			
		} else {
			if (_currentDestination != null) {
				_agent.ResetPath();
				// At the target, the agent turns toward the target's facing at 20 degrees per
				// second. Within 2 degrees the destination is cleared, so only one
				// NavigateNextDestination is started.
				_transf.rotation = Quaternion.RotateTowards(_transf.rotation, _currentDestination.rotation, Time.deltaTime * 20);
				if (Quaternion.Angle(_transf.rotation, _currentDestination.rotation) < 2f) {
					_currentDestination = null;
					StartCoroutine( NavigateNextDestination() );
				}
				
			}
			
			_loco.Do(0, 0);
		}
	}
	
	IEnumerator NavigateNextDestination() {
		if (Destinations.Length == 0)
			yield break;
		
		yield return new WaitForSeconds(UnityEngine.Random.Range(DestinationDelayMin, DestinationDelayMax));
		
		NPCAgentTarget target = GetNextDestination();
		if(target != null) {
			// Releases the slot on the previous target before claiming the new one, so each agent
			// counts against one target's AgentLimit at a time.
			if (_target != null) {
				_target.RemoveAgent(this);
			}
			
			_target = target;
			_target.AddAgent(this);
			
			_currentDestination = _target.transform;
			
			// A suspended agent is disabled; the destination stays stored and Resume sets the
			// path.
			if (_agent.enabled) {
				_agent.SetDestination(_currentDestination.position);
			}
		} else {
			// No free target: start over, which waits another random delay before retrying.
			StartCoroutine( NavigateNextDestination() );
		}
		
	}

	void OnAnimatorMove() {
		// Skips frames with almost no elapsed time, such as a paused game, where the division
		// below would blow up.
		if (Time.deltaTime <= 0.0001f) return;

		// Root motion sets the agent's velocity, so the animation decides the actual speed.
		_agent.velocity = _animator.deltaPosition / Time.deltaTime;
		transform.rotation = _animator.rootRotation;
	}

	bool IsMoving() {
		// Compares squared distances. With a stopping distance of 0.5, the agent counts as moving
		// while it is more than 0.5 units from the target (0.25 squared).
		return _target != null && (_target.transform.position - _transf.position).sqrMagnitude > _agent.stoppingDistance * _agent.stoppingDistance;
	}
	
	NPCAgentTarget GetNextDestination() {
		if (Destinations.Length == 0)
			return null;
		
		int attempts = 0;
		NPCAgentTarget next = GetRandomDestination();
		
		if (next == null)
			return null;
		
		// Draws random targets until one has room, and returns null once 100 redraws are used up.
		while(!next.IsAvailable() && attempts < 100) {
			next = GetRandomDestination();
			
			attempts++;
		}
		
		if (attempts < 100) {
			return next;
		}
		
		return null;
	}
	
	NPCAgentTarget GetRandomDestination() {
		
		// A single destination with several children is treated as a group, and one child is
		// picked. Random.Range with ints excludes the upper bound, so every index is valid.
		if (Destinations.Length == 1 && Destinations[0].childCount > 1) {
			return Destinations[0].GetChild(UnityEngine.Random.Range(0, Destinations[0].childCount)).GetComponent<NPCAgentTarget>();
		} 
		
		return Destinations[UnityEngine.Random.Range(0, Destinations.Length)].GetComponent<NPCAgentTarget>();
	}
	
	public bool IsWaiting() {
		return _waiting;
	}
	
	public void Wait() {
		// Calls during a wait are ignored, so the one second is not extended.
		if (_waiting) return;
		
		_waiting = true;
		
		StartCoroutine(DoWait());
	}
	
	public void StartNavigation() {
		StartCoroutine( NavigateNextDestination() );
	}
	
	IEnumerator DoWait() {
		yield return new WaitForSeconds(1f);
		
		_waiting = false;
	}
	
	public NPCAgentTarget Target {
		get { return _target; }
	}
	
	public void Suspend() {
		_suspended = true;

		_skeletonRoot.SetActive(false);
		_animator.enabled = false;

		if (_agent.enabled) {
			_agent.Stop();
			_agent.enabled = false;
		}
			
		// Disabling the component also stops Update.
		enabled = false;
	}
	
	public void Resume() {		
		_skeletonRoot.SetActive(true);

		// A ragdolled character only gets its skeleton back and stays suspended.
		if (_ragdoll.Ragdolled) return;

		_suspended = false;
		_animator.enabled = true;
		_agent.enabled = true;
		enabled = true;
		
		_agent.Resume();
		
		if (_currentDestination == null) {
			StartCoroutine( NavigateNextDestination() );
		} else {
			_agent.SetDestination(_currentDestination.position);
		}
	}
}
