/*
 * A BusGameManager that cuts the camera far clip to 175 on low quality and doubles score gains.
 * ChangeScore(5) returns 10, while ChangeScore(-3) and ChangeScore(0) return their input
 * unchanged.
 */
using UnityEngine;

public class CountryGameManager : BusGameManager
{
    public CountryGameManager()
        : base()
    {
    }

    protected override void Start()
    {
        base.Start();
        if (_local.GameQuality == PTSQuality.eLow)
        {
            this.MainCamera.farClipPlane = GetLowQualityCameraFarClip();
        }
    }

    protected override void SpawnLocalVehicle(int vehicleID)
    {
        base.SpawnLocalVehicle(vehicleID);
    }

    protected override float GetLowQualityCameraFarClip()
    {
        return 175;
    }

    public override int ChangeScore(int change)
    {
        if (change > 0)
        {
            return change + change;
        }
        else
        {
            return change;
        }
    }

    public override void InitializeAds()
    {
    }
}
