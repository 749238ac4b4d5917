using System.Collections.Generic;
using UnityEngine;

// This helper makes it easier to turn a character into a ragdoll and back again
public class RagdollHelper : MonoBehaviour 
{
	public class BodyPart
	{
		public Transform transform;
		public Vector3 storedPosition;
		public Quaternion storedRotation;
	}

	private bool _initialized = false;

	private enum RagdollState
	{
		animated,		// Mecanim is fully in control
		ragdolled,		// Mecanim turned off, physics controls ragdoll
		blendToAnim		// Mecanim in control, but LateUpdate() is used to partially blend in the last ragdolled pose
	}
	private RagdollState _state = RagdollState.animated;

	private List<BodyPart> _bodyParts = new List<BodyPart>();

	private Vector3 _ragdolledHipPosition;
	private Vector3 _ragdolledHeadPosition;
	private Vector3 _ragdolledFeetPosition;
	
	// How long do we blend when transitioning from ragdolled to animated?
	public float RagdollToMecanimBlendTime = 0.5f;
	private float _mecanimToGetUpTransitionTime = 0.05f;
	private float _ragdollingEndTime = -100; // Large negative value

	private Animator _anim;

	private float _impactEndTime;
	private Rigidbody _impactTarget;
	private Vector3 _impact;

	private GameObject _skeletonRoot;
	public GameObject SkeletonRoot
	{
		get
		{
			if (_skeletonRoot == null)
				Initialize();

			return _skeletonRoot;
		}
	}

	public Animator Animator
	{
		get { return _anim; }
	}

	public bool Ragdolled
	{
		get { return _state != RagdollState.animated; }
		set
		{
			if (value)
			{
				if (_state == RagdollState.animated)
				{
					setKinematic(false);

					_anim.enabled = false;

					_state = RagdollState.ragdolled;
				}
			}
			else
			{
				if (_state == RagdollState.ragdolled)
				{
					setKinematic(true);

					_ragdollingEndTime = Time.time;

					_anim.enabled = true;

					_state = RagdollState.animated;
				}
			}
		}
	}
	
	public void setKinematic( bool newValue )
	{
		Component[] components = GetComponentsInChildren(typeof(Rigidbody));
		foreach (Component c in components) 
		{
			if (c.tag != "Skeleton")
				continue;

			(c as Rigidbody).isKinematic = newValue;				
		}
	}	

	void Start()
	{
		Initialize();
	}

	public void Initialize()
	{
		if (_initialized)
			return;

		// setup rigidbodies
		setKinematic( true );

		// set up skeleton (first trasform is assigned to _skeletonRoot) + stores body part data
		Component[] components = GetComponentsInChildren(typeof(Transform));
		foreach (Component c in components) 
		{
			if (c.tag != "Skeleton")
				continue;

			if (_skeletonRoot == null)
				_skeletonRoot = c.gameObject;
			
			BodyPart bodyPart = new BodyPart();
			bodyPart.transform = c as Transform;
			_bodyParts.Add(bodyPart);
		}

		UpdateColliders();

		// cache animator component
		_anim = GetComponent<Animator>();
		_initialized = true;
	}

	public void UpdateColliders()
	{
		if (collider == null)
			return;

		Collider[] stuffToIgnore = GetComponentsInChildren<Collider>();

		foreach (Collider col in stuffToIgnore)
		{
			if (col.enabled == false)
				continue;

			if (col == collider)
				continue;

			Physics.IgnoreCollision(collider, col);
		}
	}

	void Update()
	{
		if (!_initialized)
			return;

		// impact expires
		if (Time.time < _impactEndTime)
			_impactTarget.AddForce(_impact, ForceMode.VelocityChange);
	}

	public void AddForce(Vector3 force, string bodyPart)
	{
		foreach (BodyPart bp in _bodyParts)
		{
			if (bp.transform.name == bodyPart)
			{
				_impactTarget = bp.transform.rigidbody;
				_impact = force;
				_impactEndTime = Time.time + 0.25f;
				break;
			}
		}
    }
	
	void LateUpdate()
	{
		if (!_initialized)
			return;

		_anim.SetBool("GetUpFromBelly", false);
		_anim.SetBool("GetUpFromBack", false);

		if (_state == RagdollState.blendToAnim)
		{
			if (Time.time <= _ragdollingEndTime + _mecanimToGetUpTransitionTime)
			{
				Vector3 posDelta = _ragdolledHipPosition - _anim.GetBoneTransform(HumanBodyBones.Hips).position;

				Vector3 deltaToAdd = transform.position + posDelta;

				// Raycast to determine height
				RaycastHit[] rayHits = Physics.RaycastAll(new Ray(deltaToAdd, Vector3.down));
				deltaToAdd.y = 0;

				// Find the highest ray hit that does not hit ourselves
				foreach (RaycastHit rayHit in rayHits)
				{
					if ( rayHit.transform.IsChildOf(transform))
						continue;

					deltaToAdd.y = Mathf.Max(deltaToAdd.y, rayHit.point.y);
				}

				transform.position = deltaToAdd;

				Vector3 ragdolledDirection = _ragdolledHeadPosition - _ragdolledFeetPosition;
				ragdolledDirection.y = 0;

				Vector3 meanFeetPosition = 0.5f * (_anim.GetBoneTransform(HumanBodyBones.LeftFoot).position + _anim.GetBoneTransform(HumanBodyBones.RightFoot).position);
				Vector3 animatedDirection = _anim.GetBoneTransform(HumanBodyBones.Head).position - meanFeetPosition;

				// We need to modify the Y angles only
				animatedDirection.y = 0;

				Debug.Log("RD: " + ragdolledDirection.normalized + ", AD: " + animatedDirection.normalized);

				transform.rotation *= Quaternion.FromToRotation(animatedDirection.normalized, ragdolledDirection.normalized);
			}
			
			float blendAmount = 1 - (Time.time - _ragdollingEndTime - _mecanimToGetUpTransitionTime) / RagdollToMecanimBlendTime;
			blendAmount = Mathf.Clamp01(blendAmount);

			foreach (BodyPart bodyPart in _bodyParts)
			{
				if (bodyPart.transform != transform)
				{
					if (bodyPart.transform == _anim.GetBoneTransform(HumanBodyBones.Hips))
					{
						// We need to blend the location of the hip separately, because it's local position is also animated!
						bodyPart.transform.position = Vector3.Lerp(bodyPart.transform.position, bodyPart.storedPosition, blendAmount);
					}

					bodyPart.transform.rotation = Quaternion.Slerp(bodyPart.transform.rotation, bodyPart.storedRotation, blendAmount);
				}
			}

			if (blendAmount == 0.0f)
			{
				_state = RagdollState.animated;
				return;
			}
		}
	}
}
