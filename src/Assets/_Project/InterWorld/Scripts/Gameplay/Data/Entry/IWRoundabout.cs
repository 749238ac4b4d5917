/*
 * Spawns one arrow for a route through the cell from four templates drawn for traffic entering
 * from the South. It reuses them for the other entry sides by turning the copy about the vertical
 * axis. The copy is parented to the cell, centred on it and keeps only the computed yaw, so it
 * moves with the cell.
 */
using UnityEngine;

public class IWRoundabout : IWCell
{
    /// <summary>
    /// Must hold at least four templates. Entering from the South, indices 0, 1 and 2 are the exits
    /// East, North and West, and 3 is leaving by the entry side again.
    /// </summary>
    public GameObject[] Arrows;

    public override GameObject SpawnDirectionArrow(IWDirection cellentry, IWDirection cellexit)
    {
        // Each entry side adds a quarter turn: South 0, West 90, North 180 and East 270 degrees.
        // Entering North and leaving East uses Arrows[2], the South-to-West template, turned 180
        // degrees.
        float angle = 0.0f;
        GameObject go = null;
        switch(cellentry)
        {
            case(IWDirection.IWSouth):
                {
                    if(cellexit == IWDirection.IWEast)
                    {
                        go = this.Arrows[0];
                    }
                    else if(cellexit == IWDirection.IWNorth)
                    {
                        go = this.Arrows[1];
                    }
                    else if(cellexit == IWDirection.IWWest)
                    {
                        go = this.Arrows[2];
                    }
                    else if(cellexit == IWDirection.IWSouth)
                    {
                        go = this.Arrows[3];
                    }
                }
                break;
                
            case(IWDirection.IWWest):
                {
                    angle = 90.0f;
                    if(cellexit == IWDirection.IWSouth)
                    {
                        go = this.Arrows[0];
                    }
                    else if(cellexit == IWDirection.IWEast)
                    {
                        go = this.Arrows[1];
                    }
                    else if(cellexit == IWDirection.IWNorth)
                    {
                        go = this.Arrows[2];
                    }
                    else if(cellexit == IWDirection.IWWest)
                    {
                        go = this.Arrows[3];
                    }
                }
                break;
                
            case(IWDirection.IWNorth):
                {
                    angle = 180.0f;
                    if(cellexit == IWDirection.IWWest)
                    {
                        go = this.Arrows[0];
                    }
                    else if(cellexit == IWDirection.IWSouth)
                    {
                        go = this.Arrows[1];
                    }
                    else if(cellexit == IWDirection.IWEast)
                    {
                        go = this.Arrows[2];
                    }
                    else if(cellexit == IWDirection.IWNorth)
                    {
                        go = this.Arrows[3];
                    }
                }
                break;
                
            case(IWDirection.IWEast):
                {
                    angle = 270.0f;
                    if(cellexit == IWDirection.IWNorth)
                    {
                        go = this.Arrows[0];
                    }
                    else if(cellexit == IWDirection.IWWest)
                    {
                        go = this.Arrows[1];
                    }
                    else if(cellexit == IWDirection.IWSouth)
                    {
                        go = this.Arrows[2];
                    }
                    else if(cellexit == IWDirection.IWEast)
                    {
                        go = this.Arrows[3];
                    }
                }
                break;
        }
        
        // Only an entry value outside the four sides leaves go null; every entry and exit pair
        // among the four sides finds a template, U-turns included.
        if(go != null)
        {
            GameObject o = Object.Instantiate(go) as GameObject;
            o.transform.parent = this.Transf;
            o.transform.localPosition = Vector3.zero;
            // The template's own rotation and offset are discarded; only the yaw chosen above is
            // applied relative to the cell.
            o.transform.localEulerAngles = new Vector3(0.0f, angle, 0.0f);
            
            o.SetActive(true);
            
            return o;
        }

        return null;
    }
}
