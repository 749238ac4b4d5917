/*
 * Adds climb-on and jump-off animations to NPC movement. While one plays, the animator's root
 * motion moves the transform directly instead of going through the base class. When the
 * animation's completion handler runs, the NPC is placed on the stored target and that target
 * begins.
 */
using UnityEngine;

public class NPCBusMovement : NPCMovement
{
	private bool _animatorMoving;
	private bool _climbing;  
	private bool _jumping; 
	private NPCMovementTarget _onTruckTarget;
	private NPCMovementTarget _offTruckTarget;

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
	
	/// <summary>
	/// Does nothing unless StartClimbAnimation set climbing to true. Otherwise it hands control
	/// back to base movement by putting the NPC on the stored on-truck target and beginning it.
	/// </summary>
	public void OnClimbOnCompleted()
	{
		if (!_climbing)
		{return;}

		_animatorMoving = false;
		_animator.SetBool("Climb", false);
		_target = _onTruckTarget;
		_transf.position = _target.transform.position;			
		_target.Begin(this);
	}
	
	public void OnJumpOffCompleted()
	{
		if (!_jumping)
		{return;}

		_animatorMoving = false;
		_animator.SetBool("JumpOff", false);
		_target = _offTruckTarget;
		_transf.position = _target.transform.position;			
		_target.Begin(this);
	}
	
	public void StartClimbAnimation(bool climb, NPCMovementTarget target)
	{
		_animatorMoving = true;
		_climbing = climb;
		_animator.SetFloat("Speed", 0);
		_animator.SetFloat("Direction", 0);
		_animator.SetBool("Climb", climb);
		_onTruckTarget = target;
	}
	
	public void StartJumpAnimation(bool jump, NPCMovementTarget target)
	{
		_animatorMoving = true;
		_jumping = jump;
		_animator.SetFloat("Speed", 0);
		_animator.SetFloat("Direction", 0);
		_animator.SetBool("JumpOff", jump);
		_offTruckTarget = target;
	}
}
