/*
 * Plain data component: a name, four side values and two pivot coordinates.
 */
using UnityEngine;

public class IWSaveSubLevel : MonoBehaviour
{
    public string Name;
    public int    west;
    public int    east;
    public int    north;
    public int    south;
    public int    pivotx;
    public int    pivoty;
}
