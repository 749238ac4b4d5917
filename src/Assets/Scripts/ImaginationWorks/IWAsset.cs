/*
 * Describes a placed asset, in the editor and at runtime: a prefab id, a type, a hidden serialized
 * index and a free-snap flag. Its hooks for asset-specific save data return none by default.
 */
using System;
using UnityEngine;

[ExecuteInEditMode()]
public class IWAsset : MonoBehaviour
{
    public int PrefabId;
    /// <summary>
    /// Private and without SerializeField, so Unity does not save it; it holds only what is set at
    /// runtime.
    /// </summary>
    private string _prefab;
    [SerializeField]
    public IWAssetType Type;
    [HideInInspector]
    [SerializeField]
    private int _idx;
    public bool FreeSnap;
    private Transform _transf;

    public Transform Transf
    {
        get
        {
            if (this._transf == null)
            {
                this._transf = this.transform;
            }
            return this._transf;
        }
    }

    public int Idx
    {
        get
        {
            return this._idx;
        }
        set
        {
            this._idx = value;
        }
    }

    public string Prefab
    {
        get
        {
            return this._prefab;
        }
        set
        {
            this._prefab = value;
        }
    }

    public virtual object SerializeCustom()
    {
        return null;
    }

    public virtual void DeSerializeCustom(object custom)
    {
    }
}
