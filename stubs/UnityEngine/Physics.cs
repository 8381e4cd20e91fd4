// Stand-in for UnityEngine's 3D physics queries: colliders as world boxes, rays and overlaps tested against them.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center, size = Vector3.one;
		public override Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return new Bounds(transform.TransformPoint(center), new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), Mathf.Abs(size.z * s.z)));
			}
		}
	}


	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public override Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return new Bounds(transform.TransformPoint(center), Vector3.one * radius * 2f * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))));
			}
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f, height = 2f;
		public int direction = 1;
		public override Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale, size = new Vector3(radius * 2f, radius * 2f, radius * 2f);
				size[direction] = Mathf.Max(height, radius * 2f);
				return new Bounds(transform.TransformPoint(center), Vector3.Scale(size, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z))));
			}
		}
	}

	public class Rigidbody : Component
	{
		public bool isKinematic;
	}

	public struct Bounds
	{
		public Vector3 center, extents;
		public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
		public Vector3 size { get { return extents * 2f; } }
		public Vector3 min { get { return center - extents; } }
		public Vector3 max { get { return center + extents; } }
		public void Encapsulate(Vector3 p)
		{
			Vector3 a = Vector3.Min(min, p), b = Vector3.Max(max, p);
			center = (a + b) * 0.5f;
			extents = (b - a) * 0.5f;
		}
		public bool IntersectRay(Ray r, out float distance)
		{
			float t0 = 0f, t1 = float.MaxValue;
			Vector3 lo = min, hi = max;
			for (int i = 0; i < 3; i++)
			{
				float o = r.origin[i], d = r.direction[i];
				if (Mathf.Abs(d) < 1e-8f)
				{
					if (o < lo[i] || o > hi[i]) { distance = 0f; return false; }
					continue;
				}
				float a = (lo[i] - o) / d, b = (hi[i] - o) / d;
				if (a > b) { float t = a; a = b; b = t; }
				t0 = Mathf.Max(t0, a);
				t1 = Mathf.Min(t1, b);
				if (t0 > t1) { distance = 0f; return false; }
			}
			distance = t0;
			return true;
		}
	}

	public struct Ray
	{
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
	}

	public class Collision
	{
	}

	public struct RaycastHit
	{
		public Collider collider;
	}

	public static class Physics
	{
		static List<Collider> Live(int mask)
		{
			List<Collider> l = new List<Collider>();
			foreach (GameObject g in Engine.scene)
				if (g.activeInHierarchy && (mask & 1 << g.layer) != 0)
					foreach (Component c in g.components)
						if (c is Collider && ((Collider)c).enabled && !c.dead) l.Add((Collider)c);
			return l;
		}
		/// <summary>
		/// Tests only each collider's axis-aligned world box, and a ray starting inside a box hits
		/// it at distance 0, unlike Unity, which tests true shapes and skips colliders a ray starts
		/// in.
		/// </summary>
		public static bool Raycast(Ray ray, out RaycastHit hit, float distance, int layerMask = -1)
		{
			hit = new RaycastHit();
			foreach (Collider c in Live(layerMask))
			{
				float d;
				if (c.bounds.IntersectRay(ray, out d) && d <= distance && (hit.collider == null || d < distance))
				{
					distance = d;
					hit.collider = c;
				}
			}
			return hit.collider != null;
		}
		/// <summary>
		/// Compares with world boxes, not true shapes, and has no layer mask, so every layer
		/// counts.
		/// </summary>
		public static Collider[] OverlapSphere(Vector3 p, float r)
		{
			List<Collider> l = new List<Collider>();
			foreach (Collider c in Live(-1))
			{
				Bounds b = c.bounds;
				Vector3 q = Vector3.Max(b.min, Vector3.Min(b.max, p));
				if ((q - p).sqrMagnitude <= r * r) l.Add(c);
			}
			return l.ToArray();
		}
	}
}
