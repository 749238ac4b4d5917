/*
 * Forwards this object's renderer visibility changes to the SimpleTraffic found on it or a parent.
 */
using UnityEngine;

public class SimpleTrafficHelper : MonoBehaviour {

    SimpleTraffic _traffic;

    void Awake() {
        _traffic = GetComponentInParent<SimpleTraffic>();
    }

    void OnBecameVisible() {
        _traffic.SetVisible(true);
    }

    void OnBecameInvisible() {
        _traffic.SetVisible(false);
    }
}
