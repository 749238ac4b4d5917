/*
 * Generic component holding one string, int, float and object value.
 */
using UnityEngine;

public class Tag : MonoBehaviour {
    public string StringValue;
    public int IntValue;
    public float FloatValue;
    public object ObjectValue;
}
