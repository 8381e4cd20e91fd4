/*
 * Keeps one piece of destructible terrain as a list of polygons and mirrors it in a static Farseer
 * body. Bool subtracts a hole polygon from each of the piece's polygons when the hole's bounding
 * box overlaps the piece's box, then simplifies and merges the result and marks the piece dirty.
 * CreateBody rebuilds the body from convex pieces only while dirty, so after cutting it must be
 * called for the physics to change. Tools walks a polygon's edges and reports each point where a
 * segment crosses one.
 */
using System.Diagnostics;
using System.Collections.Generic;
using UnityEngine;
using FarseerPhysics.Collision;
using FarseerPhysics.Common;
using FarseerPhysics.Common.PolygonManipulation;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common.Decomposition;
using Microsoft.Xna.Framework;

namespace Terrain
{
	// -----------------------------------------------------------------
	public class TerrainBody
	{
		/// <summary>
		/// True while _polys differs from the shapes in _body; the constructor sets it so the first
		/// CreateBody always builds.
		/// </summary>
		bool 							_dirty;
		Body							_body;
		List<Vertices> 					_polys;
		/// <summary>
		/// Only set in the constructor, so it keeps the original extent even after cuts remove
		/// area.
		/// </summary>
		AABB							_aabb;
			
		// -----------------------------------------------------------------
		public TerrainBody(List<Vertices> polys, AABB aabb)
		{
			_polys 	= polys;
			_aabb 	= aabb;
			
			_dirty = true;
			
			CreateBody();
		}
		
		// -----------------------------------------------------------------
		public void CreateBody()
		{
			if (!_dirty)
			{
				return;
			}

			if (_body != null) 
			{
				// The previous body is disposed before the new one is made, so a rebuild leaves
				// one body for this piece.
				_body.Dispose ();
			}

			_body = new Body(FSWorldComponent.PhysicsWorld);
			_body.BodyType = BodyType.Static;
			
			List<Vertices> decomposedPolys = new List<Vertices>();
			foreach (var poly in _polys)
			{
				// Polygons with fewer than three vertices are dropped. The rest are split into
				// convex pieces, because a Farseer PolygonShape must be convex.
				if (poly.Count >= 3) 
				{
					decomposedPolys.AddRange (FarseerPhysics.Common.Decomposition.CDTDecomposer.ConvexPartition(poly));
				}
			}
			
			foreach (var decompPoly in decomposedPolys)
			{
				PolygonShape pshape = new PolygonShape(decompPoly, 1.0f);
				var fixture = _body.CreateFixture(pshape);
				fixture.Friction = 1.0f;
			}
			
			_body.UserTag = "Terrain";
			_body.UserData = this;
			_body.CollisionCategories = Category.Cat2;
			// A CollidesWith of None means Farseer's category filter never lets another fixture
			// collide with this body.
			_body.CollidesWith = Category.None;
			_dirty 		= false;
		}
		
		// -----------------------------------------------------------------
		public void Clean()
		{
			// Destroy body
			_body.Dispose();
		}

		// -----------------------------------------------------------------
		public void Bool(Vertices hole, AABB aabb)
		{
			// Pieces whose box does not overlap the hole's box are left untouched and are not
			// marked dirty.
			if (AABB.TestOverlap(_aabb, aabb))
			{
				PolyClipError err;
				List<Vertices> outList = new List<Vertices>();

				foreach (var poly in _polys)
				{
					var results = YuPengClipper.Difference(poly, hole, out err);
					// On a clipper error the hole's vertices are logged, and whatever results came
					// back are still kept.
					if (err != PolyClipError.None)
					{
						EB.Debug.LogError("YuPeng reported {0} while processing node with aabb {1}", err, Misc.AABBToString(ref _aabb));
						foreach (var v in hole)
						{
							UnityEngine.Debug.Log("V: " + v);
						}
					}
					outList.AddRange(results);
				}

				_polys = outList;
				// The stored polygons are always the simplified and merged result, not raw clipper
				// output; the body is not rebuilt until CreateBody is called.
				_polys = Misc.SimplifyPolygons(_polys, 0.3f);
				_polys = Misc.MergeIdentical(_polys);

				_dirty = true;
			}
		}
		
		// -----------------------------------------------------------------
		public List<Vertices> Polys 
		{ 
			get { return (_polys); }
		}
		
		// -----------------------------------------------------------------
		public void DrawGizmos(Vector3 pos, Color color)
		{
			foreach (var poly in _polys)
			{
				Misc.DrawVerts(pos, poly, color, Vector3.zero, true);
			}
		}
	};
	
	// -----------------------------------------------------------------
	public class Tools 
	{
		// -----------------------------------------------------------------
		public delegate void RayCastCallback(FVector2  hit, FVector2 normal);

		// -----------------------------------------------------------------
		public static void DownProbe(FVector2 p0, FVector2 p1, Vertices poly, RayCastCallback fnCB)
		{
			// Edges are walked as (previous, current) pairs, starting with the closing edge from
			// the last vertex to the first. Only edges running toward smaller X are tested. Each
			// hit is reported at parameter t along p0→p1, with an upward normal.
			FVector2 p0Poly = poly[poly.Count-1];
			for (int i = 0;i < poly.Count;i++)
			{
				FVector2 p1Poly = poly[i];
				{
					float t, u;
					if (p1Poly.X < p0Poly.X && Misc.EBGLineIntersect(p0, p1, p0Poly, p1Poly, out t, out u))
					{
						fnCB(FVector2.Lerp(p0, p1, t), FVector2.UnitY);
					}
				}
				p0Poly = p1Poly;
			}
		}
		
				
		// -----------------------------------------------------------------
		public static void Raycast(FVector2 p0, FVector2 p1, Vertices poly, RayCastCallback fnCB)
		{
			// Like DownProbe, but every edge is tested. Hits are reported in edge order rather
			// than by distance, and always with UnitY as the normal.
			FVector2 p0Poly = poly[poly.Count-1];
			for (int i = 0;i < poly.Count;i++)
			{
				FVector2 p1Poly = poly[i];
				float t, u;
				if (Misc.EBGLineIntersect(p0, p1, p0Poly, p1Poly, out t, out u))
				{
					fnCB(FVector2.Lerp(p0, p1, t), FVector2.UnitY);
				}
				p0Poly = p1Poly;
			}
		}
	};
}
