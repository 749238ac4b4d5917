using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Effect Trigger that Activates or Deactivates a Effect in the IWEffectManager when triggered by a car
/// </summary>
public class IWEffectTrigger : IWAsset
{
    public bool ActivateEffect = true;
    public int EffectNumber;
    
    /// <summary>
    /// Called when an IList is refered in this.Custom
    /// </summary>
    /// <param name="custom">
    /// A <see cref="System.Object"/>
    /// </param>
    public override void DeSerializeCustom(object custom)
    {
        // Expects at least two entries in the order SerializeCustom writes them. For example, {1,
        // 3} means activate effect 3. Any value above zero counts as true.
        System.Collections.IList lista = custom as System.Collections.IList;
        ActivateEffect = System.Convert.ToInt32(lista[0]) > 0;
        EffectNumber = System.Convert.ToInt32(lista[1]);
    }
    
    /// <summary>
    /// Creates an object to be stored in the Custom field
    /// </summary>
    /// <returns>
    /// A <see cref="System.Object"/>
    /// </returns>
    public override object SerializeCustom()
    {
        // The order must match DeSerializeCustom: the flag first, then the effect number.
        return new List<int>() { ActivateEffect ? 1 : 0, EffectNumber };
    }
    
    void OnTriggerEnter(Collider other)
    {
        IWEffectManager manager = IWEffectManager.Instance;
        // Only colliders tagged "IWTrigger" fire this. Nothing happens when no manager exists.
        if (manager != null && other.tag == "IWTrigger")
        {
            manager.ActivateEffect(EffectNumber, ActivateEffect);
        }
    }
}
