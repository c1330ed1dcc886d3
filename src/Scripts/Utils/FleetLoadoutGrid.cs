using UnityEngine;

public class FleetLoadoutGrid : MonoBehaviour {
	public int size = 100;
	public int spacing = 10;
	public Material gridMaterial;
	
	void Update() {
        // Draws lines at both edges when size is a multiple of spacing: 100 and 10 give 11 lines
        // each way. spacing must be positive or this never ends.
        for (int x = 0; x <= size; x += spacing)
        {
            // camera.main is no longer cached as it can change when perspective flips
            Vector3 start = new Vector3(0, 0, x);
            Vector3 end = new Vector3(size, 0, x);
            CameraEx.DrawLine(Camera.main, gridMaterial, start, end);

            start = new Vector3(x, 0, 0);
            end = new Vector3(x, 0, size);
            CameraEx.DrawLine(Camera.main, gridMaterial, start, end);
        }
	}
}
