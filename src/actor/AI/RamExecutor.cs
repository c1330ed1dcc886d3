using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Battle command that rams the target by appending one path point per Tick. It ends only when a
/// collision is reported or Cancel is called.
/// </summary>
public class RamExecutor : IBattleCommandExecutor
{
    private ShipInfo target;
    private GameObject shipObject;

    private List<Vector3> points;

    private float velocity;
    private Vector3 lastPos;

    public RamExecutor(ShipInfo ship, ShipInfo target)
    {
        this.Ship = ship;
        this.target = target;

        Ship.MovementAgent.Path.Clear();
        // start the path in the direction the ship is already heading
        
        velocity = Mathf.Max(ship.Velocity, ship.MaxVelocity/4);
        points = new List<Vector3>(5);

        // The first point is at least a quarter of MaxVelocity ahead. For example, Velocity 2 and
        // MaxVelocity 20 put it 5 units in front.
        var point = Ship.transform.position + (Ship.transform.forward * velocity);
        points.Add(point);
        lastPos = point;

        Ship.MovementAgent.Path.Points = points;
        Ship.MovementAgent.HasPath = true;

        Ship.MovementAgent.BeginMovement();
    }

    public bool Complete { get; set; }

    public ShipInfo Ship { get; set; }

    public void Tick()
    {
        if (CollisionResolutionAgent.Instance.HasCollided(Ship.gameObject))
        {
            // we've collided, end the battle command
            Debug.Log("!!!! Collision occurred !!!!!");
            Cancel();
            return;
        }

        Vector3 nextFwd = Ship.transform.forward;

        if (!target.IsAlive)
        {
            // if the target has been destroyed, slow down towards the minimum velocity
            velocity = Mathf.Clamp(velocity * 0.9f, Ship.MinVelocity, velocity);
        }
        else
        {
            // note: these vectors are normalised
            Vector3 shipToTarget = (target.transform.position - Ship.transform.position).normalized;
            Vector3 shipToTargetLocal = Ship.transform.InverseTransformVector(shipToTarget);
            // Local z above zero means the target lies within 90 degrees of the current heading.
            if (shipToTargetLocal.z > 0)
            {
                // target is "in front" - turn towards it and accelerate
                float targetMaxTurn = Ship.MaxTurnRate * Mathf.Deg2Rad;
                // RotateTowards takes radians, so each tick turns at most MaxTurnRate degrees.
                nextFwd = Vector3.RotateTowards(Ship.transform.forward, shipToTarget, targetMaxTurn, 0);
                // accelerate up to burst velocity
                velocity = Mathf.Clamp(velocity * 1.1f, 0, Ship.Propulsion.BurstVelocity);
            }
            else
            {
                // target is behind - slow down
                velocity = Mathf.Clamp(velocity * 0.9f, Ship.MinVelocity, velocity);
            }
        }

        // extend the path in the direction of the new forward vector
        Vector3 newPoint = lastPos + (nextFwd * velocity);
        // Points chain from the last appended point, not from the ship's current position.
        lastPos = newPoint;
		points.Add(newPoint);
    }

    public void Cancel()
    {
        Debug.Log("end ram command");
        Ship.MovementAgent.Cancel();
        Complete = true;
    }
}
