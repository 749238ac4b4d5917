/*
 * Adds car sitting and standing to NPC movement. StartSitCarAnimation sets SitCar and hands
 * movement to the animator's root motion, which pauses all base steering in Update. The matching
 * completion handler ends this, and a finished sit also marks the NPC Safe.
 */
using UnityEngine;

public class NPCTaxiMovement : NPCMovement
{
	public Transform LookTarget;
	
	private bool _animatorMoving;
	private bool _standing;
	private bool _safe;
	
	public bool Safe
	{
		get
		{
			return _safe;
		}
		set
		{
			_safe = value;
		}
	}
	
	protected override void OnAnimatorMove()
	{
		if (_animatorMoving)
		{ 
			_transf.Translate(_animator.deltaPosition, Space.World);     
			_transf.rotation = _animator.rootRotation;
		}
		else
		{
			base.OnAnimatorMove();
		}
	}

	public void OnCarSitCompleted()
	{
		if (_standing)
		{return;}
		_animatorMoving = false;
		_safe = true;
	}
	
	public void OnCarStandCompleted()
	{
		if (!_standing)
		{return;}
		_animatorMoving = false;
	}
		
	public void StartSitCarAnimation(bool sit)
	{
		_animatorMoving = true;
		_standing = !sit;
		_animator.SetFloat("Speed", 0);
		_animator.SetFloat("Direction", 0);
		_animator.SetBool("SitCar", sit);
	}
		
  	protected override void Update() 
	{		
		if(_animatorMoving)
		{
			return;
		}
						
		base.Update();
	}
	
}
