/*
 * Flies straight along a fixed direction; Launch must come before Tick, since each leg starts at
 * the previous endPos.
 */
using UnityEngine;

/// <summary>
/// Missile along a given vector.
/// </summary>
public class MissileMoverLocation : MissileMover
{
    Vector3 direction;

    public void Launch(Vector3 direction, float velocity)
    {
        this.direction = direction.normalized;
        this.velocity = velocity;

        endPos = transform.position;
    }
    public override void Tick()
    {
        t = 0;

        startPos = endPos;
        // Direction is normalized, so each leg is velocity / SimulationTicksPerSecond long.
        endPos = startPos + (velocity * direction / BattleSimulation.SimulationTicksPerSecond);
        tickDistance = (endPos - startPos).magnitude;
    }
}
