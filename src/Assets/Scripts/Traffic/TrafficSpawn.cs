/*
 * Spawns random vehicle prefabs at SpawnPoint at random intervals of real time, keeps at most
 * MaxVehicles alive, and destroys each one MaxLifeTime seconds after it appeared. Spawned cars get
 * this spawner through SetSpawn, and their OnDestroy calls RemoveVehicle to free the slot.
 */
using UnityEngine;
using System.Collections.Generic;

public class TrafficSpawn : MonoBehaviour
{
	public GameObject[] Vehicles;
	public Transform SpawnPoint;
	public int MaxVehicles = 5;
	public float MinSpawnInterval = 10.0f;
	public float MaxSpawnInterval = 20.0f;
	public float MaxLifeTime = 120.0f;
	
	private float _nextSpawnTime;
	
	private Dictionary<GameObject,float> _vehicleLifeTime;
	
	void Start () {
		_nextSpawnTime = Time.realtimeSinceStartup + Random.Range(MinSpawnInterval,MaxSpawnInterval);
		_vehicleLifeTime = new Dictionary<GameObject, float>();		
	}

	void Update () {
		
		if(Time.realtimeSinceStartup > _nextSpawnTime)
		{
			// When full, _nextSpawnTime is left unchanged, so a car spawns as soon as a slot
			// frees.
			if(_vehicleLifeTime.Count < MaxVehicles)
			{
				_nextSpawnTime = Time.realtimeSinceStartup + Random.Range(MinSpawnInterval,MaxSpawnInterval);
				GameObject go = Instantiate(Vehicles[Random.Range(0,Vehicles.Length)],
														SpawnPoint.position,SpawnPoint.rotation) as GameObject;
				_vehicleLifeTime.Add(go,Time.realtimeSinceStartup + MaxLifeTime);
				
				TrafficLogic tl = go.GetComponent<TrafficLogic>();
				// Prefabs without TrafficLogic are destroyed at once and not counted.
				if(tl == null)
				{
					_vehicleLifeTime.Remove(go);
					DestroyObject(go);
				}
				else
				{
					tl.SetSpawn(this);
				}
			}
		}
		foreach(var d in _vehicleLifeTime.Keys)
		{			
			if(_vehicleLifeTime[d] < Time.realtimeSinceStartup)
			{
				_vehicleLifeTime.Remove(d);
				DestroyObject(d);
				// Only one expired car is removed per frame; the loop must stop because the
				// dictionary was just changed.
				break;
			}
		}
	}
	
	public void RemoveVehicle(GameObject go)
	{
		// The key may already be gone when Update started the destruction.
		if(_vehicleLifeTime.ContainsKey(go))
		{
			_vehicleLifeTime.Remove(go);
		} 
	}
}
