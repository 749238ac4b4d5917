/*
 * Shifts a top-down camera's local position up and along z in proportion to the parent
 * Drivetrain's speed, averaged over the last 10 frames. It does nothing when no Drivetrain is
 * found in its parents.
 */
using UnityEngine;

[RequireComponent (typeof (Camera))]
public class CameraTopFollow : MonoBehaviour 
{
	public float MaxSpeed = 10;
	public float MoveAmount = 0;
	public float ZoomAmount = 0;
	
	Transform _target;
	Drivetrain _drivetrain;
	Vector3 _pos;
	Transform _transf;
	float[] _smooth = new float[10];
	int _idx = 0;

	
	void Start()
	{
		_transf = transform;
		_drivetrain = GetComponentInParent<Drivetrain>();		
		if (_drivetrain != null) 
		{
			_target = _drivetrain.transform;
			// Base local position that each frame's offset is added to.
			_pos = _transf.localPosition;
		}
	}
	
	void LateUpdate()
	{
		if (_drivetrain != null)
		{
			_idx = (_idx + 1) % _smooth.Length;
			// Lerp clamps its fraction to 0..1, so any speed at or above MaxSpeed counts as 1. For
			// example, velo 5 with MaxSpeed 10 gives 0.5, which held steady adds half of
			// ZoomAmount to y.
			_smooth[_idx] = Mathf.Lerp(0, 1, _drivetrain.velo / MaxSpeed);
			float sp = 0;
			foreach(float val in _smooth)
			{
				sp += val;
			}
			sp /= _smooth.Length;
			
			Vector3 pos = _pos;
			pos.y += ZoomAmount * sp;
			pos.z += MoveAmount * sp;
			_transf.localPosition = pos;
		}
	}

}
