/*
 * Orbits the camera around a world point, targetPos, using yaw x, pitch y and range distance. Each
 * LateUpdate does three things in order. First it copies a locked target's position into
 * targetPos. Then it pans targetPos from scroll input, which also unlocks. Last, OrbitAroundTarget
 * either eases a leftover offset toward zero or applies rotation and zoom input, then places the
 * camera. The Target setter and the Initialise coroutine write these same fields. While the
 * coroutine runs, the initialising flag keeps LateUpdate idle.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class OrbitCamera : CameraBase
{
	const float INITIALISE_DURATION_IN_SECONDS = 3.0f;

	public bool AllowUpdates { get; set; }

	public Bounds cameraBounds;

	public float distance = 50.0f;
	public float xSpeed = 250.0f;
	public float ySpeed = 120.0f;
	public float zoomSpeed = 100.0f;

	public float yMinLimit = -90f;
	public float yMaxLimit = 90f;

	public float zoomMin = 20f;
	public float zoomMax = 200f;
	public float xSpeedLookAround = 50.0f;
	public float ySpeedLookAround = 25.0f;
	
	public bool UseCinematicEffect
	{
		set
        {
            if (colorCorrectCurvesEffect != null)
            {
                colorCorrectCurvesEffect.enabled = value;
            }
		}
	}

	public Transform Target
	{
		set
        {
            if (value != null)
            {
                if (value.position != Vector3.zero)
                {
                    // offset is taken before targetPos moves, so the camera does not jump. It was
                    // at old + R·(0,0,−distance); with targetPos = new and offset = old − new the
                    // sum is unchanged, and OrbitAroundTarget then shrinks offset so the view
                    // glides over.
                    offset = targetPos - value.position;
                    this.target = value;
                    this.targetPos = target.position;
                    this.locked = true;

                    ShipInfo shipInfo = target.GetComponent<ShipInfo>();

                    if (shipInfo != null)
                    {
                        // Keeps the closest zoom 10% outside the exclusion radius. For example,
                        // radius 30 gives zoomMin 33, and with zoomMax 200 that gives zoomMid
                        // 116.5.
                        this.zoomMin = shipInfo.CollisionExclusionZoneRadius * 1.1f;
                        this.zoomMid = (zoomMin + zoomMax) / 2.0f;
                    }
                }
                else
                {
                    // Get offset vector from a space position
                    Quaternion rotation = Quaternion.Euler(y, x, 0);
                    Vector3 negDistance = new Vector3(0.0f, 0.0f, -distance);
                    // For a target at the origin, target is not stored and locked is unchanged.
                    // The offset is measured from the point the camera now orbits, rebuilt from x,
                    // y and distance.
                    Vector3 position = transform.position - rotation * negDistance;

                    offset = position - value.position;
                }

                targetPos = value.position;
            }
            else
            {
                offset = Vector3.zero;
                locked = false;
                this.target = null;
            }
        }
	}

	private ColorCorrectionCurves colorCorrectCurvesEffect;

	private float x;
	private float y;
	private Transform target;
	private bool locked;
	private Vector3 targetPos;
	private Vector3 offset;
	private bool mouse1;

	private float zoomMid;

	private bool initialising;

	protected override void Awake()
	{
		base.Awake();

		AllowUpdates = true;

		colorCorrectCurvesEffect = GetComponent<ColorCorrectionCurves>();
	}

	void Start()
	{
		Vector3 angles = transform.eulerAngles;
		x = angles.y;
		y = angles.x;

		this.zoomMid = (zoomMin + zoomMax) / 2.0f;
	}

	public void SnapToTarget(Transform target)
	{
		this.Target = target;
		// Zeroing offset after the setter removes the glide. zoomMid may have just been recomputed
		// by the setter.
		offset = Vector3.zero; // snap to center
		distance = zoomMid; // snap to mid
	}

	public void SetOffsetAngles(float x, float y)
	{
		this.x = x;
		this.y = y;
	}

	public void Initialise(Vector3 position, int x, int y)
    {
        transform.position = position;
        // The orbit centre is the position itself, so the next LateUpdate puts the camera distance
        // behind it, not at it.
        targetPos = position;
        this.x = x;
        this.y = y;

		Target = null;
	}

	public void Initialise(Vector3 position, Quaternion orientation, Transform target)
	{
		StartCoroutine(_Initialise(position, orientation, target));
	}
	
	private IEnumerator _Initialise(Vector3 position, Quaternion orientation, Transform target)
	{
		initialising = true;

		distance = zoomMid;
		locked = false;
		// The centre is placed zoomMid ahead along the final facing. Once the angles match
		// orientation, targetPos + R·(0,0,−zoomMid) lands back on position.
		targetPos = position + (orientation * Vector3.forward * zoomMid);

		Vector3 startPos = transform.position;
		Quaternion startRot = transform.rotation;

		float t = 0.0f;

		while(t < 1.0f)
		{
			transform.position = Vector3.Lerp(startPos, position, t);
			transform.rotation = Quaternion.Lerp(startRot, orientation, t);
			yield return new WaitForEndOfFrame();
			// t grows by deltaTime/3 each frame, so the blend lasts about three seconds at any
			// frame rate.
			t += Time.deltaTime / INITIALISE_DURATION_IN_SECONDS;
		}

		Vector3 angles = orientation.eulerAngles;
		x = angles.y;
		y = angles.x;

		initialising = false;

		if(target != null)
		{
			// This is set after initialising clears, so the setter's offset holds the camera at
			// position while it eases to the target.
			Target = target;
		}
	}

	void LateUpdate () 
	{
		if(initialising || AllowUpdates == false)
		{
			return;
		}

		if(locked)
		{
			// A destroyed Unity object compares equal to null, so the camera stops chasing it.
			if(target == null)
			{
				Target = null;
				locked = false;
			}
			else
			{
				targetPos = target.transform.position;
            }
		}

		if(InputManager.AllowInput)
        {
            float scrollSpeed = Manager<GlobalData>.Instance.Config.ScrollSpeed;

            int scrollDir = CameraManager.GetScrollDirection();

            Vector3 euAngles = Vector3.zero;

            if ((scrollDir & ScrollDirection.Left) == ScrollDirection.Left)
            {
                targetPos +=(transform.rotation * Vector3.left) * scrollSpeed;
            }

            if ((scrollDir & ScrollDirection.Right) == ScrollDirection.Right)
            {
                targetPos += (transform.rotation * Vector3.right) * scrollSpeed;
            }

            if ((scrollDir & ScrollDirection.Up) == ScrollDirection.Up)
            {
                // Pitch is zeroed so forward and back panning stays level.
                euAngles = transform.rotation.eulerAngles;
                euAngles.x = 0;

                targetPos += (Quaternion.Euler(euAngles) * Vector3.forward) * scrollSpeed;
            }


            if ((scrollDir & ScrollDirection.Down) == ScrollDirection.Down)
            {
                euAngles = transform.rotation.eulerAngles;
                euAngles.x = 0;
                targetPos += (Quaternion.Euler(euAngles) * Vector3.back) * scrollSpeed;
            }

            // If any of the scroll directions have changed then the player must be scrolling
            // in which case we should unlock the camera
            if (scrollDir != 0)
            {
                // Unlocking stops the next frame from snapping targetPos back to the target.
                locked = false;
            }   
        }

		OrbitAroundTarget();
	}

	private void OrbitAroundTarget()
	{
		// While an offset remains, rotation and zoom input are ignored. For example, magnitude 10
		// decays to 8, then 6.4, and so on. Under 0.5 it halves, under 0.25 it drops to a tenth,
		// and at 0.05 or less it is cleared with distance set to zoomMid.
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
				distance = zoomMid;
			}

			// Auto zoom camera to midpoint
			float diff = (zoomMid - distance);
			// Closes 10% of the gap per frame, so 50 heading toward 110 becomes 56.
			distance += diff * 0.1f;
		}
		else if(InputManager.AllowInput)
		{
			// Rotate
			float xRot = CameraManager.GetYRotation();
			if(xRot != 0)
			{
				x -= xRot * xSpeed * Time.fixedDeltaTime;
			}

			if (Input.GetMouseButton(1))
			{
				// mouse1 holds the previous state, so the cursor lock changes only when the right
				// button does.
				if (!mouse1)
				{
					mouse1 = true;
					Screen.lockCursor = true;
                }

                y -= Input.GetAxis("Mouse Y") * ySpeed * Time.fixedDeltaTime;
			}
			else if (mouse1)
			{
				mouse1 = false;
				Screen.lockCursor = false;
			}

			y = ClampAngle(y, yMinLimit, yMaxLimit);

			// Scroll (forward or backwards)
			float zoomDelta = CameraManager.GetZoom();

			if(zoomDelta != 0)
			{
				if(locked)
				{
					// When locked, zoom changes range only; when unlocked it moves the centre
					// instead.
					distance -= zoomDelta * zoomSpeed;
					distance = Mathf.Clamp(distance, zoomMin, zoomMax);
				}
				else
				{
					// Move forward in the direction of the mouse
					Vector3 d = Vector3.forward;
					// Maps the cursor to −0.5..0.5 from screen centre. On 1920×1080 with the mouse
					// at (1440, 810), d = (0.25, 0.25, 1) in camera space.
					d.x = ((Input.mousePosition.x - Screen.width / 2) / (float)Screen.width);
					d.y = -((Screen.height - Input.mousePosition.y) - (Screen.height / 2)) / (float)Screen.height;

					targetPos += transform.rotation * (d * zoomDelta * zoomSpeed);
				}
			}
		}

		// Math
		Quaternion rotation = Quaternion.Euler(y, x, 0);
		Vector3 negDistance = new Vector3(0.0f, 0.0f, -distance);
		Vector3 position = targetPos + rotation * negDistance + offset;

		transform.rotation = rotation;
		transform.position = position;
	}

	static float ClampAngle(float angle, float min, float max) 
	{
		// Wraps only once, so 370 becomes 10, and then it is clamped.
		if (angle < -360f)
			angle += 360f;
		if (angle > 360f)
			angle -= 360f;

		return Mathf.Clamp(angle, min, max);
	}   
}
