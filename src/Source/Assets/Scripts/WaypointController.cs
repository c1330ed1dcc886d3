/*
 * Each frame pins the object's height to Grid.Y, keeping its x and z.
 */
using UnityEngine;

public class WaypointController : MonoBehaviour {

	void Update () {
	    Vector3 new_pos = transform.position;

        new_pos.y = Grid.Y;

        transform.position = new_pos;
	}
	
}
