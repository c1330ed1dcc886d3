using UnityEngine;

/// <summary>
/// The state of a missile in flight as saved with the battle (Missile.GetSaveData / Resume); launcher and target are
/// object paths (SaveAgent.GetObjectPath).
/// </summary>
public class MissileSaveData
{
    public int armedCounter;
    public bool collisionDetected;
    public float damage;
    public bool destroying;
    public bool detonated;
    public Vector3 lastPosition;
    public string launcher;
    public string target;
    public bool paused;
    public float travelled;
    public float velocity;
    public float turnRate;
}
