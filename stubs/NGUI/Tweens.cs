// Stand-in for NGUI (UI asset): the tweens (UITweener, TweenAlpha, TweenPosition, TweenScale, TweenTransform, TweenVolume), run by the engine's frame clock.
using System.Collections.Generic;
using UnityEngine;

// While enabled, a tween moves its factor toward 1 (forward) or 0 (reverse) over `duration` seconds and applies it;
// at the end it disables itself and fires onFinished.
public abstract class UITweener : MonoBehaviour {
	public float duration = 1f;
	public bool ignoreTimeScale = true;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	float _factor;
	bool _forward = true;

	public float tweenFactor { get { return _factor; } set { _factor = Mathf.Clamp01(value); OnUpdate(_factor); } }

	public void Play(bool forward) {
		_forward = forward;
		enabled = true;
	}
	public void PlayForward() { Play(true); }
	public void PlayReverse() { Play(false); }

	// Back to the start of the current direction.
	public void ResetToBeginning() { tweenFactor = _forward ? 0f : 1f; }

	public void SetOnFinished(EventDelegate.Callback callback) { SetOnFinished(new EventDelegate(callback)); }
	public void SetOnFinished(EventDelegate del) {
		onFinished.Clear();
		onFinished.Add(del);
	}
	public void RemoveOnFinished(EventDelegate del) { onFinished.Remove(del); }

	void Update() {
		float dt = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		float end = _forward ? 1f : 0f;
		tweenFactor = duration > 0f ? Mathf.MoveTowards(_factor, end, dt / duration) : end;
		if (_factor != end) return;
		enabled = false;
		EventDelegate.Execute(onFinished);
	}

	protected abstract void OnUpdate(float factor);
}

public class TweenAlpha : UITweener {
	public float from = 1f;
	public float to = 1f;
	float _alpha = 1f;

	// The alpha of the UIWidget or UIPanel on the object.
	public float value {
		get {
			UIWidget w = GetComponent<UIWidget>();
			if (w != null) return w.alpha;
			UIPanel p = GetComponent<UIPanel>();
			return p != null ? p.alpha : _alpha;
		}
		set {
			_alpha = value;
			UIWidget w = GetComponent<UIWidget>();
			if (w != null) w.alpha = value;
			UIPanel p = GetComponent<UIPanel>();
			if (p != null) p.alpha = value;
		}
	}

	protected override void OnUpdate(float factor) { value = Mathf.Lerp(from, to, factor); }
}

public class TweenPosition : UITweener {
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate(float factor) { transform.localPosition = Vector3.Lerp(from, to, factor); }
}

public class TweenScale : UITweener {
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	protected override void OnUpdate(float factor) { transform.localScale = Vector3.Lerp(from, to, factor); }
}

// Moves and turns the object between the world poses of two transforms.
public class TweenTransform : UITweener {
	public Transform from;
	public Transform to;

	protected override void OnUpdate(float factor) {
		if (from == null || to == null) return;
		transform.position = Vector3.Lerp(from.position, to.position, factor);
		transform.rotation = Quaternion.Slerp(from.rotation, to.rotation, factor);
	}
}

public class TweenVolume : UITweener {
	public float from;
	public float to = 1f;

	// The volume of the AudioSource on the object.
	public float value {
		get { AudioSource a = GetComponent<AudioSource>(); return a != null ? a.volume : 0f; }
		set { AudioSource a = GetComponent<AudioSource>(); if (a != null) a.volume = value; }
	}

	protected override void OnUpdate(float factor) { value = Mathf.Lerp(from, to, factor); }
}
