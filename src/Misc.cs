using System.Collections.Generic;
using System.Collections;

using UnityEngine;
using Transform = UnityEngine.Transform;
using EB.Sparx;

using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision;
using FarseerPhysics.Common;
using FarseerPhysics.Common.PolygonManipulation;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Factories;

using Microsoft.Xna.Framework;  // We make extensive use of Microsoft.Xna.Framework.FVector2 



/// <summary>
/// Miscellaneous helper functions for this acid-geometry heavy version
/// of the Polywars game.
/// </summary>
public static class Misc
{
	public const float _fDEG_TO_RAD = Mathf.Deg2Rad;
	public const float _fRAD_TO_DEG = Mathf.Rad2Deg;

	public delegate void FixtureRangeQueryCallback(Fixture f);




	public static bool IsPhone() {
		return false; }


	public static bool IsTablet() {
		return false; }


	public static bool IsRetina() {
		return false; }


	public static bool IsSlow() {
		return false; }


	public const Category CollisionCategory_Player					= Category.Cat1;
	public const Category CollisionCategory_Terrain					= Category.Cat2;
	public const Category CollisionCategory_PhysicsDamage			= Category.Cat3;
	public const Category CollisionCategory_Projectile				= Category.Cat5;
	public const Category CollisionCategory_Projectile2				= Category.Cat6;
	public const Category CollisionCategory_SideBarrier				= Category.Cat7;

	public const Category CollisionCategory_Crate					= Category.Cat9;
	public const Category CollisionCategory_Loot					= Category.Cat10;


	// Default scene layering
	public const float PlayerZ										= 0f;
	public const float TerrainZ										= 10f;
	public const float LootZ										= -20f;
	public const float ProjectileZ									= -10f;
	public const float BeamZ										= -30f;
	public const float PlayerHUDZ									= -60f;

	

	
	/// <summary>
	/// Utility function that creates player attributes (qualities)
	/// of the player being created for this network session.  These
	/// will be used in the creation of the Polywars player 'avatar';
	/// </summary>
	/// <returns>The created attributes.</returns>
	public static System.Collections.Hashtable CreatePlayerAttributes()
	{
		System.Collections.Hashtable att = new System.Collections.Hashtable();


		CharacterManager.Instance.SerializeRecipe(att);


		// Individual character name
		att["name"] = EB.Sparx.Hub.Instance.LoginManager.LocalUser.Name;


		att["level"] = Profile.Instance.Level;

		att["hofp"] = Profile.Instance.HoFPoints;

		int power = 5;
		att["power"] = power;

		// 1 only when reachable over the local network; 0 for carrier data or no connection.
		att[ "wifi"] = Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork ? 1 : 0;

		return att;
	}







	public static System.Collections.Hashtable CreateDefaultSearchAttributes()
	{
		System.Collections.Hashtable att = new System.Collections.Hashtable();

		att[GameAttributes.AttributeType.Version] = GameAttributes.GetDefault(GameAttributes.AttributeType.Version);

		return att; 
	}

	
	public static System.Collections.Hashtable CreateDefaultAttributes()
	{
		return GameAttributes.CreateDefault(GameAttributes.ModeType.MP);
	}






	/// <summary>
	/// Utility function that creates attributes of a bot character player list.
	/// This is for situation where the user wants to play a single player game.
	/// This flags the character player entry as a bot, which means that the display
	/// won't show it as a friend even if this device is friends with this user.
	/// Otherwise the effect is identical to a regular player timelapse, so the bots
	/// can step into the sim just like any other player.
	/// </summary>
	/// <param name="name">The character name </param>
	/// <returns>The Created attributes</returns>
	public static System.Collections.Hashtable CreateAIPlayerAttributes( string name )
	{
		System.Collections.Hashtable att = new System.Collections.Hashtable();

		CharacterManager.Instance.SerializeRecipe(att, CharacterDB.GetRandomRecipe());

		att["name"] = name;
		// The bot takes the local profile's level.
		att["level"] = Profile.Instance.Level;

		att["ai"] = true;		// Will be a bot

		return att;
	}

	public static void DisplayGameAttributes(EB.Sparx.Game game, float buttonSize)
	{
		bool isHost = game.LocalPlayer.IsHost;

		foreach (DictionaryEntry entry in game.Attributes)
		{
			GUILayout.BeginHorizontal();
			
			GUILayout.Label(entry.Key + ":", GUILayout.Width(100));
			
			GUI.enabled = isHost;
			
			GameAttributes.AttributeType type = GameAttributes.GetAttribute(entry.Key.ToString());
			string[] values = GameAttributes.GetValues(type);
			string value = entry.Value.ToString();

			// Can't set the mode, once it's sent it's locked in
			if (type == GameAttributes.AttributeType.Mode)
			{
				GUI.enabled = false;
			}

			// A current value missing from values gives -1, which shows no selection.
			int last = System.Array.IndexOf(values, value);
			
			// Rows = values.Length / 4 + 1, so 6 values give 2 rows and 4 values give 2 rows with
			// one empty.
			int value_index = GUILayout.SelectionGrid(last, values, 4, GUILayout.MinHeight(buttonSize *(values.Length /4 +1) ) );
			
			// Only the host can change values, and at most one attribute is sent per call.
			// GUI.enabled and the horizontal group are closed before leaving the loop so Begin/End
			// stay balanced.
			if (isHost && last != value_index)
			{
				game.SetAttributes(new Hashtable() { { entry.Key, values[value_index] } });
				GUI.enabled = true;
				GUILayout.EndHorizontal();
				break;
			}
			
			GUI.enabled = true;
			
			GUILayout.EndHorizontal();
		}
	}



	
	public static Mesh MakeQuadMesh(float xmin,float ymin,float xmax,float ymax) {
		
		Mesh m = new Mesh();
		
		m.vertices = new Vector3[] {
			new Vector3(xmin,ymin,0), 
			new Vector3(xmin,ymax,0),
			new Vector3(xmax,ymax,0),
			new Vector3(xmax,ymin,0)
		};

		
		m.uv = new Vector2[] {
			new Vector2(0,0),
			new Vector2(0,1),
			new Vector2(1,1),
			new Vector2(1,0)
		};
		
		// (0,1,3) and (1,2,3) run clockwise with x right and y up, which Unity draws as front
		// faces. The UVs map the min corner to (0,0) and the max corner to (1,1).
		m.triangles = new int[] { 0,1,3, 1,2,3 }; 
		
		return m;
	}



	
		
	public static Mesh MakeCircleMesh( float radius, int segs) {
		
		Mesh m = new Mesh();
		
		var verts = new Vector3[segs+1];
		var uvs = new Vector2[segs+1];
		var triangles = new int[segs*3];
		
		// cs holds the sine and sn the cosine of theta. The rotation below relies on that pairing.
		float theta = (360f / segs) * Mathf.Deg2Rad;
		float cs = Mathf.Sin(theta);
		float sn = Mathf.Cos(theta);
		
		float x = 1;
		float y = 0;
		int i;
		// Each step rotates (x, y) counter-clockwise by theta, which avoids a sin/cos per vertex;
		// rounding builds up slightly over many segments. Example: segs = 4 gives (r,0), (0,r),
		// (-r,0), (0,-r), then the centre at index 4.
		for( i = 0; i < segs; i++ ) {
			verts[i] = new Vector3(x*radius,y*radius,0);
			uvs[i] = new Vector2(x*0.5f + 0.5f, y*0.5f + 0.5f);
			
			float t = x*sn - y*cs;
			y = x*cs + y*sn;
			x = t;
			
			int ii = i*3;
			// Each triangle is (next, current, centre), which is clockwise with x right and y up,
			// the same as the quad. segs below 3 gives no triangle with area.
			triangles[ii+0] = (i+1) % segs;
			triangles[ii+1] = (i+0) % segs;
			triangles[ii+2] = segs;
		}
		verts[i] = Vector3.zero;
		uvs[i] = new Vector2(0.5f,0.5f);
		
		m.vertices = verts;
		m.triangles = triangles;
		m.uv = uvs;
		return m;
	}



	
	
	/// <summary>
	/// Searches for Objects wUsing the names.  Case sensitive, partial
	/// match search.
	/// </summary>
	/// <returns>The objects.</returns>
	/// <param name="obj">Object.</param>
	/// <param name="name">Name.</param>
	public static GameObject[] GetObjects(GameObject obj, string name) {
		
		List<GameObject> list = new List<GameObject>();

		if( obj == null ) {
			return list.ToArray(); }

		// The search is depth-first, root before children, and includes obj itself. Matching is
		// partial and case-sensitive.
		if( obj.name.Contains(name) ) {
		    list.Add(obj);
		}

	    foreach( Transform child in obj.transform) {
			list.AddRange( GetObjects(child.gameObject, name) );
        }
		
		return list.ToArray();
	}



	/// <summary>
	/// Searches for a contiained GameObject.  Partial, case
	/// sensitive name search, the first matching object that
	/// contains the search string is returned.
	/// </summary>
	/// <returns>The object.</returns>
	/// <param name="obj">Object.</param>
	/// <param name="name">Name.</param>
	public static GameObject GetObject(GameObject obj, string name) {
		return GetObject(obj, name, false); }



	/// <summary>
	/// Recursive search for contained objects (transform children).
	/// The first object that exactly matches the string is returned.
	/// </summary>
	public static GameObject GetObjectExactMatch(GameObject obj, string name) {
		return GetObject(obj, name, true); }



	/// <summary>
	/// Gets the first named object in the object tree,  name search
	/// can be full or partial match.
	/// </summary>
	/// <returns>The object.</returns>
	/// <param name="obj">Object.</param>
	/// <param name="name">Name.</param>
	/// <param name="bExactMatch">If set to <c>true</c> b exact match.</param>
	public static GameObject GetObject(GameObject obj, string name, bool bExactMatch) {
		
		if (obj == null) {
			return null; }


		if( bExactMatch == false ) {
			if( obj.name.Contains (name) ) {
	    		return obj; }

		} else {
			if( obj.name == name ) {
	    		return obj; }
		}

	    foreach( Transform child in obj.transform) {

			GameObject go = GetObject (child.gameObject, name, bExactMatch);
	
			if( go != null ) {
				return go; }
        }

	    return null;
	}

	
	



	
	public static T FindOrAdd<T>(GameObject root) where T : Component
	{
		T component = root.GetComponent<T>();
		// Unity's bool conversion treats a destroyed component as missing.
		if (!component)
		{
			return root.AddComponent<T>();
		}
		return component;
	}

	
	public static T FindInTreeOrAdd<T>(GameObject root) where T : Component
	{
		// This searches root and its children, but a missing component is added to root itself.
		T component = root.GetComponentInChildren<T>();
		if (!component)
		{
			return root.AddComponent<T>();
		}
		return component;
	}



	/// <summary>
	/// Computes the AA bounding box of the specified Vertices object.
	/// The AABB is in terms of lower bound (min x,y) and  upper bound
	/// (max x,y).
	/// </summary>
	/// <returns>The A ABB.</returns>
	/// <param name="vertices">Vertices.</param>
	public static AABB ComputeAABB(Vertices vertices)
	{
        // At least one vertex is required; an empty Vertices throws here.
        FVector2 min = vertices[0];
        FVector2 max = min;

        for (int i = 1; i < vertices.Count; ++i)
        {
            min = FVector2.Min(min, vertices[i]);
            max = FVector2.Max(max, vertices[i]);
        }

        return new AABB(min, max);
	}


	/// <summary>
	/// Draws the vertices and connects them to form a polygon.  You can
	/// change color and whether the polygon is drawn as a dashed or continuous
	/// line.  This is a debugging function.
	/// </summary>
	public static void DrawVerts(Transform t, Vertices v, Color color, Vector3 offset, bool alternate)
	{
		if (v == null)
		{
			return; }

		for (int i = 0; i < v.Count; i++)
		{
			Vector3 from = t.TransformPoint(v[i].ToVector3()) + offset;
			// The modulo closes the polygon with an edge from the last vertex back to the first.
			Vector3 to = t.TransformPoint(v[(i + 1) % v.Count].ToVector3()) + offset;

			if (alternate)
			{
				if (i %2==0)
				{
					Debug.DrawLine(from, to, color);
				}
				else
				{
					// Odd edges are drawn black and 5 units along -z, so the dashed pattern stands
					// apart from the even edges.
					Debug.DrawLine( from + Vector3.back * 5, to + Vector3.back*5, Color.black );
				}
			}
			else
			{
				Debug.DrawLine(from, to, color);
			}
		}
	}



	/// <summary>
	/// Draws the vertices and connects them to form a polygon.  You can
	/// change color and whether the polygon is drawn as a dashed or continuous
	/// line.  This is a debugging function.
	/// </summary>
	public static void DrawVerts(Transform t, Vertices v, Color colorstart, Color colorend, Vector3 offset, bool alternate)
	{
		if (v == null)
		{
			return; }

		Color cc = colorstart;
		// dc is colorend divided by the edge count, not a blend step, so the last edge gets
		// colorstart + colorend * (n - 1) / n. Example: 4 edges starting from black with a white
		// end finish at 0.75 white.
		Color dc = (colorend / (float)v.Count);

		for (int i = 0; i < v.Count; i++)
		{
			Vector3 from = t.TransformPoint(v[i].ToVector3()) + offset;
			Vector3 to = t.TransformPoint(v[(i + 1) % v.Count].ToVector3()) + offset;

			if (alternate)
			{
				if (i %2 == 0) {
					Debug.DrawLine(from, to, cc);
				} else {
					Debug.DrawLine(from, to, Color.black);
				}
			}
			else
			{
				Debug.DrawLine(from, to, cc);
			}

			cc += dc;
		}
	}



	/// <summary>
	/// Draws the vertices and connects them to form a polygon.  You can
	/// change color and whether the polygon is drawn as a dashed or continuous
	/// line.  This is a debugging function.
	/// </summary>
	public static void DrawVerts(Vector3 pos, Vertices v, Color color, Vector3 offset, bool alternate)
	{
		if (v == null)
		{
			return; }

		Color color2 = color * 0.5f;
		Vector3 depthoffset = Vector3.back;

		for (int i = 0; i < v.Count; i++)
		{
			Vector3 from = v[i].ToVector3() + pos + offset;
			Vector3 to = v[(i + 1) % v.Count].ToVector3() + pos + offset;

			if (alternate)
			{
				if (i %2 == 0) {
					Debug.DrawLine(from + depthoffset, to + depthoffset, color);
				} else {
					Debug.DrawLine(from + depthoffset, to + depthoffset, color2);
				}

				// In alternate mode each edge moves 0.1 further along -z. The non-alternate path
				// uses no depth offset.
				depthoffset.z -= 0.1f;		// Decrease weight with depth
			}
			else
			{
				Debug.DrawLine(from, to, color);
			}
		}
	}




	public static bool RayCastForClosest(Vector3 start, Vector3 dir, out Vector3 hitPoint, out Vector3 hitNormal, out Fixture hitFixture, Body ignoreBody)
	{
		FVector2 hitPoint_, hitNormal_;

		bool ret = RayCastForClosest(FSHelper.Vector3ToFVector2(start), FSHelper.Vector3ToFVector2(dir), out hitPoint_, out hitNormal_, out hitFixture, ignoreBody);

		hitPoint  = hitPoint_.ToVector3();
		hitNormal = hitNormal_.ToVector3();

		return ret;
	}



	public static bool RayCastForClosest(FVector2 start, FVector2 dir, out FVector2 hitPoint, out FVector2 hitNormal, out Fixture hitFixture, Body ignoreBody)
	{
		World physWorld = FSWorldComponent.PhysicsWorld;

		bool hit = false;
		FVector2 anonHitPoint = FVector2.Zero;
		FVector2 anonHitNormal = FVector2.Zero;
		Fixture anonFixture = null;


		RayCastCallback cb = delegate(Fixture fixture, FVector2 point, FVector2 normal, float fraction)
		{
			if ((fixture.Body == ignoreBody) == false
			&&  fixture.Body.UserTag != "NoRay")
			{
				hit = true;
				anonHitPoint = point;
				anonHitNormal = normal;
				anonFixture = fixture;

				// Returning the fraction clips the ray to this hit, so later callbacks only report
				// nearer fixtures and the last one stored is the closest. Returning -1 skips the
				// fixture and lets the ray continue.
				return fraction;
			}
			else
				return -1;
		};


		// dir is a displacement, not a unit vector. The ray ends at start + dir, so its length
		// limits the range.
		physWorld.RayCast(cb, start, start + dir);

		hitNormal = anonHitNormal;
		hitPoint = anonHitPoint;
		hitFixture = anonFixture;		

		return hit;
	}






	public static bool RayCast(Vector3 start, Vector3 dir, out Vector3 hitPoint, out Vector3 hitNormal, out Fixture hitFixture, Body ignoreBody)
	{
		FVector2 hitPoint_, hitNormal_;

		bool ret = RayCast(FSHelper.Vector3ToFVector2(start), FSHelper.Vector3ToFVector2(dir), out hitPoint_, out hitNormal_, out hitFixture, ignoreBody);

		hitPoint  = hitPoint_.ToVector3();
		hitNormal = hitNormal_.ToVector3();

		return ret;
	}





	public static bool RayCast(FVector2 start, FVector2 dir, Body ignoreBody)
	{
		FVector2 hitPoint, hitNormal;
		Fixture hitFixture;

		return RayCast(start, dir, out hitPoint, out hitNormal, out hitFixture, ignoreBody);
	}


	public static bool RayCast(FVector2 start, FVector2 end, Category castAgainstCategories)
	{
		World physWorld = FSWorldComponent.PhysicsWorld;

		bool hit = false;


		RayCastCallback cb = delegate(Fixture fixture, FVector2 hitPoint, FVector2 hitNormal, float fraction)
		{
			// Any overlap between the fixture's categories and the mask ends the cast. ignoreBody
			// and the "NoRay" tag are not checked here.
			if ((fixture.CollisionCategories & castAgainstCategories) != 0)
			{
				hit = true;
				return 0;
			}
			else
				return -1;
		};


		physWorld.RayCast(cb, start, end);


		return hit;
	}


	/// <summary>
	/// This stays in effect for every later call of the body-ignoring RayCast until it is cleared.
	/// RayCastForClosest and the category overload don't read it.
	/// </summary>
	public static bool IgnoreDynamicBodiesInRayCast { private get; set; }


	public static bool RayCast(FVector2 start, FVector2 dir, out FVector2 hitPoint, out FVector2 hitNormal, out Fixture hitFixture, Body ignoreBody)
	{
		World physWorld = FSWorldComponent.PhysicsWorld;

		bool hit = false;
		FVector2 anonHitPoint  = FVector2.Zero;
		FVector2 anonHitNormal = FVector2.Zero;
		Fixture anonFixture    = null;


		// The cast ends at the first fixture reported, which need not be the nearest one along the
		// ray. Use RayCastForClosest when distance matters.
		RayCastCallback cb = delegate(Fixture fixture, FVector2 point, FVector2 normal, float fraction)
		{
			if (fixture.Body.BodyType == BodyType.Dynamic && IgnoreDynamicBodiesInRayCast) return -1;

			if ((fixture.Body == ignoreBody) == false
			&&  fixture.Body.UserTag != "NoRay")
			{
				hit = true;
				anonHitPoint = point;
				anonHitNormal = normal;
				anonFixture = fixture;

				// Ray will stop here
				return 0;
			}
			else
				return -1;
		};


		physWorld.RayCast(cb, start, start + dir);

		hitNormal = anonHitNormal;
		hitPoint = anonHitPoint;
		hitFixture = anonFixture;		

		return hit;
	}




	public static bool TestPoint(FVector2 p, Fixture ignoreFixture)
	{
		var world = FSWorldComponent.PhysicsWorld;

		Fixture fixture = world.TestPoint(p);

		// World.TestPoint yields one fixture. If that fixture is ignoreFixture, the result is
		// false even when another fixture covers p.
		return fixture != null && fixture != ignoreFixture;
	}





	public static void DrawRaycastGizmos()
	{
		Gizmos.color = Color.magenta;

		// Colours step from magenta toward white. With no hits the loop draws nothing.
		Color kIncr = (Color.white - Color.magenta) / _DEBUG_RAYHITS.Count;

		foreach (FVector2 hit in _DEBUG_RAYHITS)
		{
			Gizmos.DrawSphere(hit.ToVector3(), 0.5f);
			Gizmos.color += kIncr;
		}
	}
	static List<FVector2> _DEBUG_RAYHITS = new List<FVector2>();




	public enum PointSegResult {
		kLeft				= 0,
		kRight				= 1,
		kCollinearFwd		= 2,
		kCollinearBkwd		= 3
	}


	public enum VertexSense {
		kConvex				= 0,
		kReflex				= 1,
		kCollinear			= 2,
		kDoubleBack			= 3
	}


	public enum Winding {
		kCCW				= 0,
		kCW					= 1
	}



	public static List<Vector3> FromMesh(Mesh m, bool bForceWinding, Winding eWinding = Winding.kCCW) {
		List<Vector3> verts = new List<Vector3>(m.vertexCount);

		foreach(Vector3 v in m.vertices) {
			// y is dropped so the contour lies in the x-z plane that ClassifyContour measures.
			// Reversing then gives the requested winding.
			verts.Add(new Vector3(v.x,0, v.z)); }

		if( bForceWinding ) {
			if( ClassifyContour(verts) != eWinding ) {
				verts.Reverse(); }}

		return verts; 
	}



	/* For now, we're asuming CCW is the default Vertex order for FPO's */
	public static Winding ClassifyContour(List<Vector3> vtx) {
		float sum = 0;
		int jj = vtx.Count-1;
		for( int ii = 0; ii < vtx.Count; ii++ ) {
			Vector3 v0 = vtx[jj];
			Vector3 v1 = vtx[ii];
			// The sum is minus twice the signed area in the x-z plane, with z as the up axis.
			// Example: the square (0,0),(1,0),(1,1),(0,1) as (x,z) sums to -2, so kCCW. A zero
			// sum, including from empty or degenerate contours, reports kCW.
			sum += (v1.x - v0.x) * (v1.z + v0.z);
			jj = ii; }

		return sum < 0 ? Winding.kCCW : Winding.kCW; }



	/// <summary>
	/// Given a Point as an FVector2 and an AABB in local space and the
	/// world position of the AABB, returns the closest point on the AABB
	/// to the point.  If the point is already within the AABB, that point
	/// is returned.
	/// </summary>
	/// <returns>The point on aabb.</returns>
	/// <param name="p">P.</param>
	/// <param name="aabb">Aabb.</param>
	/// <param name="aabbPos">Aabb position.</param>
	public static FVector2 ClosestPointOnAABB(FVector2 p, AABB aabb, FVector2 aabbPos) {
		
		// aabb is a struct copy, so shifting it into world space leaves the caller's box
		// unchanged.
		aabb.LowerBound += aabbPos;
		aabb.UpperBound += aabbPos;

		
		if (p.X < aabb.LowerBound.X)
			p.X = aabb.LowerBound.X;
		else if (p.X > aabb.UpperBound.X)
			p.X = aabb.UpperBound.X;
		
		
		if (p.Y < aabb.LowerBound.Y)
			p.Y = aabb.LowerBound.Y;
		else if (p.Y > aabb.UpperBound.Y)
			p.Y = aabb.UpperBound.Y;
		
		return p;
	}



	/// <summary>
	/// Given a Point as an FVector2 and an AABB in World Space, returns
	/// the closest point on the AABB to the point.  If the point is already
	/// within the AABB, it is returned.
	/// </summary>
	/// <returns>The on aabb.</returns>
	/// <param name="p">P.</param>
	/// <param name="aabb">Aabb.</param>
	public static FVector2 ClosestPointOnAABB( FVector2 p, AABB aabb ) {
		
		if (p.X < aabb.LowerBound.X)
			p.X = aabb.LowerBound.X;
		
		else if (p.X > aabb.UpperBound.X)
			p.X = aabb.UpperBound.X;
		
		if (p.Y < aabb.LowerBound.Y)
			p.Y = aabb.LowerBound.Y;
		else if (p.Y > aabb.UpperBound.Y)
			p.Y = aabb.UpperBound.Y;
		
		return p; }





	/// <summary>
	/// Given a GameObject, which may be a recipe (no physics body) or 
	/// a Farseer GameObject with physics bodies, this finds the physics
	/// body that may or may not exist.
	/// </summary>
	/// <returns>The body.</returns>
	/// <param name="gameObject">Game object.</param>
	public static Body DiscoverBody(GameObject gameObject) {
		
		Body body = null;
		
		// FSBodyComponent takes priority over SimplePhysicsObject. If neither is present, an error
		// is logged and null returned.
		FSBodyComponent fsbody = gameObject.GetComponent<FSBodyComponent>();
		if (fsbody != null) {
			body = fsbody.PhysicsBody;
			
		}	else {
			SimplePhysicsObject spo = gameObject.GetComponent<SimplePhysicsObject>();
			if (spo != null) {
				body = spo.PhysicsBody;
				
			}	else {
				EB.Debug.LogError("I don't know how to get the Physics Body in object " + gameObject.name); }}
		
		return body; }





	/// <summary>
	/// Given a direction, determines the quaternion that will rotate
	/// it to a direction vector.
	/// </summary>
	/// <returns>The quat.</returns>
	/// <param name="dir">Dir.</param>
	public static Quaternion DirectionToQuat(Vector3 dir) {
		// This rotates about z only. A zero dir gives Atan2(0,0) = 0, the identity.
		return Quaternion.Euler(0f, 0f, Mathf 
		            .Atan2(dir.y, dir.x) * Mathf.Rad2Deg); }




	private static void ComputeAABB(out AABB aabb, Vertices poly)
	{
        // At least one vertex is required, as in the public overload.
        FVector2 min = poly[0];
        FVector2 max = min;

        for (int i = 1; i < poly.Count; ++i)
        {
            FVector2 value = poly[i];
            min = FVector2.Min(min, value);
            max = FVector2.Max(max, value);
        }

        aabb.LowerBound = min;
        aabb.UpperBound = max;
    }



	public static string AABBToString(ref AABB aabb) {
		return string.Format("Lower : {0} Upper {1}", aabb.LowerBound, aabb.UpperBound); }






	public static List<Vertices> SimplifyPolygons( List<Vertices> inPolys, float distanceTolerance ) {

		List<Vertices>	outPolys = new List<Vertices>();
		
		foreach(Vertices poly in inPolys) {
			
			Vertices	outPoly = SimplifyTools.DouglasPeuckerSimplify(poly, distanceTolerance);;
			
			
			// Simplification can reduce a polygon below 3 vertices. Those are dropped, so output
			// indices need not match the input.
			if( outPoly.Count < 3 ) {
				continue; }
			
			outPolys.Add(outPoly); 
		}
		
		return outPolys; }


	
	
	/// <summary>
	/// Merges identical Vertices out of a Vertices object.  Why does FPO
	/// disallow this?
	/// </summary>
	/// <returns>The identical.</returns>
	/// <param name="inPolys">In polys.</param>
	public static List<Vertices> MergeIdentical( List<Vertices> inPolys ) {
		
		List<Vertices>	outPolys = new List<Vertices>();
		
		foreach(Vertices poly in inPolys) {
			outPolys.Add(SimplifyTools.MergeIdenticalPoints(poly)); }
		
		return outPolys; }





	public static VertexSense ClassifyVertex(FVector2 v0, FVector2 v1, FVector2 v2 ) {
		
		// v2 is tested against the edge v0→v1. A left turn is convex for a counter-clockwise
		// polygon, a right turn is reflex, and a point going back along the edge doubles back.
		PointSegResult res = PointSegTest(v2, v0, v1);
		
		if( res == PointSegResult.kRight ) {
			return VertexSense.kReflex; }
		
		if( res == PointSegResult.kLeft ) {
			return VertexSense.kConvex; }
		
		if( res == PointSegResult.kCollinearBkwd ) {
			return VertexSense.kDoubleBack; }
		
		return VertexSense.kCollinear; }








	public static PointSegResult PointSegTest( FVector2 point, FVector2 segA, FVector2 segB ) {
		
		// Get normal for the line segment.  Sign is with respect to walking the polygon counterclockwise
		FVector2 normal = new FVector2(segB.Y - segA.Y, segA.X - segB.X);
		
		// Compute signed distance along normal from point to segA
		FVector2 diff = new FVector2(point.X - segA.X, point.Y - segA.Y);
		
		float dist = FVector2.Dot(normal, diff);
		
		if (dist > 0) {
			return PointSegResult.kRight; } // On the right side of the segment
		
		if (dist < 0) {
			return PointSegResult.kLeft; } // On the left side of the segment
		// Point is collinear with the segment
		
		// Do a forward or backward test as well
		if( FVector2.Dot(segB - segA, point - segB) < 0 ) {
			return PointSegResult.kCollinearBkwd; }
		
		return PointSegResult.kCollinearFwd; }




	public static bool EBGLineIntersect(
		FVector2 a0, FVector2 a1, 
		FVector2 b0, FVector2 b1, 
		out float ta, out float tb) {
		
		ta = tb = -1;
		
		// Segments that share an endpoint are never reported as intersecting, so adjacent polygon
		// edges don't count as crossings.
		if( a0 == b0 || a0 == b1 || a1 == b0 || a1 == b1) {
			return false; }
		
		float ax, ay, bx, by, cx, cy, dx, dy;
		
		ax=a0.X;
		ay=a0.Y;
		bx=a1.X;
		by=a1.Y;
		cx=b0.X;
		cy=b0.Y;
		dx=b1.X;
		dy=b1.Y;
		
		
		// Easy outs:  If one segment is completely to one side
		// of the other segment, no way can they intersect.
		
		if( Mathf.Max(ax, bx) < Mathf.Min(cx, dx) ||
		   Mathf.Max(cx, dx) < Mathf.Min(ax, bx) ) {
			return false;		// Segs don't even overlap
		}
		
		if (Mathf.Max(ay, by) < Mathf.Min(cy, dy) ||
		    Mathf.Max(cy, dy) < Mathf.Min(ay, by) ) {
			return false; 		// Also not overlapping 
		}
		
		// Compute (x,y) for each of the three Cramer's determinants
		// and compare the resulting signs
		
		ta = (dx-cx) * (ay-cy) - (dy-cy) * (ax-cx); // A
		tb = (bx-ax) * (ay-cy) - (by-ay) * (ax-cx); // B
		
		float div = (dy-cy) * (bx-ax) - (dx-cx) * (by-ay);
		
		// float.Epsilon is the smallest positive float, so this rejects only exactly parallel or
		// collinear segments. Nearly parallel ones are still divided. When false is returned, ta
		// and tb carry no meaning.
		if( Mathf.Abs(div) < float.Epsilon ) {
			return false; }		// Divide by zero
		
		ta = ta / div;
		tb = tb / div;
		
		
		
		// Only crossings strictly inside both segments count, so touching at an end (t of exactly
		// 0 or 1) returns false. Example: a (0,0)-(2,2) and b (0,2)-(2,0) give div -8 and ta = tb
		// = -4 / -8 = 0.5, which is a crossing at (1,1).
		if( 0 < ta && ta < 1  && 0 < tb && tb < 1) {
			return true; }
		
		
		return false; }



	private const float dly = 20.0f;

	public static void DrawPanelAboveWorld(Vector3 pos, float width, string title, List<string> texts ) {


		// World to Screen Information
		// https://unity3d.com/support/documentation/ScriptReference/Camera.WorldToScreenPoint.html

		float height	= (texts.Count + 2) * dly;
		// Example: 3 texts give height 100, so screenPos is raised 50 px and the panel's bottom
		// edge sits at the world point.
		float halfH		= (height / 2.0f);


		Vector3 screenPos = Camera.main.WorldToScreenPoint(pos);
		screenPos.y += halfH;


		DrawPanelAtScreen(screenPos, width, title, texts);

	}




	public static void DrawPanelAtScreen(Vector3 pos, float width, string title, List<string> texts ) {

		float halfW		= width / 2.0f;
		float height	= (texts.Count + 2) * dly;
		float halfH		= (height / 2.0f);

		// pos is the panel centre. WorldToScreenPoint y grows upward while GUI y grows downward,
		// hence Screen.height minus.
		GUI.BeginGroup(new Rect(pos.x - halfW, Screen.height - (pos.y + halfH), width, height));

		float y = dly;

		GUI.Box(new Rect(0, 0, width, height), title );

		foreach(var text in texts) {
		    // Pre-increment puts the first label at 2 * dly, leaving the top row for the box
		    // title. The last of n labels ends at (n + 2) * dly, the panel height.
		    GUI.Label (new Rect (0, (y += dly), width, dly), text); }

		GUI.EndGroup();
	}






	/// <summary>
	/// Given an array of strings, this returns one of them at random.
	/// </summary>
	/// <returns>The Random string.</returns>
	/// <param name="strings">Strings.</param>
	public static string RandomString(string[] strings)
	{
		// The int overload excludes the max, so every index is valid. An empty array throws.
		int index = Random.Range(0,strings.Length);
		return strings[index];
	}



	public static void DrawFatAABB(Body b)
	{
		var broadPhase = FSWorldComponent.PhysicsWorld.ContactManager.BroadPhase;

		if (b.FixtureList != null)
			foreach (Fixture fixture in b.FixtureList)
			{
				for (int n = 0; n < fixture.ProxyCount; n++)
				{
					var proxy = fixture.Proxies[n];
			
					AABB fatAABB;
					broadPhase.GetFatAABB(proxy.ProxyId, out fatAABB);

					Vector3 pos = new Vector3(fatAABB.Center.X, fatAABB.Center.Y, 0);
					// Extents are half sizes, so they are doubled for the cube. The z depth is 1.
					Vector3 sz = new Vector3(fatAABB.Extents.X, fatAABB.Extents.Y, 0.5f) * 2;
					Gizmos.DrawWireCube(pos, sz);
				}
			}
	}


	public static AABB GetFatAABB(Fixture f)
	{
		var bp = FSWorldComponent.PhysicsWorld.ContactManager.BroadPhase;
		AABB aabb;
		// The bounds start inverted so the first Combine takes the proxy's box. A fixture with no
		// proxies returns this inverted box.
		aabb.UpperBound = new FVector2(float.MinValue, float.MinValue);
		aabb.LowerBound = new FVector2(float.MaxValue, float.MaxValue);
		for (int n = 0; n < f.ProxyCount; ++n)
		{
			var proxy = f.Proxies[n];
			AABB fatAABB;
			bp.GetFatAABB(proxy.ProxyId, out fatAABB);
			aabb.Combine(ref aabb, ref fatAABB);
		}
		return aabb;
	}

	
	/// <summary>
	/// Fills pointed values with min & max of where the camera can see, in world space
	/// </summary>
	/// <returns>
	/// Doesnt return
	/// </returns>
	public static void CameraViewLimits(Camera c, out Vector3 min, out Vector3 max)
	{
		// Orthographic only: orthographicSize is half the view height, and the width follows the
		// aspect. min and max share the camera's z.
		Vector3 extents = new Vector3 (c.orthographicSize * c.aspect, c.orthographicSize, 0);
		min = c.transform.position - extents;
		max = c.transform.position + extents;
	}

	public static bool CanDamage(Fixture target, Fixture hitter)
	{
		// && binds tighter than ||, so a fixture tagged "EV" is always damageable, even by itself
		// or when a tag below would exclude it. Every other target must pass all of the remaining
		// checks.
		return
		// Let all non-static bodies be damageable
		(target.UserTag == "EV" || 
		 (		 target.Body.BodyType != BodyType.Static
		 || target.Body.UserTag == "FSStaticDestructible")

		 // But don't apply the damage to ourselves (!)
		 && target != 							hitter

		 // As well as environment, we don't want to kill bullets yet.
		 && target.Body.UserTag != 				"Terrain"
		 && target.Body.UserTag != 				"FSStatic"

		 && target.UserTag != 					"NoHit");
	}


	public static Vector3 TopOfScreenIntersectionVP(Vector3 worldPos, Vector3 dir)
	{
		Vector3 vp		= Camera.mainCamera.WorldToViewportPoint(worldPos);
		float 	t 		= 1 - vp.y;
				// dir.y is forced non-negative so the line always heads toward the top edge.
				// Example: viewport (0.5, 0.5) and dir (0.5, 1) give x = 0.5 + 0.5 * 0.5 / 1 =
				// 0.75, clamped to [0,1].
				dir.y 	= Mathf.Abs(dir.y);

		float x;
		// A horizontal dir never reaches the top, so x snaps to the right edge when heading right
		// and to the left edge otherwise.
		if (dir.y == 0)
			x = dir.x > 0 ? 1 : 0;
		else
			x = Mathf.Clamp01(vp.x + dir.x * t / dir.y);

		return new Vector3 (x, 1, 0);
	}
	
	public static Vector3 TopOfScreenIntersectionWorld(Vector3 worldPos, Vector3 dir)
	{
		return Camera.mainCamera.ViewportToWorldPoint(TopOfScreenIntersectionVP(worldPos, dir));
	}

	public static float JumpSpeedRequiredToAttainHeight( float height, float g )
	{
		// v = sqrt(2gh), with g as a positive magnitude. Example: height 2 and g 9.81 give about
		// 6.26. A negative product gives NaN.
		return Mathf.Sqrt(2 * height * g);
	}


	/// <summary>
	/// Interpolation of Vector3's using Catmull Rom interpolation
	/// </summary>
	public static Vector3 CatmullRom(Vector3 v0, Vector3 v1,
	                                 Vector3 v2, Vector3 v3, float t)
	{					
		float t2 = t*t;
		float t3 = t2*t;

		// Uniform Catmull-Rom returns v1 at t = 0 and v2 at t = 1. v0 and v3 only shape the
		// tangents.
		return 0.5f * ((2.0f * v1) + (-v0 + v2) * t + (2.0f * v0 - 5.0f * v1 + 4.0f * v2 - v3) * t2 + (3.0f * v1 - 3.0f * v2 + v3 -v0) * t3);
	}
	
	/// <summary>
	/// gets array of names of animations currently playing for a Unity Animation Component
	/// </summary>
	public static void CurrentlyPlayingAnims(Animation animationComponent, List< string > currentlyPlaying)
	{
		// The list is cleared first, so it holds only current results. A null component leaves it
		// empty.
		currentlyPlaying.Clear ();
		if(animationComponent!=null)
		{
			foreach(AnimationState anim in animationComponent)
			{
				if(animationComponent.IsPlaying(anim.name))
				{
					currentlyPlaying.Add(anim.name);
				}
			}
		}
	}

	/// <summary>
	/// gets the number of currently playing animations for a Unity Animation Component
	/// </summary>
	public static int CurrentlyPlayingAnimCount(Animation animationComponent)
	{
		int count = 0;
		if(animationComponent!=null)
		{
			foreach(AnimationState anim in animationComponent)
			{
				if(animationComponent.IsPlaying(anim.name))
				{
					count++;
				}
			}
		}
		return count;
	}
	
	
	// hermite function
	public static float H0 (float t)
	{
		// This basis weights the start point: 1 at t = 0, 0 at t = 1 and 0.5 at t = 0.5.
		return 2.0f*t*t*t - 3.0f*t*t+1.0f;
	}


	public static bool isChampionship {
		get {
			// The current attribute value is read on every access, not cached.
			return GameAttributes.GetChampionshipMode(GameAttributes.GetValue(GameAttributes.AttributeType.Championship)) == GameAttributes.ChampionshipType.kOn; 
		}
	}
	
	public static bool isSP {
		get {
			return GameAttributes.GetMode(GameAttributes.GetValue(GameAttributes.AttributeType.Mode)) == GameAttributes.ModeType.SP; 
		}
	}


	[System.Serializable]
	public struct HitInfo : EB.Replication.ISerializable
	{
		public float 		_damage;
		public float 		_mag;
		public FVector2  		_pos;
		public FVector2  		_dir;
		public uint 			_attackerID;
		public short 		_points;
		public short 		_bonusPoints;
		public ushort       _rivetsBoost;
		public ushort       _XpBoost;
		public ushort       _effectType;
		public ushort 		_effectAmount;
		public ushort 		_effectVisualType;
		public ushort 		_effectApplicationInterval;
		public ushort 		_effectDurationSecs;
		
		public bool 			_bullet;

		public int _weaponHash;
		public int _weaponLevel;



		// Direction scaled by magnitude
		public FVector2 		Twat { get { return _dir * _mag; } }



	
		/// <summary>
		/// The same method both reads and writes through ref, so the field order here is the wire
		/// format. Both ends must serialize the same fields in the same order and types.
		/// </summary>
		public void Serialize(EB.BitStream bs)
		{
			bs.Serialize(ref _damage);
			bs.Serialize(ref _mag);
			bs.Serialize(ref _pos);
			bs.Serialize(ref _dir);
			bs.Serialize(ref _attackerID);
			bs.Serialize(ref _points);
			bs.Serialize(ref _bonusPoints);
			bs.Serialize(ref _rivetsBoost);
			bs.Serialize(ref _XpBoost);

			bs.Serialize(ref _effectType);
			bs.Serialize(ref _effectAmount);
			bs.Serialize(ref _effectVisualType);
			bs.Serialize(ref _effectApplicationInterval);
			bs.Serialize(ref _effectDurationSecs);

			bs.Serialize(ref _bullet);
			bs.Serialize(ref _weaponHash);
			bs.Serialize(ref _weaponLevel);

		}

		public override string ToString ()
		{
			return string.Format ("[HitInfo damage:{0} mag:{1} pos:{2} dir:{3} attk:{4} pts:{5} weapon:{6}]", _damage, _mag, _pos, _dir, _attackerID, _points, _weaponHash);
		}

	}



	public class DeferredHit
	{
		public HitInfo					_hitInfo;
		public FVector2					_linearImpulse;

		public EB.Replication.View		    _receiver;
		public Fixture                  _fixture;
		
	}




	/// <summary>
	/// This is a value type, so calls on a copy don't advance the original. It uses wall-clock
	/// DateTime.Now, so system clock changes show up in results. Before Start, _start holds
	/// DateTime's default and Total means nothing.
	/// </summary>
	public struct IntermediateTimer {
		
		private System.DateTime	_start;
		private System.DateTime _intermediate;
		
		
		
		
		public void Start() {
			_start = System.DateTime.Now;
			_intermediate = _start; }
		
		
		
		// Returns time since the previous Interval() call
		public double Interval() {

			System.DateTime now = System.DateTime.Now;

			// The first call after Start measures from Start.
			System.TimeSpan span = (now - _intermediate);

			_intermediate = now;

			return span.TotalSeconds; }
		

		// Returns time from first Start() call
		public double Total() {
			return (System.DateTime.Now - _start).TotalSeconds; 
		}
	}





	public struct DamageInfo		// For Holokit Observables and delegates
	{
		public bool dead;
		public float damage;
		public uint attackerID;

		// Debug info for killer
		public bool bullet;
		public int weaponHash;
		public int weaponLevel;
	}





	public class Timer {
		
		public delegate void Callback();
		
	
		private float					_period;
		private float					_time;
		
		
		
		private Callback				_fnCallback;
		
		
		
		/// <summary>
		/// Update must be called every frame. Time advances by Time.smoothDeltaTime only while
		/// Active.
		/// </summary>
		public Timer(Callback fnCallback) {
			
			_fnCallback = fnCallback; }


		public bool Active { get; set; }
		
		
		public void Start(float period) {
			
			Active = true;
			_time = 0;
			_period = period; }
		
		
		/// <summary>
		/// Restarts the count without changing Active or the period.
		/// </summary>
		public void Reset() {
			
			_time = 0; }
		
		
		public void Update() {
			
			
			if (Active) {
				_time += Time.smoothDeltaTime;
				// This fires at most once per Update even if several periods passed, and the
				// remainder carries over. Example: period 1 with 0.6 s frames fires on the second
				// frame with 0.2 left. Because the test is strict >, elapsed time exactly equal to
				// the period waits one more frame.
				if (_time > _period) {
					_time -= _period;
					
					if (_fnCallback != null) {
						_fnCallback(); }
				}
			}
		}
		
		
		public void Stop() {
			
			Active = false;
		}
	}

}
