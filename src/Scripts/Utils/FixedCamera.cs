using UnityEngine;
using System;

public class FixedCamera : CameraBase
{
	/// <summary>
	/// offset starts as old targetPos minus the new position, so the camera first stays put and
	/// then damps toward the new target.
	/// </summary>
	public Transform Target
	{
		set
		{
			if (value != null)
			{
				offset = targetPos - value.position;
				target = value;
				targetPos = target.position;
				locked = true;
			}
			else
			{
				locked = false;
				target = null;
				offset = Vector3.zero;
			}
		}
	}

	public float zoomSpeed = 50.0f;
	public FloatRange zoomRange;
	public float scrollSpeedFactor = 2.5f;

	private float zoomDistance = 20.0f;

	private Vector3 offsetVector;
	private Transform target;
	private Vector3 targetPos;
	private bool locked;
	private Vector3 offset;

    void Start()
    {
		// Fixed viewing direction: the camera sits zoomDistance along this unit vector from
		// targetPos and looks back along it.
		offsetVector = new Vector3(0.6f, 0.5f, -0.4f);
		offsetVector.Normalize();

		transform.rotation = Quaternion.LookRotation(-offsetVector);
		// Overrides the field default and starts halfway through zoomRange.
		zoomDistance = zoomRange.Mid;
	}

	void LateUpdate()
	{
		if (locked)
		{
			if (target == null)
			{
				// if we've lost our target, unlock the camera
				Target = null;
				locked = false;
			}
			else
			{
				targetPos = target.transform.position;
			}
		}

		// handle zooming in/out
		float zoom = CameraManager.GetZoom();
		if (zoom != 0.0f)
		{
			// A positive zoom moves the camera closer; the result stays inside zoomRange.
			zoomDistance -= zoom * zoomSpeed;
			zoomDistance = Mathf.Clamp(zoomDistance, zoomRange.Min, zoomRange.Max);
		}

		// handle scrolling the camera
		int scrollDirection = CameraManager.GetScrollDirection();
		if (scrollDirection != 0)
		{
			float scrollSpeed = Manager<GlobalData>.Instance.Config.ScrollSpeed;

			// Any scroll input breaks the lock; only assigning Target locks again.
			locked = false;
			Vector3 euler = Vector3.zero;

			// scroll left
			if ((scrollDirection & 1) == 1)
			{
				targetPos += (transform.rotation * Vector3.left) * scrollSpeed * scrollSpeedFactor;
			}

			// scroll right
			if ((scrollDirection & 2) == 2)
			{
				targetPos += (transform.rotation * Vector3.right) * scrollSpeed * scrollSpeedFactor;
			}

			// scroll up
			if ((scrollDirection & 4) == 4)
			{
				// disregard X rotation, as this is handled allowing lateral movement
				euler = transform.rotation.eulerAngles;
				// Dropping the pitch keeps forward and back scrolling level instead of moving
				// toward or away from the ground.
				euler.x = 0.0f;

				targetPos += (Quaternion.Euler(euler) * Vector3.forward) * scrollSpeed * scrollSpeedFactor;
			}

			// scroll down
			if ((scrollDirection & 8) == 8)
			{
				// disregard X rotation, as this is handled allowing lateral movement
				euler = transform.rotation.eulerAngles;
				euler.x = 0.0f;

				targetPos += (Quaternion.Euler(euler) * Vector3.back) * scrollSpeed * scrollSpeedFactor;
			}
		}

		// springy/damped motion handled here
		if (offset != Vector3.zero)
		{
			// handle the damping so it increases with distance
			float mag = offset.magnitude;

			// Each frame the offset shrinks. At a length of 1.0 it becomes 0.8, and below 0.25 it
			// keeps only a tenth. It snaps to zero at 0.05 or less.
			if (mag > 0.5f)
			{
				offset *= 0.8f;
			}
			else if (mag > 0.25f)
			{
				offset *= 0.5f;
			}
			else
			{
				offset *= 0.1f;
			}

			// if it's approached the target, stop
			if (offset.magnitude <= 0.05f)
			{
				offset = Vector3.zero;
			}
		}

		// set our position
		transform.position = targetPos + offset + (zoomDistance * offsetVector);
	}
}
