/*
 * Runs one missile from launch to detonation. Initialise (or LaunchUnguided) configures the
 * attached target-seeking mover and registers the missile with BattleSimulation as an
 * IBattleCommandExecutor. Tick checks arming, range and collisions and has the mover plan the next
 * leg, while Update slides the missile along that leg each frame and adds up the distance
 * travelled. Trigger callbacks only set a flag, which the next armed Tick acts on. Simulation
 * start and end events pause movement and switch the collider, and GetSaveData and Resume copy the
 * state to and from MissileSaveData.
 */
using FullSerializer;
using System;
using UnityEngine;

[fsObject]
[RequireComponent(typeof(BoxCollider))]
public class Missile : EventReceiverBehaviour, IBattleCommandExecutor
{
    public MissileType missileType;
    public GameObject detonationExplosion;
    public AudioClip launchAudio;
    public AudioClip[] detonationAudio;

    public MissileGuidanceType GuidanceType { get; set; }
    public float DamageRange { get; set; }
    public float maxVelocity = 10;
    public float range = 250;
    public float damage = 10;

    /// <summary>
    /// Becomes true once armedCounter reaches 0; until then Tick skips the range and collision
    /// checks.
    /// </summary>
    public bool Armed { get { return armedCounter <= 0; } }
    public bool Detonated { get; set; }
    /// <summary>
    /// Set in Awake, in Initialise and at the start of each Tick, so the explosion spawns where the
    /// missile stood at the last tick rather than at its interpolated frame position.
    /// </summary>
    public Vector3 DetonationPosition { get { return lastPosition; } }
    public int WidgetId
    {
        get { return widgetId; }
    }

    /// <summary>
    /// Counted down once per Tick; see Tick for when the checks begin.
    /// </summary>
    private int armedCounter = 10;
    private MissileLauncher launcher;
    /// <summary>
    /// Sum of the distances returned by the mover's Move, compared against range.
    /// </summary>
    private float travelled;
    private Lifetime lifetime;
    private MissileMover mover;
    private ParticleSystem[] particles;
    private bool paused;
    private bool destroying;
    private bool collisionDetected;
    private BoxCollider boxCollider;
    private Vector3 lastPosition;
    private int widgetId;

    void Awake()
    {
        // The mover must sit on the same GameObject; a missing one is only logged.
        mover = GetComponent<MissileMover>();

        if (mover == null)
        {
            Debug.LogError("ERROR!! : Missile does not have a MissileMover! - " + gameObject.name);
        }

        //find particles
        particles = GetComponentsInChildren<ParticleSystem>();


        // These subscriptions are dropped in OnDestroy.
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnStartSimulation, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnEndSimulation, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnResumingMission, this);

        lifetime = GetComponent<Lifetime>();

        Detonated = false;

        boxCollider = GetComponent<BoxCollider>();

        lastPosition = transform.position;
    }

    void Start()
    {
        foreach (ParticleSystem s in particles)
        {
            // Registered so that Detonate can later stop them through ParticleManager.
            ParticleManager.Instance.Add(s, int.MaxValue, false);
        }
    }

    public MissileLauncher Launcher
    {
        get { return launcher; }
    }

    public ShipInfo Target
    {
        get
        {
            // Only a target-seeking mover knows a target; any other mover yields null.
            MissileMoverTargetSeeking m = mover as MissileMoverTargetSeeking;

            if (m != null)
            {
                return m.TargetShip;
            }

            return null;
        }
    }

    void OnDestroy()
    {
        // Unsubscribes only while the PubSub manager still exists.
        if (Manager<PubSub>.Exists)
        {
            Manager<PubSub>.Instance.Unsubscribe(this);
        }
    }

    #region events

    public override void OnStartSimulation()
    {
        // A missile already detonating ignores simulation events, so it is not re-registered or
        // re-enabled.
        if (destroying)
        {
            return;
        }

        paused = false;

        // The collider is active only while the simulation runs; OnEndSimulation turns it off, so
        // no trigger fires between turns.
        boxCollider.enabled = true;
        Complete = false;
        BattleSimulation.Instance.RegisterWeapon(this);
    }

    public override void OnEndSimulation()
    {
        if (destroying)
        {
            return;
        }
       
        paused = true;
        // Records the final position when the simulation phase ends.
        RecorderAgent.Instance.RecordPosition(transform);
        boxCollider.enabled = false;
    }

    public override void OnResumingMission()
    {
        // Particles are paused, not stopped, when a mission is resumed.
        foreach (ParticleSystem s in particles)
        {
            s.Pause();
        }
    }
    #endregion

    #region save data
    public MissileSaveData GetSaveData()
    {
        MissileSaveData saveData = new MissileSaveData();

        saveData.armedCounter = armedCounter;
        saveData.collisionDetected = collisionDetected;
        saveData.damage = damage;
        saveData.destroying = destroying;
        saveData.detonated = Detonated;
        saveData.lastPosition = lastPosition;

        // Launcher and target are stored as object paths, which Resume looks up again with
        // GameObject.Find.
        if (Launcher != null)
        {
            saveData.launcher = SaveAgent.GetObjectPath(Launcher.gameObject);
        }
        else
        {
            saveData.launcher = null;
        }

        if (Target != null)
        {
            saveData.target = SaveAgent.GetObjectPath(Target.gameObject);
        }
        else
        {
            saveData.target = null;
        }
        saveData.paused = paused;

        saveData.travelled = travelled;

        // The turn rate is saved only when a target-seeking mover is attached.
        saveData.velocity = mover.Velocity;

        MissileMoverTargetSeeking tmpMissileMoverTargetSeeking = GetComponent<MissileMoverTargetSeeking>();

        if (tmpMissileMoverTargetSeeking != null)
        {
            saveData.turnRate = tmpMissileMoverTargetSeeking.maxTurnRate;
        }

        return saveData;
    }

    /// <summary>
    /// Restores state saved by GetSaveData. It uses mover, lifetime and boxCollider set in Awake,
    /// so it must run after Awake.
    /// </summary>
    public void Resume(MissileSaveData saveData)
    {
        armedCounter = saveData.armedCounter;
        collisionDetected = saveData.collisionDetected;
        damage = saveData.damage;
        destroying = saveData.destroying;
        Detonated = saveData.detonated;
        lastPosition = saveData.lastPosition;

        if (saveData.launcher != null)
        {
            GameObject obj = GameObject.Find(saveData.launcher);
            launcher = obj.GetComponent<MissileLauncher>();
        }

        if (saveData.target != null)
        {
            GameObject obj = GameObject.Find(saveData.target);
            MissileMoverTargetSeeking m = mover as MissileMoverTargetSeeking;

            if (m != null)
            {
                // Re-initialising the mover restarts its leg at the current position with the
                // saved velocity and turn rate.
                m.Initialise(obj.transform, saveData.velocity, saveData.turnRate);
            }
        }

        // does not save pause  state.
        saveData.paused = paused;

        travelled = saveData.travelled;
        // A detonated missile stays hidden and cannot collide.
        if (lifetime.manageRenderer)
        {
            lifetime.renderer.enabled = !Detonated;
        }
        boxCollider.enabled = !Detonated;
    }
    #endregion

    #region IBattleCommandExecutor
    public ShipInfo Ship { get; set; }
    public bool Complete { get; set; }

    /// <summary>
    /// Order matters. The checks read travelled and collisionDetected gathered since the last Tick,
    /// lastPosition is taken before the mover plans the next leg, and the arming countdown runs
    /// last. With armedCounter starting at 10, calls 1 to 10 count it down to 0, and the checks
    /// first run on the 11th call.
    /// </summary>
    public void Tick()
    {
        if (armedCounter <= 0)
        {
            if (travelled > range)
            {
                Debug.Log("Range expired..exploding. " + name);
                Detonate(false);
            }

            // If range and collision both hold, the second Detonate returns at once because
            // destroying is already set.
            if (collisionDetected)
            {
                Debug.Log("Hit something..exploding." + name);
                Detonate(false);
            }
        }

        // Position is recorded every tick, including the one that detonates.
        lastPosition = transform.position;
        RecorderAgent.Instance.RecordPosition(transform);

        mover.Tick();

        if (armedCounter > 0)
        {
            armedCounter--;
        }
    }

    /// <summary>
    /// Only marks the command complete; it does not detonate or pause the missile.
    /// </summary>
    public void Cancel()
    {
        Complete = true;
    }
    #endregion

    /// <summary>
    /// Goes through the same Initialise, so a target-seeking mover is still required; on success
    /// the missile also faces the target's current position.
    /// </summary>
    public bool LaunchUnguided(MissileLauncher source, ShipInfo target, int widgetId)
    {
        bool success = Initialise(source, target, widgetId);

        if (success)
        {
            transform.LookAt(target.transform.position);
        }

        return success;
    }

    /// <summary>
    /// Returns false when there is no mover or it is not a MissileMoverTargetSeeking. Only on
    /// success does it play launch audio, register with BattleSimulation and apply the ship's
    /// damage upgrade.
    /// </summary>
    public bool Initialise(MissileLauncher source, ShipInfo target, int widgetId)
    {
        this.widgetId = widgetId;
        launcher = source;
        Ship = source.Ship;

        lastPosition = transform.position;

        if (mover != null)
        {
            MissileMoverTargetSeeking m = mover as MissileMoverTargetSeeking;

            if (m == null)
            {
                Debug.LogError("There is a mismatch between the Guidance System type and the attached Missile Mover. Please fix. - " + name);
                return false;
            }

            float velocity = maxVelocity;
            float turnRate = m.maxTurnRate;

            // Only a Valeron flagship gets the skill modifier on turn rate.
            if (launcher.Ship.Faction == Faction.Valeron && launcher.Ship.IsFlagShip)
            {
                turnRate = SkillsAgent.Instance.ApplyFlagshipMissilesAndDroneTurningCircleModifier(turnRate);
            }

            m.Initialise(target.transform, velocity, turnRate);

            // Starts facing along the launcher, since the mover's Tick flies along
            // transform.forward.
            m.transform.rotation = source.transform.rotation;

            if (launchAudio != null)
            {
                // An AudioSource must be present whenever launchAudio is set.
                AudioSource audioSource = GetComponent<AudioSource>();
                audioSource.clip = launchAudio;
                audioSource.Play();
            }

            BattleSimulation.Instance.RegisterWeapon(this);

            damage = source.Ship.ApplyMissileDamageUpgrade(damage);

            return true;
        }

        return false;
    }

    void Update()
    {
        if (destroying)
        {
            return;
        }

        // Movement stops once paused by OnEndSimulation or Detonate.
        if (!paused)
        {
            travelled += mover.Move(transform);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (destroying)
        {
            return;
        }

        // Searches the whole hierarchy under the other collider's root for a launcher. A hit on
        // the firing ship is ignored until the missile has travelled 10 units, while anything
        // without a launcher always counts.
        MissileLauncher ml = other.transform.root.GetComponentInChildren<MissileLauncher>();

        if (ml != null)
        {
            if (ml.Ship == launcher.Ship)
            {
                if (travelled < 10) // don't trigger immediately, wait til missile has finished leaving the firing ship
                {
                    return;
                }
            }
        }

        //detonate
        collisionDetected = true;
    }

    /// <summary>
    /// Clears the flag whichever collider leaves, so a hit counts only if an overlap still stands
    /// at the next armed Tick.
    /// </summary>
    void OnTriggerExit(Collider other)
    {
        collisionDetected = false;
    }

    /// <summary>
    /// With replay true, the destroying guard and all state changes are skipped and only the
    /// explosion and sound play. A live detonation runs once: it publishes OnMissileDetonate,
    /// records the detonation, deregisters and disables the missile.
    /// </summary>
    public void Detonate(bool replay)
    {
        if (!replay)
        {
            if (destroying)
            {
                return;
            }

            destroying = true;
            paused = true;
        }
        
        if (detonationExplosion != null)
        {
            // The explosion spawns at lastPosition; Detonated is set only when an explosion prefab
            // exists.
            GameObject go = Instantiate(detonationExplosion, lastPosition, Quaternion.identity) as GameObject;

            Detonator detonator = go.GetComponent<Detonator>();

            detonator.destroyTime = 10;
            detonator.Explode();

            Detonated = true;
        }
        else
        {
            Debug.LogError("missile has no explosion!");
        }

        if (detonationAudio != null && detonationAudio.Length > 0)
        {
            // Random.Range with int bounds excludes the upper bound, so any clip index from 0 to
            // Length - 1 can play.
            GetComponent<AudioSource>().PlayOneShot(detonationAudio[UnityEngine.Random.Range(0, detonationAudio.Length)]);
        }

        if (!replay)
        {
            Manager<PubSub>.Instance.Publish(GameEvent.OnMissileDetonate, this);

            if (boxCollider != null)
            {
                boxCollider.enabled = false;
            }

            LineRenderer lr = GetComponentInChildren<LineRenderer>();

            if (lr != null)
            {
                lr.enabled = false;
            }

            RecorderAgent.Instance.RecordMissileDetonation(this);
            BattleSimulation.Instance.DeregisterWeapon(this);
            lifetime.SetRendererEnabled(false);
            lifetime.Disable(50);

            foreach (ParticleSystem s in particles)
            {
                ParticleManager.Instance.Stop(s, 50);
            }

            Complete = true;

        }
    }
}
