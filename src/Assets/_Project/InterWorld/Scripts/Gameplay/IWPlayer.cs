/*
 * Tracks which cell the player vehicle is in by watching the game manager's player waypoint each
 * frame, and reports cell changes to IWManager. The most recently awakened instance is kept in a
 * static field.
 */
using UnityEngine;

public class IWPlayer : MonoBehaviour
{
    private     IWCell       _cell;
    private     TrafficWaypoint _waypoint;
    private     CarGameManager   _cgm;
    private     Transform    _transf;

    private static IWPlayer      _instance;

    /// <summary>
    /// False while the player is in a cell that is still loading; waypoint changes are ignored
    /// until that cell finishes.
    /// </summary>
    private     bool             _updated = true;

    public static IWPlayer Instance { get { return _instance; } }

    void Awake()
    {
        _instance = this;
    }

    public IWCell Cell { get { return this._cell; } }
    public TrafficWaypoint Waypoint { get { return this._waypoint; } }
    public Transform Transf
    {
        get
        {
            if(this._transf == null)
                this._transf = this.transform;

            return this._transf;
        }
    }

    void Start()
    {
        this._cgm = GameManager.Instance() as CarGameManager;
    }

    void Update()
    {
        if(this._cgm != null)
        {
            if(this._updated)
            {
                if(this._waypoint != this._cgm.GetPlayerVehicleWaypoint())
                {
                    this._waypoint = this._cgm.GetPlayerVehicleWaypoint();
                    
                    // The cell is the nearest IWCell on the waypoint or above it in the hierarchy.
                    var c = this._waypoint.GetComponentInParent<IWCell>();
                    
                    if(c != this._cell)
                    {
                        this._cell = c;
                        
                        if(!c.IsLoading)
                        {
                            IWManager.Instance.UpdatePlayerCell(c, this._waypoint);
                        }
                        else
                        {
                            this._updated = false;
                        }
                    }
                }
            }
            else if(this._cell != null && !this._cell.IsLoading)
            {
                this._updated = true;
                IWManager.Instance.UpdatePlayerCell(this._cell, this._waypoint);
            }
        }
    }
}
