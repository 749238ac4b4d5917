/*
 * Stores one flag as a one-element list of 0 or 1. Any nonzero value reads back as true, and a
 * payload that isn't a list leaves the flag unchanged.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class IWCustomStop : IWAsset
{
    public bool OppositeSide;

    public override object SerializeCustom() 
    {
        return new List<int>
        {
            this.OppositeSide ? 1 : 0
        };
    }

    public override void DeSerializeCustom(object custom)
    {
        var ser = custom as IList;

        if(ser != null)
        {
		    var osb = System.Convert.ToInt32(ser[0]);
		    this.OppositeSide = osb == 0 ? false : true;
        }
    }
}
