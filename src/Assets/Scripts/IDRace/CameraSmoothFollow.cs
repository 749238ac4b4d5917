/*
 * Chase camera that trails Target at Distance behind and Height above. Its yaw follows the
 * target's horizontal velocity, or the target's facing when FollowVelocity is off. Height is eased
 * separately. With Orbit on, a gamepad axis or a finger drag started in the central screen half
 * adds manual yaw. A raycast from just above the target pulls the camera in to the nearest solid
 * hit, and the camera always looks at a point above the target.
 */
using UnityEngine;

public class CameraSmoothFollow : MonoBehaviour 
{
    public Transform Target;
    public float Distance = 10.0f;
    public float Height = 5.0f;
    public float TargetHeightRatio = 0.5f;
    public float HeightDamping = 2.0f;
    public float RotationDamping = 3.0f;
    public bool FollowVelocity = true;
    public float VelocityDamping = 5.0f;
    public bool Orbit = true;
    public bool AutoRotateBack = true;
    public LayerMask CollisionLayers;
    public float FOV = 45;

    float _wantedRotationAngle;
    float _mouseX;
    float _mouseY;
    float _orbitTime = 0;
    Transform _transf;
    Vector3 _lastPos = Vector3.zero;
    Vector3 _currentVelocity = Vector3.zero;
    bool _orbitActive = false;
	int _orbitFingerId = -1;

    void Start()
    {
        _transf = transform;
    }

    /// <summary>
    /// Reseeds the velocity estimate after the target moves abruptly, so the next frame does not
    /// read the jump as speed.
    /// </summary>
    public void Reset()
    {
        if (!Target)
            return;
        
        _lastPos = Target.position;
        _wantedRotationAngle = Target.eulerAngles.y;
        _currentVelocity = Target.forward * 2.0f;
    }

    void LateUpdate()
    {
        if (!Target)
            return;

        // Speed is estimated from this frame's horizontal movement. Yaw only updates above 1
        // unit/s, so a stopped target keeps its last heading.
        Vector3 delta = (Target.position - _lastPos) / Time.deltaTime;
        delta.y = 0;
        
        if (delta.sqrMagnitude > 1.0f)
        {
            _currentVelocity = Vector3.Lerp(_currentVelocity, delta, VelocityDamping * Time.deltaTime);
            // Atan2(x, z) gives yaw with 0 along +Z: a velocity of (1, 0, 0) gives 90 degrees.
            _wantedRotationAngle = Mathf.Atan2(_currentVelocity.x, _currentVelocity.z) * Mathf.Rad2Deg;
        }
        
        _lastPos = Target.position;
        
        if (!FollowVelocity)
        {
            _wantedRotationAngle = Target.eulerAngles.y;
        }

        float wantedHeight = Target.position.y + Height;

        float currentRotationAngle = _transf.eulerAngles.y;
        float currentHeight = _transf.position.y;

        currentRotationAngle = Mathf.LerpAngle(currentRotationAngle, _wantedRotationAngle, RotationDamping * Time.deltaTime);
        currentHeight = Mathf.Lerp(currentHeight, wantedHeight, HeightDamping * Time.deltaTime);

        // Convert the angle into a rotation
        Quaternion currentRotation = Quaternion.Euler(0, currentRotationAngle, 0);

        // Set the position of the camera on the x-z plane to:
        // distance meters behind the target
        Vector3 wantedPosition = Target.position;
        wantedPosition -= currentRotation * Vector3.forward * Distance;

        wantedPosition.y = currentHeight;

        if (Orbit)
        {
			if ((GameManager.Instance() as BusGameManager).IsGamepad())
			{
        		// _mouseX of 0 means "not yet seeded", so the current rotation is taken as the
        		// start. The auto-rotate branch sets it back to 0, which triggers reseeding.
        		if (_mouseX == 0)
        		{
        			_mouseX = _transf.localRotation.eulerAngles.y;
        			_mouseY = _transf.localRotation.eulerAngles.x;
        		}
        		// The axis is scaled by 4 and then 2, so manual yaw changes by 8 times the axis
        		// value per frame.
        		float input = Input.GetAxis("Mouse X") * 4;
        		if (Mathf.Abs(input) > 0.1f)
        		{
                    _orbitTime = Time.time;
        			_mouseX += input * 2.0f;
				}
			}

			if (Input.touchCount > 0)
			{
				foreach (Touch touch in Input.touches)
				{
					if (touch.phase == TouchPhase.Began)
					{
						Vector2 pos = touch.position;
						if (pos.x > Screen.width / 4 && pos.x < Screen.width / 4 * 3)
						{
							if (pos.y > Screen.height / 4 && pos.y < Screen.height / 4 * 3)
							{
								if (_orbitFingerId == -1)
								{
        							// A new drag starts from the camera's current angles, so it
        							// does not jump.
        							_mouseX = _transf.eulerAngles.y;
        							_mouseY = _transf.eulerAngles.x;
        							_orbitActive = true;
									_orbitFingerId = touch.fingerId;
                                    _orbitTime = Time.time;
									break;
								}
							}
						}
					} else if (touch.phase == TouchPhase.Moved)
					{
						if (touch.fingerId == _orbitFingerId)
						{
                            _orbitTime = Time.time;
							float deltaX = touch.deltaPosition.x / ((float)Screen.width / 1280.0f);
							// Only horizontal drag is used; _mouseY keeps its seeded pitch.
							_mouseX += deltaX / 3;
						}
					} else if ((touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) && touch.fingerId == _orbitFingerId)
					{
						_orbitActive = false;
						_orbitFingerId = -1;
					}
				}
			}


            if (!_orbitActive && Time.time - _orbitTime >= 1.5f && AutoRotateBack)
            {
                // Leaving this block keeps the velocity-based position computed above.
                _mouseX = 0;
                // Reset camera to default. By time.

            } else
            {

        		currentRotationAngle = _transf.eulerAngles.y;
        		currentRotationAngle = Mathf.LerpAngle(currentRotationAngle, _mouseX, Time.deltaTime * 4);
        		wantedPosition = Target.position;
        		// Pitch only shortens the horizontal offset, because y is overwritten next. A
        		// pitch of 30 degrees places the camera at about 0.87 times Distance.
        		wantedPosition -= Quaternion.Euler(_mouseY, currentRotationAngle, 0) * Vector3.forward * Distance;
        		wantedPosition.y = currentHeight;
            }
        }
        	
        // Check for collision using the true target's desired registration point as set by user using height
        RaycastHit[] hits;
        // _lastPos already equals the target's current position, set above.
        Vector3 rayStart = _lastPos + Vector3.up * 0.5f;
        Vector3 rayDir = wantedPosition - rayStart;

        hits = Physics.RaycastAll(rayStart, rayDir, rayDir.magnitude, CollisionLayers);
        // RaycastAll returns hits in no set order; sorting makes the first solid hit the nearest
        // one. Trigger colliders do not stop the camera.
        System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
        if (hits.Length > 0)
        {
			foreach (RaycastHit hit in hits)
			{
				if (!hit.collider.isTrigger) 
				{
		            wantedPosition = hit.point;
					break;
				}
			}
        }

        // Set the position of the camera
        _transf.position = wantedPosition;
        
        // Always look at the target
        _transf.LookAt(Target.position + Vector3.up * Height * TargetHeightRatio);
    }
	
    void OnEnable()
    {
        camera.fieldOfView = FOV;
    }
}
