/*
 * Chooses one of six arrow templates from three things: the side a route enters the cell, the side
 * it leaves by, and which unused side the cell reports as an exit. It then spawns an active copy
 * of that template at the template's world pose. The copy has no parent, so it does not follow the
 * cell afterwards. Null comes back when no rule matches, for example when entry and exit are the
 * same side.
 */
using UnityEngine;

public class IWOverpassIntersection : IWCell
{
    public GameObject ArrowRightOff;
    public GameObject ArrowRightOn;
    public GameObject ArrowLeftOn;
    public GameObject ArrowLeftOff;
    public GameObject ArrowStraightL;
    public GameObject ArrowStraightR;

    /// <summary>
    /// Every rule is tested in turn and a later match overwrites an earlier one, so when both
    /// unused sides are exits the second rule for that turn wins. For example, entering East and
    /// leaving South with North and West both exits gives ArrowLeftOff, not ArrowLeftOn, and
    /// reordering these blocks changes that result.
    /// </summary>
    public override GameObject SpawnDirectionArrow(IWDirection cellentry, IWDirection cellexit)
    {
        GameObject arr = null;

        // The turns East to South, West to North, North to East and South to West share the Left
        // templates. On or Off depends on which of the two sides the turn doesn't use is an exit.
        if(cellentry == IWDirection.IWEast && cellexit == IWDirection.IWSouth && this.IsExit(IWDirection.IWNorth))
            arr = this.ArrowLeftOn;

        if(cellentry == IWDirection.IWWest && cellexit == IWDirection.IWNorth && this.IsExit(IWDirection.IWSouth))
            arr = this.ArrowLeftOn;

        if(cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWEast && this.IsExit(IWDirection.IWWest))
            arr = this.ArrowLeftOn;
            
        if(cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWWest && this.IsExit(IWDirection.IWEast))
            arr = this.ArrowLeftOn;
        
        if(cellentry == IWDirection.IWEast && cellexit == IWDirection.IWSouth && this.IsExit(IWDirection.IWWest))
            arr = this.ArrowLeftOff;

        if(cellentry == IWDirection.IWWest && cellexit == IWDirection.IWNorth && this.IsExit(IWDirection.IWEast))
            arr = this.ArrowLeftOff;
        
        if(cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWEast && this.IsExit(IWDirection.IWSouth))
            arr = this.ArrowLeftOff;
        
        if(cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWWest && this.IsExit(IWDirection.IWNorth))
            arr = this.ArrowLeftOff;

        // The other four turns use the Right templates under the same scheme; East to North gives
        // ArrowRightOn when South is an exit.
        if(cellentry == IWDirection.IWEast && cellexit == IWDirection.IWNorth && this.IsExit(IWDirection.IWSouth))
            arr = this.ArrowRightOn;

        if(cellentry == IWDirection.IWWest && cellexit == IWDirection.IWSouth && this.IsExit(IWDirection.IWNorth))
            arr = this.ArrowRightOn;
        
        if(cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWWest && this.IsExit(IWDirection.IWEast))
            arr = this.ArrowRightOn;
            
        if(cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWEast && this.IsExit(IWDirection.IWWest))
            arr = this.ArrowRightOn;
        
        if(cellentry == IWDirection.IWEast && cellexit == IWDirection.IWNorth && this.IsExit(IWDirection.IWWest))
            arr = this.ArrowRightOff;

        if(cellentry == IWDirection.IWWest && cellexit == IWDirection.IWSouth && this.IsExit(IWDirection.IWEast))
            arr = this.ArrowRightOff;
        
        if(cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWWest && this.IsExit(IWDirection.IWSouth))
            arr = this.ArrowRightOff;
        
        if(cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWEast && this.IsExit(IWDirection.IWNorth))
            arr = this.ArrowRightOff;

        // Straight crossings pick StraightR or StraightL by which side is an exit; going South to
        // North, East gives StraightR and West gives StraightL.
        if(cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWNorth && this.IsExit(IWDirection.IWEast))
            arr = this.ArrowStraightR;

        if(cellentry == IWDirection.IWEast && cellexit == IWDirection.IWWest && this.IsExit(IWDirection.IWNorth))
            arr = this.ArrowStraightR;

        if(cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWSouth && this.IsExit(IWDirection.IWWest))
            arr = this.ArrowStraightR;

        if(cellentry == IWDirection.IWWest && cellexit == IWDirection.IWEast && this.IsExit(IWDirection.IWSouth))
            arr = this.ArrowStraightR;

        if(cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWNorth && this.IsExit(IWDirection.IWWest))
            arr = this.ArrowStraightL;

        if(cellentry == IWDirection.IWEast && cellexit == IWDirection.IWWest && this.IsExit(IWDirection.IWSouth))
            arr = this.ArrowStraightL;

        if(cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWSouth && this.IsExit(IWDirection.IWEast))
            arr = this.ArrowStraightL;

        if(cellentry == IWDirection.IWWest && cellexit == IWDirection.IWEast && this.IsExit(IWDirection.IWNorth))
            arr = this.ArrowStraightL;


        if(arr != null)
        {
            // Activating the copy makes it visible even when the template itself is inactive.
            GameObject o = Object.Instantiate(arr) as GameObject;
            o.transform.parent = null;
            o.transform.position = arr.transform.position;
            o.transform.rotation = arr.transform.rotation;
            o.SetActive(true);

            return o;
        }

        return null;
    }
}
