/*
 * A waypoint for NPC movement that can export its id, its rounded local position and the ids of
 * its next waypoints as save data. For IWNPCMovement walkers it changes how the next waypoint is
 * picked. When the chain has no next waypoint, the walker is sent back to its recorded previous
 * waypoint. Each step forward first records the waypoint just left.
 */
using UnityEngine;

[ExecuteInEditMode]
public class IWNPCTarget : NPCMovementTarget
{
    private bool         _used;
    private int          _id;
    private Transform    _transf;

    public Transform Transf
    {
        get
        {
            if(this._transf == null)
                this._transf = this.transform;
            
            return this._transf;
        }
    }

    public bool Used { get { return this._used; } set { this._used = value; } }
    public int  Id   { get { return this._id;   } set { this._id   = value; } }

    public override NPCMovementTarget GetNextTarget(NPCMovement npc)
    {
        var iwnpc = npc as IWNPCMovement;

        if(iwnpc)
        {
            var nt = base.GetNextTarget(npc);
            
            if(nt == null)
            {
                // With no next target, the walker goes back the way it came.
                return iwnpc.PrevTarget;
            }
            else
            {
                // This is null when the last target is not an IWNPCTarget.
                iwnpc.PrevTarget = iwnpc.LastTarget as IWNPCTarget;
                return nt;
            }
        }

        return base.GetNextTarget(npc);
    }

    public override void Begin(NPCMovement npc)
    {
        base.Begin(npc);
    }

    public override void Finish(NPCMovement npc)
    {
        base.Finish(npc);
    }

    public IWNPCData GetNPCData()
    {
        var npd = new IWNPCData(this._id);
        npd.posx = Mathf.RoundToInt(this.Transf.localPosition.x);
        npd.posy = Mathf.RoundToInt(this.Transf.localPosition.y);
        npd.posz = Mathf.RoundToInt(this.Transf.localPosition.z);

        // Every next target must be an IWNPCTarget; otherwise wp is null and reading Id throws.
        foreach(var nt in this.NextTargets)
        {
            var wp = nt as IWNPCTarget;
            npd.targets.Add(wp.Id);
        }

        return npd;
    }
}
