/*
 * Component holding the manual bus routes set up in the scene inspector.
 */
using UnityEngine;

public class ManualRoutes : MonoBehaviour {

    public ManualBusRoute[] Routes;
}
