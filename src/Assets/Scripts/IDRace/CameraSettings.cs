/*
 * Holds per-object camera distance and height values, both zero by default.
 */
using UnityEngine;

public class CameraSettings : MonoBehaviour 
{
	public float Distance = 0.0f;
	public float Height = 0.0f;
}
