/*
 * Places the sun far out in a direction built from the world-space location. Each frame it moves
 * the sun to that same offset from the camera orbit, so the sun keeps its place in the sky.
 */
using UnityEngine;

public class Sun : MonoBehaviour
{
    public float degreesLift;
    public Transform lightTransform;

    Vector3 offset;

    private void Start()
    {
        offset = Manager<GlobalData>.Instance.State.WorldSpaceLocation;
            
        offset.Normalize();

        // The radius is 90% of the far clip plane: a far plane of 1000 gives 900, and degreesLift
        // 30 then adds 450 to the flipped height.
        offset *= Camera.main.farClipPlane * 0.9f;
        offset.y = -offset.y;
        offset.y += (Mathf.Sin(degreesLift * Mathf.Deg2Rad) * (Camera.main.farClipPlane * 0.9f)) ;
        offset = VectorUtils.RotateY(offset, (Mathf.PI * 70.0f) / 180.0f); // 70 degrees
    

        lightTransform.rotation = Quaternion.FromToRotation(Vector3.back, offset);
    
    }

    private void Update()
    {
        if(CameraManager.Instance != null)
        {
            Transform t = CameraManager.Instance.Orbit.transform;

            Vector3 pos = new Vector3(t.position.x + offset.x, t.position.y + offset.y, t.position.z + offset.z);
            transform.position = pos;
        }
    }
}
