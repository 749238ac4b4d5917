/*
 * Runs one taxi stop. Initialize turns on the effect and the area's collider, and for a pickup it
 * shows one passenger standing on the ground at the spawn point. Reset hides the effect and the
 * passenger and turns the collider off. While the collider is on, a BusTrigger entering the area
 * hides the effect, stops the passenger waving and posts a notification.
 */
using System;
using UnityEngine;

public class TaxiStopArea : MonoBehaviour {
	public GameObject[] Passengers;
	public Transform SpawnPoint;
	public GameObject Effect;
	public LayerMask Ground;
	GameObject _passenger;

	public GameObject Passenger {
		get {
			return _passenger;
		}
	}

	// Use this for initialization
	void Start () {
        Effect.SetActive(false);
	}

	public void Initialize(bool pickup) {
		Effect.SetActive(true);

		if (pickup) {
			// The passenger is made once and then reused on later pickups, with any ragdoll state
			// cleared.
			if (_passenger == null) {
				_passenger = Instantiate(Passengers[UnityEngine.Random.Range(0, Passengers.Length)], Vector3.zero, Quaternion.identity) as GameObject;
                if((PTSGlobals.Special & SpecialEvents.HalloweenEvent) != 0) {
                    // The upper bound is exclusive, so this yields 0 or 1, which gives the hat a
                    // one-in-two chance.
                    if (UnityEngine.Random.Range(0, 2) == 0) {
                        Transform hat = SSTools.FindChildTransform("Hat", _passenger.transform, true);
                        if (hat != null) {
                            hat.gameObject.SetActive(true);
                        }
                    }
                }
			}
			else {
                RagdollHelper rh = _passenger.GetComponent<RagdollHelper>();
                if (rh.Ragdolled) {
                    rh.Ragdolled = false;
                }
			}

            _passenger.SetActive(true);
            _passenger.GetComponent<NPCTaxiMovement>().Initialize();

            _passenger.transform.parent = transform;
            
            // Find ground
            Vector3 temp = SpawnPoint.position;
            // The ray starts one unit above the spawn point, in its local up direction, and
            // reaches 2 units down. This finds ground up to one unit below the spawn point, and
            // the spawn point is restored afterwards.
            SpawnPoint.Translate(Vector3.up);
            Vector3 p = SpawnPoint.position;
            SpawnPoint.position = temp;
            RaycastHit hit;
            if(Physics.Raycast(p, Vector3.down, out hit, 2f, Ground.value)) {
                _passenger.transform.position = hit.point;
                _passenger.transform.Translate(Vector3.up * 0.05f);
			}
			else {
				// This matches the world position only when SpawnPoint is a direct child of this
				// transform.
				_passenger.transform.localPosition = SpawnPoint.localPosition;
			}
			_passenger.transform.rotation = SpawnPoint.rotation;
		}

		collider.enabled = true;
	}

	public void Reset() {
		Effect.SetActive(false);
		if (_passenger != null) {
            _passenger.transform.parent = transform;
            RagdollHelper rh = _passenger.GetComponent<RagdollHelper>();
            NGUITools.SetLayer(rh.SkeletonRoot, 10);
            if (_passenger.collider) {
                _passenger.collider.enabled = true;
            }
            if (rh.Ragdolled) {
                rh.Ragdolled = false;
            }
            _passenger.SetActive(false);
		}
		// With the collider off, OnTriggerEnter stays silent until the next Initialize.
		collider.enabled = false;
	}

    void OnTriggerEnter(Collider other) {
        BusTrigger bus = other.GetComponent<BusTrigger>();
        if (bus != null) {
            Effect.SetActive(false);
            if (_passenger) {
                _passenger.GetComponent<NPCMovement>().StopWave();
            }
            ((BusGameManager)GameManager.Instance()).Notification.Add("Destination reached, open door!", true);
        }
    }
}
