/*
 * Switches traffic lights between sets in turn: the active set gets green lights and open
 * waypoints, every other set red lights and waypoints with Stop set. A coroutine started in
 * OnEnable waits CycleTime, blinks the active greens, shows yellow, moves to the next set showing
 * red and yellow, then applies it through SetActiveSet.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class TrafficSet
{
	public TrafficLight[] Lights;
	public TrafficWaypoint[] Waypoints;
}

public class TrafficManager : MonoBehaviour
{
	public TrafficSet[] Sets;
	public float CycleTime = 10.0f;
	private int _activeIdx;

	void Start ()
	{

	}
	
	void SetActiveSet()
	{
		if(Sets == null) 
			return;
		
		if(_activeIdx >= Sets.Length) return;

		for(int i = 0;i < Sets.Length; i++ )
		{
			var set = Sets[i];
			foreach(var wp in set.Waypoints)
			{					
				wp.Stop = (i != _activeIdx);
			}

			foreach(var tl in set.Lights)
			{
				if(i == _activeIdx)
				{
					tl.SetGreen();
				}
				else
				{
					tl.SetRed();
				}
			}
		}
	}
	
	private IEnumerator TrafficCycle()
	{
		while(true)
		{
			yield return new WaitForSeconds(CycleTime);
			// Five 0.3 s steps; even steps turn green off, so it goes off, on, off, on, off.
			for(int i = 0; i < 5; i++)
			{
				BlinkGreen( i % 2 == 0);
				yield return new WaitForSeconds(0.3f);
			}
			
			SetLights(false,true,false);
			yield return new WaitForSeconds(0.5f);
			_activeIdx ++;
			// Wraps after the last set, e.g. with three sets index 2 goes back to 0.
			_activeIdx = _activeIdx % Sets.Length;
			SetLights(true,true,false);
			yield return new WaitForSeconds(0.5f);
			SetActiveSet();
		}
	}
	
	private void BlinkGreen(bool off)
	{
		var set = Sets[_activeIdx];
		foreach(var tl in set.Lights)
		{
			tl.SetLights(false,false,!off);
		}
	}
	
	private void SetLights(bool red,bool yellow, bool green)
	{
		var set = Sets[_activeIdx];		
		foreach(var tl in set.Lights)
		{
			tl.SetLights(red,yellow,green);
		}
	}
	
	void OnEnable()
	{
		SetActiveSet();
		// Stops any earlier cycle so re-enabling never runs two at once.
		StopAllCoroutines();
		StartCoroutine(TrafficCycle());
	}
}
