using UnityEngine;

/// <summary>
/// 2D geometry helpers.
/// </summary>
public static class MathUtils
{
	/// <summary>
	/// The point where the line through a1 and a2 meets the line through b1 and b2. Parallel lines do not meet:
	/// a1 is returned.
	/// </summary>
	public static Vector2 LineIntersectionPoint(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2)
	{
		Vector2 da = a2 - a1;
		Vector2 db = b2 - b1;
		float denominator = da.x * db.y - da.y * db.x;
		if (Mathf.Approximately(denominator, 0f))
		{
			return a1;
		}
		Vector2 d = b1 - a1;
		float t = (d.x * db.y - d.y * db.x) / denominator;
		return a1 + da * t;
	}
}
