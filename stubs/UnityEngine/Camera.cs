// Stand-in for Unity's Camera: projection math (perspective or orthographic, full screen of Screen.width x Screen.height), main camera.
// View space: the camera's position and rotation (scale ignored), looking along its forward (+z); z in results is the distance along forward.
using System;
using System.Linq;

namespace UnityEngine {

	public class Camera : Behaviour {
		public float fieldOfView = 60;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000;
		public bool orthographic;
		public float orthographicSize = 5;

		// the first enabled camera tagged "MainCamera"
		public static Camera main { get { return allCameras.FirstOrDefault(c => c.tag == "MainCamera"); } }
		// every camera made, in order; the destroyed ones are dropped as they are found
		static readonly System.Collections.Generic.List<Camera> made = new System.Collections.Generic.List<Camera>();
		public Camera() { made.Add(this); }
		public static Camera[] allCameras {
			get {
				made.RemoveAll(c => c.destroyed);
				return made.Where(c => c.enabled && c.gameObject != null && !c.gameObject.destroyed && c.gameObject.activeInHierarchy).ToArray();
			}
		}
		public static int allCamerasCount { get { return allCameras.Length; } }

		static int pixelWidth { get { return Screen.width; } }
		static int pixelHeight { get { return Screen.height; } }
		public float aspect { get { return (float)pixelWidth / pixelHeight; } }

		// half sizes of the view at distance 1 (perspective) or of the view volume (orthographic)
		Vector2 HalfView(float z) {
			float h = orthographic ? orthographicSize : MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z;
			return new Vector2(h * aspect, h);
		}

		public Vector3 WorldToViewportPoint(Vector3 position) {
			Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			Vector2 half = HalfView(orthographic ? 1 : l.z);
			if (half.y == 0) return new Vector3(0.5f, 0.5f, l.z);
			return new Vector3(l.x / half.x * 0.5f + 0.5f, l.y / half.y * 0.5f + 0.5f, l.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
		public Vector3 ViewportToWorldPoint(Vector3 position) {
			Vector2 half = HalfView(position.z);
			Vector3 l = new Vector3((position.x * 2 - 1) * half.x, (position.y * 2 - 1) * half.y, position.z);
			return transform.position + transform.rotation * l;
		}
		public Vector3 ViewportToScreenPoint(Vector3 position) { return new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z); }
		public Vector3 ScreenToViewportPoint(Vector3 position) { return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z); }

		// from the near plane through the point (perspective: away from the camera's position; orthographic: along forward)
		public Ray ViewportPointToRay(Vector3 position) {
			Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			return new Ray(origin, orthographic ? transform.forward : origin - transform.position);
		}
		public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }
	}
}
