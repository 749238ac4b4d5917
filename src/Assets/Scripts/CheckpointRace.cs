/*
 * Runs a timed race through Checkpoints in array order, with one checkpoint shown at a time. Start
 * links and hides all of them, and Initialize shows the first; it needs a non-empty array and a
 * BusGameManager. Each trigger then calls Checkpoint to advance. The clock starts at the first
 * checkpoint, and each later checkpoint's TimeLimit extends the deadline shown on TimeLabel.
 */
using UnityEngine;
using System;

public class CheckpointRace : MonoBehaviour 
{
    public Transform Spawn;
    public Checkpoint[] Checkpoints;

    private Checkpoint _active;
    private int _idx;
    private float _startTime;
    private float _endTime;
    private BusGameManager _bgm;

    // Use this for initialization
	void Start () 
	{
        foreach (Checkpoint checkpoint in this.Checkpoints)
        {
            checkpoint.Initialize(this);
            checkpoint.Deactivate();
        }
	}

    public void Initialize(BusGameManager bgm)
    {
        ActivateCheckpoint(this.Checkpoints[0]);
        this._idx = 0;
        this._bgm = bgm;
        this._bgm.TimeLabel.gameObject.SetActive(true);
    }

    /// <summary>
    /// Works only while a deadline is set. Above 5 s the label is white, from 5 s down to 0 it is
    /// red, and past zero the colour is left alone. Example: 3.46 s left shows "3.5" in red.
    /// </summary>
    void Update()
    {
        if (this._endTime > 0)
        {
            float time = this._endTime - Time.time;
            if (time> 5.0f) 
            {
                this._bgm.TimeLabel.color = Color.white;
            }
            else if (time > 0.0f)
            {
                this._bgm.TimeLabel.color = Color.red;
            }
            this._bgm.TimeLabel.text = System.Math.Round(time, 1).ToString("N1");
        }
    }

    private void ActivateCheckpoint(Checkpoint cp)
    {
        // Only a checkpoint with a positive TimeLimit extends the deadline and pays the Reward of
        // the checkpoint just passed.
        if (cp.TimeLimit > 0.0f)
        {
            this._endTime += cp.TimeLimit;

            if (this._active)
            {
                PTSInputManager pts = this._bgm.LocalVehicle.GetComponent<PTSInputManager>();
                pts.UpdateScore(this._active.Reward);
            }

        }
        this._active = cp;
        this._active.Activate();
    
    }

    public void Checkpoint(Checkpoint cp)
    {
        cp.Deactivate();
        if (this._idx == 0)
        {
            this._startTime = Time.time;
            this._endTime = Time.time;
        }

        ++this._idx;

        if (this._idx < this.Checkpoints.Length)
        {
            ActivateCheckpoint(this.Checkpoints[this._idx]);
        }
        else
        {
            if (this._idx != 1) // so update has not been called already
            {
                Update();
            }
            bool inTime = (this._endTime - Time.time) >= 0.0f;

            if (inTime)
            {
                PTSInputManager pts = this._bgm.LocalVehicle.GetComponent<PTSInputManager>();
                // Scores 3 plus twice the rounded seconds left; for example, 4.3 s gives 3 + 4*2 =
                // 11. A one-checkpoint race also adds that checkpoint's Reward, which
                // ActivateCheckpoint never paid.
                pts.UpdateScore(3 + Mathf.RoundToInt(this._endTime - Time.time) * 2 + (this._idx == 1 ? cp.Reward : 0));
            }
            this._bgm.OnMissionCompleted(inTime);

            // A zero deadline stops Update from changing the label.
            this._endTime = 0.0f;
            Debug.Log("Finish! [" + (Time.time - this._startTime).ToString() + "]");
        }
    }
}
