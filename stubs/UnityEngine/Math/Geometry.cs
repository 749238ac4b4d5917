// Stand-in for the Unity engine (UnityEngine): Rect, Ray, Bounds (axis-aligned box) and LayerMask.
using System;

namespace UnityEngine {
	public struct Rect {
		public float x, y, width, height;

		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}

	public struct Ray {
		public Vector3 origin, direction;

		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }

		public Vector3 GetPoint(float distance) => origin + direction * distance;
	}

	public struct Bounds {
		public Vector3 center, extents;

		public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

		public Vector3 min { get => center - extents; set => SetMinMax(value, max); }
		public Vector3 max { get => center + extents; set => SetMinMax(min, value); }

		public void SetMinMax(Vector3 min, Vector3 max) {
			extents = (max - min) * 0.5f;
			center = min + extents;
		}

		public void Encapsulate(Vector3 point) => SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));

		public bool Intersects(Bounds b) {
			Vector3 lo = min, hi = max, blo = b.min, bhi = b.max;
			return lo.x <= bhi.x && hi.x >= blo.x && lo.y <= bhi.y && hi.y >= blo.y && lo.z <= bhi.z && hi.z >= blo.z;
		}

		// Slab test. distance is where the ray enters the box: negative when the origin is inside.
		public bool IntersectRay(Ray ray, out float distance) {
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			Vector3 lo = min, hi = max;
			for (int i = 0; i < 3; i++) {
				float o = Axis(ray.origin, i), d = Axis(ray.direction, i), l = Axis(lo, i), h = Axis(hi, i);
				if (Math.Abs(d) < 1e-12f) {
					if (o < l || o > h) {
						distance = 0f;
						return false;
					}
					continue;
				}
				float t1 = (l - o) / d, t2 = (h - o) / d;
				tmin = Math.Max(tmin, Math.Min(t1, t2));
				tmax = Math.Min(tmax, Math.Max(t1, t2));
			}
			bool hit = tmax >= Math.Max(tmin, 0f);
			distance = hit ? tmin : 0f;
			return hit;
		}

		static float Axis(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;
	}

	public struct LayerMask {
		public int value;

		public static implicit operator int(LayerMask mask) => mask.value;
		public static implicit operator LayerMask(int bits) => new LayerMask { value = bits };
	}
}
