/*
 * Holds an asset, a destination type and an integer percentage.
 */
using UnityEngine;

public class IWDestGenHelper : MonoBehaviour
{
    public IWAsset Asset;
    public IWDestinationType DestType;
    public int Percentage;
}
