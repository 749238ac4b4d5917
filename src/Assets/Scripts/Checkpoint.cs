/*
 * A trigger that reports to its CheckpointRace only while active. Activate and Deactivate switch
 * the GameObject and the flag together, and Initialize must run before any trigger.
 */
using UnityEngine;

public class Checkpoint : MonoBehaviour
{
    public int Reward = 1;
    public float TimeLimit;

    private CheckpointRace _race;
    private bool _active;

    public void Initialize(CheckpointRace race)
    {
        this._race = race;
    }

    public void Deactivate()
    {
        gameObject.SetActive(false);
        this._active = false;
    }

    public void Activate()
    {
        gameObject.SetActive(true);
        this._active = true;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!this._active) return;
        this._race.Checkpoint(this);
    }

}
