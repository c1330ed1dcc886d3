/*
 * Places a planet backdrop at a fixed offset from the camera orbit. The offset points from the
 * stored world-space location toward the origin and has a length of 80% of the far clip plane. The
 * quad is scaled by a curve of the distance to the origin.
 */
using UnityEngine;

public class PlanetPositioner : MonoBehaviour {

	public Transform quad;
	public AnimationCurve curve;
	
	Vector3 offset;
	float distance;
	public float limit = 500.0f;
	
	// Use this for initialization
	void Start () 
	{
		offset = -Manager<GlobalData>.Instance.State.WorldSpaceLocation;
		distance = offset.magnitude;
		
		float s = curve.Evaluate(distance);
		quad.localScale = new Vector3(s,s,s);
		
		offset.Normalize();
		// Example: with a far clip plane of 1000, the planet sits 800 units from the orbit
		// transform.
		offset *= Camera.main.farClipPlane * 0.8f;
	}
	
	void LateUpdate ()
	{
		var cameraTxfrm = CameraManager.Instance.Orbit.transform;
		Vector3 position = new Vector3(cameraTxfrm.position.x + offset.x, cameraTxfrm.position.y + offset.y, cameraTxfrm.position.z + offset.z);
		transform.position = position;
	}
}
