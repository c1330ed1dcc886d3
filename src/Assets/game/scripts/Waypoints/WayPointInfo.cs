using UnityEngine;

/// <summary>
/// Pairs a marker GameObject with a visited flag that starts false.
/// </summary>
public class WayPointInfo 
{
	public GameObject waypointMarker;
	public bool visited;
	public WayPointInfo()
	{
		visited = false;
	}
}
