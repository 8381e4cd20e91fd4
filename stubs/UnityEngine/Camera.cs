// Stand-in for UnityEngine.Camera: keeps its settings; projects the whole screen orthographically or with a plain 60-degree perspective view.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		internal static List<Camera> all = new List<Camera>();
		public Camera() { all.Add(this); }
		public static Camera main
		{
			get
			{
				foreach (Camera c in all) if (!c.dead && c.gameObject.inScene && c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera") return c;
				return null;
			}
		}
		public static Camera mainCamera { get { return main; } }
		public static Camera[] allCameras { get { return all.FindAll(c => !c.dead && c.gameObject.inScene && c.gameObject.activeInHierarchy && c.enabled).ToArray(); } }

		public float orthographicSize = 5f, nearClipPlane = 0.3f, farClipPlane = 1000f;
		public bool orthographic;
		/// <summary>
		/// This is always the screen's width over its height and cannot be set here, while Unity's
		/// camera aspect can be overridden.
		/// </summary>
		public float aspect { get { return (float)Screen.width / Screen.height; } }
		public int cullingMask = -1;
		public Color backgroundColor;
		public CameraClearFlags clearFlags;

		// Half the world height and width seen at distance d in front of the camera.
		Vector2 Half(float d)
		{
			// The vertical view is fixed at 60 degrees here, while Unity takes it from the
			// camera's fieldOfView, which can be changed.
			float h = orthographic ? orthographicSize : d * (float)System.Math.Tan(30f * Mathf.Deg2Rad);
			return new Vector2(h * aspect, h);
		}

		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 l = transform.InverseTransformPoint(p);
			Vector2 h = Half(l.z);
			return new Vector3(0.5f + l.x / (2f * h.x), 0.5f + l.y / (2f * h.y), l.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			Vector2 h = Half(v.z);
			return transform.TransformPoint(new Vector3((v.x - 0.5f) * 2f * h.x, (v.y - 0.5f) * 2f * h.y, v.z));
		}
		public Vector3 WorldToScreenPoint(Vector3 p) { return ViewportToScreenPoint(WorldToViewportPoint(p)); }
		public Vector3 ScreenToWorldPoint(Vector3 p) { return ViewportToWorldPoint(new Vector3(p.x / Screen.width, p.y / Screen.height, p.z)); }
		public Vector3 ViewportToScreenPoint(Vector3 v) { return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z); }
		public Ray ScreenPointToRay(Vector3 p)
		{
			Vector3 a = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
			Vector3 b = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane + 1f));
			return new Ray(a, b - a);
		}
	}

	public enum CameraClearFlags { Color = 2, SolidColor = 2 }
}
