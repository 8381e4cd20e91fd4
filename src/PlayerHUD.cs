/*
 * Draws aiming and movement overlays through Graphics.DrawMesh, which renders a mesh for one frame
 * only, so callers must redraw every frame. Start loads the materials and builds quad meshes into
 * static fields that all the static Draw methods use, so one instance must have started first.
 * Most overlays are pushed to z -60 or -65 so they sit in front of the scene. Offsets along the
 * aim angle go through RotateOffsetYFlip, which mirrors them when aiming left.
 */
using UnityEngine;
using System.Collections.Generic;
using FarseerPhysics.Dynamics;

public class PlayerHUD : MonoBehaviour
{
	private const float _cMaxPowerSegments = 13;
	/// <summary>
	/// Smallest shown fraction of power: the meter maps 0 to this and never vanishes.
	/// </summary>
	private const float _cMinPowerT = 0.2f;

	private static Mesh _moveRingMesh;
   private static Mesh _moveIndicatorMesh;
   private static Mesh _powerMesh;
   private static Mesh _aimMesh;
   private static Mesh _airstrikeAimMesh;
   private static Mesh _aimAssistBlobMesh;
	private static Material _powerMeterMaterial;
   private static Material _aimMaterial;
	private static Material _airstrikeAimMaterial;
	private static Material _moveRingMaterial;
   private static Material _moveIndicatorMaterial;
   private static Material _aimAssistBlobMaterial;
   private static int _guiLayer;

   void Start()
   {
      _powerMeterMaterial = Instantiate(Resources.Load("Materials/powerMeterSegMaterial")) as Material;
      // The quad spans x 0 to 1, so scaling along x stretches it out from the anchor along the aim
      // direction.
      _powerMesh = Misc.MakeQuadMesh(0f, -0.5f, 1f, 0.5f);

      _aimMaterial = Instantiate(Resources.Load("Materials/aimDeviceMaterial")) as Material;
      _aimMesh = Misc.MakeQuadMesh(-0.5f, -0.5f, 0.5f, 0.5f);

      _airstrikeAimMaterial = Instantiate(Resources.Load("Materials/airstrikeMaterial")) as Material;
      // Spans y -1 to 0, so the marker hangs below its point at the top of the screen.
      _airstrikeAimMesh = Misc.MakeQuadMesh(-0.5f, -1f, 0.5f, 0f);
		
		_moveRingMaterial = Resources.Load("Materials/moveRingMaterial") as Material;
		_moveRingMesh = Misc.MakeQuadMesh(-0.5f, -0.5f, 0.5f, 0.5f);
		
		_moveIndicatorMaterial = Resources.Load("Materials/moveIndicatorMaterial") as Material;
		_moveIndicatorMesh = Misc.MakeQuadMesh(-0.5f, -0.5f, 0.5f, 0.5f);
		
		_aimAssistBlobMaterial = Resources.Load("Materials/aimAssistMaterial") as Material;
		_aimAssistBlobMesh = Misc.MakeQuadMesh(-0.5f, -0.5f, 0.5f, 0.5f);

      // A render queue this high draws after the other queues.
      _airstrikeAimMaterial.renderQueue = 5000;
      _guiLayer = LayerMask.NameToLayer("GUI");      
   }

   public static void DrawPowerMeter(Vector3 worldPos, Vector2 offset, float angle, float mag, float displayScale)
   {
      worldPos.z = -60f;

      worldPos += RotateOffsetYFlip(offset, angle);
      // Maps 0..1 to 0.2..1.0; for example mag 0.5 gives 0.6, which sets both the shader's _Power
      // and the x length.
      mag = mag * 0.8f + _cMinPowerT;
      _powerMeterMaterial.SetFloat("_Power", mag);
      Graphics.DrawMesh(_powerMesh, Matrix4x4.TRS(worldPos, Quaternion.AngleAxis(angle, Vector3.forward), new Vector3(mag * displayScale, 2f, 2f)), _powerMeterMaterial, 0);
   }

   public static void DrawAimDevice(Vector3 worldPos, Vector2 offset, float angle)
   {
      worldPos.z = -60f;

      // The x offset follows the aim angle, but the y offset stays world-up, with no mirroring.
      worldPos += AngleHeightRightToWorldOffset(offset, angle);
      Graphics.DrawMesh(_aimMesh, Matrix4x4.TRS(worldPos, Quaternion.identity, Vector3.one * 3f), _aimMaterial, 0);
   }

   public static void DrawAirstrikeAimDevice(Vector3 pos, float mag, Vector3 dir)
   {
      // Finds where the shot direction meets the top of the screen, converts that viewport point
      // through the UI camera, and draws it on the GUI layer for that camera only.
      Vector3 vp = Misc.TopOfScreenIntersectionVP(pos, dir);
      Camera cam = UICamera.currentCamera;
      vp = cam.ViewportToWorldPoint(vp);
      vp.z = 1000;
      Graphics.DrawMesh(_airstrikeAimMesh, Matrix4x4.TRS(vp, Quaternion.identity,
         Vector3.one * _cMinPowerT), _airstrikeAimMaterial, _guiLayer, cam);
   }

   public static Vector3 RotateOffsetYFlip(Vector2 offset, Quaternion rot)
   {
      Vector3 x = rot * Vector3.right;
      Vector3 y = rot * Vector3.up;
      // When the rotated x axis points left, y is negated so the offset stays on the same visual
      // side. At 180 degrees, an offset (0, 1) still yields (0, 1).
      float flipY = x.x > 0 ? 1 : -1;
      return x * offset.x + y * offset.y * flipY;
   }

   public static Vector3 RotateOffsetYFlip(Vector2 offset, float angle)
   {
      Quaternion rot = Quaternion.AngleAxis(angle, Vector3.forward);
      return RotateOffsetYFlip(offset, rot);
   }

   public static Vector3 AngleHeightRightToWorldOffset(Vector2 offset, float angle)
   {
      Quaternion rot = Quaternion.AngleAxis(angle, Vector3.forward);
      Vector3 v = rot * Vector3.right;
      return v * offset.x + Vector3.up * offset.y;
   }

   public static void DrawPowerArrowFINAL(Vector3 worldPos, Vector2 offset, float angle, float mag, float displayScale)
   {
      worldPos += RotateOffsetYFlip(offset, angle);
      worldPos.z = -60f;

      Quaternion rot = Quaternion.AngleAxis(angle, Vector3.forward);
      Vector3 offs = rot * Vector3.right * 0.7f;
      // Segment count is ceil(mag*13), capped at 13; mag 0.5 gives 7.
      int segs = (int)Mathf.Min(Mathf.Ceil(mag * _cMaxPowerSegments), _cMaxPowerSegments);
      float scale = 1;
      // 1.1^13 is the scale the last segment would reach; the shader gets it with the base scale.
      float ring = scale * Mathf.Pow(1.1f, _cMaxPowerSegments);
      float flipY = offs.x < 0 ? -1 : 1;
      float ringDecay = 1.2f;
      Vector4 scales = new Vector4(scale, ring, 0, 0);
      _powerMeterMaterial.SetVector("_Scales", scales);

      // Each segment is 10% larger; the spacing multiplier starts at 1.2 and shrinks by 3% a step
      // but never below 1. A negative y scale mirrors the mesh when pointing left.
      for(int i = 0; i < segs; ++i)
      {
         worldPos += offs;
         Graphics.DrawMesh(_powerMesh, Matrix4x4.TRS(worldPos, rot, new Vector3(scale, scale * flipY, scale)), _powerMeterMaterial, 0);
         scale *= 1.1f;
         offs *= ringDecay;
         ringDecay = Mathf.Max(1f, ringDecay * 0.97f);
      }
   }

	
	public static void DrawMoveRing(Vector3 worldPos, float radius)
	{
		radius *= 2f;
		worldPos.z = -60f;
		Graphics.DrawMesh(_moveRingMesh, Matrix4x4.TRS(worldPos, Quaternion.identity, new Vector3(radius, radius, 1f)), _moveRingMaterial, 0);
	}
	public static void DrawMoveIndicator(Vector3 worldPos, float radius, Vector3 dir)
	{
		// Limits the indicator to the upper half circle: angles below -90 snap to 180, and those
		// between -90 and 0 snap to 0; for example dir (1, -1) gives -45, then 0.
		float angle = Mathf.Atan2(dir.y, dir.x)*Mathf.Rad2Deg;
		if(angle < -90f) {
			angle = 180f;
		}else if(angle < 0f) {
			angle = 0;
		}
		angle = Mathf.Max(Mathf.Min(angle, 180f), 0);
		
		Quaternion rot = Quaternion.AngleAxis(angle, Vector3.forward);
		dir = rot*Vector3.right;
		worldPos += dir * radius;
		worldPos.z = -65f;
		Graphics.DrawMesh(_moveIndicatorMesh, Matrix4x4.TRS(worldPos, rot, new Vector3(2f, 2f, 1f)), _moveIndicatorMaterial, 0);
	}

   public static void DrawProjectileFlight(Vector3 pos, Vector2 offset, float angle, float mag, Weapon w, Body ignoreBody)
   {
      pos += RotateOffsetYFlip(offset, angle);

      float v = w.ProjectileSpeed(mag);
      float pt = _cMinPowerT;

      List<Vector3> segs = new List<Vector3>();
      AIHelp.EvalProjectileFlight(v, FSWorldComponent.PhysicsWorld.Gravity.Y * w.GravityScale, angle * Mathf.Deg2Rad, pt,
         delegate(Vector3 p, float t) {
            segs.Add(p + pos);
            // Sampling stops once t exceeds 3 - mag, so stronger shots preview longer: mag 1 stops
            // after t 2.
            return t > 3 - mag ? false : true;
         });

      if(segs.Count > 1)
      {
         float t = 0;
         float tadv = 1.5f;

         Vector3 first = segs[0];
         Vector3 scale = new Vector3(0, 0, 0);

         float scaleGrow = 0f;
         float scaleLimit = 1.5f;

         // Walks the sampled path and drops a blob every 1.5 world units: dt is that distance as a
         // fraction of the segment, and the leftover t carries into the next segment. Each step
         // raycasts from the previous blob and stops at the first hit, ignoring ignoreBody. The
         // blob size grows 0.1 per blob from zero up to 1.5.
         for(int seg = 0; seg < segs.Count - 1; ++seg)
         {
            Vector3 a = segs[seg];
            Vector3 b = segs[seg + 1];
            float len = Vector3.Distance(a, b);
            float dt = tadv / len;
            while(t < 1.0f)
            {
               Vector3 v3 = Vector3.Lerp(a, b, t);
               t += dt;

               Microsoft.Xna.Framework.FVector2 delta = v3.Vector3ToFVector2() - first.Vector3ToFVector2();
               if(Misc.RayCast(first.Vector3ToFVector2(), delta, ignoreBody))
                  return;

               Graphics.DrawMesh(_aimAssistBlobMesh, Matrix4x4.TRS(v3, Quaternion.identity, scale), _aimAssistBlobMaterial, 0);
               first = v3;


               scaleGrow = Mathf.Min(scaleGrow + 0.1f, scaleLimit);
               scale.x = scale.y = scale.z = scaleGrow;
            }
            t -= 1.0f;

         }

      }
   }
}
