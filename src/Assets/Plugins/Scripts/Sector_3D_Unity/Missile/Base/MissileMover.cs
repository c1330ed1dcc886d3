using UnityEngine;

/// <summary>
/// Base of the missile movers. Each simulation tick the mover's Tick plans the next leg of the flight, from startPos
/// to endPos (tickDistance long, travelled at velocity per second), restarting t; between ticks Move carries the
/// missile along that leg, one simulation tick per leg.
/// </summary>
public abstract class MissileMover : MonoBehaviour
{
    // progress along the current leg, 0 to 1
    protected float t;
    protected Vector3 startPos;
    protected Vector3 endPos;
    // speed in units per second
    protected float velocity;
    protected float tickDistance;

    public float Velocity
    {
        get { return velocity; }
    }

    /// <summary>
    /// Plans the next leg (one simulation tick of flight).
    /// </summary>
    public abstract void Tick();

    /// <summary>
    /// Moves target along the current leg for the time of this frame; returns the distance moved.
    /// </summary>
    public float Move(Transform target)
    {
        if (tickDistance <= 0f || t >= 1f)
        {
            return 0f;
        }

        float lastT = t;
        t = Mathf.Clamp01(t + Time.deltaTime * BattleSimulation.SimulationTicksPerSecond);
        target.position = Vector3.Lerp(startPos, endPos, t);

        return (t - lastT) * tickDistance;
    }
}
