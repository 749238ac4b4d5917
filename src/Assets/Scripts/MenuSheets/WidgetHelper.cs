using UnityEngine;

// Gives sheet code direct references to parts of a list item prefab (missions of a level, photo item parts).
public class WidgetHelper : MonoBehaviour {
	/// <summary>
	/// Callers index these by position, for example by mission index, or 0 for the loading
	/// indicator.
	/// </summary>
	public GameObject[] Objects = new GameObject[0];
	public UIWidget[] Widgets = new UIWidget[0];
}
