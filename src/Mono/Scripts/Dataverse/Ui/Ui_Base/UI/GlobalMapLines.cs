/*
 * Every frame draws three dashed circles around the world origin, with radii 55, 120 and 200, each
 * with its own material.
 */
using UnityEngine;

public class GlobalMapLines : MonoBehaviour
{
	public Material defenceZoneMaterial;
	public Material deploymentRadiusMaterial;
	public Material settlementLineMaterial;
	private void Update()
	{
		// The normal runs from the camera toward the origin, so each circle faces the camera as it
		// moves.
		Vector3 normal = (Vector3.zero - Camera.main.transform.position).normalized;
		Camera.main.DrawDashedCircle(this.defenceZoneMaterial, Vector3.zero, normal, 55f, 360, 10, 3);
		Camera.main.DrawDashedCircle(this.deploymentRadiusMaterial, Vector3.zero, normal, 120f, 360, 10, 3);
        Camera.main.DrawDashedCircle(this.settlementLineMaterial, Vector3.zero, normal, 200f, 360, 10, 3);
	}
}
