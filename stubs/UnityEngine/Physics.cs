// Stand-in for the Unity engine (UnityEngine): plain physics: rigidbodies move by their velocity, colliders are world-space boxes for triggers and raycasts.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

	public struct RaycastHit {
		public Collider collider;
		public float distance;
		public Vector3 point, normal;
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public class Rigidbody : Component {
		public Vector3 velocity, angularVelocity;
		public bool isKinematic;
		public float mass = 1f;

		/// <summary>
		/// Changes velocity at once, where Unity gathers forces and applies them in the next
		/// physics step, so in Unity velocity read right after the call is unchanged.
		/// </summary>
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) {
			switch (mode) {
				case ForceMode.VelocityChange: velocity += force; break;
				case ForceMode.Impulse: velocity += force / mass; break;
				case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
				default: velocity += force / mass * Time.fixedDeltaTime; break;
			}
		}
	}

	public class Collider : Component {
		public bool enabled = true, isTrigger;
		// The box around the collider in its own space.
		internal virtual Bounds LocalBox { get { return new Bounds(Vector3.zero, Vector3.zero); } }
		public Bounds bounds {
			get {
				Bounds local = LocalBox, world = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
				for (int i = 1; i < 8; i++)
					world.Encapsulate(transform.TransformPoint(local.center + Vector3.Scale(local.extents,
						new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f))));
				return world;
			}
		}
		public Rigidbody attachedRigidbody {
			get {
				for (Transform t = transform; t != null; t = t.parent)
					if (t.GetComponent<Rigidbody>() is Rigidbody r) return r;
				return null;
			}
		}
	}
	public class BoxCollider : Collider {
		public Vector3 center, size = Vector3.one;
		internal override Bounds LocalBox { get { return new Bounds(center, size); } }
	}
	public class CapsuleCollider : Collider {
		public Vector3 center;
		public float radius = 0.5f, height = 2f;
		public int direction = 1;   // 0 = X, 1 = Y, 2 = Z
		internal override Bounds LocalBox {
			get {
				float d = 2f * radius, h = Math.Max(height, d);
				return new Bounds(center, new Vector3(direction == 0 ? h : d, direction == 1 ? h : d, direction == 2 ? h : d));
			}
		}
	}
	// Moves the transform straight (no gravity, no ground).
	public class CharacterController : Collider {
		public Vector3 center;
		public float radius = 0.5f, height = 2f;
		public Vector3 velocity { get; private set; }
		internal override Bounds LocalBox { get { return new Bounds(center, new Vector3(2f * radius, Math.Max(height, 2f * radius), 2f * radius)); } }
		/// <summary>
		/// Always returns true, where Unity applies gravity, stops at colliders and returns whether
		/// the controller is grounded after the move.
		/// </summary>
		public bool SimpleMove(Vector3 speed) {
			velocity = new Vector3(speed.x, 0f, speed.z);
			transform.position += velocity * Time.deltaTime;
			return true;
		}
	}

	/// <summary>
	/// Fields only: nothing here joins bodies or breaks the joint, unlike Unity's joints.
	/// </summary>
	public class Joint : Component {
		public float breakForce = float.PositiveInfinity, breakTorque = float.PositiveInfinity;
		public Rigidbody connectedBody;
	}
	public class HingeJoint : Joint { }
	public class ConfigurableJoint : Joint { }

	public static class Physics {
		public const int DefaultRaycastLayers = ~(1 << 2);
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
		static readonly HashSet<(Collider, Collider)> _ignored = new HashSet<(Collider, Collider)>();
		static HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();

		static (Collider, Collider) Pair(Collider a, Collider b) { return a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a); }
		public static void IgnoreCollision(Collider a, Collider b, bool ignore = true) {
			if (ignore) _ignored.Add(Pair(a, b));
			else _ignored.Remove(Pair(a, b));
		}

		// Every enabled collider of the active scene objects on the mask whose box the ray enters within the distance (not those it starts in).
		public static RaycastHit[] RaycastAll(Ray ray, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
			var hits = new List<RaycastHit>();
			foreach (Collider c in Colliders())
				if ((layerMask & (1 << c.gameObject.layer)) != 0 && c.bounds.IntersectRay(ray, out float d) && d >= 0f && d <= distance)
					hits.Add(new RaycastHit { collider = c, distance = d, point = ray.GetPoint(d), normal = Normal(c.bounds, ray) });
			return hits.ToArray();
		}
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
			return RaycastAll(new Ray(origin, direction), distance, layerMask);
		}
		public static bool Raycast(Ray ray, out RaycastHit hit, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
			RaycastHit[] hits = RaycastAll(ray, distance, layerMask);
			hit = hits.OrderBy(h => h.distance).FirstOrDefault();
			return hits.Length > 0;
		}
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
			return Raycast(new Ray(origin, direction), out hit, distance, layerMask);
		}
		public static bool Raycast(Vector3 origin, Vector3 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
			return Raycast(new Ray(origin, direction), out _, distance, layerMask);
		}

		// The face the ray enters by: the axis of the latest slab entry.
		static Vector3 Normal(Bounds b, Ray r) {
			float[] o = { r.origin.x, r.origin.y, r.origin.z }, d = { r.direction.x, r.direction.y, r.direction.z };
			float[] lo = { b.min.x, b.min.y, b.min.z }, hi = { b.max.x, b.max.y, b.max.z }, n = new float[3];
			int axis = 1;
			float best = float.NegativeInfinity;
			for (int i = 0; i < 3; i++) {
				if (d[i] == 0f) continue;
				float t = ((d[i] > 0f ? lo[i] : hi[i]) - o[i]) / d[i];
				if (t > best) { best = t; axis = i; }
			}
			// The normal is that of the box face, not the collider's real surface as in Unity.
			n[axis] = d[axis] > 0f ? -1f : 1f;
			return new Vector3(n[0], n[1], n[2]);
		}

		static IEnumerable<Collider> Colliders() {
			foreach (GameObject go in Host.Live)
				foreach (Component c in go._components)
					if (c is Collider col && col._live && col.enabled) yield return col;
		}

		// One fixed step: non-kinematic rigidbodies move; then trigger enter/stay/exit between overlapping boxes.
		internal static void Step(float dt) {
			foreach (GameObject go in Host.Live.ToArray())
				foreach (Component c in go._components)
					if (c is Rigidbody rb && rb._live && !rb.isKinematic) {
						// Bodies move only by their velocities: gravity and drag are not applied
						// here, where Unity applies gravity to non-kinematic bodies.
						rb.transform.position += rb.velocity * dt;
						if (rb.angularVelocity.sqrMagnitude > 0f)
							rb.transform.rotation = Quaternion.AngleAxis(rb.angularVelocity.magnitude * dt * Mathf.Rad2Deg, rb.angularVelocity) * rb.transform.rotation;
					}
			Collider[] all = Colliders().ToArray();
			Bounds[] boxes = all.Select(c => c.bounds).ToArray();
			Rigidbody[] bodies = all.Select(c => c.attachedRigidbody).ToArray();
			var now = new HashSet<(Collider, Collider)>();
			// Only pairs with a trigger are tracked, so solid colliders pass through each other
			// and never get OnCollision messages, unlike in Unity.
			for (int i = 0; i < all.Length; i++) {
				if (!all[i].isTrigger) continue;
				for (int j = 0; j < all.Length; j++) {
					if (i == j || all[j].isTrigger && j < i || bodies[i] == null && bodies[j] == null || bodies[i] == bodies[j]) continue;
					var pair = Pair(all[i], all[j]);
					if (!_ignored.Contains(pair) && boxes[i].Intersects(boxes[j])) now.Add(pair);
				}
			}
			HashSet<(Collider, Collider)> before = _touching;
			_touching = now;
			foreach (var (a, b) in now) Send(a, b, before.Contains((a, b)) ? "OnTriggerStay" : "OnTriggerEnter");
			// Like Unity, no exit for a collider that was destroyed, disabled or deactivated.
			foreach (var (a, b) in before)
				if (!now.Contains((a, b)) && a._live && b._live && a.enabled && b.enabled) Send(a, b, "OnTriggerExit");
		}
		static void Send(Collider a, Collider b, string message) {
			Notify(a, b, message);
			Notify(b, a, message);
		}
		static void Notify(Collider self, Collider other, string message) {
			Host.SendMessage(self.gameObject, message, other);
			Rigidbody rb = self.attachedRigidbody;
			if (rb != null && rb.gameObject != self.gameObject) Host.SendMessage(rb.gameObject, message, other);
		}
		internal static void Reset() {
			_ignored.Clear();
			_touching.Clear();
		}
	}
}
