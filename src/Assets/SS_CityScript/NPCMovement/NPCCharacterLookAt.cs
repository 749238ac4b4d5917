/*
 * Drives the animator's head and body look-at during the IK pass. The look weight fades toward 1
 * while LookAtTarget is within LookAtDistance and toward 0 beyond it. With no LookAtTarget, a
 * second transform is used, first fading out from the previous position while a transition is
 * flagged.
 */
using UnityEngine;

public class NPCCharacterLookAt : MonoBehaviour {
	public Transform LookAtTarget;
	public float LookAtDistance = 20;
	
	private Transform _transf;
	private Animator _animator;
	private float _lookAtWeight;

	private Transform _otherLookAtPosition;
	private Transform _prevLookAtPosition;
	private bool _lookTransition;
	
	void Start () 
	{
		_transf = transform;
		_animator = GetComponent<Animator>();
	}
	
	void OnAnimatorIK(int layerIndex) 
	{		
		if(LookAtTarget)
		{
			// Compares squared distances, so with the default 20 the target counts as close within
			// 400 squared units.
			if(LookAtDistance*LookAtDistance >= (_transf.position-LookAtTarget.position).sqrMagnitude)
			{
				// The weight moves at 2 per second, so a full fade from 0 to 1 takes half a
				// second.
				_lookAtWeight = Mathf.MoveTowards(_lookAtWeight, 1, Time.deltaTime*2);		
				_animator.SetLookAtPosition(LookAtTarget.position);
				_animator.SetLookAtWeight(_lookAtWeight, 0.5f, 1, 0, 0.5f);
			}
			else
			{
				_lookAtWeight = Mathf.MoveTowards(_lookAtWeight, 0, Time.deltaTime*2);		
				// The position is still set while fading out, so the weight drops on the same
				// point instead of jumping.
				_animator.SetLookAtPosition(LookAtTarget.position);
				_animator.SetLookAtWeight(_lookAtWeight, 0.5f, 1, 0, 0.5f);
			}
		}
		else if(_otherLookAtPosition != null)
		{
			if(_lookTransition)
			{
				if(_prevLookAtPosition != null)
				{
					_animator.SetLookAtPosition(_prevLookAtPosition.position);
					_lookAtWeight = Mathf.MoveTowards(_lookAtWeight, 0, Time.deltaTime*2);		
					_animator.SetLookAtWeight(_lookAtWeight, 0.5f, 1, 0, 0.5f);
					
					if(_lookAtWeight == 0)
						_lookTransition = false;
				}
				else
				{
					_lookTransition = false;
				}
			}
			else
			{
				_animator.SetLookAtPosition(_otherLookAtPosition.position);
				_lookAtWeight = Mathf.MoveTowards(_lookAtWeight, 1, Time.deltaTime*2);		
				_animator.SetLookAtWeight(_lookAtWeight, 0.5f, 1, 0, 0.5f);
			}
		}
	}
}
