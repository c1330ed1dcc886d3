/*
 * Geometry helpers for where a ship can move in one turn. The reachable area is a ring sector from
 * MinVelocity to MaxVelocity times ticks per turn in distance, within TurnRate times ticks per
 * turn degrees either side of the current heading. PointInArc tests a point against it, and
 * ClipPointToArc pulls an outside point onto it. GetGridPointsinArc lists grid points inside it,
 * NearestGridPointInArc picks the one closest to a target, and DrawArc draws its outline.
 */
using System.Collections.Generic;
using UnityEngine;
using Extensions;

public class MovementArcUtils
{
    /// <summary>
    /// Shared buffer for NearestGridPointInArc; each call clears and refills it.
    /// </summary>
    private static List<Vector3> pointList;

    public static bool PointInArc(ShipInfo ship, Vector3 target)
    {
        Vector3 pos = ship.transform.position;
        // Distance is measured in the XZ plane only, so height differences never put a point out
        // of range.
        float dist = Vector2.Distance(new Vector2(target.x, target.z), new Vector2(pos.x, pos.z));
        if (dist < ship.MinVelocity * BattleSimulation.SimulationTicksPerTurn || dist > ship.MaxVelocity * BattleSimulation.SimulationTicksPerTurn)
        {
            return false;
        }

        Quaternion quat = Quaternion.LookRotation(target - pos);
        float targetAngle = quat.eulerAngles.y;
        float oldAngle = ship.transform.eulerAngles.y;
        // Wraps the heading difference into -180..180. A heading of 350 and a target of 10 give
        // -340, which becomes 20; with a turn limit of 30 degrees, that point passes.
        float dAngle = targetAngle - oldAngle;
        if (dAngle < -180f)
        {
            dAngle = 360f + dAngle;
        }
        else if (dAngle > 180f)
        {
            dAngle -= 360f;
        }
        // Rounding to whole degrees lets a point a fraction of a degree past the limit still count
        // as inside.
        if (Mathf.Abs(Mathf.Round(dAngle)) > ship.TurnRate * BattleSimulation.SimulationTicksPerTurn)
        {
            return false;
        }

        return true;
    }

    public static Vector3 ClipPointToArc(ShipInfo ship, Vector3 point)
    {

        Vector3 pos = ship.transform.position;
        float dist = Vector2.Distance(new Vector2(point.x, point.z), new Vector2(pos.x, pos.z));

        // clip to move range
        dist = Mathf.Clamp(dist, ship.MinVelocity * BattleSimulation.SimulationTicksPerTurn, ship.MaxVelocity * BattleSimulation.SimulationTicksPerTurn);
        Vector2 desired = new Vector2(point.x, point.z) - new Vector2(pos.x, pos.z);
        desired.Normalize();
        desired *= dist;

        Vector3 newPos = pos;
        newPos.x += desired.x;
        newPos.z += desired.y;
        // Keeps the caller's height, since the range and angle checks ignore y.
        newPos.y = point.y;

        Quaternion quat = Quaternion.LookRotation(newPos - pos);
        float targetAngle = quat.eulerAngles.y;
        float oldAngle = ship.transform.eulerAngles.y;
        float dAngle = targetAngle - oldAngle;
        if (dAngle < -180f)
        {
            dAngle += 360f;
        }
        else if (dAngle > 180f)
        {
            dAngle -= 360f;
        }
        // Unlike PointInArc, the sign is kept. A point past the limit on either side is rebuilt on
        // that edge of the arc at the clamped distance.
        if (Mathf.Round(dAngle) > ship.TurnRate * BattleSimulation.SimulationTicksPerTurn)
        {
            Vector3 temp = Vector3.forward * dist;
            float ang = ship.TurnRate * BattleSimulation.SimulationTicksPerTurn;
            temp = temp.RotateY((ship.transform.eulerAngles.y + ang) * Mathf.Deg2Rad);
            newPos = pos + temp;
            newPos.y = point.y;
        }
        else if (Mathf.Round(dAngle) < -ship.TurnRate * BattleSimulation.SimulationTicksPerTurn)
        {
            Vector3 temp = Vector3.forward * dist;
            float ang = -(ship.TurnRate * BattleSimulation.SimulationTicksPerTurn);
            temp = temp.RotateY((ship.transform.eulerAngles.y + ang) * Mathf.Deg2Rad);
            newPos = pos + temp;
            newPos.y = point.y;
        }

        return newPos;
    }

    public static Vector3 NearestGridPointInArc(ShipInfo ship, Vector3 target)
    {
        if (pointList == null)
        {
            pointList = new List<Vector3>(100);
        }

        GetGridPointsinArc(ship, ref pointList);

        // If no grid point lies in the arc, Vector3.zero is returned.
        Vector3 nearest = Vector3.zero;
        float nearestDistSqr = float.MaxValue;
        for (int i = 0; i < pointList.Count; ++i)
        {
            float distSqr = Vector3.SqrMagnitude(pointList[i] - target);
            if (distSqr < nearestDistSqr)
            {
                nearestDistSqr = distSqr;
                nearest = pointList[i];
            }
        }
        return nearest;
    }

    public static void GetGridPointsinArc(ShipInfo ship, ref List<Vector3> points)
    {
        points.Clear();

        // reposition to arc center
        float maxMovement = ship.MaxVelocity * BattleSimulation.SimulationTicksPerTurn;
        float y = ship.transform.position.y;
        // Bounding square of the furthest reach, snapped with Grid.Snap. Every grid point in it is
        // tested with PointInArc.
        Vector3 bl = Grid.Snap(new Vector3(ship.transform.position.x - maxMovement, y, ship.transform.position.z - maxMovement));
        Vector3 tr = Grid.Snap(new Vector3(ship.transform.position.x + maxMovement, y, ship.transform.position.z + maxMovement));
        // The strict less-than comparisons leave the row and column at tr untested.
        for (float z = bl.z; z < tr.z; z += Grid.ActiveGrid.spacing)
        {
            for (float x = bl.x; x < tr.x; x += Grid.ActiveGrid.spacing)
            {
                Vector3 pos = new Vector3(x, y, z);
                if (PointInArc(ship, pos))
                {
                    points.Add(pos);
                }
            }
        }
    }

    public static void DrawArc(ShipInfo ship, float y, Material mat)
    {
        // right line 1
        Vector3 normal = ship.transform.forward;
        normal.y = 0;
        normal.Normalize();
        Vector3 movDir = Vector3.zero;
        Vector3 p1 = ship.transform.position;
        // Each edge line runs from the minimum to the maximum reach, along the heading turned by
        // minus and then plus the turn limit.
        movDir = Quaternion.Euler(0f, -ship.TurnRate * BattleSimulation.SimulationTicksPerTurn, 0f) * (normal);
        p1 += movDir * ship.MinVelocity * BattleSimulation.SimulationTicksPerTurn;
        Vector3 p2 = ship.transform.position;
        p2 += movDir * ship.MaxVelocity * BattleSimulation.SimulationTicksPerTurn;
        p1.y = p2.y = y;
        CameraEx.DrawLine(Camera.main, mat, p1, p2);

        // right line 2
        p1 = ship.transform.position;
        movDir = Quaternion.Euler(0f, ship.TurnRate * BattleSimulation.SimulationTicksPerTurn, 0f) * (normal);
        p1 += movDir * ship.MinVelocity * BattleSimulation.SimulationTicksPerTurn;
        p2 = ship.transform.position;
        p2 += movDir * ship.MaxVelocity * BattleSimulation.SimulationTicksPerTurn;
        p1.y = p2.y = y;
        CameraEx.DrawLine(Camera.main, mat, p1, p2);

        // min arc
        int segs1 = (int)(ship.TurnRate * 25);
        float startAngle = ship.transform.eulerAngles.y;
        Vector3 pos = ship.transform.position;
        pos.y = y;
        // Both arcs span the heading minus to plus the turn limit, first at the minimum and then
        // at the maximum reach, all at height y.
        CameraEx.DrawArc(Camera.main, mat, pos, Vector3.up, ship.MinVelocity * BattleSimulation.SimulationTicksPerTurn, startAngle - ship.TurnRate * BattleSimulation.SimulationTicksPerTurn, startAngle + ship.TurnRate * BattleSimulation.SimulationTicksPerTurn, segs1);

        // max arc
        CameraEx.DrawArc(Camera.main, mat, pos, Vector3.up, ship.MaxVelocity * BattleSimulation.SimulationTicksPerTurn, startAngle - ship.TurnRate * BattleSimulation.SimulationTicksPerTurn, startAngle + ship.TurnRate * BattleSimulation.SimulationTicksPerTurn, segs1);
    }
}
