using UnityEngine;

public class GlobalMapLines : MonoBehaviour
{
	public Material defenceZoneMaterial;
	public Material deploymentRadiusMaterial;
	public Material settlementLineMaterial;
	private void Update()
	{
		Vector3 vector3 = (Vector3.zero - Camera.main.transform.position).normalized;
		Camera.main.DrawDashedCircle(this.defenceZoneMaterial, Vector3.zero, vector3, 55f, 360, 10, 3);
		Camera.main.DrawDashedCircle(this.deploymentRadiusMaterial, Vector3.zero, vector3, 120f, 360, 10, 3);
        Camera.main.DrawDashedCircle(this.settlementLineMaterial, Vector3.zero, vector3, 200f, 360, 10, 3);
	}
}
