/*
 * Each frame, turns the object so its forward axis points along the line from the first listed
 * camera to the object.
 */
using UnityEngine;

public class FaceCamera : MonoBehaviour
{
    void LateUpdate()
    {
        Camera cam = Camera.allCamerasCount > 0 ? Camera.allCameras[0] : null;
        if (cam != null)
        {
            Vector3 dir = transform.position - cam.transform.position;
            // LookRotation needs a nonzero direction.
            if (dir != Vector3.zero)
            {
                transform.rotation = Quaternion.LookRotation(dir);
            }
        }
        else
        {
            Debug.LogWarning("WARNING!! : Not active camera!");
        }
    }
}
