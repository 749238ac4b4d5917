/*
 * Animates an XP number from XPBegin toward XPEnd in timed steps, writing it to a label and
 * optionally driving a slider. PlayProgress works out a per-step increment and has vp_Timer call
 * OnStepCompleted repeatedly. Each tick advances _current, refreshes the label, replays the
 * label's TweenScale and calls the overridable UpdateProgress. The completion callback fires once,
 * when the shown value reaches XPEnd. Awake must run before PlayProgress or Reset so that the
 * label and tween are resolved.
 */
using System;
using static SSTools;
using UnityEngine;

public class ProgressScroller : MonoBehaviour {

	public float Duration = 5;
	public float StepDuration = .25f;
	
	
	public UILabel ActiveValue;
	public UISlider Progress;
	public int ProgressBegin;
	public int ProgressEnd;
	
	public int XPBegin;
	public int XPEnd;
	
	public bool ShowSign;
	
	private TweenScale _tws;
	private Callback _onCompleted;
	
	protected int _current;
	protected int _step;

	protected vp_Timer _timer;
	
	public void Awake () {
		if (ActiveValue == null) {
			ActiveValue = GetComponent<UILabel>();
		}
		ActiveValue.text = string.Empty;
		_tws = ActiveValue.GetComponent<TweenScale>();
	}

	public void PlayProgress (Callback completed = null) {
		_onCompleted = completed;
		int diff = XPEnd - XPBegin;
		
		_tws.duration = StepDuration;
		
		int steps = Mathf.RoundToInt(Duration / StepDuration);
		// With Duration 5 and StepDuration 0.25 there are 20 steps, so a gain of 100 moves 5 per
		// tick. The clamp keeps small gains moving: a gain of 10 gives ceil(0.5) = 1.
		_step = Mathf.Clamp(Mathf.CeilToInt((float)diff / (float)steps), 1, int.MaxValue);
		if (diff < 0) {
			_step = -_step;
		}
		_current = XPBegin;
		
		
		// The repeat count is the number of steps needed to cover the gain, and at least one. For
		// a gain of 100 with step 5, that is 20 ticks spaced StepDuration apart.
		_timer = vp_Timer.In(StepDuration, OnStepCompleted, Math.Max(1, Mathf.CeilToInt((float)diff / (float)_step)), StepDuration);
	}
	
	
	private void OnStepCompleted () {
		_current += _step;
		// Stops the last step from overshooting XPEnd, so the equality check below can hit
		// exactly.
		if (_current + XPBegin > XPEnd) {
			_current = XPEnd - XPBegin;
		}
		ActiveValue.text = (ShowSign && _current + XPBegin >= 0 ? "+" : string.Empty) + (_current + XPBegin).ToString();
		UpdateProgress();
			
		_tws.ResetToBeginning();
		_tws.PlayForward();

		if (_current + XPBegin == XPEnd) {
			if (_onCompleted != null) {
				_onCompleted();
				_onCompleted = null;
			}
		}
	}

	public void Reset () {
		_current = 0;
		XPBegin = 0;
		XPEnd = 0;
		ActiveValue.text = string.Empty;
		_tws.ResetToBeginning();
		if (Progress) {
			Progress.value = Mathf.Clamp01((float)(ProgressBegin + _current) / (float)ProgressEnd);
		}
	}

	protected virtual void UpdateProgress () {
		if (!Progress) {
			return;
		}
		// Guards against dividing by zero.
		if (ProgressEnd == 0) {
			return;
		}
		
		Progress.value = Mathf.Clamp01((float)(ProgressBegin + _current) / (float)ProgressEnd);
	}



}
