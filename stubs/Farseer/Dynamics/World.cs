// Stand-in for Farseer's World: keeps bodies, steps them by velocity and gravity (stopping them at what they collide
// with), tracks contacts with their events, and answers ray, box and point queries against the fixtures.
using System;
using System.Collections.Generic;
using FarseerPhysics.Collision;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
	public class World
	{
		public FVector2 Gravity;
		internal List<Body> BodyList = new List<Body>();
		public ContactManager ContactManager = new ContactManager();
		List<Contact> _contacts = new List<Contact>();

		public World(FVector2 gravity)
		{
			Gravity = gravity;
		}

		public void RemoveBody(Body body)
		{
			BodyList.Remove(body);
			body.World = null;
		}

		public void Step(float dt)
		{
			foreach (Contact c in _contacts) c.Touched = false;
			foreach (Body b in BodyList.ToArray())
			{
				if (b.World != this || !b.Enabled || b.BodyType == BodyType.Static) continue;
				if (b.BodyType == BodyType.Dynamic)
				{
					if (!b.IgnoreGravity) b.LinearVelocity += Gravity * (b.GravityScale * dt);
					b.LinearVelocity += b.Force * (dt * b.InvMass);
					b.LinearVelocity *= 1f / (1f + dt * b.LinearDamping);
				}
				b.Force = FVector2.Zero;
				if (!b.FixedRotation) b.Rotation += b.AngularVelocity * dt;
				// In this stub each axis moves on its own, X first, and only the moving dynamic
				// body is stopped; others are never pushed, and a kinematic body passes through
				// everything. Farseer instead resolves contacts with its solver, where kinematic
				// bodies push dynamic ones.
				Move(b, new FVector2(b.LinearVelocity.X * dt, 0f));
				Move(b, new FVector2(0f, b.LinearVelocity.Y * dt));
			}
			foreach (Body b in BodyList.ToArray())
			{
				if (b.World == this && b.BodyType != BodyType.Static) Touching(b, FVector2.Zero);
			}
			foreach (Contact c in _contacts.ToArray())
			{
				if (c.Touched) continue;
				_contacts.Remove(c);
				c.FixtureA.Body.FireSeparation(c.FixtureA, c.FixtureB);
				c.FixtureB.Body.FireSeparation(c.FixtureB, c.FixtureA);
			}
			foreach (Body b in BodyList) b.ContactList = null;
			foreach (Contact c in _contacts)
			{
				Body a = c.FixtureA.Body, o = c.FixtureB.Body;
				a.ContactList = new ContactEdge { Contact = c, Next = a.ContactList };
				o.ContactList = new ContactEdge { Contact = c, Next = o.ContactList };
			}
		}

		// Moves b by d; a dynamic body stops short of a fixture it newly runs into (unless the contact was refused),
		// bouncing by the restitution and losing sliding speed by the friction.
		void Move(Body b, FVector2 d)
		{
			FVector2 old = b.Position;
			b.Position = old + d;
			if (d == FVector2.Zero || b.BodyType != BodyType.Dynamic) return;
			Contact hit = Touching(b, d);
			if (hit == null) return;
			float free = 0f, blocked = 1f;
			for (int k = 0; k < 5; k++)
			{
				float mid = (free + blocked) * 0.5f;
				b.Position = old + d * mid;
				if (hit.FixtureA.Overlaps(hit.FixtureB)) blocked = mid;
				else free = mid;
			}
			b.Position = old + d * free;
			float e = Math.Max(hit.FixtureA.Restitution, hit.FixtureB.Restitution);
			FVector2 v = b.LinearVelocity;
			bool alongX = d.X != 0f;
			float vn = alongX ? v.X : v.Y, vt = alongX ? v.Y : v.X;
			float dv = Math.Abs(vn) * (1f + e);
			vn = Math.Abs(vn) > 1f ? -vn * e : 0f;
			vt -= Math.Sign(vt) * Math.Min(Math.Abs(vt), hit.Friction * dv);
			b.LinearVelocity = alongX ? new FVector2(vn, vt) : new FVector2(vt, vn);
		}

		// Marks the contacts of b's fixtures that overlap now; returns an enabled one that the move d has just begun.
		Contact Touching(Body b, FVector2 d)
		{
			Contact hit = null;
			foreach (Fixture fa in b.FixtureList.ToArray())
			{
				foreach (Body o in BodyList.ToArray())
				{
					foreach (Fixture fb in o.FixtureList.ToArray())
					{
						if (!Collides(fa, fb) || !fa.Overlaps(fb)) continue;
						FVector2 p = b.Position;
						b.Position = p - d;
						bool was = d == FVector2.Zero || fa.Overlaps(fb);
						b.Position = p;
						Contact c = Touch(fa, fb);
						if (c.Enabled && !was) hit = c;
					}
				}
			}
			return hit;
		}

		bool Collides(Fixture a, Fixture b)
		{
			Body x = a.Body, y = b.Body;
			return x != y && x.World == this && y.World == this && x.Enabled && y.Enabled
				&& (x.BodyType == BodyType.Dynamic || y.BodyType == BodyType.Dynamic) && !x.Ignored.Contains(y)
				&& ((a.CollidesWith & b.CollisionCategories) != 0 || (b.CollidesWith & a.CollisionCategories) != 0);
		}

		Contact Touch(Fixture a, Fixture b)
		{
			Contact c = _contacts.Find(x => (x.FixtureA == a && x.FixtureB == b) || (x.FixtureA == b && x.FixtureB == a));
			if (c == null)
			{
				c = new Contact(a, b);
				_contacts.Add(c);
				c.Enabled = a.Body.FireCollision(a, b, c) & b.Body.FireCollision(b, a, c);
			}
			c.Touched = true;
			return c;
		}

		public void RayCast(RayCastCallback callback, FVector2 point1, FVector2 point2)
		{
			List<KeyValuePair<float, Fixture>> hits = new List<KeyValuePair<float, Fixture>>();
			List<FVector2> normals = new List<FVector2>();
			foreach (Body b in BodyList)
			{
				if (!b.Enabled) continue;
				foreach (Fixture f in b.FixtureList)
				{
					float t;
					FVector2 n;
					if (f.Shape.RayCast(b.Xf, point1, point2, out t, out n) && t <= 1f)
					{
						hits.Add(new KeyValuePair<float, Fixture>(t, f));
						normals.Add(n);
					}
				}
			}
			int[] order = new int[hits.Count];
			for (int i = 0; i < order.Length; i++) order[i] = i;
			// This stub hands hits to the callback nearest first, and a return of 0 ends the query
			// at once. Farseer, like Box2D, reports hits in no set order, so there a callback has
			// to clip with its return value to find the nearest.
			Array.Sort(order, (i, j) => hits[i].Key.CompareTo(hits[j].Key));
			float max = 1f;
			foreach (int i in order)
			{
				float t = hits[i].Key;
				if (t > max) break;
				float r = callback(hits[i].Value, point1 + (point2 - point1) * t, normals[i], t);
				if (r == 0f) return;
				if (r > 0f && r < max) max = r;
			}
		}

		public void QueryAABB(Func<Fixture, bool> callback, ref AABB aabb)
		{
			foreach (Body b in BodyList.ToArray())
			{
				if (!b.Enabled) continue;
				foreach (Fixture f in b.FixtureList)
				{
					if (AABB.TestOverlap(f.WorldAABB(), aabb) && !callback(f)) return;
				}
			}
		}

		public Fixture TestPoint(FVector2 point)
		{
			foreach (Body b in BodyList)
			{
				if (!b.Enabled) continue;
				foreach (Fixture f in b.FixtureList)
				{
					if (f.Shape.TestPoint(b.Xf, point)) return f;
				}
			}
			return null;
		}
	}
}
