using System.Collections.Generic;
using System.Linq;
using FullSerializer;
using UnityEngine;

/// <summary>
/// Resolves collisions between ships during the simulation (reported by their CollisionAgents). On impact each ship
/// takes damage from the other (the other's CollisionDamage times their closing speed, shared by their masses,
/// through shields and armour), both stop their movement, and they are pushed apart a little every tick until they
/// no longer touch or the round ends. Drones, drone squadrons and hulks meeting hulks are left alone. A ship in a
/// collision under resolution has collided (a ram ends). Collisions under resolution are kept with the saved battle.
/// </summary>
[fsObject(MemberSerialization = fsMemberSerialization.OptIn)]
public class CollisionResolutionAgent : EventReceiverBehaviour, IBattleCommandExecutor
{
    /// <summary>
    /// Set in Awake. OnDestroy clears it only if it still points here, so a newer agent survives an
    /// older one's destruction.
    /// </summary>
    public static CollisionResolutionAgent Instance;

    // push per tick, as a part of the closing speed, and at least minimumBounce
    public float bounceFactor = 0.5f;
    /// <summary>
    /// The floor makes even ships that meet at no closing speed drift apart. For example, closing
    /// at 0.1 gives 0.5 × 0.1 = 0.05, raised to 0.1.
    /// </summary>
    public float minimumBounce = 0.1f;
    // part of the push kept from one tick to the next
    public float bounceDecay = 0.8f;

    /// <summary>
    /// Under OptIn this list is the only state saved with the battle.
    /// </summary>
    [fsProperty]
    private List<ManagedCollisionInfo> collisions = new List<ManagedCollisionInfo>();

    void Awake()
    {
        Instance = this;
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnEndSimulation, this);
    }

    /// <summary>
    /// Registered in Start, which runs after every Awake in the scene, so an Instance assigned in
    /// an Awake is already there.
    /// </summary>
    void Start()
    {
        if (BattleSimulation.Instance != null)
        {
            BattleSimulation.Instance.RegisterAuxillaryExecutor(this);
        }
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
        if (Manager<PubSub>.Exists)
        {
            Manager<PubSub>.Instance.Unsubscribe(this);
        }
        if (BattleSimulation.Instance != null)
        {
            BattleSimulation.Instance.DeregisterAuxillaryExecutor(this);
        }
    }

    /// <summary>
    /// Whether the ship is in a collision under resolution.
    /// </summary>
    public bool HasCollided(GameObject ship)
    {
        // Finished collisions that are still in the list until the next removal are not counted.
        return collisions.Any(x => !x.stopManagement && x.Involves(ship));
    }

    public void RegisterCollision(GameObject ship1, GameObject ship2)
    {
        // Collisions are taken only during the Simulation phase. Each pair has at most one live
        // record.
        if (BattleManager.Instance == null || BattleManager.Instance.Phase != BattlePhase.Simulation)
        {
            return;
        }
        if (collisions.Any(x => !x.stopManagement && x.IsPair(ship1, ship2)))
        {
            return;
        }

        ManagedCollisionInfo info = new ManagedCollisionInfo(ship1, ship2);
        if (!Collides(info.shipInfo1, info.shipInfo2))
        {
            return;
        }

        // If no separation ends it first, OnEndSimulation ends it when this round's simulation
        // ends.
        info.collisionRoundToEnd = BattleManager.Instance.Rounds;
        collisions.Add(info);
        Impact(info);
    }

    public void RegisterSeparation(GameObject ship1, GameObject ship2)
    {
        // EndCollision only marks a record, so the list is not changed while it is enumerated.
        // Removal comes later, in Tick or OnEndSimulation.
        foreach (ManagedCollisionInfo info in collisions)
        {
            // A collision is ended by separation only once its impact has been dealt.
            if (!info.stopManagement && info.damageCalculated && info.IsPair(ship1, ship2))
            {
                EndCollision(info);
            }
        }
    }

    public override void OnEndSimulation()
    {
        foreach (ManagedCollisionInfo info in collisions)
        {
            if (!info.stopManagement && info.collisionRoundToEnd <= BattleManager.Instance.Rounds)
            {
                EndCollision(info);
            }
        }
        // Ended records are dropped only after the loop.
        collisions.RemoveAll(x => x.stopManagement);
    }

    #region IBattleCommandExecutor
    public ShipInfo Ship { get; set; }

    public bool Complete { get; set; }

    public void Tick()
    {
        foreach (ManagedCollisionInfo info in collisions)
        {
            if (info.stopManagement)
            {
                continue;
            }
            // A destroyed collider ends the record without publishing OnCollisionEnded.
            if (info.collider1 == null || info.collider2 == null)
            {
                info.stopManagement = true;
                continue;
            }

            Transform t1 = info.collider1.transform;
            Transform t2 = info.collider2.transform;
            // Ship1 moves by bounce and ship2 moves the other way, scaled by mass1/mass2, so the
            // two moves add up to the push split inversely by mass. For example, with masses 1 and
            // 3 and a push of 0.4, ship1 moves 0.3 and ship2 moves 0.1.
            t1.position += info.bounce;
            t2.position -= info.bounce * Mass(info.shipInfo1) / Mass(info.shipInfo2);
            info.bounce *= bounceDecay;
            // Records the pushed positions so that the recording includes them.
            if (RecorderAgent.Instance != null)
            {
                RecorderAgent.Instance.RecordPosition(t1);
                RecorderAgent.Instance.RecordPosition(t2);
            }

            // For example, radii of 5 and 3 end the collision once the centres are more than 8
            // apart.
            float reach = info.shipInfo1.CollisionExclusionZoneRadius + info.shipInfo2.CollisionExclusionZoneRadius;
            if (Vector3.Distance(t1.position, t2.position) > reach)
            {
                EndCollision(info);
            }
        }
        collisions.RemoveAll(x => x.stopManagement);
    }

    public void Cancel()
    {
    }
    #endregion

    /// <summary>
    /// Proxies, child ships, inactive objects and two dead ships never collide. One live ship is
    /// enough.
    /// </summary>
    private static bool Collides(ShipInfo ship1, ShipInfo ship2)
    {
        if (ship1 == null || ship2 == null)
        {
            return false;
        }
        if (ship1.IsProxy || ship2.IsProxy || ship1.IsChild || ship2.IsChild)
        {
            return false;
        }
        if (!ship1.gameObject.activeInHierarchy || !ship2.gameObject.activeInHierarchy)
        {
            return false;
        }
        return ship1.IsAlive || ship2.IsAlive;
    }

    private void Impact(ManagedCollisionInfo info)
    {
        ShipInfo ship1 = info.shipInfo1;
        ShipInfo ship2 = info.shipInfo2;

        // A dead or stationary ship counts as still. Velocity is taken along the ship's forward
        // axis.
        Vector3 velocity1 = Moving(ship1) ? ship1.transform.forward * ship1.Velocity : Vector3.zero;
        Vector3 velocity2 = Moving(ship2) ? ship2.transform.forward * ship2.Velocity : Vector3.zero;
        // Relative speed: 10 and 6 head-on gives 16; 10 and 6 in the same direction gives 4.
        float closingSpeed = (velocity1 - velocity2).magnitude;

        CollidableInfo body1 = ship1.GetComponentInChildren<CollidableInfo>();
        CollidableInfo body2 = ship2.GetComponentInChildren<CollidableInfo>();
        float mass1 = Mass(ship1);
        float mass2 = Mass(ship2);
        float damageBy1 = body1 != null ? body1.CollisionDamage : 0f;
        float damageBy2 = body2 != null ? body2.CollisionDamage : 0f;

        Vector3 contact1 = ContactPoint(ship1, ship2);
        Vector3 contact2 = ContactPoint(ship2, ship1);
        // Each ship takes the other's CollisionDamage × closing speed × 2·m_other/(m1+m2). Equal
        // masses give a factor of 1. For example, CollisionDamage 2, closing speed 16 and masses 1
        // and 3 deal 2 × 16 × 6/4 = 48 to ship1.
        float damage1 = Hit(ship1, ship2, damageBy2 * closingSpeed * 2f * mass2 / (mass1 + mass2), contact1);
        float damage2 = Hit(ship2, ship1, damageBy1 * closingSpeed * 2f * mass1 / (mass1 + mass2), contact2);
        // RegisterSeparation only ends collisions once this is set.
        info.damageCalculated = true;

        // Movement is stopped only after Moving has been read for the closing speed.
        StopMoving(ship1);
        StopMoving(ship2);

        Vector3 apart = ship1.transform.position - ship2.transform.position;
        // If the centres coincide, ship1's forward axis is used so the direction does not
        // normalize to zero.
        if (apart == Vector3.zero)
        {
            apart = ship1.transform.forward;
        }
        // For example, closing at 16 gives a push of 8.
        float push = Mathf.Max(minimumBounce, closingSpeed * bounceFactor);
        // the lighter ship moves further
        info.bounce = apart.normalized * push * (mass2 / (mass1 + mass2));

        CollisionEventArgs args = new CollisionEventArgs();
        args.Ship1 = ship1;
        args.Ship2 = ship2;
        args.Damage1 = damage1;
        args.Damage2 = damage2;
        Manager<PubSub>.Instance.Publish(GameEvent.OnCollisionDetected, args);
    }

    private void EndCollision(ManagedCollisionInfo info)
    {
        info.stopManagement = true;
        // The ended event carries no damage values.
        info.bounce = Vector3.zero;

        CollisionEventArgs args = new CollisionEventArgs();
        args.Ship1 = info.shipInfo1;
        args.Ship2 = info.shipInfo2;
        Manager<PubSub>.Instance.Publish(GameEvent.OnCollisionEnded, args);
    }

    // a ship's mass as the impact shares it (1 without a CollidableInfo)
    private static float Mass(ShipInfo ship)
    {
        CollidableInfo body = ship.GetComponentInChildren<CollidableInfo>();
        // The floor of 0.01 keeps the divisions in Tick and Impact away from zero.
        return body != null ? Mathf.Max(0.01f, body.Mass) : 1f;
    }

    private static bool Moving(ShipInfo ship)
    {
        return ship.IsAlive && ship.MovementAgent != null && ship.MovementAgent.IsMoving;
    }

    private static void StopMoving(ShipInfo ship)
    {
        if (ship.IsAlive && ship.MovementAgent != null)
        {
            ship.MovementAgent.Cancel();
        }
    }

    // the point of victim's hull nearest the other ship
    private static Vector3 ContactPoint(ShipInfo victim, ShipInfo other)
    {
        MeshCollider hull = victim.GetMeshCollider();
        // ClosestPointOnBounds uses the collider's bounding box, not its surface. Without a
        // MeshCollider the victim's centre is used.
        return hull != null ? hull.ClosestPointOnBounds(other.transform.position) : victim.transform.position;
    }

    // deals damage to victim from other; returns the damage taken
    private static float Hit(ShipInfo victim, ShipInfo other, float damage, Vector3 contact)
    {
        // A dead victim or non-positive damage takes no hit and reports 0.
        if (!victim.IsAlive || damage <= 0f)
        {
            return 0f;
        }

        float finalDamage = victim.ApplyDamageModifier(damage, contact, false);
        bool destroyed = victim.Damage(finalDamage, damage, contact, other);
        // A kill is credited only to an attacker that is still alive.
        if (destroyed && other.IsAlive)
        {
            other.AddKill(victim);
        }
        return finalDamage;
    }
}
