/*
 * Runs one ship's turn in two phases driven by the overlord: SelectMove decides what to do, and
 * ExecuteMove carries it out. SelectMove clears the move list and sets energy once. It then either
 * queues Escape when the ship is under attack, or queues a missile volley if allowed and asks the
 * overlord for a target. The overlord's later SetTarget call appends Flank or Attack, so a volley
 * always runs before the approach. The moves, enemyShips and missileTargets fields carry data from
 * selection into execution, and IsThinking tells the overlord when each phase has finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VOSMT_3D;

public class AIBrainRemnant : AIBrain {
    /// <summary>
    /// Fractions handed to the energy command as the propulsion, weapons and shields split; they
    /// are sent only once, by CreateEnergyCommand.
    /// </summary>
    public float enginePower = 0.33f;
    public float attackPower = 0.33f;
    public float defensePower = 0.33f;

    /// <summary>
    /// Distance band an enemy must lie in to be a missile target; MissileCooldown is the number of
    /// selection rounds between volleys, counted down in IWantToFireAMissile.
    /// </summary>
    public FloatRange MissileRange;
    public int MissileCooldown;

    private bool energyDistributionSet;
    private List<AIBrainMoves> moves;
    private ShipInfo[] enemyShips;
    private Quadrant flankQuadrant;
    /// <summary>
    /// Decremented once per SelectMove while missiles remain, and reset to MissileCooldown after a
    /// launch; it starts at 0, so the first eligible round can fire.
    /// </summary>
    private int missileCooldownRemaining;
    private List<ShipInfo> missileTargets;

    public AIBrainRemnant() {
        
    }

    protected override void Awake() {
        base.Awake();
        moves = new List<AIBrainMoves>();
    }

    /// <summary>
    /// Called by the overlord after target selection and just before it starts ExecuteMove; the
    /// move appended here follows any FireMissile already queued in SelectMove.
    /// </summary>
    public override void SetTarget(ShipInfo target) {
        base.SetTarget(target);

        // could have changed since last target - find out if still want to flank
        if( IWantToFlank(target) ) {
            moves.Add(AIBrainMoves.Flank);
        } else {
            moves.Add(AIBrainMoves.Attack);
        }
    }

    public override IEnumerator SelectMove() {
        IsThinking = true;
        moves.Clear();

        // A ship that cannot navigate queues nothing and does not register for a target, so the
        // overlord later starts its ExecuteMove with an empty list.
        if( Ship.IsNavigationOffline ) {
            IsThinking = false;
            yield break;
        }
        
        if( ! energyDistributionSet ) {
            CreateEnergyCommand();
        }

        yield return new WaitForSeconds(RandomEx.Range(0.1f, 0.4f));

        // get most up-to-date enemy ships
        enemyShips = BattleManager.Instance.GetAllNonAllyShips(Overlord.FactionID);
        // Cleared every round; FireMissile only prefers AssignedTarget when it is non-null.
        AssignedTarget = null;

        // escape first when under attack; otherwise fire missiles if possible and request a target
        if( ImUnderAttack() ) {
            moves.Add(AIBrainMoves.Escape);
        } else {
            if( IWantToFireAMissile() ) {
                moves.Add(AIBrainMoves.FireMissile);
                // The bay opens at decision time, before the launch in ExecuteMove; ships without
                // a MissileBayAnimation skip this.
                MissileBayAnimation mba = GetComponentInChildren<MissileBayAnimation>();
                if( mba != null ) {
                    mba.Open();
                }
            }
            // Escaping ships never register, so they get no SetTarget call and the overlord starts
            // their ExecuteMove directly.
            Overlord.RegisterBrainRequestingTarget(this);
        }

        IsThinking = false;
    }

    public override IEnumerator ExecuteMove() {
        IsThinking = true;
        // Moves run in the order queued: Attack and Escape wait for their coroutines, FireMissile
        // and Flank finish synchronously, and each move is followed by one physics step.
        foreach (AIBrainMoves move in moves) {
            switch (move) {
                case AIBrainMoves.Attack:
                    yield return StartCoroutine(_FindAttackLocation());
                    break;
                case AIBrainMoves.Escape:
                    yield return StartCoroutine(_FindSafeLocation());
                    break;
                case AIBrainMoves.FireMissile:
                    FireMissile();
                    break;
                case AIBrainMoves.Flank:
                    FindFlankLocation();
                    break;
            }
            yield return new WaitForFixedUpdate();
        }
        IsThinking = false;
    }

    /// <summary>
    /// Checks run in order: missiles left, cooldown, the overlord's missile cap, then range.
    /// Example with MissileCooldown 3: after a volley the counter is 3, the next rounds see 2, 1
    /// and 0, and only the round reaching 0 can go on to fire.
    /// </summary>
    private bool IWantToFireAMissile() {
        if (Ship.Missiles <= 0)
            return false;

        missileCooldownRemaining--;
        if (missileCooldownRemaining > 0)
            return false;

        int willFire = Mathf.Min(Ship.MissilesPerRound, Ship.Missiles);
        if (!Overlord.IsMissileFireAllowed(willFire))
            return false;

        missileTargets =
            (from x in enemyShips
             let dist = Vector3.Distance(transform.position, x.transform.position)
             where MissileRange.Within(dist)
             select x).ToList();


        if (missileTargets == null || missileTargets.Count == 0)
            return false;

        // Nearest first, so FireMissile's round-robin starts with the closest ship.
        if (missileTargets.Count > 1) {
            missileTargets =
                (from x in missileTargets
                 orderby Vector3.Distance(transform.position, x.transform.position)
                 select x).ToList();
        }

        return missileTargets != null && missileTargets.Count > 0;
    }

    /// <summary>
    /// Spreads the volley round-robin over missileTargets, nearest first. The first missile goes to
    /// AssignedTarget if it is in range, but the index still advances. Example: 3 missiles, targets
    /// [A, B], assigned B: the missiles go to B, B, A.
    /// </summary>
    private void FireMissile() {
        MissileLauncher[] launchers = GetComponentsInChildren<MissileLauncher>();
        int willFire = Mathf.Min(Ship.MissilesPerRound, Ship.Missiles);
        int targetIndex = 0;
        for( var i=0; i < willFire; i++ ) {
            MissileLaunchSettings settings = new MissileLaunchSettings();
            targetIndex = targetIndex % missileTargets.Count;
            ShipInfo targetShip = null;
            if( i == 0 && AssignedTarget != null && missileTargets.Contains(AssignedTarget)) {
                targetShip = AssignedTarget;
            }
            if( targetShip == null ) {
                targetShip = missileTargets[targetIndex];
            }
            // Each missile uses the launcher nearest the point of the target's bounds closest to
            // this ship; with no launchers nothing is sent and the cooldown is not reset.
            Vector3 targetShipPoint =
                targetShip.GetMeshCollider().ClosestPointOnBounds(Ship.transform.position);

            MissileLauncher launcher = (from x in launchers
                     orderby Vector3.Distance(x.transform.position, targetShipPoint)
                     select x).FirstOrDefault();


            if (launcher != null) {
                settings.Launcher = launcher;
                settings.TargetShip = targetShip;
                BattleManager.Instance.CreateFireMissileCommand(settings);
                missileCooldownRemaining = MissileCooldown;

            }

            targetIndex++;
        }
    }

    /// <summary>
    /// Aims for a spot on the target's weak side, 5% beyond its longest weapon range; for example,
    /// a range of 200 gives 210 units. An unarmed target gets 67.5 times this ship's top speed
    /// instead. flankQuadrant was set by IWantToFlank, and the overlord moves the point clear of
    /// positions already reserved near the same target.
    /// </summary>
    private void FindFlankLocation() {
        targetShip = AssignedTarget;
        float flankDist = 67.5f * Ship.MaxVelocity;
        if (targetShip.Weapons != null && targetShip.Weapons.Count > 0) {
            flankDist = targetShip.Weapons.Max(x => x.WeaponRange);
            flankDist *= 1.05f;
        }

        Vector3 dir = Vector3.zero;
        switch (flankQuadrant) {
            case Quadrant.Fore:
                dir = targetShip.transform.forward;
                break;
            case Quadrant.Aft:
                dir = -targetShip.transform.forward;
                break;
            case Quadrant.Port:
                dir = -targetShip.transform.right;
                break;
            case Quadrant.Starboard:
                dir = targetShip.transform.right;
                break;
        }

        Vector3 offset = dir * flankDist;
        destination =
            Overlord.GetLocationNearTarget(targetShip, Ship, targetShip.transform.position + offset);

        CreateMovementCommand(destination);
    }

    /// <summary>
    /// Flanks only when all of these hold: this ship is outside the weakest quadrant, the target's
    /// shields are at 25% or more, IsFlankable allows it, and the target has weapons facing this
    /// ship's quadrant whose longest range is shorter than the gap between the two collision zones.
    /// A target with no weapons facing this quadrant gets a direct attack.
    /// </summary>
    private bool IWantToFlank(ShipInfo target) {
        Quadrant weakAngle = FindWeakestQuadrant(target);
        Quadrant myQuadrant = Armour.DetermineQuadrant(target.transform, transform.position);
        if (weakAngle == myQuadrant)
            return false;

        // no need to flank a target whose shields are nearly down
        if (target.Shields != null && target.Shields.GetAllShieldLevelPC() < 0.25f)
            return false;

        // can I get to the weakest quadrant (flank quadrant) unseen?
        bool flankable = IsFlankable(myQuadrant, weakAngle);
        if (!flankable)
            return false;

        // check to see if the target's weapons can do any damage
        float distanceBetween = Vector3.Distance(transform.position, target.transform.position);
        // Gap between exclusion zones: centres 300 apart with radii 20 and 30 leave 250, which is
        // then compared against weapon range.
        distanceBetween -= target.CollisionExclusionZoneRadius + Ship.CollisionExclusionZoneRadius;

        WeaponInfo[] weapons =
            target.Weapons.Where(x => x.MountPoint.Quadrant == myQuadrant).ToArray();
        if (weapons != null && weapons.Length > 0) {
            float weaponRange = weapons.Max(x => x.WeaponRange);
            if (distanceBetween > weaponRange) {
                // Set only on a true result; FindFlankLocation reads it.
                flankQuadrant = weakAngle;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Runs on the first SelectMove with navigation online; the flag keeps later rounds from
    /// sending it again.
    /// </summary>
    private void CreateEnergyCommand() {
        AdjustEnergySettings settings = new AdjustEnergySettings();
        settings.Ship = Ship;
        settings.Propulsion = enginePower;
        settings.Weapons = attackPower;
        settings.Shields = defensePower;

        BattleManager.Instance.CreateAdjustEnergyCommand(settings);
        energyDistributionSet = true;
    }

    /// <summary>
    /// The range rings are drawn in the editor as well; everything after them reads runtime state
    /// and is skipped outside play mode.
    /// </summary>
    private void OnDrawGizmos() {
        UnityEngine.Gizmos.color = Color.black;
        GizmosEx.DrawCircle(transform.position, IdealFiringRange.Min, 12);

        UnityEngine.Gizmos.color = Color.grey;
        GizmosEx.DrawCircle(transform.position, IdealFiringRange.Mid, 15);

        UnityEngine.Gizmos.color = Color.white;
        GizmosEx.DrawCircle(transform.position, IdealFiringRange.Max, 20);

        if (!Application.isPlaying)
            return;

        if (destination != Vector3.zero) {
            UnityEngine.Gizmos.color = (targetShip != null) ? Color.red : Color.gray;
            UnityEngine.Gizmos.DrawSphere(destination, 1f);
            UnityEngine.Gizmos.DrawLine(transform.position, destination);
        }

        if (gizmosFlagUnderAttack) {
               UnityEngine.Gizmos.DrawIcon(transform.position, "attack.png");
        }

        // Shows the first queued move and tints the ship's collision zone to match; Flank and
        // FireMissile fall to grey.
        if (moves.Count > 0) {
            Vector3 offset = new Vector3(0f, Ship.CollisionExclusionZoneRadius, 0f);
            switch (moves[0]) {
                case AIBrainMoves.Attack:
                    UnityEngine.Gizmos.DrawIcon(transform.position + offset, "move_attack.png");
                    Ship.CollisionZoneColor = Color.red;
                    break;
                case AIBrainMoves.Escape:
                    UnityEngine.Gizmos.DrawIcon(transform.position + offset, "move_escape.png");
                    Ship.CollisionZoneColor = Color.yellow;
                    break;
                case AIBrainMoves.Heal:
                    UnityEngine.Gizmos.DrawIcon(transform.position + offset, "move_heal.png");
                    Ship.CollisionZoneColor = Color.green;
                    break;
                default:
                    Ship.CollisionZoneColor = Color.gray;
                    break;
            }
        }
    }
}
