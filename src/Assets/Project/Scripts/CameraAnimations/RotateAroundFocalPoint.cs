/*
 * Orbits the main camera around target each frame at radius distance and height elavation, keeping
 * it aimed at the point elavation above target.
 */
using UnityEngine;

public class RotateAroundFocalPoint : MonoBehaviour {

    public float distance;
    public float elavation;
    public Transform target;
    public float rotationTime;

    private float angle;
	
	void Start () {
	
	}
	
	void Update () {
        // Angular speed is 2π/rotationTime radians per second, so a rotationTime of 4 gives one
        // full lap every 4 seconds.
        angle += (2 * Mathf.PI / rotationTime) * Time.deltaTime;
        if(angle > 2 * Mathf.PI) {
            angle = angle - 2 * Mathf.PI;
        }
        Vector3 p = target.transform.position + new Vector3(Mathf.Sin(angle) * distance, elavation, Mathf.Cos(angle) * distance);
        Camera.main.transform.position = p;

        Vector3 lookp = target.position;
        lookp.y += elavation;
        Camera.main.transform.LookAt(lookp);
	}
}
