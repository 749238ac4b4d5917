/*
 * Holds a sub-level's name and its attach and anchor grid points, read from a parsed dictionary,
 * and shifts "x_z" cell keys by the attach point minus the anchor point.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class IWSubLevel
{
    public string Name;
    public Vector2 AttachLocation;
    public Vector2 AnchorLocation;

    public IWSubLevel(IDictionary d)
    {
        this.Name = d["name"] as string;

        var attach = d["attach"] as IList;
        var anchor = d["anchor"] as IList;

        // Each coordinate must arrive as a boxed long; the cast unboxes it, then narrows it to
        // int.
        this.AttachLocation.x = (int) (long) attach[0];
        this.AttachLocation.y = (int) (long) attach[1];
        this.AnchorLocation.x = (int) (long) anchor[0];
        this.AnchorLocation.y = (int) (long) anchor[1];
    }

    public string GetKey(string dkey)
    {
        var u  = dkey.IndexOf("_");
        var x  = int.Parse(dkey.Substring(0, u));
        var z  = int.Parse(dkey.Substring(u + 1, dkey.Length - (u + 1)));
            // Example: key "3_4" with attach (10,20) and anchor (2,5) gives x = 3+10-2 = 11 and z
            // = 4+20-5 = 19, so the method returns "11_19"; a key with no underscore makes
            // Substring throw.
            x += Mathf.RoundToInt(this.AttachLocation.x) + Mathf.RoundToInt(this.AnchorLocation.x) * -1;
            z += Mathf.RoundToInt(this.AttachLocation.y) + Mathf.RoundToInt(this.AnchorLocation.y) * -1;

        return x.ToString() + "_" + z.ToString();
    }
}
