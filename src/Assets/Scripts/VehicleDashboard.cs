using UnityEngine;

// The first-person dashboard: its indicator lamps share the turn signal materials; the gauge needles
// show only in the interior view.
public class VehicleDashboard : MonoBehaviour {
	public Renderer DirLeftLamp;
	public Renderer DirRightLamp;
	public GameObject[] Needles = new GameObject[0];

	public void Initialize(Material left, Material right) {
		if (DirLeftLamp)
			DirLeftLamp.material = left;
		if (DirRightLamp)
			DirRightLamp.material = right;
	}

	public void ShowNeedles(bool show) {
		foreach (GameObject needle in Needles)
			needle.SetActive(show);
	}
}
