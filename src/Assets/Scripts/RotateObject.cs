/*
 * Spins its transform each frame by AxisSpeed degrees per second per axis.
 */
using UnityEngine;

public class RotateObject : MonoBehaviour {	

	private Transform _transf;
	public Vector3 AxisSpeed = Vector3.zero;
	
	void Start(){
		_transf = transform;
	}	

	void Update () {
		_transf.Rotate(AxisSpeed * Time.deltaTime);
	}	
}
