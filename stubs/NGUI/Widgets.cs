// Stand-in for NGUI (UI asset): the widgets (UIRect, UIWidget, UILabel, UISprite, UITexture), UIPanel and UIScrollView; they hold their values and draw nothing.
using System;
using UnityEngine;

public abstract class UIRect : MonoBehaviour {
	[Serializable]
	public class AnchorPoint {
		public int absolute;
	}

	public AnchorPoint bottomAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint();

	public Transform cachedTransform { get { return transform; } }

	// Nothing is laid out on a screen, so anchors only keep their values.
	public void UpdateAnchors() { }
}

public class UIWidget : UIRect {
	public Color color = Color.white;
	public int width = 100;
	public int height = 100;

	public float alpha { get { return color.a; } set { color.a = value; } }
	public Vector2 localSize { get { return new Vector2(width, height); } }
}

public class UILabel : UIWidget {
	public string text = "";
	public int fontSize = 16;
}

public class UISprite : UIWidget {
	public string spriteName;
}

public class UITexture : UIWidget {
	public Texture mainTexture;
}

public class UIPanel : UIRect {
	public delegate void OnClippingMoved(UIPanel panel);

	public OnClippingMoved onClipMove;
	public float alpha = 1f;
	public Vector2 clipOffset;
	public Vector2 clipSoftness;
	// The base clip region in the panel's space: its center and size.
	public Vector2 clipCenter;
	public Vector2 clipSize = new Vector2(1280f, 720f);

	public Vector2 GetViewSize() { return clipSize; }

	public bool IsVisible(UIWidget w) { return w != null && w.gameObject.activeInHierarchy; }

	// Bottom-left, top-left, top-right, bottom-right of the clip region, moved by the clip offset.
	public Vector3[] localCorners {
		get {
			float x = clipCenter.x + clipOffset.x, y = clipCenter.y + clipOffset.y, w = clipSize.x / 2f, h = clipSize.y / 2f;
			return new[] { new Vector3(x - w, y - h, 0f), new Vector3(x - w, y + h, 0f), new Vector3(x + w, y + h, 0f), new Vector3(x + w, y - h, 0f) };
		}
	}

	public Vector3[] worldCorners {
		get { return Array.ConvertAll(localCorners, transform.TransformPoint); }
	}
}

public class UIScrollView : MonoBehaviour {
	public enum Movement { Horizontal, Vertical }

	public Movement movement;
	public bool restrictWithinPanel = true;

	// Moves the content: the panel one way, its clip region the other, then tells the panel's onClipMove.
	public void MoveRelative(Vector3 relative) {
		transform.localPosition += relative;
		UIPanel panel = GetComponent<UIPanel>();
		panel.clipOffset -= (Vector2)relative;
		if (panel.onClipMove != null) panel.onClipMove(panel);
	}

	// A touch dragging the content (UICamera.Drag), along the view's movement.
	void OnDrag(Vector2 delta) {
		MoveRelative(new Vector3(movement == Movement.Vertical ? 0f : delta.x, movement == Movement.Horizontal ? 0f : delta.y, 0f));
	}

	// The touch lifted: a centered list centers the child nearest the middle.
	void OnDragEnd() {
		UICenterOnChild center = GetComponentInChildren<UICenterOnChild>();
		if (center != null) center.Recenter();
	}
}
