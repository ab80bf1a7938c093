// Part of the engine stand-in (Unity is absent): 2D colliders, queries, bodies, triggers and layers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	[Serializable]
	public struct LayerMask
	{
		static readonly string[] names = new string[32];
		static LayerMask()
		{
			// Layer names are fixed in code here, while Unity reads them from the project's tag
			// and layer settings.
			string[] fixedNames = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "Wall", "Bubble", "BubbleFree", "Floor", "Cannon", "Bucket" };
			Array.Copy(fixedNames, names, fixedNames.Length);
		}

		public int value;

		public static int NameToLayer(string layerName) { return Array.IndexOf(names, layerName); }
		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
			return mask;
		}
	}

	public struct RaycastHit2D
	{
		public Collider2D collider { get; internal set; }
		public Vector2 point { get; internal set; }
		public Vector2 normal { get; internal set; }
		public float distance { get; internal set; }
		public float fraction { get; internal set; }
	}

	public abstract class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
		public Vector2 offset { get; set; }
		public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }

		internal Vector2 Center { get { return transform.TransformPoint(offset); } }
		// Distance along the unit direction where the segment enters the shape (0 when it starts inside), or -1.
		internal abstract float Cast(Vector2 origin, Vector2 dir, float maxDistance, out Vector2 normal);
		internal abstract bool Overlaps(Vector2 point, float radius);
		internal abstract bool Overlaps(Collider2D other);
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius { get; set; } = 0.5f;
		internal float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); } }

		internal override float Cast(Vector2 o, Vector2 d, float max, out Vector2 normal)
		{
			Vector2 c = Center, m = o - c;
			float r = WorldRadius;
			normal = -d;
			if (m.sqrMagnitude <= r * r) return 0f;
			float b = Vector2.Dot(m, d), cc = m.sqrMagnitude - r * r, disc = b * b - cc;
			if (b > 0f || disc < 0f) return -1f;
			float t = -b - Mathf.Sqrt(disc);
			if (t > max) return -1f;
			normal = (o + d * t - c).normalized;
			return t;
		}
		internal override bool Overlaps(Vector2 p, float rad) { float r = WorldRadius + rad; return (p - Center).sqrMagnitude <= r * r; }
		internal override bool Overlaps(Collider2D other) { return other.Overlaps(Center, WorldRadius); }
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;
		internal Vector2 Half { get { Vector3 s = transform.lossyScale; return new Vector2(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y)) * 0.5f; } }

		internal override float Cast(Vector2 o, Vector2 d, float max, out Vector2 normal)
		{
			Vector2 c = Center, h = Half;
			normal = -d;
			float tmin = 0f, tmax = max;
			Vector2 n = Vector2.zero;
			for (int i = 0; i < 2; i++) {
				float oi = i == 0 ? o.x : o.y, di = i == 0 ? d.x : d.y, lo = (i == 0 ? c.x - h.x : c.y - h.y), hi = (i == 0 ? c.x + h.x : c.y + h.y);
				if (Math.Abs(di) < 1e-8f) { if (oi < lo || oi > hi) return -1f; continue; }
				float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
				float sign = -1f;
				if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; sign = 1f; }
				if (t1 > tmin) { tmin = t1; n = i == 0 ? new Vector2(sign, 0f) : new Vector2(0f, sign); }
				tmax = Math.Min(tmax, t2);
				if (tmin > tmax) return -1f;
			}
			if (tmin > 0f) normal = n;
			return tmin;
		}
		internal override bool Overlaps(Vector2 p, float rad)
		{
			Vector2 c = Center, h = Half;
			float dx = Math.Max(Math.Abs(p.x - c.x) - h.x, 0f), dy = Math.Max(Math.Abs(p.y - c.y) - h.y, 0f);
			return dx * dx + dy * dy <= rad * rad;
		}
		internal override bool Overlaps(Collider2D other)
		{
			if (other is BoxCollider2D b) {
				Vector2 d = other.Center - Center, s = Half + b.Half;
				return Math.Abs(d.x) <= s.x && Math.Abs(d.y) <= s.y;
			}
			return other.Overlaps(this);
		}
	}

	public sealed class Rigidbody2D : Component
	{
		bool awake = true;
		Vector2 force, vel;

		public bool isKinematic { get; set; }
		public float gravityScale { get; set; } = 1f;
		public float mass { get; set; } = 1f;
		public Vector2 velocity { get { return vel; } set { vel = value; awake = true; } }

		public void AddForce(Vector2 f) { force += f; awake = true; }
		/// <summary>
		/// The position is ignored, so no torque is applied, unlike Unity, which adds torque when
		/// the point is off the centre of mass.
		/// </summary>
		public void AddForceAtPosition(Vector2 f, Vector2 position) { AddForce(f); }
		public void Sleep() { awake = false; vel = Vector2.zero; force = Vector2.zero; }
		public bool IsAwake() { return awake; }

		internal void Step(float dt)
		{
			// A kinematic body does not move at all in this stub, while Unity moves a kinematic
			// Rigidbody2D by its velocity.
			if (isKinematic || !awake) { force = Vector2.zero; return; }
			// Gravity is fixed at 9.81 downward times gravityScale, and no contacts are resolved,
			// so bodies pass through colliders; Unity uses Physics2D.gravity and resolves
			// collisions.
			vel += force / mass * dt + new Vector2(0f, -9.81f * gravityScale * dt);
			force = Vector2.zero;
			transform.position += (Vector3)(vel * dt);
		}
	}

	public static class Physics2D
	{
		public const int DefaultRaycastLayers = ~(1 << 2);

		static IEnumerable<Collider2D> Colliders(int layerMask)
		{
			return StandIn.LiveComponents().OfType<Collider2D>().Where(c => c.enabled && c.gameObject.activeInHierarchy && (layerMask & (1 << c.gameObject.layer)) != 0);
		}

		public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			Vector2 d = direction.normalized;
			var hits = new List<RaycastHit2D>();
			foreach (Collider2D c in Colliders(layerMask)) {
				float t = c.Cast(origin, d, distance, out Vector2 n);
				if (t >= 0f) hits.Add(new RaycastHit2D { collider = c, distance = t, point = origin + d * t, normal = n, fraction = float.IsInfinity(distance) ? 0f : t / distance });
			}
			int count = 0;
			foreach (RaycastHit2D h in hits.OrderBy(h => h.distance)) {
				if (count >= results.Length) break;
				results[count++] = h;
			}
			return count;
		}

		public static int LinecastNonAlloc(Vector2 start, Vector2 end, RaycastHit2D[] results, int layerMask = DefaultRaycastLayers)
		{
			return RaycastNonAlloc(start, end - start, results, (end - start).magnitude, layerMask);
		}

		public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
		{
			return Colliders(layerMask).FirstOrDefault(c => c.Overlaps(point, radius));
		}
	}

	public static partial class StandIn
	{
		static readonly HashSet<(Collider2D, Collider2D)> overlaps = new HashSet<(Collider2D, Collider2D)>();

		// Moves awake bodies under gravity and forces, then sends OnTriggerEnter2D to both sides of each new trigger overlap.
		static void PhysicsStep()
		{
			var all = LiveComponents().ToList();
			// Bodies move once per Step by the scaled frame time, unlike Unity's physics, which
			// runs at a fixed timestep.
			foreach (Rigidbody2D rb in all.OfType<Rigidbody2D>()) if (rb.gameObject.activeInHierarchy) rb.Step(FrameTime * Time.timeScale);
			var cols = all.OfType<Collider2D>().Where(c => c.enabled && c.gameObject.activeInHierarchy).ToList();
			var now = new HashSet<(Collider2D, Collider2D)>();
			var triggers = cols.Where(c => c.isTrigger).ToList();
			foreach (Collider2D a in cols) {
				Rigidbody2D body = a.attachedRigidbody;
				if (body == null) continue;
				// Only enter messages are sent; Unity also sends OnTriggerStay2D, OnTriggerExit2D
				// and OnCollision messages for solid contacts.
				foreach (Collider2D b in a.isTrigger ? cols : triggers)
					if (b != a && (a.isTrigger || b.isTrigger) && b.attachedRigidbody != body && a.Overlaps(b)) {
						var key = a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
						if (!now.Add(key) || overlaps.Contains(key)) continue;
						SendTo(a.gameObject, "OnTriggerEnter2D", b);
						SendTo(b.gameObject, "OnTriggerEnter2D", a);
					}
			}
			overlaps.Clear();
			overlaps.UnionWith(now);
		}
	}
}
