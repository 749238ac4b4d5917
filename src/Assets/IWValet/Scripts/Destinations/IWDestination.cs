/*
 * Holds placement data: IWNPCTargetPos pairs a settable position with a target and an optional
 * movement component, and IWDestination is a scene component marking a spot by type, waypoint,
 * asset and the side it is reached from.
 */
using UnityEngine;

public class IWNPCTargetPos
{
    private Vector3 _pos;

    private IWNPCTarget _target;

    public IWNPCMovement _npc;

    public IWNPCTargetPos(Vector3 pos, IWNPCTarget target)
    {
        _pos = pos;
        _target = target;
    }

    public Vector3 Pos{ get { return _pos; } set { _pos = value; } }

    public IWNPCTarget Target{ get { return _target; } set { _target = value; } }

    public IWNPCMovement NPC{ get { return _npc; } set { _npc = value; } }
}


public class IWDestination : MonoBehaviour
{
    public IWDestinationType Type = IWDestinationType.IWDestination1;
    public TrafficWaypoint Waypoint;
    public IWAsset Asset;
    
    /// <summary>
    /// Serialized so the value is saved with the scene, but hidden from the inspector, so it is set
    /// through AccessFrom.
    /// </summary>
    [SerializeField,HideInInspector]
    private IWDirection _accessFrom;
    
    
    public IWDirection AccessFrom
    {
        get
        {
            return _accessFrom;
        }
        set
        {
            _accessFrom = value;
        }
    }
    
}
