using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A collection of points that define a movement path.
/// </summary>
/// 
public class ShipPath
{
    #region Constants

    /// <summary>
    /// Only used as the starting capacity of the waypoint list. The path loop itself stops after
    /// BattleSimulation.SimulationTicksPerTurn points.
    /// </summary>
    private const int MAX_ITERATIONS = 1000;
    private const int MAX_FIND_PATH_PASSES = 12;
    private const float PATH_VELOCITY_REDUCTION_FACTOR = 0.075f;

    #endregion Constants

    #region Constructors

    public ShipPath()
    {
        Points = new List<Vector3>();
    }

    #endregion Constructors

    #region Properties

    public List<Vector3> Points { get; set; }

    public int PointsCount
    {
        get
        {
            return Points != null ? Points.Count : 0;
        }
    }

    public Vector3 StartPoint
    {
        get
        {
            // An empty path gives the origin instead of throwing. EndPoint behaves the same way.
            if (Points.Count > 0)
                return Points[0];
            else
                return Vector3.zero;
        }
    }

    public Vector3 EndPoint
    {
        get
        {
            if (Points.Count > 0)
                return Points[Points.Count - 1];
            else
                return Vector3.zero;
        }
    }

    #endregion Properties

    #region Methods

    /// <summary>
    /// Clears the collection of curve points.
    /// </summary>
    /// 
    public void Clear()
    {
        Points.Clear();
    }

    /// <summary>
    /// Adds a single point to the collection of curve points.
    /// </summary>
    /// <param name="pos">The points to add.</param>
    ///
    public void Add(Vector3 pos)
    {
        Points.Add(pos);
    }

    /// <summary>
    /// Adds an enumerable of points to the collection of curve points.
    /// </summary>
    /// <param name="points">The points to add.</param>
    ///
    public void Add(IEnumerable<Vector3> points)
    {
        Points.AddRange(points);
    }

    /// <summary>
    /// Gets one of the points from the collection of curve points.
    /// </summary>
    /// <param name="t">The index of the point.</param>
    /// <returns>The point.</returns>
    /// 
    public Vector3 GetPointAtTick(int t)
    {
        // Ticks are clamped rather than rejected. A negative tick holds the start point, and a
        // tick past the end holds the last point, so a path shorter than the turn leaves the ship
        // parked at its end.
        if (t < 0)
            return StartPoint;

        if (t >= PointsCount)
            return EndPoint;

        return Points[t];
    }

    /// <summary>
    /// Computes the orientation the ship should have as it passes over curve 
    /// point i. This function computes the orientation by taking the ratio of
    /// the coordinate delta between the point before and the point after i.
    /// </summary>
    /// <param name="i">Curve point index.</param>
    /// <returns>Orientation at point i.</returns>
    ///
    public Quaternion Orientation(int i)
    {
        Quaternion ret = Quaternion.identity;

        // The first point faces its successor and the last point uses EndOrientation. An interior
        // point faces along the line from its predecessor to its successor. For example,
        // neighbours at (0,0,0) and (2,0,2) give a heading halfway between +x and +z. A
        // single-point path takes the EndOrientation branch and gets identity.
        if (i == 0 && Points.Count > 1)
            ret = Quaternion.LookRotation(Points[1] - Points[0], Vector3.up);
        else if (i == Points.Count - 1)
            ret = EndOrientation();
        else
            ret = Quaternion.LookRotation(Points[i + 1] - Points[i - 1], Vector3.up);

        return ret;
    }

    public Quaternion EndOrientation()
    {
        // With fewer than two points there is no segment to face along.
        if (Points.Count > 1)
            return Quaternion.LookRotation(Points[Points.Count - 1] - Points[Points.Count - 2], Vector3.up);
        else
            return Quaternion.identity;
    }

    /// <summary>
    /// Creates a path, based on the ship's current facing and velocity,
    /// towards a destination straight ahead of the ship at the ship's
    /// destination height.
    /// </summary>
    /// <param name="ship">Ship to create path for.</param>
    ///
    public void CreateDefault(ShipInfo ship)
    {
        // Caps the starting speed at 95% of MaxVelocity. For example, Velocity 20 with MaxVelocity
        // 10 starts at 9.5.
        float initialVelocity = Mathf.Min(ship.Velocity, ship.MaxVelocity * 0.95f);

        // Aims as far straight ahead as one whole turn at that speed covers, which is ticks per
        // turn × speed.
        Vector3 destination = ship.transform.position + ship.transform.forward * (BattleSimulation.SimulationTicksPerTurn * initialVelocity);
        destination.y = ship.DestinationHeight;
        FindPath(ship, destination, initialVelocity);
    }

    /// <summary>
    /// Tries to find a path to a target destination point. The target is a free space on the x,z plane. No
    /// other constraint is applied.
    /// </summary>
    /// <param name="ship">Ship to perform the path.</param>
    /// <param name="targetDestination">The target destination</param>
    /// <returns>true if a path is found, false otherwise.</returns>
    /// 
    public bool FindPath(ShipInfo ship, Vector3 targetDestination, float initialVelocity)
    {
        List<Vector3> points = null;

        points = GetPathPoints(ship, targetDestination, initialVelocity);
        if (points != null)
        {
            ship.DestinationHeight = targetDestination.y;

            // GetPathPoints always returns at least one point, so steps is at least 1 and the
            // division is defined. For example, a target 30 units higher over 10 points gives a
            // DeltaHeight of 3.
            int steps = Mathf.Min(BattleSimulation.SimulationTicksPerTurn, points.Count);
            ship.DeltaHeight = (targetDestination.y - ship.transform.position.y) / steps;
            // Only the heights are rewritten here. The x,z course comes from GetPathPoints.
            SetYMovement(ref points, ship.DestinationHeight, ship.DeltaHeight, steps);

            // The path list is replaced, not copied into.
            Points = points;
            return true;
        }

        return false;
    }

    #region Implementation

    /// <summary>
    /// Simulates one turn tick by tick and adds one waypoint per tick. The list ends with between 1
    /// and SimulationTicksPerTurn points. It stops early once the ship is within one step (or
    /// MinVelocity) of the target, so the path can end short of the target rather than overshoot
    /// it.
    /// </summary>
    private List<Vector3> GetPathPoints(ShipInfo ship, Vector3 targetDestination, float initialVelocity)
    {
        bool isFinished = false;
        List<Vector3> waypoints = new List<Vector3>(MAX_ITERATIONS);

        float speed = initialVelocity;
        Vector3 position = ship.transform.position;
        Vector3 destination = position;
        Vector3 forward = ship.transform.forward;
        Vector3 flattenedTarget = new Vector3(targetDestination.x, position.y, targetDestination.z);
        int iteration = 0;
        float longestDistance = 0.0f;

        // Determine how many passes we will take at the turn rate. The max number of
        // passes will be 75 - the number of iterations in the main loop.
        Quaternion desiredOrientation = Quaternion.LookRotation(targetDestination - ship.transform.position);
        float angularDist = Mathf.Abs(Mathf.DeltaAngle(ship.transform.eulerAngles.y, desiredOrientation.eulerAngles.y));
        // Turn step per tick, in degrees. For example, a 90° turn with MaxTurnRate 2 and 45 ticks
        // gives numTurnInc 1 and turnRateInc 4°.
        float numTurnInc = Mathf.Abs(angularDist / (ship.MaxTurnRate * BattleSimulation.SimulationTicksPerTurn));
        float turnRateInc = ship.MaxTurnRate * 2.0f * numTurnInc;

        Vector3 testForward = Vector3.RotateTowards(forward, (flattenedTarget - destination).normalized, turnRateInc * Mathf.Deg2Rad, 1.0f);
        // If the ship already faces the target, no turning is done at all. Unity's Vector3
        // equality allows a tiny tolerance.
        bool directionChagingDone = testForward == forward;

        while (!isFinished)
        {
            if (!directionChagingDone)
            {
                // destination receives the same steps as position, so this steers from the current
                // point. Once a rotation changes nothing, turning stops for the rest of the path.
                testForward = Vector3.RotateTowards(forward, (flattenedTarget - destination).normalized, turnRateInc * Mathf.Deg2Rad, 1.0f);
                if (testForward != forward)
                {
                    forward = testForward;
                }
                else
                {
                    directionChagingDone = true;
                }
            }

            int numPasses = BattleSimulation.SimulationTicksPerTurn - iteration;
            // Keeps the divisor at least 1.
            numPasses = Mathf.Max(numPasses, 1);

            longestDistance = Vector2.Distance(new Vector2(position.x, position.z), new Vector2(targetDestination.x, targetDestination.z));
            float slowDownStep = longestDistance / numPasses;

            float target = slowDownStep;
            // The target speed spreads the remaining distance over the remaining ticks, and speed
            // closes half the gap each tick. For example, speed 10 with 60 units left over 10
            // ticks gives a target of 6 and a new speed of 8.
            speed += (target - speed) / 2;

            Vector3 dL = position + forward * speed;
            destination += forward * speed;

            position = dL;
            waypoints.Add(position);

            longestDistance = Vector2.Distance(new Vector2(position.x, position.z), new Vector2(targetDestination.x, targetDestination.z));
            if (longestDistance < Mathf.Max(ship.MinVelocity, speed))
                isFinished = true;

            iteration++;
            if (iteration == BattleSimulation.SimulationTicksPerTurn)
                isFinished = true;
        }

        return waypoints;
    }

    private void SetYMovement(ref List<Vector3> points, float destinationY, float deltaY, int steps)
    {
        // points in the path need to smoothly increment the height
        // to get to the destination. We don't want to just calculate
        // the equal increment of effective force applied on every point
        // between the ship's position and the target point.
        //
        // What we want to do is to apply more inertia to the height
        // by intially increasing the height abruptly, then slowly
        // tapering so that by the time we reach the target point, there
        // is no change in height.
        //
        // To achieve this effect, we apply a sine wave to the height
        // such that the wave amplitude will be [0, rad.PI / 2]. Our
        // change in height for each point after the first one in the
        // path will be sin(i) * PI/2, where i is the increment
        // between [0, rad.PI]. The y value for point p(i), where i is
        // [1,n] points in the function path, is then:
        //
        // y(i) = d + Sum(sin(i) * PI/2).
        //
        // d is the starting height. The sum is taken for all of the 
        // points from the function start to the last point where sin(x) = 0.

        float x = 0;
        // Needs at least one point. The first point gets sin(0) = 0, so it keeps the start height.
        float y = points[0].y;
        for (int i = 0; i < points.Count; i++)
        {
            if (i >= steps)
            {
                y = destinationY;
            }
            else
            {
                if (x < Mathf.PI)
                {
                    float increment = Mathf.Sin(x) * Mathf.PI / 2;
                    // x advances by π/steps. Over many steps the sine weights × π/2 sum to about
                    // steps, so the increments add up to roughly deltaY × steps, the full height
                    // change.
                    x += Mathf.PI / steps;

                    float dY = deltaY * increment;
                    y += dY;
                }
            }

            Vector3 newPoint = points[i];
            newPoint.y = y;
            points[i] = newPoint;
        }
    }

    #endregion Implementation

    #endregion Methods
}
