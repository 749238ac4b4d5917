// Stand-in for NGUI (UI asset): the layout helpers UIGrid, UICenterOnChild, UICenterOnClick and UIWrapContent.
using System.Collections.Generic;
using UnityEngine;

// Lays its children out in cells, in the order of `sorting`.
public class UIGrid : MonoBehaviour {
	public enum Arrangement { Horizontal }
	public enum Sorting { None, Alphabetic, Horizontal, Vertical }

	public Arrangement arrangement;
	public Sorting sorting;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public int maxPerLine;
	public bool hideInactive = true;

	void Start() { Reposition(); }

	// The children (active ones only when hideInactive), sorted.
	public List<Transform> GetChildList() {
		var list = new List<Transform>();
		Transform t = transform;
		for (int i = 0; i < t.childCount; i++) {
			Transform child = t.GetChild(i);
			if (!hideInactive || child.gameObject.activeSelf) list.Add(child);
		}
		if (sorting == Sorting.Alphabetic) list.Sort(SortByName);
		else if (sorting == Sorting.Horizontal) list.Sort(SortHorizontal);
		else if (sorting == Sorting.Vertical) list.Sort(SortVertical);
		return list;
	}

	// Places the children along the arrangement, maxPerLine (0 = no limit) to a line.
	public void Reposition() {
		List<Transform> list = GetChildList();
		for (int i = 0; i < list.Count; i++) {
			int along = maxPerLine > 0 ? i % maxPerLine : i, line = maxPerLine > 0 ? i / maxPerLine : 0;
			Vector3 pos = arrangement == Arrangement.Horizontal
				? new Vector3(along * cellWidth, -line * cellHeight, 0f) : new Vector3(line * cellWidth, -along * cellHeight, 0f);
			pos.z = list[i].localPosition.z;
			list[i].localPosition = pos;
		}
	}

	public static int SortByName(Transform a, Transform b) { return string.CompareOrdinal(a.name, b.name); }
	public static int SortHorizontal(Transform a, Transform b) { return a.localPosition.x.CompareTo(b.localPosition.x); }
	public static int SortVertical(Transform a, Transform b) { return b.localPosition.y.CompareTo(a.localPosition.y); }
}

// Keeps which child is centered. In the next Update the scroll view moves there at once (telling the panel's
// onClipMove) and onFinished fires, as when NGUI's spring arrives. Until a child is centered by code, Start
// centers the one nearest the panel's center; so does the end of a drag (Recenter).
public class UICenterOnChild : MonoBehaviour {
	public delegate void OnFinished();

	public OnFinished onFinished;
	public GameObject centeredObject { get; private set; }
	bool _pending;

	public void CenterOn(Transform target) {
		centeredObject = target != null ? target.gameObject : null;
		_pending = true;
	}

	void Start() {
		if (centeredObject == null) Recenter();
	}

	public void Recenter() {
		UIPanel panel = NGUITools.FindInParents<UIPanel>(gameObject);
		Vector3[] corners = panel != null ? panel.worldCorners : null;
		Vector3 center = panel != null ? Vector3.Lerp(corners[0], corners[2], 0.5f) : transform.position;
		Transform nearest = null;
		float best = float.MaxValue;
		foreach (Transform child in transform) {
			float d = (child.position - center).sqrMagnitude;
			if (child.gameObject.activeSelf && d < best) {
				best = d;
				nearest = child;
			}
		}
		if (nearest != null) CenterOn(nearest);
	}

	void Update() {
		if (!_pending) return;
		_pending = false;
		UIScrollView view = NGUITools.FindInParents<UIScrollView>(gameObject);
		if (view != null && centeredObject != null) {
			Vector3[] c = view.GetComponent<UIPanel>().worldCorners;
			Vector3 offset = view.transform.InverseTransformPoint(Vector3.Lerp(c[0], c[2], 0.5f)) - view.transform.InverseTransformPoint(centeredObject.transform.position);
			view.MoveRelative(new Vector3(view.movement == UIScrollView.Movement.Vertical ? 0f : offset.x, view.movement == UIScrollView.Movement.Horizontal ? 0f : offset.y, 0f));
		}
		if (onFinished != null) onFinished();
	}
}

// On a list item: a click centers the item in its list.
public class UICenterOnClick : MonoBehaviour {
	void OnClick() {
		NGUITools.FindInParents<UICenterOnChild>(gameObject).CenterOn(transform);
	}
}

// Lays its children out one itemSize apart along the scroll view's movement and gives each its index through
// onInitializeItem (go, wrapIndex, realIndex), realIndex counted from the position. As the panel's clip moves, an item
// more than half the items' span from the clip's center goes round to the other end and is given its new index.
public class UIWrapContent : MonoBehaviour {
	public delegate void OnInitializeItem(GameObject go, int wrapIndex, int realIndex);

	public int itemSize = 100;
	public OnInitializeItem onInitializeItem;

	bool Horizontal {
		get {
			UIScrollView view = NGUITools.FindInParents<UIScrollView>(gameObject);
			return view == null || view.movement != UIScrollView.Movement.Vertical;
		}
	}

	protected virtual void Start() {
		bool horizontal = Horizontal;
		Transform t = transform;
		for (int i = 0; i < t.childCount; i++)
			t.GetChild(i).localPosition = horizontal ? new Vector3(i * itemSize, 0f, 0f) : new Vector3(0f, -i * itemSize, 0f);
		for (int i = 0; i < t.childCount; i++) UpdateItem(t.GetChild(i), i);
		UIPanel panel = NGUITools.FindInParents<UIPanel>(gameObject);
		if (panel != null) panel.onClipMove += OnMove;
	}

	void OnMove(UIPanel panel) {
		bool horizontal = Horizontal;
		Transform t = transform;
		Vector3[] c = panel.worldCorners;
		Vector3 center = t.InverseTransformPoint(Vector3.Lerp(c[0], c[2], 0.5f));
		float span = itemSize * t.childCount;
		for (int i = 0; i < t.childCount; i++) {
			Transform item = t.GetChild(i);
			Vector3 pos = item.localPosition;
			float d = horizontal ? pos.x - center.x : pos.y - center.y;
			if (Mathf.Abs(d) <= span / 2f) continue;
			float move = d > 0f ? -span : span;
			if (horizontal) pos.x += move;
			else pos.y += move;
			item.localPosition = pos;
			UpdateItem(item, i);
		}
	}

	protected virtual void UpdateItem(Transform item, int index) {
		if (onInitializeItem == null) return;
		float along = Horizontal ? item.localPosition.x : -item.localPosition.y;
		onInitializeItem(item.gameObject, index, Mathf.RoundToInt(along / itemSize));
	}
}
