// Stand-in for the Curvy splines asset: CurvySpline (Catmull-Rom through its child transforms), FollowSpline and the FollowSplineAndLookAt example.
using System.Collections.Generic;
using UnityEngine;

namespace FluffyUnderware.Curvy {

	// the control points are the spline's children, in order; tf runs 0..1 from the first to the last
	public class CurvySpline : MonoBehaviour {
		const int SamplesPerSegment = 20;

		public List<Transform> ControlPoints {
			get { List<Transform> list = new List<Transform>(); foreach (Transform t in transform) list.Add(t); return list; }
		}

		public Vector3 Interpolate(float tf) {
			List<Transform> cp = ControlPoints;
			if (cp.Count == 0) return transform.position;
			if (cp.Count == 1) return cp[0].position;
			int segments = cp.Count - 1;
			float f = Mathf.Clamp01(tf) * segments;
			int i = Mathf.Min((int)f, segments - 1);
			float t = f - i;
			Vector3 p0 = cp[Mathf.Max(i - 1, 0)].position, p1 = cp[i].position, p2 = cp[i + 1].position, p3 = cp[Mathf.Min(i + 2, segments)].position;
			return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (t * t) + (3f * p1 - p0 - 3f * p2 + p3) * (t * t * t));
		}

		// the direction of travel at tf (normalized)
		public Vector3 GetTangent(float tf) {
			const float d = 0.001f;
			Vector3 a = Interpolate(Mathf.Clamp01(tf - d)), b = Interpolate(Mathf.Clamp01(tf + d));
			return (b - a).normalized;
		}

		/// <summary>
		/// Length is sampled anew on every read, 20 points per segment, unlike Curvy, which keeps
		/// the length computed when the spline refreshes.
		/// </summary>
		public float Length {
			get {
				int n = Mathf.Max(1, (ControlPoints.Count - 1) * SamplesPerSegment);
				float length = 0;
				Vector3 last = Interpolate(0);
				for (int i = 1; i <= n; i++) { Vector3 p = Interpolate((float)i / n); length += (p - last).magnitude; last = p; }
				return length;
			}
		}
	}

	// moves its transform along the spline at Speed world units a second, facing the way it goes;
	// Position is the relative place on the spline (tf, 0..1), and it stops at the end
	public class FollowSpline : MonoBehaviour {
		[SerializeField] CurvySpline mSpline;
		public float Speed;
		public float Position;

		public CurvySpline Spline {
			get { return mSpline; }
			set { mSpline = value; Position = 0; }
		}

		protected virtual void Update() {
			if (Spline == null) return;
			float length = Spline.Length;
			if (length > 0) Position = Mathf.Clamp01(Position + Speed * Time.deltaTime / length);
			transform.position = Spline.Interpolate(Position);
			Vector3 tangent = Spline.GetTangent(Position);
			if (tangent.sqrMagnitude > 0) transform.rotation = Quaternion.LookRotation(tangent);
		}
	}
}

namespace FluffyUnderware.Curvy.Examples {

	// follows the spline and keeps looking at a target
	public class FollowSplineAndLookAt : FollowSpline {
		public Transform LookAtTarget;

		protected override void Update() {
			base.Update();
			if (Spline != null && LookAtTarget != null) transform.LookAt(LookAtTarget);
		}
	}
}
