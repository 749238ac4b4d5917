/*
 * Base car input component that looks up the CarGameManager and its main camera at start and
 * creates a control stub. Each frame it adds the distance moved to a running total. Enabling the
 * component locks the cursor, and disabling it unlocks the cursor.
 */
using UnityEngine;

public class InputManager : MonoBehaviour
{
	public int DefaultCamera = 1;
	public CarCameras MainCamera;

	private GameObject _carObj;
	protected CarControlStub _car;
	private CarCameras _carCameras;
	protected CarGameManager _gm;

	protected float _forwardValue;
	protected float _reverseValue;
	private float _steerValue;
	protected int _chatUserID;

	private float _totalDistance;
	private Vector3 _lastPosition;

	private float _nextResetTime;
	private int _resetCount;

	public int ChatUserID
	{
		get { return  _chatUserID; }
		set { _chatUserID = value; }
	}

	protected virtual void Start()
	{
		_gm = GameManager.Instance().GetComponent<CarGameManager>();
		MainCamera = _gm.MainCamera.GetComponent<CarCameras>();

		_carObj = this.gameObject;
		_car = new CarControlStub();
		_carCameras = GetComponent<CarCameras>();
		_lastPosition = transform.position;
	}

	protected virtual void OnDisable()
	{
		Screen.lockCursor = false;
	}

	protected virtual void OnEnable()
	{
		Screen.lockCursor = true;
	}

	protected virtual void Update()
	{
		// Summing per-frame steps measures path length, not net displacement.
		_totalDistance += (transform.position - _lastPosition).magnitude;
		_lastPosition = transform.position;
	}
}
