/*
 * Runs NPC movement and animation only while the NPC is visible and not suspended, and stops
 * changes to those switches once it is dead.
 */
using UnityEngine;

public class IWNPCMovement : NPCMovement
{
    protected IWNPCTarget _prevTarget;

    public IWNPCTarget    PrevTarget { get { return _prevTarget; } set { _prevTarget = value; } }

    protected        bool _suspended;
    /// <summary>
    /// Starts false, so Update skips movement until SetVisible(true) is called.
    /// </summary>
    protected        bool _visible;

    protected override void Update()
    {
        if (!this.IsEnabled())
            return;

        if (this._dead)
            return;

        base.Update();
    }

    public void Suspend()
    {
        if (this._dead)
            return;

        this._suspended     = true;
        this._animator.enabled = this.IsEnabled();
    }

    public void Resume()
    {
        if (this._dead)
            return;

        this._suspended     = false;
        this.Animator.enabled = this.IsEnabled();
    }

    public void SetVisible(bool vis)
    {
        if (this._dead)
            return;

        this._visible       = vis;
        this._animator.enabled = this.IsEnabled();
    }

    private bool IsEnabled()
    {
        return !this._suspended && this._visible;
    }

    /// <summary>
    /// On revival, Resume is called to clear any suspension set before death.
    /// </summary>
    public override void SetDead(bool dead)
    {
        base.SetDead(dead);

        if (!dead)
            this.Resume();
    }
}
