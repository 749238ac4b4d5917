/*
 * Picks and spawns a direction-arrow object for a route through this intersection cell. The choice
 * depends on the entry side, the exit side, and which of the two other sides IsExit, inherited
 * from IWCell, reports. The pairs N→W, S→E, W→S and E→N use the Right arrows, and N→E, S→W, W→N
 * and E→S use the Left arrows. Opposite sides use the Straight arrows. The chosen template is
 * cloned, unparented, placed at its world pose and activated; with no match the method returns
 * null.
 */
using UnityEngine;

public class IW4LineRTIntersection : IWCell
{
    public GameObject RightOn;
    public GameObject RightOff;
    public GameObject LeftOn;
    public GameObject LeftOff;
    public GameObject StraightL;
    public GameObject StraightR;

    /// <summary>
    /// The tests are separate ifs, so when both other sides are exits the later block wins. For
    /// example, N→W with South and East open first picks RightOff, then RightOn replaces it. Turn
    /// cases end on LeftOn or RightOn, and straight cases end on StraightL.
    /// </summary>
    public override GameObject SpawnDirectionArrow(IWDirection cellentry, IWDirection cellexit)
    {
        GameObject instantiateObj = null;

        // The Off variant is picked when the side opposite the entry is an exit, e.g. N→W with
        // South open.
        if (cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWWest && IsExit(IWDirection.IWSouth))
        {
            instantiateObj = this.RightOff;
        }
        if (cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWEast && IsExit(IWDirection.IWNorth))
        {
            instantiateObj = this.RightOff;
        }
        if (cellentry == IWDirection.IWWest && cellexit == IWDirection.IWSouth && IsExit(IWDirection.IWEast))
        {
            instantiateObj = this.RightOff;
        }
        if (cellentry == IWDirection.IWEast && cellexit == IWDirection.IWNorth && IsExit(IWDirection.IWWest))
        {
            instantiateObj = this.RightOff;
        }

        // The On variant is picked when the side opposite the exit is an exit, e.g. N→W with East
        // open.
        if (cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWWest && IsExit(IWDirection.IWEast))
        {
            instantiateObj = this.RightOn;
        }
        if (cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWEast && IsExit(IWDirection.IWWest))
        {
            instantiateObj = this.RightOn;
        }
        if (cellentry == IWDirection.IWWest && cellexit == IWDirection.IWSouth && IsExit(IWDirection.IWNorth))
        {
            instantiateObj = this.RightOn;
        }
        if (cellentry == IWDirection.IWEast && cellexit == IWDirection.IWNorth && IsExit(IWDirection.IWSouth))
        {
            instantiateObj = this.RightOn;
        }

        if (cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWEast && IsExit(IWDirection.IWSouth))
        {
            instantiateObj = this.LeftOff;
        }
        if (cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWWest && IsExit(IWDirection.IWNorth))
        {
            instantiateObj = this.LeftOff;
        }
        if (cellentry == IWDirection.IWWest && cellexit == IWDirection.IWNorth && IsExit(IWDirection.IWEast))
        {
            instantiateObj = this.LeftOff;
        }
        if (cellentry == IWDirection.IWEast && cellexit == IWDirection.IWSouth && IsExit(IWDirection.IWWest))
        {
            instantiateObj = this.LeftOff;
        }


        if (cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWEast && IsExit(IWDirection.IWWest))
        {
            instantiateObj = this.LeftOn;
        }
        if (cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWWest && IsExit(IWDirection.IWEast))
        {
            instantiateObj = this.LeftOn;
        }
        if (cellentry == IWDirection.IWWest && cellexit == IWDirection.IWNorth && IsExit(IWDirection.IWSouth))
        {
            instantiateObj = this.LeftOn;
        }
        if (cellentry == IWDirection.IWEast && cellexit == IWDirection.IWSouth && IsExit(IWDirection.IWNorth))
        {
            instantiateObj = this.LeftOn;
        }

        // StraightR is picked for N→S with West open, W→E with South, S→N with East and E→W with
        // North; the other side gives StraightL.
        if (cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWSouth && IsExit(IWDirection.IWWest))
        {
            instantiateObj = this.StraightR;
        }
        if (cellentry == IWDirection.IWWest && cellexit == IWDirection.IWEast && IsExit(IWDirection.IWSouth))
        {
            instantiateObj = this.StraightR;
        }
        if (cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWNorth && IsExit(IWDirection.IWEast))
        {
            instantiateObj = this.StraightR;
        }
        if (cellentry == IWDirection.IWEast && cellexit == IWDirection.IWWest && IsExit(IWDirection.IWNorth))
        {
            instantiateObj = this.StraightR;
        }

        if (cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWSouth && IsExit(IWDirection.IWEast))
        {
            instantiateObj = this.StraightL;
        }
        if (cellentry == IWDirection.IWWest && cellexit == IWDirection.IWEast && IsExit(IWDirection.IWNorth))
        {
            instantiateObj = this.StraightL;
        }
        if (cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWNorth && IsExit(IWDirection.IWWest))
        {
            instantiateObj = this.StraightL;
        }
        if (cellentry == IWDirection.IWEast && cellexit == IWDirection.IWWest && IsExit(IWDirection.IWSouth))
        {
            instantiateObj = this.StraightL;
        }

        if (instantiateObj != null)
        {
            // The clone is activated even if the template is inactive, and it copies the
            // template's world position and rotation.
            GameObject newGO = GameObject.Instantiate(instantiateObj) as GameObject;
            newGO.transform.parent = null;
            newGO.transform.position = instantiateObj.transform.position;
            newGO.transform.rotation = instantiateObj.transform.rotation;
            newGO.SetActive(true);
            return newGO;
        }
        return null;
    }
}
