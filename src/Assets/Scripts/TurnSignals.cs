using UnityEngine;

// The vehicle's direction indicators: while one is on, its lamp material blinks, and each blink is
// reported to the callback as object[] { left, right, lit }.
public class TurnSignals : MonoBehaviour {
	public float BlinkTime = 0.4f;

	private Material _leftMat;
	private Material _rightMat;
	private bool _left;
	private bool _right;
	private bool _lit;
	private float _timer;
	private SSTools.CallbackArg _callback;

	public bool Left { get { return _left; } }
	public bool Right { get { return _right; } }

	public void Initialize(Material left, Material right) {
		_leftMat = left;
		_rightMat = right;
		ShowLamps();
	}

	public void SetSignalsCallback(SSTools.CallbackArg cb) {
		_callback = cb;
	}

	public void SetDirLights(bool left, bool right) {
		_left = left;
		_right = right;
		_timer = 0f;
		Blink(left || right);
	}

	void Update() {
		if (!_left && !_right)
			return;
		_timer += Time.deltaTime;
		if (_timer >= BlinkTime) {
			_timer -= BlinkTime;
			Blink(!_lit);
		}
	}

	void Blink(bool lit) {
		_lit = lit;
		ShowLamps();
		if (_callback != null)
			_callback(new object[] { _left, _right, lit });
	}

	void ShowLamps() {
		if (_leftMat)
			_leftMat.color = (_lit && _left) ? Color.yellow : Color.white;
		if (_rightMat)
			_rightMat.color = (_lit && _right) ? Color.yellow : Color.white;
	}
}
