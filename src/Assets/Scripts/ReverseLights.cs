/*
 * Brightens the "_Intensity" float of a reverse-light material while the Drivetrain is in its
 * first reverse gear, and dims it back to a baseline otherwise.
 */
using UnityEngine;

public class ReverseLights : MonoBehaviour
{
	[HideInInspector]
	public Drivetrain drivetrain;

	public Material ReverseMat;
	public float InitialIntensity;
	private float startValue;
	private float intensityValue;

	void Awake()
	{
		drivetrain = transform.GetComponent<Drivetrain>();

		// A zero InitialIntensity means the material's current intensity becomes the baseline; any
		// other value is used as the baseline and written into the material.
		if(ReverseMat && InitialIntensity == 0)
		{
			startValue = ReverseMat.GetFloat("_Intensity");
		}
		else
		{
			startValue = InitialIntensity;
			if(ReverseMat)
				ReverseMat.SetFloat("_Intensity", startValue);
		}
		intensityValue = startValue;
	}
	
	public void Initialize(Material mat)
	{
		ReverseMat = mat;
		
		if(InitialIntensity == 0)
		{
			intensityValue = mat.GetFloat("_Intensity");
		}
		else
		{
			intensityValue = InitialIntensity;
			ReverseMat.SetFloat("_Intensity", intensityValue);
		}
		startValue = intensityValue;
	}

	void FixedUpdate()
	{
		if(ReverseMat)
		{
			if(drivetrain.firstReverse == drivetrain.gear)
			{
				if(intensityValue < startValue + 1)
				{
					// The rate is 1 unit per 0.1 s, so the rise to about startValue + 1 takes
					// roughly 0.1 s. Dimming uses the same rate.
					intensityValue += Time.deltaTime / 0.1F;
					ReverseMat.SetFloat("_Intensity", intensityValue);
				}
			}
			else
			{
				if(intensityValue > startValue)
				{
					intensityValue -= Time.deltaTime / 0.1F;
					ReverseMat.SetFloat("_Intensity", intensityValue);
				}
			}
		}
	}
}
