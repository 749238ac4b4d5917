/*
 * Measures the frame rate over windows of at least one second, starting four seconds after level
 * load. It writes the version, and optionally the current, lowest and highest FPS, into a label.
 * It also reports average FPS and duration since Start, and the label is shown or hidden along
 * with this component.
 */
using UnityEngine;
using System;

/* PerformanceStats shows the version and FPS */

public class PerformanceStats : MonoBehaviour
{
	/// <summary>
	/// When false, the label shows only the version.
	/// </summary>
	public bool 		ShowStats;									// show FPS stats
	public UILabel		StatsLabel;									// stats display text
	
	private int 		_ping;										// ping
	private string 		_info;										// text data
    private float       _fps;
    /// <summary>
    /// Starts high so the first real measurement replaces it.
    /// </summary>
    private float       _lowfps = 10000.0f;
    private float       _highfps = 0.0f;

    public float FPS {
        get { return _fps; }
    }


	public string Info {
		set { _info = value; }
	}

	public float Lowfps {
		get { return _lowfps; }
	}
	public float Highfps {
		get { return _highfps; }
	}

	void Start () {
        // Delays the first measurement window to four seconds after level load.
        _lastSecond = Time.timeSinceLevelLoad + 4;      // wait for game to have started
        _startTime = Time.realtimeSinceStartup;
        _startFrames = Time.frameCount;
        
        // Update writes through this copy, so it only has a label once Start has run.
        _label = StatsLabel;
	}

    void OnEnable()
    {
        if (StatsLabel != null)
        {
            StatsLabel.gameObject.SetActive(true);
        }
    }
    void OnDisable()
    {
        if (StatsLabel != null)
        {
            StatsLabel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Get Averge FPS
    /// </summary>
    public float Averagefps { get { return (Time.frameCount - _startFrames) / (Time.realtimeSinceStartup - _startTime); } }

    /// <summary>
    /// Get Duration
    /// </summary>
    public float Duration { get { return Time.realtimeSinceStartup - _startTime; } }

    /// <summary>
    /// Real-time start used by Averagefps and Duration; e.g. 600 frames over 10 s gives an average
    /// of 60.
    /// </summary>
    float _startTime = 0.0f;
    int _startFrames = 0;
    int _lastFrameCount = 0;
    float _lastSecond = 0.0f;


    private UILabel _label;


    /// <summary>
    /// Update Frame
    /// </summary>
    void Update()
    {
        // The first window only records a baseline frame count and time, so the first reported
        // value comes one window later. After that, e.g. 60 frames in 1.0 s give 60.0, rounded to
        // one decimal.
        if ((Time.timeSinceLevelLoad - _lastSecond) >= 1.0f)
        {
            _fps = (float)System.Math.Round(((Time.frameCount - _lastFrameCount) / (Time.timeSinceLevelLoad - _lastSecond)), 1);
            if (_lastFrameCount == 0)
            {
                _fps = 0;
                _lastFrameCount = Time.frameCount;
                _lastSecond = Time.timeSinceLevelLoad;
                return;
            }
            _lastFrameCount = Time.frameCount;
            _lastSecond = Time.timeSinceLevelLoad;
            if (_fps > _highfps) _highfps = _fps;
            if (_fps < _lowfps) _lowfps = _fps;

            if (ShowStats)
            {
                // Shows the current, lowest and highest FPS separated by bars.
                _label.text = "PTS " + PTSGlobals.VERSION + "\n" + "FPS " + _fps.ToString() + " | " + _lowfps.ToString() + " | " + _highfps.ToString();
            }
            else
            {
                _label.text = "PTS " + PTSGlobals.VERSION;
            }
        }
    }
}
