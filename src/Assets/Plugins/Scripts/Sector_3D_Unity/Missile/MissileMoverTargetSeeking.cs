/*
 * Homing mover: each Tick may turn the missile toward its target, limited by maxTurnRate in
 * degrees per second, then plans a straight leg along its facing.
 */
using UnityEngine;

/// <summary>
/// Homing missile
/// </summary>
public class MissileMoverTargetSeeking : MissileMover
{
    public float maxTurnRate = 60;
    /// <summary>
    /// Per-tick probability of steering; a random draw must fall below it.
    /// </summary>
    public float accuracyPC;

    Transform target;
    ShipInfo targetShipInfo;


    public ShipInfo TargetShip
    {
        get { return targetShipInfo; }
    }

    public void Initialise(Transform target, float velocity, float turnRate)
    {
        this.target = target;
        this.velocity = velocity;
        maxTurnRate = turnRate;

        targetShipInfo = target.GetComponentInChildren<ShipInfo>();

        // The first leg starts from the current position.
        endPos = transform.position;
    }

    public override void Tick()
    {

        Vector3 direction = transform.forward;
        float chance = RandomEx.Range(0f, 1f);

        if (chance < accuracyPC)
        {
            if (targetShipInfo != null && targetShipInfo.IsAlive)
            {
                // Aims from endPos, where the next leg begins, not from the interpolated position.
                Quaternion direc = Quaternion.LookRotation(target.position - endPos);

                // Turn per tick is maxTurnRate / SimulationTicksPerSecond degrees; for example, 60
                // at 10 ticks per second gives 6.
                transform.rotation = Quaternion.RotateTowards(transform.rotation, direc, maxTurnRate / BattleSimulation.SimulationTicksPerSecond);
                direction = transform.rotation * Vector3.forward;
            }
        }

        t = 0;

        startPos = endPos;
        endPos = startPos + (direction * (velocity / BattleSimulation.SimulationTicksPerSecond));
        tickDistance = (endPos - startPos).magnitude;

    }


}
