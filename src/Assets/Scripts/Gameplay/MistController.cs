/*
 * Keeps every mist trail in the scene and works out which shields each trail overlaps.
 * AddSprayLine creates fixed trails, and RegisterMistProjectile creates trails that follow a
 * projectile. Tick stretches projectile trails to the projectile's current position and retires
 * the projectile after its lifetime. It then sphere-casts along each trail to store the shields it
 * touches, which MistIntersections counts. Simulation start and end events play and pause the
 * particles, and resuming a mission rebuilds the list from the scene.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using FullSerializer;

[fsObject(MemberSerialization = fsMemberSerialization.OptIn)]
public class MistController : EventReceiverBehaviour, IBattleCommandExecutor
{
    public const float MistShieldDebuff = 25f; // 25%

    public static MistController Instance;
    public GameObject MistParticlesPrefab;

    // save values
    [fsProperty]
    private int mistID = 0;

    private List<Mist> mist;
    /// <summary>
    /// Scratch list reused by Tick for every trail to avoid allocating. ToArray copies it before it
    /// is cleared for the next trail.
    /// </summary>
    List<Shields> tempShieldList;

    public float MistLaneRadius = 0.15f;
    public float MistProjectileLifetimeInSeconds = 15f;

    void Awake()
    {
        Instance = this;
        mist = new List<Mist>();
        tempShieldList = new List<Shields>();

        Manager<PubSub>.Instance.Subscribe(GameEvent.OnStartSimulation, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnEndSimulation, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnResumingMission, this);
    }

    void Start()
    {
        BattleSimulation.Instance.RegisterAuxillaryExecutor(this);
    }

    public override void OnStartSimulation()
    {
        foreach (var m in mist)
        {
            if (m.Particles != null)
            {
                m.Particles.Play();
            }
        }
    }

    public override void OnEndSimulation()
    {
        foreach (var m in mist)
        {
            if (m.Particles != null)
            {
                m.Particles.Pause();
            }
        }
    }

    public override void OnResumingMission()
    {
        // Loaded trails are found in the scene rather than kept in this list. Their projectile
        // references, which are not serialized, are restored by name.
        mist = FindObjectsOfType<Mist>().ToList<Mist>();
        foreach (var m in mist)
        {
            m.ReconnectProjectile();
        }
    }

    void OnDestroy()
    {
        if (Manager<PubSub>.Exists)
        {
            Manager<PubSub>.Instance.Unsubscribe(this);
        }
    }

    public void AddSprayLine(Vector3 start, Vector3 end)
    {
        Quaternion rot = Quaternion.LookRotation(end - start);
        var trailObj = (GameObject)Instantiate(MistParticlesPrefab, (start + end) / 2, rot);
        trailObj.name = string.Format("Mist_{0:00000}", mistID++);
        var trail = trailObj.GetComponent<Mist>();
        trail.TrailStart = start;
        trail.TrailEnd = end;
        trail.ProjectileControllerName = string.Empty;
        // Local z scale equals the trail length. Simulate(30f) advances the particles by 30
        // seconds so the fixed trail appears already filled in.
        trail.Particles.transform.localScale = new Vector3(0.5f, 0.5f, Vector3.Distance(trail.TrailStart, trail.TrailEnd));
        trail.Particles.Simulate(30f);
        trail.Particles.Play();

        mist.Add(trail);
    }

    public int RegisterMistProjectile(Vector3 start, ProjectileController mistProjectile)
    {
        Vector3 end = mistProjectile.transform.position;
        var trailObj = (GameObject)Instantiate(MistParticlesPrefab, (start + end) / 2, mistProjectile.transform.rotation);
        trailObj.name = string.Format("Mist_{0:00000}", mistID++);
        var trail = trailObj.GetComponent<Mist>();
        trail.TrailStart = start;
        trail.TrailEnd = end;
        trail.Projectile = mistProjectile; 
        trail.ProjectileControllerName = mistProjectile.name;
        mist.Add(trail);

        // Returns the new trail's position in the mist list.
        return mist.Count - 1;
    }

    public void Tick()
    {
        LayerMask layerMask = LayerMask.GetMask("Pickable");
        foreach (var m in mist)
        {
            // update the end position of an in-flight mist projectile and its particle representation
            if (m.Projectile != null)
            {
                m.TrailEnd = m.Projectile.transform.position;
                m.Particles.transform.position = (m.TrailStart + m.TrailEnd) / 2;
                m.Particles.transform.localScale = new Vector3(0.5f, 0.5f, Vector3.Distance(m.TrailStart, m.TrailEnd));
                RecorderAgent.Instance.RecordMist(m.Particles.transform);

                // if enough time has elapsed...
                m.Age++;
                // Age counts Tick calls, so the lifetime in seconds is converted to ticks. At N
                // ticks per second and the default 15 seconds, the projectile is destroyed on call
                // 15N. The trail itself remains, fixed at its last end point.
                if (m.Age >= MistProjectileLifetimeInSeconds * BattleSimulation.SimulationTicksPerSecond)
                {
                    Destroy(m.Projectile.gameObject);
                    m.Projectile = null;
                    m.ProjectileControllerName = string.Empty;
                }
            }

            tempShieldList.Clear();
            // Sweeps a sphere of twice MistLaneRadius (0.3 by default) from start to end over the
            // full trail length, against the Pickable layer only.
            RaycastHit[] hits = Physics.SphereCastAll(m.TrailStart, MistLaneRadius * 2f, m.TrailEnd - m.TrailStart, Vector3.Distance(m.TrailStart, m.TrailEnd), layerMask);
            foreach (var hit in hits)
            {
                // Shields are looked up on the hit's root object, and duplicates are skipped, so
                // several colliders of one ship add its shield once.
                Shields shield = hit.collider.gameObject.transform.root.GetComponent<Shields>();
                if (shield != null && !tempShieldList.Contains(shield))
                {
                    tempShieldList.Add(shield);
                }
            }
            m.Collisions = tempShieldList.ToArray();
        }
    }

    #region IBattleCommandExecutor
    /// <summary>
    /// Cancel does nothing, and Complete and Ship are plain auto-properties with no logic of their
    /// own.
    /// </summary>
    public void Cancel()
    {
    }

    public bool Complete
    {
        get;
        set;
    }

    public ShipInfo Ship
    {
        get;
        set;
    }
    #endregion

    public int MistIntersections(Shields shield)
    {
        if (mist == null)
        {
            return 0;
        }

        // Counts trails, not hits: a shield crossed by three trails gives 3, however many of its
        // colliders each cast touched.
        return mist.Count(x => x.Collisions != null && x.Collisions.Length > 0 && x.Collisions.Contains(shield));
    }

    private void OnDrawGizmos()
    {
        if (mist == null)
        {
            return;
        }

        Gizmos.color = Color.cyan;
        foreach (var m in mist)
        {
            // draw some random pie-slice looking things around the targeting path
            for (int i = 0; i < 360; i += 30)
            {
                Quaternion rot = Quaternion.AngleAxis(i, m.TrailEnd - m.TrailStart);
                Vector3 offset = rot * Vector3.up * MistLaneRadius;
                Gizmos.DrawLine(m.TrailStart + offset, m.TrailEnd + offset);
            }

            Gizmos.DrawSphere(m.TrailStart, MistLaneRadius);
            Gizmos.DrawSphere(m.TrailEnd, MistLaneRadius);
        }
    }
}
