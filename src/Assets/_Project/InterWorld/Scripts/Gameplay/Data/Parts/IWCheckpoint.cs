/*
 * Saves and restores a checkpoint's reward, time limit, order, race number and finish flag as a
 * five-value list. It hands the checkpoint to the game manager both on load and when something
 * enters its trigger.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class IWCheckpoint : IWAsset
{
    public int           Reward = 1;
    public int           RaceNumber;
    public int           Order;
    public int           TimeLimit;
    public bool          Finish;
    public GameObject    FinishEffect;

    private IWGameManager _iwg;

    /// <summary>
    /// Reads values in the order SerializeCustom writes them, and a null payload keeps the current
    /// values. The manager's OnCheckpointLoaded answer decides whether the checkpoint stays active.
    /// </summary>
    public override void DeSerializeCustom(object custom)
    {
        if(custom == null)
            return;

        var ser    = custom as IList;

        this.Reward = System.Convert.ToInt32(ser[0]);
        this.TimeLimit = System.Convert.ToInt32(ser[1]);
        this.Order = System.Convert.ToInt32(ser[2]);
        this.RaceNumber = System.Convert.ToInt32(ser[3]);

        this.Finish = System.Convert.ToInt32(ser[4]) > 0 ? true : false;

        this.FinishEffect.SetActive(this.Finish);
        
        if(this._iwg == null)
            this._iwg = GameManager.Instance() as IWGameManager;
        
        if(this._iwg != null)
            this.gameObject.SetActive(this._iwg.OnCheckpointLoaded(this));
    }

    public override object SerializeCustom()
    {
        return new List<int>
        {
            this.Reward,
            this.TimeLimit,
            this.Order,
            this.RaceNumber,
            this.Finish ? 1 : 0
        };
    }

    /// <summary>
    /// Does nothing until a deserialize has found an IWGameManager.
    /// </summary>
    void OnTriggerEnter(Collider col)
    {
        if(this._iwg)
            this._iwg.OnIWRaceCheckpoint(this);
    }
}
