// Stand-in for the Unity engine (UnityEngine): Transform, the hierarchy and local/world placement (position, rotation, scale).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public enum Space { World, Self }

	public class Transform : Component, IEnumerable {
		internal Transform _parent;
		internal readonly List<Transform> _children = new List<Transform>();
		Vector3 _localPosition, _localScale = Vector3.one;
		Quaternion _localRotation = Quaternion.identity;

		internal Transform() { }

		public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }
		public Quaternion localRotation { get { return _localRotation; } set { _localRotation = value; } }
		public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }
		public Vector3 localEulerAngles { get { return _localRotation.eulerAngles; } set { _localRotation = Quaternion.Euler(value); } }

		public Vector3 position {
			get { return _parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
			set { _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
		}
		public Quaternion rotation {
			get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
			set { _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		/// <summary>
		/// Multiplies the scales component by component and ignores rotation, whereas Unity derives
		/// lossyScale from the world matrix, so with a rotated parent and non-uniform scale the two
		/// give different results.
		/// </summary>
		public Vector3 lossyScale { get { return _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale); } }

		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
		public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
		public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }

		public Vector3 TransformPoint(Vector3 p) {
			Vector3 q = _localPosition + _localRotation * Vector3.Scale(_localScale, p);
			return _parent == null ? q : _parent.TransformPoint(q);
		}
		public Vector3 InverseTransformPoint(Vector3 p) {
			Vector3 q = Quaternion.Inverse(_localRotation) * ((_parent == null ? p : _parent.InverseTransformPoint(p)) - _localPosition);
			return Vector3.Scale(q, Reciprocal(_localScale));
		}
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		static Vector3 Reciprocal(Vector3 v) { return new Vector3(v.x == 0f ? 0f : 1f / v.x, v.y == 0f ? 0f : 1f / v.y, v.z == 0f ? 0f : 1f / v.z); }

		public void Translate(Vector3 v, Space relativeTo = Space.Self) { position += relativeTo == Space.Self ? TransformDirection(v) : v; }
		public void Rotate(Vector3 eulerAngles, Space relativeTo = Space.Self) {
			Quaternion q = Quaternion.Euler(eulerAngles);
			if (relativeTo == Space.Self) _localRotation = _localRotation * q;
			else rotation = q * rotation;
		}
		public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) { Rotate(new Vector3(x, y, z), relativeTo); }
		public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self) {
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			if (relativeTo == Space.Self) _localRotation = _localRotation * q;
			else rotation = q * rotation;
		}
		public void LookAt(Vector3 target) {
			Vector3 d = target - position;
			if (d.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(d);
		}

		// Hierarchy
		public Transform parent { get { return _parent; } set { SetParent(value, true); } }
		public void SetParent(Transform p, bool worldPositionStays = true) {
			if (ReferenceEquals(p, _parent)) return;
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			_parent?._children.Remove(this);
			_parent = p;
			p?._children.Add(this);
			if (worldPositionStays) {
				position = pos;
				rotation = rot;
				_localScale = p == null ? scale : Vector3.Scale(scale, Reciprocal(p.lossyScale));
			}
			if (p != null && p.gameObject._asset) MarkAsset(this);
			Host.SyncTree(gameObject);
		}
		static void MarkAsset(Transform t) {
			t.gameObject._asset = true;
			foreach (Transform c in t._children) MarkAsset(c);
		}
		public Transform root { get { return _parent == null ? this : _parent.root; } }
		public int childCount { get { return _children.Count; } }
		public Transform GetChild(int index) { return _children[index]; }
		/// <summary>
		/// Enumerates a copy of the children taken when the loop starts, so moving or removing
		/// children inside a foreach skips none of them, unlike Unity, whose enumerator reads the
		/// live child list by index.
		/// </summary>
		public IEnumerator GetEnumerator() { return _children.ToArray().GetEnumerator(); }
		public bool IsChildOf(Transform p) {
			for (Transform t = this; t != null; t = t._parent) if (ReferenceEquals(t, p)) return true;
			return false;
		}
		// A child by name, or a path "a/b" below this one.
		public Transform Find(string name) {
			Transform t = this;
			foreach (string part in name.Split('/')) {
				t = t._children.Find(c => c.name == part);
				if (t == null) return null;
			}
			return t;
		}
	}
}
