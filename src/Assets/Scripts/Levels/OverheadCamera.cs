/*
 * Top-down orthographic camera held at height 200. It follows target when one is set, and
 * otherwise pans from scroll input. Panning clears the target. Zoom changes orthographicSize
 * within zoomRange. A horizontal offset, decayed each frame like OrbitCamera's, smooths a switch
 * between targets.
 */
using UnityEngine;

public class OverheadCamera : CameraBase
{
	public FloatRange zoomRange;
	public float zoomSpeed = 50.0f;
	public float scrollSpeed = 2.5f;

	private Vector3 position;
	private Transform target;
	private float zoom;
	private Vector3 offset = Vector3.zero;

	public Transform Target
	{
		set
        {
            // An offset is only made when a previous target exists. It keeps the camera over the
            // old point, flattened to the horizontal, and then eases to the new one.
            if (target != null)
            {
                offset = position - value.position;
                offset.y = 0;
            }

            target = value;
        }
	}

	void Start()
	{
		zoom = zoomRange.Mid;
		GetComponent<Camera>().orthographicSize = zoom;
	}

	void LateUpdate()
	{
		// Smooth the offset.
		if(offset != Vector3.zero)
		{
			float magnitude = offset.magnitude;
			if(magnitude > 0.5f)
			{
				offset *= 0.8f;
			}
			else if(magnitude > 0.25f)
			{
				offset *= 0.5f;
			}
			else
			{
				offset *= 0.1f;
			}
			
			if(offset.magnitude <= 0.05f)
			{
				offset = Vector3.zero;
			}
		}

		if(InputManager.AllowInput)
		{
			Vector3 scrollDir = Vector3.zero;

            int scrollDirection = CameraManager.GetScrollDirection();

            if ((scrollDirection & ScrollDirection.Left) == ScrollDirection.Left)
            {
                scrollDir += Vector3.left * scrollSpeed;
            }

            if ((scrollDirection & ScrollDirection.Right) == ScrollDirection.Right)
            {
                scrollDir += Vector3.right * scrollSpeed;
            }

            if ((scrollDirection & ScrollDirection.Up) == ScrollDirection.Up)
            {
                scrollDir += Vector3.forward * scrollSpeed;
            }

            if ((scrollDirection & ScrollDirection.Down) == ScrollDirection.Down)
            {
                scrollDir += Vector3.back * scrollSpeed;
            }
            

			// Scrolling stops following the target
			if(scrollDir != Vector3.zero)
			{
				target = null;
			}

			// The global scroll-speed setting multiplies the per-camera scrollSpeed.
			scrollDir *= Manager<GlobalData>.Instance.Config.ScrollSpeed;

			// Subtracted, so the Left flag moves the camera toward +x.
			position -= scrollDir;

			// If the target is not null then follow the target.
			if(target != null)
			{
				position = target.position;
			}

			position.y = 200.0f;
			transform.position = position + offset;

			float zoomDelta = CameraManager.GetZoom();
			
			if(zoomDelta != 0)
			{
				// A positive delta shrinks the view. For example, a delta of 0.1 times speed 50
				// takes 5 off the size before clamping.
				zoom -= zoomDelta * zoomSpeed;
				zoom = Mathf.Clamp(zoom, zoomRange.Min, zoomRange.Max);

				Debug.Log("zoom is now " + zoom + " delta is " + zoomDelta);

				GetComponent<Camera>().orthographicSize = zoom; 
			}
		}
	}
}
