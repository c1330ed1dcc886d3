using System.Collections;
using System.Linq;
using UnityEngine;

/// <summary>
/// Base of the per-ship AI brains. The AIOverlord asks each brain to pick its moves (SelectMove), hands a target
/// to those that request one (SetTarget) and then has them carry the moves out (ExecuteMove). The base brain
/// escapes when it was hit hard last round and otherwise attacks the target it was given; it also holds the
/// logic both brains share: attack and safe locations, the target's weakest quadrant, flanking, and the
/// movement order itself.
/// </summary>
public class AIBrain : MonoBehaviour {

    // part of the ship's full life lost in one round above which the brain counts as under attack
    private const float UnderAttackDamagePC = 0.1f;
    // part of the longest weapon range kept as the attack distance when no ideal firing range is set
    private const float WeaponRangeAttackFactor = 0.75f;

    public FloatRange IdealFiringRange;

    protected ShipInfo targetShip;
    protected Vector3 destination;
    protected bool gizmosFlagUnderAttack;

    private bool escaping;

    public ShipInfo Ship { get; private set; }

    public AIOverlord Overlord { get; set; }

    public ShipInfo AssignedTarget { get; protected set; }

    public bool IsThinking { get; protected set; }

    public int BrainId { get; set; }

    // raw speed + agility: brains with lower initiative are given their targets first
    public float Initiative {
        get {
            float speed = Ship.Propulsion != null ? Ship.Propulsion.MaxVelocity : 0f;
            return speed + Ship.MaxTurnRate;
        }
    }

    protected virtual void Awake() {
        Ship = GetComponent<ShipInfo>();
    }

    public virtual void SetTarget(ShipInfo target) {
        AssignedTarget = target;
        targetShip = target;
    }

    /// <summary>
    /// Each round clears the escape flag and the assignment. A ship with navigation offline, or
    /// that is stunned or dormant, neither escapes nor requests a target, so ExecuteMove does
    /// nothing for it.
    /// </summary>
    public virtual IEnumerator SelectMove() {
        IsThinking = true;
        escaping = false;
        AssignedTarget = null;

        if (Ship.IsNavigationOffline || Ship.IsStunned || Ship.IsDormant) {
            IsThinking = false;
            yield break;
        }

        yield return new WaitForSeconds(0.13f);

        if (ImUnderAttack()) {
            escaping = true;
        } else {
            Overlord.RegisterBrainRequestingTarget(this);
        }

        IsThinking = false;
    }

    public virtual IEnumerator ExecuteMove() {
        IsThinking = true;
        if (escaping) {
            yield return StartCoroutine(_FindSafeLocation());
        } else if (AssignedTarget != null) {
            yield return StartCoroutine(_FindAttackLocation());
        }
        IsThinking = false;
    }

    protected virtual bool ImUnderAttack() {
        // The damage > 0 test keeps a round without damage from counting. For example, with 500
        // max life points, 50 damage in one round triggers an escape.
        bool underAttack = Ship.DamageThisRound > 0f
            && Ship.DamageThisRound >= Ship.MaxLifePoints * UnderAttackDamagePC;
        gizmosFlagUnderAttack = underAttack;
        return underAttack;
    }

    #region Locations

    // close in on the assigned target up to the ideal firing distance, measured from the target's hull
    protected IEnumerator _FindAttackLocation() {
        targetShip = AssignedTarget;
        // The target is checked after the physics step, since it may have died in the meantime.
        yield return new WaitForFixedUpdate();

        if (targetShip == null || !targetShip.IsAlive)
            yield break;

        Vector3 myPos = transform.position;
        MeshCollider mc = targetShip.GetMeshCollider();
        Vector3 targetPos = (mc != null) ? mc.ClosestPointOnBounds(myPos) : targetShip.transform.position;

        Vector3 dir = targetPos - myPos;
        dir.y = 0f;
        // A squared length of 0.01 means the two points lie within 0.1 units on the horizontal
        // plane.
        if (dir.sqrMagnitude < 0.01f) {
            // sitting on the hull: back off along the line between the two centres
            dir = targetShip.transform.position - myPos;
            dir.y = 0f;
        }
        // The centres coincide too, so fall back to the ship's own flat heading.
        if (dir.sqrMagnitude < 0.01f) {
            dir = transform.forward;
            dir.y = 0f;
        }
        dir.Normalize();

        // The destination lies on this side of the hull point. For example, with the hull 100
        // ahead and an attack distance of 60, it is 40 units ahead.
        destination = targetPos - dir * AttackDistance();
        destination.y = myPos.y; // the overlord moves the plane towards the target's altitude
        destination = Overlord.GetLocationNearTarget(targetShip, Ship, destination);

        CreateMovementCommand(destination);
    }

    // get out of reach of the enemy weapons
    protected IEnumerator _FindSafeLocation() {
        if (HeatMapHasHotZones()) {
            destination = Overlord.FindSafeLocation(this);
        } else {
            destination = AwayFromEnemies();
        }

        yield return new WaitForFixedUpdate();

        CreateMovementCommand(destination);
    }

    private float AttackDistance() {
        float distance = 0f;
        if (IdealFiringRange != null && IdealFiringRange.Max > 0f) {
            distance = IdealFiringRange.Mid;
        } else if (Ship.Weapons != null && Ship.Weapons.Count > 0) {
            // For example, a longest weapon range of 200 gives an attack distance of 150.
            distance = Ship.Weapons.Max(x => x.WeaponRange) * WeaponRangeAttackFactor;
        }
        // never aim into the target's hull
        return Mathf.Max(distance, Ship.CollisionExclusionZoneRadius);
    }

    private bool HeatMapHasHotZones() {
        HeatMap3D heatMap = Overlord.HeatMap;
        // with no hot zone at all the heat map reports an infinite distance: there is no reach of enemy guns to leave
        return heatMap != null
            && heatMap.ClosestHotzoneDistance(transform.position, 0f) < float.MaxValue;
    }

    // a full move directly away from the enemies close by (weighted by nearness)
    private Vector3 AwayFromEnemies() {
        Vector3 myPos = transform.position;
        ShipInfo[] enemies = BattleManager.Instance.GetAllNonAllyShips(Overlord.FactionID);

        Vector3 away = Vector3.zero;
        foreach (ShipInfo enemy in enemies) {
            Vector3 fromEnemy = myPos - enemy.transform.position;
            fromEnemy.y = 0f;
            float dist = fromEnemy.magnitude;
            if (dist > 0.01f) {
                // Each term has length 1/dist: an enemy 10 away weighs 0.1 and one 50 away weighs
                // 0.02. Enemies within 0.01 units are skipped.
                away += fromEnemy / (dist * dist);
            }
        }

        if (away == Vector3.zero) {
            away = transform.forward;
            away.y = 0f;
        }
        away.Normalize();

        // One turn at full speed. For example, a MaxVelocity of 2 over 50 ticks per turn gives 100
        // units.
        return myPos + away * (Ship.MaxVelocity * BattleSimulation.SimulationTicksPerTurn);
    }

    #endregion

    #region Flanking

    // the side of the target with the lowest shields; sides without guns first when the shields are even
    protected Quadrant FindWeakestQuadrant(ShipInfo target) {
        Quadrant[] sides = { Quadrant.Aft, Quadrant.Port, Quadrant.Starboard, Quadrant.Fore };
        Shields shields = target.Shields;

        // Sorts by shield percent, then by covering weapons, both ascending. Ties keep the Aft,
        // Port, Starboard, Fore order because OrderBy is stable. With no shields every side counts
        // 0, so the weapon count alone decides.
        return (from side in sides
                orderby (shields != null ? shields.GetShieldLevelPC((int)side) : 0f),
                        WeaponsCovering(target, side)
                select side).First();
    }

    // can the ship get from its quadrant of the assigned target to the other one without crossing its guns
    protected bool IsFlankable(Quadrant from, Quadrant to) {
        // A quadrant other than the four sides is never a flanking goal; starting from one, any
        // side is reachable.
        if (!IsSide(to))
            return false;

        if (from == to || !IsSide(from))
            return true;

        if (Opposite(from) != to)
            return true; // neighbouring sides: the way round stays out of the other sides

        // opposite sides: the way round crosses the port or the starboard (fore or aft) side of the target
        ShipInfo target = AssignedTarget;
        if (target == null)
            return false;

        // From fore or aft the way round passes port or starboard; from port or starboard it
        // passes fore or aft. One gun-free side is enough.
        bool alongBeam = (from == Quadrant.Fore || from == Quadrant.Aft);
        Quadrant first = alongBeam ? Quadrant.Port : Quadrant.Fore;
        Quadrant second = alongBeam ? Quadrant.Starboard : Quadrant.Aft;
        return WeaponsCovering(target, first) == 0 || WeaponsCovering(target, second) == 0;
    }

    private static int WeaponsCovering(ShipInfo target, Quadrant side) {
        if (target.Weapons == null)
            return 0;
        return target.Weapons.Count(x => x.MountPoint != null && x.MountPoint.Quadrant == side);
    }

    private static bool IsSide(Quadrant q) {
        return q == Quadrant.Fore || q == Quadrant.Aft || q == Quadrant.Port || q == Quadrant.Starboard;
    }

    private static Quadrant Opposite(Quadrant q) {
        switch (q) {
            case Quadrant.Fore:
                return Quadrant.Aft;
            case Quadrant.Aft:
                return Quadrant.Fore;
            case Quadrant.Port:
                return Quadrant.Starboard;
            case Quadrant.Starboard:
                return Quadrant.Port;
        }
        // Any other quadrant is its own opposite.
        return q;
    }

    #endregion

    // order the ship to move to a location, held to the same rules as the player's moves:
    // inside the battlefield, on a grid plane it can reach and within its movement arc
    protected void CreateMovementCommand(Vector3 location) {
        MovementAgent agent = Ship.MovementAgent;
        if (agent == null || Ship.IsNavigationOffline)
            return;

        if (Ship.MaxPitch <= 0) {
            location.y = transform.position.y;
        } else {
            if (Grid.GridPlaneSpacing > 0f) {
                // Snaps to the nearest grid plane: with spacing 10, y 27 becomes 30; the result is
                // then clamped to 0..BattleAreaHeight.
                location.y = Mathf.Round(location.y / Grid.GridPlaneSpacing) * Grid.GridPlaneSpacing;
            }
            location.y = Mathf.Clamp(location.y, 0f, BattleManager.Instance.BattleAreaHeight);
        }

        if (Grid.ActiveGrid != null) {
            Bounds bounds = Grid.ActiveGrid.BattlefieldBounds;
            // For example, with bounds 0..100 and margin 20 the range is 20..80; with bounds 0..30
            // the field is too narrow, so the full 0..30 is used.
            float margin = Ship.CollisionExclusionZoneRadius;
            location.x = ClampWithin(location.x, bounds.min.x, bounds.max.x, margin);
            location.z = ClampWithin(location.z, bounds.min.z, bounds.max.z, margin);
        }

        if (!MovementArcUtils.PointInArc(Ship, location)) {
            location = MovementArcUtils.ClipPointToArc(Ship, location);
        }

        // When no path is found, the agent's earlier target and path are left unchanged.
        if (agent.Path.FindPath(Ship, location, Ship.Velocity)) {
            agent.TargetLocation = location;
            agent.HasPath = true;
        }
    }

    private static float ClampWithin(float value, float min, float max, float margin) {
        if (max - min > margin * 2f) {
            min += margin;
            max -= margin;
        }
        return Mathf.Clamp(value, min, max);
    }
}
