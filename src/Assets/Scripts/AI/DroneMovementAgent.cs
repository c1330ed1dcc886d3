/*
 * Steers a drone flying from a mothership one tick at a time, using a small state machine kept in
 * action: launch straight ahead, circle the mothership, attack and retreat from a weapons target,
 * dock at the nearest launch point, or drift. Each Tick starts from the previous tick's planned
 * position and rotation and runs the handler for the current action. The handler plans the next
 * targetPos and targetRotation, mostly through TurnTowardsPoint, which limits the turn to the
 * ship's turn rate and probes the CollisionZone layer with raycasts. Handlers switch action
 * themselves, and under the opt-in serialization only action, retreatPosition and DroneNo are
 * saved.
 */
using System;
using FullSerializer;
using UnityEngine;

[fsObject(MemberSerialization = fsMemberSerialization.OptIn)]
public class DroneMovementAgent : ShipMovementAgent
{
	/// <summary>
	/// Side probe angle in degrees: CollisionPossible uses it and three times it (10° and 30°), and
	/// AvoidObstacle starts its sweep at half of it (5°, by integer division).
	/// </summary>
	private const int COLLISION_PROBE_ANGLE = 10;
	
	public float CircleDistance;
	public float MinAttackRange;
	public float RetreatDistance;
	public float CollisionAvoidanceProbeLength;
	
	private Vector3 launchTarget;

	[fsProperty] private DroneAction action;
	[fsProperty] private Vector3 retreatPosition;
	
	private Transform dockTarget;
	public float DockApproachDistance = 10f;
	public float DockDistance = 2f;

	public DroneSquadron Squadron { get; set; }
	
	[fsProperty]
	public int DroneNo { get; set; }
	
	/// <summary>
	/// True while docking or on final approach. Only assigning true has an effect; assigning false
	/// leaves action as it is. The state clears when the drone docks and action returns to Launch.
	/// </summary>
	public bool Docking
	{
		get { return action == DroneAction.Dock || action == DroneAction.FinalApproach; }
		set
		{
			if (value)
			{
				action = DroneAction.Dock;
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();
		
		// Drones start at full speed in the Launch state.
		Ship.Velocity = Ship.MaxVelocity;
		action = DroneAction.Launch;
	}

	private void Start()
	{
		Manager<PubSub>.Instance.Subscribe(GameEvent.OnEndSimulation, this);
	}

	// at each launch, a docked drone's next launch too
	private void OnEnable()
	{
		// 75 × MaxVelocity is 75 ticks of travel at full speed, since TurnTowardsPoint moves
		// Velocity units a tick; e.g. MaxVelocity 2 puts the point 150 units ahead.
		launchTarget = transform.position + transform.forward * 75f * Ship.MaxVelocity;
	}

	public override void OnEndSimulation()
	{
		// A launch run lasts only until the current simulation timeslice ends; after that the
		// drone circles.
		if (action == DroneAction.Launch)
			action = DroneAction.Circle;

		isMoving = false;
	}

	public void Drift()
	{
		// Launching and final-approach drones ignore this; any other drone, including one heading
		// to dock, stops and holds fire.
		if (action != DroneAction.Launch && action != DroneAction.FinalApproach)
		{
			action = DroneAction.Drift;
			Ship.ChangeWeaponsMode(WeaponMode.HoldFire, null);
		}
	}
	
	public override void BeginMovement()
	{
		isMoving = true;
		
		// Planning starts from the current position and rotation, because Tick copies targetPos
		// and targetRotation into startPos and startRotation.
		startPos = transform.position;
		targetPos = startPos;

		targetRotation = transform.rotation;
			
		Tick();
	}
	
	public override void Tick()
	{
		// Each tick continues from where the previous one planned to end, not from
		// transform.position.
		startPos = targetPos;
		startRotation = targetRotation;

		switch (action)
		{
			case DroneAction.Launch:
				DoLaunch();
				break;
			case DroneAction.Circle:
				DoCircle();
				break;
			case DroneAction.Attack:
				DoAttack();
				break;
			case DroneAction.Retreat:
				DoRetreat();
				break;
			case DroneAction.Dock:
				DoDock();
				break;
			case DroneAction.FinalApproach:
				DoFinalApproach();
				break;
			case DroneAction.Drift:
				DoDrift();
				break;
		}
		
		// DoFinalApproach sets Complete once the planned position is within DockDistance. The
		// drone is handed to DroneManager only when its actual position is within 5 units of the
		// launch point; until then it keeps approaching. Resetting action to Launch makes a
		// relaunch begin with the launch run.
		if(Docking && Complete)
		{
			var distanceFromMothership = Vector3.Distance(transform.position, dockTarget.position);
			if (distanceFromMothership < 5)
			{
				DroneManager dm = Ship.Mothership.GetComponent<DroneManager>();
				dm.Dock(gameObject);
				isMoving = false;
				action = DroneAction.Launch;
			}
		}

		t = 0;
	}

	private void DoLaunch()
	{
		TurnTowardsPoint(launchTarget, true);
	}

	private void DoCircle()
	{
		// Circle and Attack fall back to each other on the same GetTarget result, so DoAttack is
		// only called from here with a live target and the hand-off can't loop.
		var target = GetTarget();
		if (target != null && target.IsAlive)
		{
			action = DroneAction.Attack;
			DoAttack();
			return;
		}

		if (Ship != null && Ship.Mothership != null)
		{				
			var mothership = Ship.Mothership.transform;
			// Direction from the mothership to a point 5 units ahead of the drone, scaled to
			// CircleDistance, so the drone keeps steering toward a ring point just ahead of itself
			// and orbits. The vector is normalized before y is zeroed, so a height difference
			// makes the ring slightly smaller.
			Vector3 circlePoint = startPos + transform.forward * 5f - mothership.position;
			circlePoint.Normalize();
			circlePoint.y = 0;
			circlePoint *= CircleDistance;			
			Vector3 chosenCirclePoint = mothership.position + circlePoint;

			float newY = chosenCirclePoint.y;
			// Integer division stacks drones in height layers: DroneNo 0 and 1 get 0, 2 gets +0.5,
			// 3 gets -0.5, 4 gets +1 and 5 gets -1.
			newY += DroneNo / 2 * (DroneNo % 2 == 0 ? 0.5f : -0.5f);
			chosenCirclePoint.y = newY;
			
			TurnTowardsPoint(chosenCirclePoint, true);
		}
		
	}

	private void DoAttack()
	{
		var victimShip = GetTarget();
		if (victimShip == null || !victimShip.IsAlive)
		{
			action = DroneAction.Circle;
			DoCircle();
			return;
		}

		TurnTowardsPoint(victimShip.transform.position, true);
		// Measured from the planned position; e.g. MinAttackRange 20 and a victim radius of 5 send
		// the drone into Retreat once its next position is under 25 units away.
		var distanceToVictim = Vector3.Distance(targetPos, victimShip.transform.position);
		if (distanceToVictim < MinAttackRange + victimShip.CollisionExclusionZoneRadius)
		{
			action = DroneAction.Retreat;
			SetRetreatPosition(victimShip.transform.position);
		}
	}

	private void DoRetreat()
	{
		var victimShip = GetTarget();
		if (victimShip == null || !victimShip.IsAlive)
		{
			action = DroneAction.Circle;
			DoCircle();
			return;
		}
		
		// Recomputed each tick so the retreat point follows a moving victim.
		SetRetreatPosition(victimShip.transform.position);

		TurnTowardsPoint(retreatPosition, true);
		var distanceToVictim = Vector3.Distance(targetPos, victimShip.transform.position);

		// The attack resumes from the next tick.
		if (distanceToVictim > RetreatDistance)
		{
			action = DroneAction.Attack;
		}
	}

	private void DoDock()
	{
		GetDockTarget();

		// Speed is pulled toward 0.75 × MaxVelocity, with a floor of a quarter of MaxVelocity;
		// e.g. MaxVelocity 4 gives a band of 1 to 3, so a speed of 4 drops to 3 and a speed of 2
		// grows to 2.2.
		if (Ship.Velocity > Ship.MaxVelocity * 0.75f)
		{
			Ship.Velocity = Mathf.Clamp(Ship.Velocity * 0.9f, Ship.MaxVelocity / 4, Ship.MaxVelocity * 0.75f);
		}
		else
		{
			Ship.Velocity = Mathf.Clamp(Ship.Velocity * 1.1f, Ship.MaxVelocity / 4, Ship.MaxVelocity * 0.75f);
		}

		// The drone first aims at a point DockApproachDistance out along the launch point's
		// forward axis, so that the final approach comes in along that axis.
		Vector3 approachPoint = dockTarget.position + dockTarget.forward * DockApproachDistance;
		
		TurnTowardsPoint(approachPoint, true);
		
		var distanceToDock = Vector3.Distance(transform.position, approachPoint);
		// Within five ticks of full-speed travel from the approach point, the drone switches to
		// heading straight for the launch point.
		if (distanceToDock < Ship.MaxVelocity * 5)
		{
			action = DroneAction.FinalApproach;
		}
		
	}
	
	private float GetDockTarget()
	{
		// Picks the nearest launch point by straight-line distance; the mothership needs at least
		// one, since the index starts at -1.
		int closestTarget = -1;
		float closestDistance = float.MaxValue;
		for (int i = 0; i < Ship.Mothership.DroneLaunchPoint.Length; i++)
		{
			var distanceToDock = Vector3.Distance(transform.position, Ship.Mothership.DroneLaunchPoint[i].position);
			if (distanceToDock < closestDistance)
			{
				closestDistance = distanceToDock;
				closestTarget = i;
			}
		}

		dockTarget = Ship.Mothership.DroneLaunchPoint[closestTarget];
		return closestDistance;
	}

	private void DoFinalApproach()
	{
		// Looked up again if it is missing, for example after action was restored without it.
		if(dockTarget == null)
		{
			GetDockTarget();
		}
		
		Vector3 dockingForward = dockTarget.position - transform.position;
		var angle = Vector3.Angle(dockingForward, transform.forward);
		// Within 25° of the launch point the drone speeds up toward the 0.75 × MaxVelocity cap.
		// Otherwise it slows by 10% a tick, but not below a quarter of MaxVelocity, so the fixed
		// turn rate gives a tighter turn.
		bool withinRange = angle < 25;

		if (!withinRange)
		{
			Ship.Velocity = Mathf.Clamp(Ship.Velocity * 0.90f, Ship.MaxVelocity / 4, Ship.MaxVelocity);
		}
		else
		{
			Ship.Velocity = Mathf.Clamp(Ship.Velocity * 1.25f, Ship.MaxVelocity / 4, Ship.MaxVelocity * 0.75f);
		}

		// Collision avoidance is off so the probes can't steer the drone away from the launch
		// point it must reach.
		TurnTowardsPoint(dockTarget.position, false);

		angle = Vector3.Angle(dockTarget.forward, transform.position - dockTarget.position);
		// More than 75° off the launch point's forward axis means the drone is arriving from the
		// side or from behind, so it returns to Dock and realigns through the approach point.
		if (angle > 75)
		{
			action = DroneAction.Dock;
			Debug.LogWarning("Bad approach angle, aborting final approach " + angle);
		}
		
		var distanceToDock = Vector3.Distance(targetPos, dockTarget.position);
		if (distanceToDock < DockDistance)
		{
			Complete = true;
		}
		
	}

	private void DoDrift()
	{
		// Coasts straight on at MinVelocity units a tick; targetRotation is not touched, so the
		// heading stays the same.
		targetPos = startPos + transform.forward * Ship.MinVelocity;
	}
	
	private void TurnTowardsPoint(Vector3 point, bool avoidCollisions)
	{
		Vector3 targetVector = Vector3.Normalize(point - transform.position);
		targetVector.y = 0;
	
		// Flattened direction, turned at most MaxTurnRate degrees this tick.
		Vector3 newHeading = Vector3.RotateTowards(transform.forward, targetVector, Ship.MaxTurnRate * Mathf.Deg2Rad, 1f);
		newHeading.Normalize();
		gizColor = Color.green;
		if (avoidCollisions && CollisionPossible(transform, newHeading))
		{
			Debug.Log(name + " collision possible " + action);
			gizColor = Color.red;
			newHeading = AvoidObstacle(startPos, newHeading);
		}
		
		// Height changes by at most 0.1 a tick; e.g. a point 3 units above raises targetPos by
		// only 0.1.
		targetPos = startPos + newHeading * Ship.Velocity;
		float y = Mathf.Clamp(point.y - transform.position.y, -.1f, .1f);
		targetPos.y += y;
		
		// Pitch is zeroed so the drone stays level while it climbs or dives.
		targetRotation = Quaternion.LookRotation(targetPos - startPos);
		var targetEuler = targetRotation.eulerAngles;
		targetEuler.x = 0;
		targetRotation.eulerAngles = targetEuler;
	}

	private bool CollisionPossible(Transform trans, Vector3 forward)
	{
		// Five rays on the CollisionZone layer: one straight ahead from the centre, then two from
		// each side edge, offset by the ship's CollisionExclusionZoneRadius and turned by ±10° and
		// ±30°. The method returns true at the first hit.
		Ray ray = new Ray(trans.position, forward);
		int mask = LayerMask.GetMask(new[] {"CollisionZone"});
		bool hit = Physics.Raycast(ray, CollisionAvoidanceProbeLength, mask);
		if (hit) return true;

		var f = VectorUtils.RotateY(forward, COLLISION_PROBE_ANGLE * Mathf.Deg2Rad);
		Vector3 newPos = trans.position + trans.right * Ship.CollisionExclusionZoneRadius;
		ray = new Ray(newPos, f);
		hit = Physics.Raycast(ray, CollisionAvoidanceProbeLength, mask);
		if (hit) return true;

		f = VectorUtils.RotateY(forward, COLLISION_PROBE_ANGLE * 3 * Mathf.Deg2Rad);
		ray = new Ray(newPos, f);
		hit = Physics.Raycast(ray, CollisionAvoidanceProbeLength, mask);
		if (hit) return true;

		f = VectorUtils.RotateY(forward, -COLLISION_PROBE_ANGLE * Mathf.Deg2Rad);
		newPos = trans.position + trans.right * -Ship.CollisionExclusionZoneRadius;
		ray = new Ray(newPos, f);
		hit = Physics.Raycast(ray, CollisionAvoidanceProbeLength, mask);
		if (hit) return true;

		f = VectorUtils.RotateY(forward, -COLLISION_PROBE_ANGLE * 3 * Mathf.Deg2Rad);
		ray = new Ray(newPos, f);
		hit = Physics.Raycast(ray, CollisionAvoidanceProbeLength, mask);

		if (hit) return true;
		return hit;
	}

	private Vector3 AvoidObstacle(Vector3 position, Vector3 forward)
	{
		Debug.Log(name + " is avoiding an obstacle");
		// Sweeps outward at 5°, -5°, 6°, -6° and so on up to 59° either way, and returns the first
		// heading with no probe hit; if every heading is blocked, the original heading is kept.
		for (int i = COLLISION_PROBE_ANGLE / 2; i < 60; i++)
		{
			Vector3 testVector = VectorUtils.RotateY(forward, i * Mathf.Deg2Rad);
			if (!CollisionPossible(transform, testVector))
				return testVector;
			
			testVector = VectorUtils.RotateY(forward, -i * Mathf.Deg2Rad);
			if (!CollisionPossible(transform, testVector))
				return testVector;
		}

		return forward;
	}

	private void SetRetreatPosition(Vector3 victimPos)
	{
		// Points away from the victim through the drone's planned position. If the two coincide,
		// Normalize gives a zero vector and the retreat point is the victim's own position.
		Vector3 retreatVector = targetPos - victimPos;
		retreatVector.Normalize();
		retreatVector *= RetreatDistance;

		retreatPosition = victimPos + retreatVector;
	}

	private ShipInfo GetTarget()
	{
		// A pending target takes priority over the current weapons target.
		if (Ship.PendingWeaponTarget != null)
		{
			return Ship.PendingWeaponTarget;
		}
		
		if (Ship.WeaponsTarget != null)
		{
			return Ship.WeaponsTarget;
		}

		return null;
	}
	
	/// <summary>
	/// Green when the last planned heading was clear, red when avoidance turned it.
	/// </summary>
	private Color gizColor = Color.red;
	
	private void OnDrawGizmos()
	{
		Gizmos.color = gizColor;
		Gizmos.DrawRay(transform.position, transform.forward * CollisionAvoidanceProbeLength);

		Vector3 f = VectorUtils.RotateY(transform.forward, COLLISION_PROBE_ANGLE / 2 * Mathf.Deg2Rad);
		Vector3 origin = transform.position + transform.right * Ship.CollisionExclusionZoneRadius;
		Gizmos.DrawRay(origin, f * CollisionAvoidanceProbeLength);

		f = VectorUtils.RotateY(transform.forward, -COLLISION_PROBE_ANGLE / 2 * Mathf.Deg2Rad);
		origin = transform.position + transform.right * -Ship.CollisionExclusionZoneRadius;
		Gizmos.DrawRay(origin, f * CollisionAvoidanceProbeLength);		

		Gizmos.color = Color.magenta;
		Gizmos.DrawCube(launchTarget, Vector3.one);
	}
	
}
