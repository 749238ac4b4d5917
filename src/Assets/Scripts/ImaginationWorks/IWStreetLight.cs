/*
 * At start, matches each child Light's enabled state to the IWGameManager's Night flag, if one is
 * found.
 */
using UnityEngine;

public class IWStreetLight : IWAsset
{
	// Use this for initialization
	void Start ()
	{
		IWGameManager gm = IWGameManager.Instance() as IWGameManager;
		if (gm)
		{
			Light[] lights = GetComponentsInChildren<Light>();
			foreach (Light l in lights)
			{
				l.enabled = gm.Night;
			}
		}
	}
}
