using UnityEngine;

public class FleetLoadoutCameraController : MonoBehaviour {
	public float lookAngle;
	public float distance = 50;
	public float movespeed = 2;
	public float zoomSpeed = 2;
	public float minDistance = 10;
	public float maxDistance = 100;
	
	private Vector3 lastMousePos = Vector3.zero;
	private Vector3 gridCentre;  // position of centre of grid
	
	void Start() {
		// find edges of grid based on values matching Grid
		Grid grid = FindObjectOfType(typeof(Grid)) as Grid;
		// Requires a Grid in the scene; the look-at point is 10 units above its middle.
		gridCentre = new Vector3( grid.Size / 2, 10, -grid.Size / 2 );
		PositionCamera();
	}
	
	void Update() {
		if (!InputManager.AllowInput)
		{
			return;
		}

		// if mouse button down and we have a previous position, process horizontal rotation
		if (Input.GetMouseButton(1)) {
			// Zero means no previous sample, so the first frame of a drag only records the
			// position.
			if (lastMousePos != Vector3.zero) {
				// get difference in x
				float dx = (lastMousePos.x - Input.mousePosition.x) * movespeed * (360.0f/Screen.width);
				// rotate by desired amount
				lookAngle -= dx;
				// Keeps lookAngle in [0, 360) as long as a frame turns less than 360 degrees.
				if (lookAngle < 0) lookAngle += 360;
				if (lookAngle >= 360) lookAngle -= 360;
				PositionCamera();
			}
			lastMousePos = Input.mousePosition;
		} else {
			lastMousePos = Vector3.zero; // reset
		}		
		
		// changing distance
		float scrollWheel = Input.GetAxis("Mouse ScrollWheel") * 100;
		if (scrollWheel != 0) {
			distance -= scrollWheel * zoomSpeed;
			distance = Mathf.Clamp(distance, minDistance, maxDistance);
			PositionCamera();
		}
	}
	
	void PositionCamera() {
		// dir is not normalized: horizontal length 1 and height 0.5. At distance 50 the camera is
		// 50 out and 25 up, about 55.9 from the centre.
		Vector3 dir = new Vector3( Mathf.Sin(lookAngle * Mathf.Deg2Rad), 0.5f, Mathf.Cos(lookAngle * Mathf.Deg2Rad) );
		transform.position = gridCentre + (dir * distance);
		transform.LookAt(gridCentre);
	}
}
