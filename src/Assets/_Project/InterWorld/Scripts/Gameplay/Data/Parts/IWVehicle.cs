/*
 * Stores a material index and applies the matching material to one slot of the renderer; -1 means
 * a random pick.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class IWVehicle : IWAsset
{
    [HideInInspector][SerializeField]
    public int            MaterialIndex = -1;
    
    public Material[]     Mats;
    public int            MaterialSlot;
    public Renderer       VehicleMesh;

    public override void DeSerializeCustom(object custom)
    {
        if(custom == null)
            return;

        var ser = custom as IList;

        this.MaterialIndex = System.Convert.ToInt32(ser[0]);
        this.SetMaterial(this.MaterialIndex);
    }
    
    public override object SerializeCustom()
    {
        return new List<object>
        {
            this.MaterialIndex
        };
    }
    
    /// <summary>
    /// Indices below -1 or past the array are ignored. The array is read, changed and assigned back
    /// because the renderer hands out a copy. MaterialIndex isn't updated here, so a saved -1 picks
    /// a new random material on every load.
    /// </summary>
    public void SetMaterial(int idx)
    {
        if(idx < -1)
            return;
        if(idx >= this.Mats.Length)
            return;

        Material m = idx == -1 ? this.Mats[Random.Range(0, this.Mats.Length)] : this.Mats[idx];
        Material[] mats = this.VehicleMesh.sharedMaterials;
        mats[this.MaterialSlot] = m;
        this.VehicleMesh.sharedMaterials = mats;
    }
}
