/*
 * Records a replay of each simulation round. OnStartSimulation starts a fresh ReplayRound, and
 * each Record method appends an event stamped with the simulation tick while the battle phase is
 * Simulation. OnEndSimulation exposes the finished round through LastRound. The static Instance
 * lets any object record without holding a reference. Events store object references alongside
 * value copies taken at recording time.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
using ParticleSystem = UnityEngine.ParticleSystem;
using Random = System.Random;

public class RecorderAgent : EventReceiverBehaviour
{
    /// <summary>
    /// Set in Awake to the most recently woken RecorderAgent.
    /// </summary>
    public static RecorderAgent Instance;
    
    private BattleManager battleManager;
    private ReplayRound currentRound;
    private ReplayRound lastRound;

    void Awake()
    {
        Instance = this;
        // A round exists from wake-up, so currentRound is not null even before the first
        // simulation starts.
        this.currentRound = new ReplayRound();
    }

    void Start()
    {
        // The Record methods read battleManager.Phase, so they rely on Start having run and found
        // a BattleManager.
        battleManager = Object.FindObjectOfType<BattleManager>();

        Manager<PubSub>.Instance.Subscribe( GameEvent.OnStartSimulation, this );
        Manager<PubSub>.Instance.Subscribe( GameEvent.OnEndSimulation, this );
    }

    /// <summary>
    /// Recording of last round
    /// </summary>
    public ReplayRound LastRound
    {
        get
        {
            return this.lastRound;
        }
    }

    #region Event Receiver Impl.

    /// <summary>
    /// PubSub dispatches in ascending Order, so -1 puts this ahead of any receiver with a higher
    /// Order, and the new round exists before their OnStartSimulation handlers run.
    /// </summary>
    public override int Order { get { return -1; } }

    public override void OnStartSimulation()
    {
        this.currentRound = new ReplayRound();
    }

    public override void OnEndSimulation()
    {
        // Until the next OnStartSimulation, lastRound and currentRound refer to the same object.
        this.lastRound = this.currentRound;
        // Forces a full managed garbage collection each time a round ends.
        GC.Collect();
    }
    #endregion

    /// <summary>
    /// Recorded a transform's position
    /// </summary>
    /// <param name="t"></param>
    public void RecordPosition(Transform t)
    {
        // Each Record method starts with this gate: in any phase other than Simulation the call is
        // dropped silently.
        if (battleManager.Phase != BattlePhase.Simulation)
        {
            return;
        }

        // Keyed to the simulation tick count; Position and Rotation are struct copies taken now,
        // while Transform refers to the live object.
        var evt = new MotionReplayEvent(BattleSimulation.Instance.Ticks)
        {
            Transform = t,
            Position = t.position,
            Rotation = t.rotation
        };

        this.currentRound.Add(evt);
    }

    public void RecordMaterialChange(MeshRenderer renderer, Material oldMaterial, Material newMaterial)
    {
        if (battleManager.Phase != BattlePhase.Simulation)
        {
            return;
        }

        var evt = new ChangeMaterialEvent(BattleSimulation.Instance.Ticks)
        {
            MeshRenderer = renderer,
            NewMaterial = newMaterial,
            OldMaterial = oldMaterial
        };

        this.currentRound.Add(evt);
    }
    /// <summary>
    /// Record a weapon fire event with no target (e.g. a miss)
    /// </summary>
    /// <param name="weapon"></param>
    /// <param name="endpoint"></param>
    public void RecordWeaponFire( WeaponInfo weapon, Vector3 endpoint, bool hit )
    {
        if (battleManager.Phase != BattlePhase.Simulation)
        {
            return;
        }

        var evt = new WeaponFireEvent(BattleSimulation.Instance.Ticks);
        evt.Weapon = weapon;
        evt.EndPoint = endpoint;
        evt.Hit = hit;
        // This overload carries the shot's end in EndPoint with no target; the Transform overload
        // sets Target and does not set EndPoint.
        evt.Target = null;

        this.currentRound.Add(evt);
    }

    /// <summary>
    /// Record a weapon fire event against a target
    /// </summary>
    /// <param name="weapon"></param>
    /// <param name="target"></param>
    public void RecordWeaponFire( WeaponInfo weapon, Transform target, bool hit )
    {
        if (battleManager.Phase != BattlePhase.Simulation)
        {
            return;
        }

        var evt = new WeaponFireEvent(BattleSimulation.Instance.Ticks);
        evt.Weapon = weapon;
        evt.Target = target;
        evt.Hit = hit;

        this.currentRound.Add( evt );
    }

    /// <summary>
    /// Record a detonator activation event
    /// </summary>
    /// <param name="explosions"></param>
    public void RecordDetonatorActivation( Explosions explosions )
    {
        if (battleManager.Phase != BattlePhase.Simulation)
        {
            return;
        }

        var evt = new ActivateDetonatorEvent(BattleSimulation.Instance.Ticks);
        evt.Explosions = explosions;

        this.currentRound.Add( evt );
    }

    /// <summary>
    /// Record a missile launch event
    /// </summary>
    /// <param name="missileObject"></param>
    public void RecordMissileLaunch( GameObject missileObject )
    {
        if (battleManager.Phase != BattlePhase.Simulation)
        {
            return;
        }

        var evt = new LaunchMissileEvent(BattleSimulation.Instance.Ticks);
        evt.MissileObject = missileObject;
        evt.StartPosition = missileObject.transform.position;
        evt.StartRotation = missileObject.transform.rotation;

        this.currentRound.Add( evt );
    }

    /// <summary>
    /// Record a missile detonation event
    /// </summary>
    /// <param name="missile"></param>
    public void RecordMissileDetonation( Missile missile )
    {
        if (battleManager.Phase != BattlePhase.Simulation)
        {
            return;
        }

        var evt = new DetonateMissileEvent(BattleSimulation.Instance.Ticks);
        evt.MissileObject = missile;

        this.currentRound.Add( evt );
    }

    /// <summary>
    /// Record a Shuriken particle system event
    /// </summary>
    /// <param name="particleSystem"></param>
    /// <param name="eventType"></param>
    public void RecordParticleSystemEvent( ParticleSystem particleSystem, LifetimeManagegementEvent eventType )
    {
        if (battleManager.Phase != BattlePhase.Simulation)
        {
            return;
        }

        var evt = new ParticleSystemEvent(BattleSimulation.Instance.Ticks);
        evt.LifetimeEventType = eventType;
        evt.ParticleSystem = particleSystem;

        // Only snapshots capture particle state: the array is sized to maxParticles and
        // GetParticles returns how many entries it filled, e.g. 42 live particles in 300 slots
        // gives ParticlesCount 42; time records the playback position.
        if ( eventType == LifetimeManagegementEvent.Snaphot )
        {
            evt.Particles = new ParticleSystem.Particle[particleSystem.maxParticles];
            evt.ParticlesCount = particleSystem.GetParticles(evt.Particles);
            evt.Time = particleSystem.time;
        }

        this.currentRound.Add( evt );
    }

    public void RecordGameObjectLifetimeEvent( Lifetime go, LifetimeManagegementEvent eventType )
    {
        if (battleManager.Phase != BattlePhase.Simulation)
        {
            return;
        }

        var evt = new GameObjectLifetimeEvent(BattleSimulation.Instance.Ticks);
        evt.LifetimeEventType = eventType;
        evt.GameObject = go;

        this.currentRound.Add(evt);
    }

    /// <summary>
    /// Recordes the active points for a trail
    /// </summary>
    /// <param name="trail"></param>
    public void RecordTrail(Trail trail)
    {
        if (battleManager.Phase != BattlePhase.Simulation)
        {
            return;
        }

        var evt = new TrailEvent(BattleSimulation.Instance.Ticks);
        evt.Trail = trail;
        // ToArray copies the current points, so later changes to the trail do not alter this
        // event.
        evt.Points = trail.Points.ToArray();

        this.currentRound.Add(evt);
    }

    /// <summary>
    /// Records the activiation of a forcefield
    /// </summary>
    /// <param name="forcefield"></param>
    /// <param name="point"></param>
    public void RecordForcefield(Forcefield forcefield, Vector3 point)
    {
        if (battleManager.Phase != BattlePhase.Simulation)
        {
            return;
        }

        var evt = new ForcefieldEvent(BattleSimulation.Instance.Ticks);
        evt.Forcefield = forcefield;
        evt.Position = point;

        this.currentRound.Add( evt );
    }

    public void RecordMist(Transform mistTransform)
    {
        if (battleManager.Phase != BattlePhase.Simulation)
        {
            return;
        }

        var evt = new MistEvent(BattleSimulation.Instance.Ticks);
        evt.MistTransform = mistTransform;
        // Position and scale are stored as values, so the event keeps the mist's state at this
        // tick.
        evt.Position = mistTransform.position;
        evt.Scale = mistTransform.localScale;

        this.currentRound.Add( evt );
    }

    public void RecordDamageIndicator(Vector3 origin, float damage, float bonusDamage, Color color)
    {
        if (battleManager.Phase != BattlePhase.Simulation)
        {
            return;
        }

        // Only values are stored here; no object reference is kept.
        var evt = new DamageIndicatorEvent(BattleSimulation.Instance.Ticks);
        evt.Origin = origin;
        evt.BaseDamage = damage;
        evt.BonusDamage = bonusDamage;
        evt.Color = color;

        this.currentRound.Add( evt );
    }

    public void RecordLightning(GameObject prefab, Transform from, Transform to, float duration)
    {
        if (battleManager.Phase != BattlePhase.Simulation)
        {
            return;
        }

        // Only references to the prefab and transforms are kept; no positions are copied at this
        // tick.
        var evt = new LightningEvent(BattleSimulation.Instance.Ticks);
        evt.Prefab = prefab;
        evt.From = from;
        evt.To = to;
        evt.Duration = duration;

        this.currentRound.Add( evt );
    }

}
