/*
 * Spawns a direction arrow where only some routes get this cell's own arrows. Straight routes and
 * four of the turns are handed to the base cell's arrow logic. The other four turns pick ArrowOff
 * or ArrowOn by which unused side is an exit, and the chosen template is copied, detached, placed
 * at its world pose and activated.
 */
using UnityEngine;

public class IWRTIntersection : IWCell
{
    public GameObject ArrowOff;
    public GameObject ArrowOn;

    public override GameObject SpawnDirectionArrow(IWDirection cellentry, IWDirection cellexit)
    {
        // Straight through means the entry equals the opposite of the exit. These routes, and the
        // turns North to East, South to West, West to North and East to South, return whatever the
        // base implementation gives.
        if(cellentry == IWManager.GetOppositeDirection(cellexit))
            return base.SpawnDirectionArrow(cellentry, cellexit);

        if(cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWEast)
            return base.SpawnDirectionArrow(cellentry, cellexit);

        if(cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWWest)
            return base.SpawnDirectionArrow(cellentry, cellexit);

        if(cellentry == IWDirection.IWWest && cellexit == IWDirection.IWNorth)
            return base.SpawnDirectionArrow(cellentry, cellexit);
            
        if(cellentry == IWDirection.IWEast && cellexit == IWDirection.IWSouth)
            return base.SpawnDirectionArrow(cellentry, cellexit);

        // Later rules overwrite earlier ones. Entering South and leaving East gives ArrowOff if
        // North is an exit and ArrowOn if West is, with ArrowOn winning when both are. An entry
        // equal to the exit matches nothing here and yields null.
        GameObject arr = null;

        if(cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWEast && this.IsExit(IWDirection.IWNorth))
            arr = this.ArrowOff;

        if(cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWWest && this.IsExit(IWDirection.IWSouth))
            arr = this.ArrowOff;

        if(cellentry == IWDirection.IWWest && cellexit == IWDirection.IWSouth && this.IsExit(IWDirection.IWEast))
            arr = this.ArrowOff;
            
        if(cellentry == IWDirection.IWEast && cellexit == IWDirection.IWNorth && this.IsExit(IWDirection.IWWest))
            arr = this.ArrowOff;
        
        if(cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWEast && this.IsExit(IWDirection.IWWest))
            arr = this.ArrowOn;

        if(cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWWest && this.IsExit(IWDirection.IWEast))
            arr = this.ArrowOn;
        
        if(cellentry == IWDirection.IWWest && cellexit == IWDirection.IWSouth && this.IsExit(IWDirection.IWNorth))
            arr = this.ArrowOn;
            
        if(cellentry == IWDirection.IWEast && cellexit == IWDirection.IWNorth && this.IsExit(IWDirection.IWSouth))
            arr = this.ArrowOn;


        if(arr != null)
        {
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
