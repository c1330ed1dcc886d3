using UnityEngine;

/// <summary>
/// Vector helpers.
/// </summary>
public static class VectorUtils
{
	/// <summary>
	/// v turned about the Y axis by angle radians, the way a heading turns (Quaternion.Euler(0, degrees, 0) * v):
	/// forward turns towards right.
	/// </summary>
	public static Vector3 RotateY(Vector3 v, float angle)
	{
		float sin = Mathf.Sin(angle);
		float cos = Mathf.Cos(angle);
		return new Vector3(v.x * cos + v.z * sin, v.y, v.z * cos - v.x * sin);
	}
}
