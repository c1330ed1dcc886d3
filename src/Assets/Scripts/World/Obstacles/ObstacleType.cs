/// <summary>
/// Obstacles that ObstacleFactory can place on the battle grid.
/// </summary>
public enum ObstacleType
{
	SmallAsteroid,
	LargeAsteroid,
	NautilidMine
}
