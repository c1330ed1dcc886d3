using System;
using UnityEngine;

/// <summary>
/// A non-player ship on the player's side (an escort, a station): its type, position and rotation, and the hull
/// and shield levels it starts with (hull 0: undamaged).
/// </summary>
[Serializable]
public class NPCStartingPosition
{
    public NPCShipType npcType;
    public Vector3 position;
    public Vector3 eulerStartingRotation;
    public float hull;
    public float shields;
}
