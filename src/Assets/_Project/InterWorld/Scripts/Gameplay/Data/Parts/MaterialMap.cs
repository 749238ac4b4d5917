/*
 * Serializable group of three material references, editable in the inspector.
 */
using UnityEngine;

[System.Serializable]
public class MaterialMap
{
    public Material Target;
    public Material Source;
    public Material Default;
}
