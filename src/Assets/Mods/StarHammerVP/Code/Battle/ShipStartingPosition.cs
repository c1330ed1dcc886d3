using System;
using UnityEngine;

/// <summary>
/// Where and when a group of ships enters a battle: the ship type, position and rotation, the round it spawns
/// in, its id (campaign enemies get ship ids counting down from -enemyId), how many ships, and for a hive
/// mother the type of ship it gives birth to.
/// </summary>
[Serializable]
public class ShipStartingPosition
{
    public ShipType enemyTypeId;
    public Vector3 position;
    public Vector3 eulerStartingRotation;
    public int roundToSpawn;
    public int enemyId;
    public int minToSpawn = 1;
    public int maxToSpawn = 1;
    public ShipType childSpawnType = ShipType.NautilidScout;
}
