// Stand-in for Unity's physics: colliders (sphere, box, mesh as its bounds), Rigidbody, LayerMask, raycasts, and the
// trigger/collision messages that the fixed step sends from overlaps. Every shape is a sphere or an oriented box; nothing moves bodies.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

	/// <summary>
	/// Collider shapes are rebuilt from the Transform for each query. Raycasts and the fixed step
	/// scan every live collider, with only a bounds check before the exact test. Rigidbody carries
	/// three settings and no velocity, mass or forces, and of these only isKinematic is read here,
	/// by the pair rules.
	/// </summary>
	public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
	public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic }

	public class Rigidbody : Component {
		public bool isKinematic;
		public RigidbodyInterpolation interpolation;
		public CollisionDetectionMode collisionDetectionMode;
	}

	// a shape in world space: a sphere (center, radius) or an oriented box (center, rotation, half sizes)
	internal struct Shape {
		public bool sphere;
		public Vector3 center, half;
		public float radius;
		public Quaternion rotation;

		public static Shape Box(Transform t, Vector3 localCenter, Vector3 localSize) {
			Vector3 s = t.lossyScale;
			return new Shape { center = t.TransformPoint(localCenter), rotation = t.rotation,
				half = new Vector3(Math.Abs(localSize.x * s.x), Math.Abs(localSize.y * s.y), Math.Abs(localSize.z * s.z)) * 0.5f };
		}
		public Shape Inflated(float r) {
			Shape s = this;
			if (sphere) s.radius += r; else s.half += new Vector3(r, r, r);
			return s;
		}
		public Bounds Bounds() {
			if (sphere) return new Bounds(center, Vector3.one * radius * 2);
			Vector3 x = rotation * Vector3.right, y = rotation * Vector3.up, z = rotation * Vector3.forward;
			Vector3 e = new Vector3(Math.Abs(x.x) * half.x + Math.Abs(y.x) * half.y + Math.Abs(z.x) * half.z,
				Math.Abs(x.y) * half.x + Math.Abs(y.y) * half.y + Math.Abs(z.y) * half.z,
				Math.Abs(x.z) * half.x + Math.Abs(y.z) * half.y + Math.Abs(z.z) * half.z);
			return new Bounds(center, e * 2);
		}
		public bool Contains(Vector3 p) {
			if (sphere) return (p - center).sqrMagnitude <= radius * radius;
			Vector3 l = Quaternion.Inverse(rotation) * (p - center);
			return Math.Abs(l.x) <= half.x && Math.Abs(l.y) <= half.y && Math.Abs(l.z) <= half.z;
		}
		// closest point of a box to p (p itself when inside)
		Vector3 ClosestOnBox(Vector3 p) {
			Vector3 l = Quaternion.Inverse(rotation) * (p - center);
			l = new Vector3(Mathf.Clamp(l.x, -half.x, half.x), Mathf.Clamp(l.y, -half.y, half.y), Mathf.Clamp(l.z, -half.z, half.z));
			return center + rotation * l;
		}

		// distance along the ray to the surface where it enters; false when it misses, starts inside, or the shape is behind
		public bool Raycast(Ray ray, out float distance, out Vector3 normal) {
			distance = 0; normal = Vector3.zero;
			Vector3 o = ray.origin, d = ray.direction;
			if (sphere) {
				Vector3 oc = o - center;
				float b = Vector3.Dot(oc, d), c = oc.sqrMagnitude - radius * radius;
				if (c <= 0) return false;
				float disc = b * b - c;
				if (disc < 0) return false;
				distance = -b - MathF.Sqrt(disc);
				if (distance < 0) return false;
				normal = (o + d * distance - center).normalized;
				return true;
			}
			Quaternion inv = Quaternion.Inverse(rotation);
			Vector3 lo = inv * (o - center), ld = inv * d;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			int axis = -1; float sign = 0;
			for (int i = 0; i < 3; i++) {
				float oi = i == 0 ? lo.x : i == 1 ? lo.y : lo.z, di = i == 0 ? ld.x : i == 1 ? ld.y : ld.z, h = i == 0 ? half.x : i == 1 ? half.y : half.z;
				if (Math.Abs(di) < 1e-9f) { if (Math.Abs(oi) > h) return false; continue; }
				float t1 = (-h - oi) / di, t2 = (h - oi) / di;
				if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
				if (t1 > tmin) { tmin = t1; axis = i; sign = di > 0 ? -1 : 1; }
				if (t2 < tmax) tmax = t2;
				if (tmin > tmax) return false;
			}
			if (tmax < 0 || tmin < 0 || axis < 0) return false;
			distance = tmin;
			normal = rotation * (axis == 0 ? new Vector3(sign, 0, 0) : axis == 1 ? new Vector3(0, sign, 0) : new Vector3(0, 0, sign));
			return true;
		}

		public static bool Overlap(Shape a, Shape b) {
			if (a.sphere && b.sphere) return (a.center - b.center).sqrMagnitude <= (a.radius + b.radius) * (a.radius + b.radius);
			if (a.sphere || b.sphere) {
				Shape s = a.sphere ? a : b, box = a.sphere ? b : a;
				return (box.ClosestOnBox(s.center) - s.center).sqrMagnitude <= s.radius * s.radius;
			}
			// separating axes: the 3 face axes of each box and their 9 cross products
			Vector3[] ax = { a.rotation * Vector3.right, a.rotation * Vector3.up, a.rotation * Vector3.forward };
			Vector3[] bx = { b.rotation * Vector3.right, b.rotation * Vector3.up, b.rotation * Vector3.forward };
			List<Vector3> axes = new List<Vector3>(ax.Concat(bx));
			foreach (Vector3 u in ax) foreach (Vector3 v in bx) { Vector3 c = Vector3.Cross(u, v); if (c.sqrMagnitude > 1e-10f) axes.Add(c.normalized); }
			Vector3 d = b.center - a.center;
			foreach (Vector3 n in axes) {
				float ra = a.half.x * Math.Abs(Vector3.Dot(ax[0], n)) + a.half.y * Math.Abs(Vector3.Dot(ax[1], n)) + a.half.z * Math.Abs(Vector3.Dot(ax[2], n));
				float rb = b.half.x * Math.Abs(Vector3.Dot(bx[0], n)) + b.half.y * Math.Abs(Vector3.Dot(bx[1], n)) + b.half.z * Math.Abs(Vector3.Dot(bx[2], n));
				if (Math.Abs(Vector3.Dot(d, n)) > ra + rb) return false;
			}
			return true;
		}
	}

	public class Collider : Component {
		[SerializeField] bool enabledValue = true;
		public bool isTrigger;

		public bool enabled { get { return enabledValue; } set { enabledValue = value; } }
		public Rigidbody attachedRigidbody { get { return gameObject.GetComponentInParent<Rigidbody>(); } }
		public Bounds bounds { get { return shape.Bounds(); } }
		public Vector3 ClosestPointOnBounds(Vector3 position) {
			Bounds b = bounds;
			Vector3 lo = b.min, hi = b.max;
			return new Vector3(Mathf.Clamp(position.x, lo.x, hi.x), Mathf.Clamp(position.y, lo.y, hi.y), Mathf.Clamp(position.z, lo.z, hi.z));
		}

		internal virtual Shape shape { get { return Shape.Box(transform, Vector3.zero, Vector3.one); } }
		internal bool live { get { return !destroyed && enabledValue && gameObject != null && !gameObject.destroyed && gameObject.activeInHierarchy; } }
	}

	public class BoxCollider : Collider {
		public Vector3 center;
		public Vector3 size = Vector3.one;
		internal override Shape shape { get { return Shape.Box(transform, center, size); } }
	}

	public class SphereCollider : Collider {
		public Vector3 center;
		public float radius = 0.5f;
		internal override Shape shape {
			get {
				Vector3 s = transform.lossyScale;
				float scale = Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
				return new Shape { sphere = true, center = transform.TransformPoint(center), radius = radius * scale, rotation = transform.rotation };
			}
		}
	}

	// the mesh's bounds as an oriented box: sharedMesh, else the MeshFilter's mesh, else a unit cube
	public class MeshCollider : Collider {
		public Mesh sharedMesh;
		internal override Shape shape {
			get {
				Mesh m = sharedMesh;
				if (m == null) { MeshFilter f = GetComponent<MeshFilter>(); if (f != null) m = f.sharedMesh; }
				Bounds b = m != null ? m.bounds : new Bounds(Vector3.zero, Vector3.one);
				return Shape.Box(transform, b.center, b.size);
			}
		}
	}

	// what a collision message tells about the other side
	public class Collision {
		/// <summary>
		/// Only the other collider is reported, while Unity's Collision also carries contact
		/// points, impulse and relative velocity.
		/// </summary>
		public Collider collider { get; internal set; }
		public GameObject gameObject { get { return collider.gameObject; } }
		public Transform transform { get { return collider.transform; } }
	}

	public struct RaycastHit {
		internal Collider hitCollider;
		internal Vector3 hitPoint, hitNormal;
		internal float hitDistance;
		public Collider collider { get { return hitCollider; } }
		public Vector3 point { get { return hitPoint; } }
		public Vector3 normal { get { return hitNormal; } }
		public float distance { get { return hitDistance; } }
		public Transform transform { get { return hitCollider == null ? null : hitCollider.transform; } }
	}

	// layer names: Unity's built-in ones and the user layers that the game names
	public struct LayerMask {
		static readonly string[] names = new string[32];
		static LayerMask() {
			names[0] = "Default"; names[1] = "TransparentFX"; names[2] = "Ignore Raycast"; names[4] = "Water"; names[5] = "UI";
			names[8] = "Pickable"; names[9] = "Missile"; names[10] = "CollisionZone"; names[11] = "Countermeasures"; names[12] = "ShipInfo";
		}
		public int value;
		public static implicit operator int(LayerMask mask) { return mask.value; }
		public static implicit operator LayerMask(int intVal) { return new LayerMask { value = intVal }; }

		public static int NameToLayer(string layerName) { return Array.IndexOf(names, layerName); }
		public static int GetMask(params string[] layerNames) {
			int mask = 0;
			foreach (string n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
			return mask;
		}
	}

	public static class Physics {
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

		// colliders in the scene that take part: enabled, on active objects
		static List<Collider> Live() {
			List<Collider> list = new List<Collider>();
			foreach (GameObject go in Engine.objects.ToArray()) {
				if (go.destroyed || !go.activeInHierarchy) continue;
				foreach (Component c in go.components) if (c is Collider col && col.live) list.Add(col);
			}
			return list;
		}

		// rays that start inside a collider do not hit it; a sphere cast reports the colliders it starts in at distance 0
		static List<RaycastHit> Cast(Ray ray, float radius, float maxDistance, int layerMask) {
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Collider c in Live()) {
				if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
				Shape s = c.shape;
				if (radius > 0) {
					s = s.Inflated(radius);
					if (s.Contains(ray.origin)) { hits.Add(new RaycastHit { hitCollider = c, hitNormal = -ray.direction }); continue; }
				}
				if (s.Raycast(ray, out float d, out Vector3 n) && d <= maxDistance)
					hits.Add(new RaycastHit { hitCollider = c, hitDistance = d, hitPoint = ray.GetPoint(d) - n * radius, hitNormal = n });
			}
			hits.Sort((a, b) => a.hitDistance.CompareTo(b.hitDistance));
			return hits;
		}

		public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			return Cast(ray, 0, maxDistance, layerMask).Count > 0;
		}
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			List<RaycastHit> hits = Cast(ray, 0, maxDistance, layerMask);
			hitInfo = hits.FirstOrDefault();
			return hits.Count > 0;
		}
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
		}
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			return Cast(ray, 0, maxDistance, layerMask).ToArray();
		}
		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			return Cast(new Ray(origin, direction), radius, maxDistance, layerMask).ToArray();
		}

		// -- the fixed step: pairs that overlap now and did not in the last step get Enter, pairs that stopped get Exit.
		// As Unity: a pair needs a Rigidbody on one side (a non-kinematic one unless a trigger is involved), and the
		// colliders of one Rigidbody do not meet each other. Messages go to the collider's object and its Rigidbody's object.
		static HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();

		internal static void Reset() { contacts.Clear(); }

		/// <summary>
		/// Only Enter and Exit messages come from here. Unity also sends OnTriggerStay and
		/// OnCollisionStay on each step while a pair keeps touching, and nothing here sends those.
		/// </summary>
		internal static void Simulate() {
			List<Collider> live = Live();
			Shape[] shapes = live.Select(c => c.shape).ToArray();
			Bounds[] boxes = shapes.Select(s => s.Bounds()).ToArray();
			Rigidbody[] bodies = live.Select(c => c.attachedRigidbody).ToArray();
			HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < live.Count; i++)
				for (int j = i + 1; j < live.Count; j++) {
					Rigidbody ra = bodies[i], rb = bodies[j];
					if (ra == null && rb == null || ra != null && ReferenceEquals(ra, rb)) continue;
					bool trigger = live[i].isTrigger || live[j].isTrigger;
					if (!trigger && (ra == null || ra.isKinematic) && (rb == null || rb.isKinematic)) continue;
					if (boxes[i].Intersects(boxes[j]) && Shape.Overlap(shapes[i], shapes[j])) now.Add((live[i], live[j]));
				}
			HashSet<(Collider, Collider)> before = contacts;
			contacts = now;
			foreach (var p in now) if (!before.Contains(p) && !before.Contains((p.Item2, p.Item1))) Meet(p.Item1, p.Item2, "Enter");
			foreach (var p in before)
				if (!now.Contains(p) && !now.Contains((p.Item2, p.Item1)) && p.Item1.live && p.Item2.live) Meet(p.Item1, p.Item2, "Exit");
		}

		static void Meet(Collider a, Collider b, string phase) {
			if (a.isTrigger || b.isTrigger) {
				Send(a, "OnTrigger" + phase, b);
				Send(b, "OnTrigger" + phase, a);
			} else {
				Send(a, "OnCollision" + phase, new Collision { collider = b });
				Send(b, "OnCollision" + phase, new Collision { collider = a });
			}
		}
		static void Send(Collider to, string message, object arg) {
			if (to.destroyed || to.gameObject.destroyed) return;
			Rigidbody body = to.attachedRigidbody;
			Send(to.gameObject, message, arg);
			if (body != null && body.gameObject != to.gameObject) Send(body.gameObject, message, arg);
		}
		static void Send(GameObject go, string message, object arg) {
			foreach (Component c in go.components.ToArray()) {
				if (!(c is MonoBehaviour mb) || mb.destroyed || !mb.awoken) continue;
				MethodInfo m = Engine.Message(c.GetType(), message);
				if (m != null) Engine.Call(c, m, m.GetParameters().Length == 0 ? null : new[] { arg });
			}
		}
	}
}
