/*
 * Tracks circular hot zones, each a transform and a radius, that other code adds and removes.
 * IsSafe and ClosestHotzoneDistance measure a position against all current zones.
 * FindClosestSafeLocation searches growing rings around a transform for a safe spot, and
 * ChooseSafestLocation compares two positions by their total distance to the zones.
 */
using UnityEngine;
using System.Collections.Generic;

public class HeatMap3D : MonoBehaviour
{
	public bool visualise;

	List<HotEntity> hotEntities;

	private class HotEntity
	{
		public Transform entity;
		public float radius;
	}

	void Awake()
	{
		hotEntities = new List<HotEntity>();
	}

	public void AddHeatRegion(Transform entity, float radius)
	{
		HotEntity entityToAdd = new HotEntity();
		entityToAdd.entity = entity;
		entityToAdd.radius = radius;
		hotEntities.Add(entityToAdd);
	}

	public void RemoveHeatRegion(Transform entity)
	{
		// Add allows duplicate entries for one transform; this removes every one of them.
		hotEntities.RemoveAll(x => x.entity == entity);
	}

	public Vector3 FindClosestSafeLocation(Transform refugee, float size)
	{
		Debug.Log("Looking for a safe location for " + refugee.name);

		// Search rings start at twice the object's size and grow by one size per pass. For size 5,
		// the radii are 10, 15, 20, and so on.
		float radiusStep = (size * 2);//give a little for error

		Vector3 result = Vector3.zero;

		float closestDistance = float.PositiveInfinity;
	
		// The loop ends after the first ring that yields any safe point. On that ring, the safe
		// point with the smallest hot-zone distance is chosen, so the result sits as close to
		// danger as it safely can.
		while(result == Vector3.zero)
		{
			Vector3 testPoint = Vector3.zero;
			Vector3 newPos = Vector3.zero;
			// Angles run from 30 to 88 degrees in 2-degree steps, and each angle is tested on both
			// sides of the forward direction around the Y axis.
			for (float i=30;i<90;i+=2)
			{
				testPoint = VectorUtils.RotateY(refugee.forward, (i * Mathf.Deg2Rad)) * radiusStep;
				newPos = refugee.position + testPoint;

				if(IsSafe(newPos, size))
				{
					float distance = ClosestHotzoneDistance(newPos, size);
					if(distance < closestDistance)
					{
						Debug.Log(string.Format("Safe place {0} distance {1} angle {2}", newPos, distance, i));
						closestDistance = distance;
						result = newPos;
					}
				}

				testPoint = VectorUtils.RotateY(refugee.forward, -(i * Mathf.Deg2Rad)) * radiusStep;
				newPos = refugee.position + testPoint;
				
				if(IsSafe(newPos, size))
				{
					float distance = ClosestHotzoneDistance(newPos, size);
					if(distance < closestDistance)
					{
						Debug.Log(string.Format("Safe place {0} distance {1} angle {2}", newPos, distance, i));
						closestDistance = distance;
						result = newPos;
					}
				}
			}

			radiusStep += size;
		}

		Debug.Log("chosen safe place is " + result );

		return result;
	}

	public Vector3 ChooseSafestLocation(Vector3 posA, Vector3 posB)
	{
		float totalCurrentDistance = 0;
		float totalNewDistance = 0;

		foreach(HotEntity hotEntity in hotEntities)
		{
			totalCurrentDistance += Vector3.Distance(posA, hotEntity.entity.position);
			totalNewDistance += Vector3.Distance(posB, hotEntity.entity.position);
		}

		// A larger summed distance means farther from the zones; on a tie, posB is returned.
		return totalCurrentDistance > totalNewDistance ? posA : posB;
	}

	public bool IsSafe(Vector3 pos, float size)
	{
		foreach(HotEntity entity in hotEntities)
		{
			float distance = Vector3.Distance(entity.entity.position, pos);
			// A point is unsafe as soon as it falls within any zone's radius plus the object's
			// size.
			if(distance < entity.radius + size)
			{
				return false;
			}
		}

		return true;
	}

	public float ClosestHotzoneDistance(Vector3 pos, float size)
	{
		// With no zones, the result stays float.MaxValue.
		float closestDistance = float.MaxValue;
		foreach(HotEntity entity in hotEntities)
		{
			float distance = Vector3.Distance(entity.entity.position, pos) - size;
			if(distance < closestDistance)
			{
				closestDistance = distance;
			}
		}
		
		return closestDistance;
	}
	
	void OnDrawGizmos()
	{
		// Spheres are drawn only in play mode with visualise set, as translucent orange.
		if(!Application.isPlaying)
			return;

		if(visualise)
		{
			Gizmos.color = new Color(1, 0.75f, 0, 0.5f);
			foreach(HotEntity entity in hotEntities)
			{
				Gizmos.DrawSphere(entity.entity.position, entity.radius);
			}
		}
	}
}
