// Stand-in for the Locomotion animation helper (a Mecanim sample script): sets the animator's Speed and Direction.
using UnityEngine;

public class Locomotion {
	readonly Animator _animator;

	public Locomotion(Animator animator) { _animator = animator; }

	public void Do(float speed, float direction) {
		_animator.SetFloat("Speed", speed);
		_animator.SetFloat("Direction", direction);
	}
}
