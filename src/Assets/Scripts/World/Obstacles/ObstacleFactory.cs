/*
 * Instantiates the prefab for an ObstacleType. It places the object at grid cell (gridX, gridY),
 * mapping grid Y to negative world z, at a random height from 1 to 20.
 */
using UnityEngine;

public class ObstacleFactory : MonoBehaviour
{
	public GameObject smallAsteroidPrefab;
	public GameObject largeAsteroidPrefab;
	public GameObject nautilidMinePrefab;

	public GameObject CreateObstacle(int gridX, int gridY, ObstacleType obstacleType)
	{
		GameObject obj = null;

		switch(obstacleType)
		{
			case ObstacleType.SmallAsteroid:
				obj = GameObject.Instantiate(smallAsteroidPrefab);
				break;

			case ObstacleType.LargeAsteroid:
				obj = GameObject.Instantiate(largeAsteroidPrefab);
				break;

			case ObstacleType.NautilidMine:
				obj = GameObject.Instantiate(nautilidMinePrefab);
				break;
		}

		obj.transform.position = new Vector3(gridX, UnityEngine.Random.Range(1.0f,20.0f), -gridY);

		return obj;
	}
}
