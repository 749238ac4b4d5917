/*
 * Caches the game manager as BusGameManager and the nearest TrafficLogic among its parents when it
 * starts.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class TrafficLogicHelper : MonoBehaviour {
	
	private TrafficLogic _traffic;
	private BusGameManager _bgm;
	
	void Start()
	{
		_bgm = GameManager.Instance() as BusGameManager;
		_traffic = NGUITools.FindInParents<TrafficLogic>(transform);
	}
	
	void OnBecameVisible()
	{
	}
	
	void OnBecameInvisible()
	{
	}
	
}
