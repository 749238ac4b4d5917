/*
 * Free-look camera that starts at a target transform's local pose and is rotated by the player.
 * Input comes from the "Mouse X/Y" axes when BusGameManager reports a gamepad, or from a finger
 * drag that began in the central half of the screen. The wanted angles m_rotH and m_rotV are
 * clamped and approached with damping. When AutoRotateBack is on and no look input came for 2 s,
 * the camera instead eases back to a rest pose that leans toward the steering direction. Target
 * must be assigned before enabling and Controller before LateUpdate, since both are used without
 * checks.
 */
using UnityEngine;

[RequireComponent (typeof (Camera))]
public class CameraFreeView : MonoBehaviour 
{
	public float sensitivityH = 5f;
	public float sensitivityV = 5f;
	public float dampingH = 4f;
	public float dampingV = 4f;
	public float moveSpeed = 2.0f;
	public float moveDamping = 5.0f;
	public float minV = -30.0f;
	public float maxV = 50.0f;
	public float minH = -180.0f;
	public float maxH = 180.0f;
	public float FOV = 60;
    public float LookTurnDegrees = 10;
    public bool AutoRotateBack = false;

	float m_rotH = 0;
	float m_rotV = 0;
    float _LookTime = 0;

	Vector3 m_Pos = Vector3.zero;
    int _fingerId = -1;

    Transform _transf;
    Transform _target;
    CarController _controller;
    float _restRotationX = 0;
    float _restRotationY = 0;
    float _defaultRotationX = 0;
    float _defaultRotationY = 0;

    public Transform Target { set { _target = value; } }
    public CarController Controller { set { _controller = value; } }
	
	void Awake()
	{
		// OnEnable replaces these angles with the target's.
		SetLocalEulerAngles(transform.localEulerAngles);
        _transf = transform;
    }

	/// <summary>
	/// The target's local rotation becomes the default rest angles, and its local position is
	/// copied once.
	/// </summary>
	void OnEnable()
    {
        SetLocalEulerAngles(_target.localEulerAngles);
        _transf.localPosition = _target.localPosition;
        camera.fieldOfView = FOV;
    }
	
	private void SetLocalEulerAngles(Vector3 Angles)
	{
		m_rotH = Angles.y;
		m_rotV = Angles.x;
        _defaultRotationX = Angles.x;
        _defaultRotationY = Angles.y;
	}

    void LateUpdate()
    {
        // Calculate rest position
        if (Mathf.Abs(_controller.steerInput) > 0.1f)
        {
            _restRotationY = Mathf.LerpAngle(0, LookTurnDegrees, Mathf.Abs(_controller.steerInput));
            if (_controller.steerInput < 0)
            {
                _restRotationY = -_restRotationY;
            }
        } else
        {
            _restRotationY = _defaultRotationY;
        }

        _restRotationX = _defaultRotationX;

        if ((GameManager.Instance() as BusGameManager).IsGamepad())
        {
    		float MoveX = Input.GetAxis("Mouse X") * sensitivityH;
    		float MoveY = Input.GetAxis("Mouse Y") * sensitivityV;
            if (MoveX != 0 || MoveY != 0)
            {
                _LookTime = Time.time;
        		m_rotH -= MoveX;
        		m_rotV -= MoveY;
            }
        }
        
		if (Input.touchCount > 0)
		{
			foreach (Touch touch in Input.touches)
			{
				if (touch.phase == TouchPhase.Began)
				{
					Vector2 pos = touch.position;
					// A touch must begin in the middle half of the screen. With integer division
					// on a 1280-wide screen, that means x between 320 and 960. Only the first such
					// finger is tracked.
					if (pos.x > Screen.width / 4 && pos.x < Screen.width / 4 * 3)
					{
						if (pos.y > Screen.height / 4 && pos.y < Screen.height / 4 * 3)
						{
							if (_fingerId == -1)
							{
								_fingerId = touch.fingerId;
                                _LookTime = Time.time;
								break;
							}
						}
					}
				} else if (touch.phase == TouchPhase.Moved)
				{
					if (touch.fingerId == _fingerId)
					{
                        _LookTime = Time.time;
						// Drag is rescaled to a 1280x720 reference and divided by 3. For example,
						// 30 px on a 1920-wide screen is 20 reference px, about 6.7 degrees.
						float deltaX = touch.deltaPosition.x / ((float)Screen.width / 1280.0f);
						float deltaY = touch.deltaPosition.y / ((float)Screen.height / 720.0f);
						m_rotH += deltaX / 3;
						m_rotV -= deltaY / 3;
					}
				} else if ((touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) && touch.fingerId == _fingerId)
				{
					_fingerId = -1;
				}
			}
		}

        // Recent look input, or AutoRotateBack being off, keeps manual control. Otherwise the
        // camera eases to the rest pose.
        if (Time.time - _LookTime < 2.0f || !AutoRotateBack)
        {
    		m_rotH = ClampAngle(m_rotH, minH, maxH);
    		m_rotV = ClampAngle(m_rotV, minV, maxV);
    		_transf.localEulerAngles = new Vector3(Mathf.LerpAngle(_transf.localEulerAngles.x, m_rotV, dampingV * Time.deltaTime), Mathf.LerpAngle(_transf.localEulerAngles.y, m_rotH, dampingH * Time.deltaTime), _transf.localEulerAngles.z);
        } else
        {
            _transf.localEulerAngles = new Vector3(Mathf.LerpAngle(_transf.localEulerAngles.x, _restRotationX, dampingV * Time.deltaTime), Mathf.LerpAngle(_transf.localEulerAngles.y, _restRotationY, dampingH * Time.deltaTime), _transf.localEulerAngles.z);
            // Syncing the wanted angles makes the next look input continue from the current pose
            // instead of jumping back.
            m_rotH = _transf.localEulerAngles.y;
            m_rotV = _transf.localEulerAngles.x;
        }
    }

	/// <summary>
	/// Moves a into the window that starts at min and spans 360. Inside [min, max] it is returned
	/// as is; otherwise the nearer bound wins. For example, with -30..50, 120 gives 50 and 200
	/// gives -30.
	/// </summary>
	private float ClampAngle(float a, float min, float max)
	{
		while (max < min) max += 360.0f;
		while (a > max) a -= 360.0f;
		while (a < min) a += 360.0f;

		if (a > max)
		{
			if (a - (max + min) * 0.5f < 180.0f) return max;
			else return min;
		} else
		    return a;
    }

}
