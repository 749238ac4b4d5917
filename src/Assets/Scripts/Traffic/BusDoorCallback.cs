/*
 * Holds a bus reference; its door-open handler ignores the value.
 */
using UnityEngine;

public class BusDoorCallback : MonoBehaviour {
    public BusInputManager Bus;

    private void OnOpenDoor( int val ) {
    }
}
