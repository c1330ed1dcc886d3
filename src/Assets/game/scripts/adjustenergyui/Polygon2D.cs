using UnityEngine;

/// <summary>
/// A closed polygon in 2D (the energy triangle of AdjustEnergyUI), for point-inside tests.
/// </summary>
public class Polygon2D
{
	private Vector2[] points;

	public Polygon2D(Vector2[] points)
	{
		this.points = points;
	}

	/// <summary>
	/// Whether p lies inside the polygon (even-odd rule).
	/// </summary>
	public bool PointInside(Vector2 p)
	{
		if (points == null || points.Length < 3)
		{
			return false;
		}

		bool inside = false;
		for (int i = 0, j = points.Length - 1; i < points.Length; j = i++)
		{
			Vector2 a = points[i];
			Vector2 b = points[j];
			if ((a.y > p.y) != (b.y > p.y))
			{
				float x = a.x + (p.y - a.y) * (b.x - a.x) / (b.y - a.y);
				if (p.x < x)
				{
					inside = !inside;
				}
			}
		}
		return inside;
	}
}
