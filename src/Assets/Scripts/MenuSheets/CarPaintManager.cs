using UnityEngine;

// One car of the car selection menu: rendered by its own camera into a texture on the car's own layer,
// lit by ItemLight, and painted with the selected paint.
public class CarPaintManager : MonoBehaviour {
	public Light ItemLight;
	public GameObject LockedObject;		// shown while the car is locked (optional)

	private Camera _camera;

	public void Initialize(int layer, RenderTexture rt) {
		SetLayer(transform, layer);
		_camera = GetComponentInChildren<Camera>();
		if (_camera)
			_camera.targetTexture = rt;
	}

	public void SetItemVisible(bool v) {
		if (_camera)
			_camera.enabled = v;
	}

	public void SetLocked(bool l) {
		if (LockedObject)
			LockedObject.SetActive(l);
	}

	// puts the paint's material into the slots its PaintData names
	public void SetPaint(PaintProperties p) {
		foreach (CustomPaintData pd in p.PaintData) {
			Transform tobj = SSTools.FindChildTransform(pd.RendererObject, transform, true);
			if (tobj == null)
				continue;
			Renderer r = tobj.GetComponent<Renderer>();
			Material[] mats = r.materials;
			mats[pd.MaterialSlot] = p.Mat;
			r.materials = mats;
		}
	}

	static void SetLayer(Transform t, int layer) {
		t.gameObject.layer = layer;
		for (int i = 0; i < t.childCount; i++)
			SetLayer(t.GetChild(i), layer);
	}
}
