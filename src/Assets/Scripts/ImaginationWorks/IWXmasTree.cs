/*
 * Cycles one material slot of LightsRenderer through Mats, moving to the next material every
 * CycleTime seconds.
 */
using UnityEngine;

public class IWXmasTree : IWAsset
{
	public Renderer LightsRenderer;
	public Material[] Mats;
	public int MaterialSlot;
	public float CycleTime = 1f;

	private int _midx;
	private float _changeTime;

	// Use this for initialization
	public void Start ()
	{
		_changeTime = Time.time + CycleTime;
	}

	// Update is called once per frame
	public void Update ()
	{
		if (Time.time > _changeTime)
		{
			_changeTime = Time.time + CycleTime;
			++_midx;
			// The index wraps, so with three Mats it goes 1, 2, 0, and the first swap skips
			// Mats[0].
			_midx = (_midx % Mats.Length);
			// The copied array must be assigned back for the change to apply.
			Material[] m = LightsRenderer.sharedMaterials;
			m[MaterialSlot] = Mats[_midx];
			LightsRenderer.sharedMaterials = m;
		}
	}
}
