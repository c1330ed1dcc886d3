/*
 * Runs a deployable countermeasure as a tick-driven state machine under BattleSimulation. Awake
 * subscribes to battle events, takes a snapshot of existing missiles and mines, registers as a
 * weapon and sizes the hidden range sphere. Tick moves through Launching, MoveToTarget and
 * DetectMissiles: launch starts the trail, each move tick sets a path segment that Update
 * interpolates, and on arrival the range collider turns on and CountermeasureAgent gets the
 * object. Detection detonates enemy armed missiles and mines in range and then runs Explode, which
 * fires lightning, explodes and deregisters. Between simulations the object is paused, and the
 * fsProperty fields carry its state through serialisation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FullSerializer;

[RequireComponent(typeof(Lifetime))]
[fsObject(MemberSerialization = fsMemberSerialization.OptIn)]
public class Countermeasures : EventReceiverBehaviour, IBattleCommandExecutor 
{

    /// <summary>
    /// Distance covered per Tick is Velocity / 10 scene units.
    /// </summary>
    public float Velocity;

    /// <summary>
    /// Divided by 10 wherever it is used as a scene distance; 40 gives 4 units.
    /// </summary>
    public float RangeRadiusInMetres;

    public ParticleSystem trailParticles;

    public Explosions explosion;

    public MeshRenderer countermeasureMesh;

    public GameObject rangeVisualiser;

    public SphereCollider rangeCollider;

    public Material[] blinkMaterial;

    public AudioClip launchAudio;

    public GameObject destructionEffect;


    /// <summary>
    /// Captured in Start and restored on even seconds of the blink cycle.
    /// </summary>
    private Material[] defaulMaterial;

    /// <summary>
    /// The faction to which this counter measures deployment belongs to.
    /// </summary>
    [fsProperty]
    public int Faction { get; set; }

    private Lifetime lifetime;

    /// <summary>
    /// Accumulates unpaused time; when its whole-second floor changes, the parity of that second
    /// picks the default or blink materials.
    /// </summary>
    [fsProperty]
    private float tickCounter;

    [fsProperty]
    private int lastTick;

    private Vector3 target;

    private Vector3 direction;

    private float distance;

    private BattleSimulation battleSimulation;

    private ShipHeightVisualiser heightVisualiser;

    /// <summary>
    /// startPos, endPos and t describe the current move segment: Move sets the ends and Update
    /// lerps along it.
    /// </summary>
    private Vector3 startPos;

    private Vector3 endPos;

    private float t;

    [fsProperty]
    private bool paused;


    /// <summary>
    /// Starts as the Awake snapshot of all missiles and then gains each enemy launch; entries are
    /// never removed.
    /// </summary>
    private List<Missile> missiles;

    /// <summary>
    /// Created on the first detonation event; DetectMissiles skips any missile listed here.
    /// </summary>
    private List<Missile> missilesToRemove;

    /// <summary>
    /// Filled only in Awake, so mines that appear later are never checked.
    /// </summary>
    private List<NautilidMine> mines;

    /// <summary>
    /// Direction and remaining distance are measured from the current position, so the object
    /// should be placed before Target is set. Example: from (0,0,0) to (0,0,10) gives direction
    /// (0,0,1) and distance 10.
    /// </summary>
    public Vector3 Target
    {
        set
        {
            target = value;
            direction = (target - transform.position).normalized;
            distance = Vector3.Distance(target, transform.position);
        }
    }


    [fsProperty]
    private CountermeasuresAction action;


	void Awake()
 	{
        action = CountermeasuresAction.Launching;
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnStartSimulation, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnEndSimulation, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnMissileDetonate, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnMissileLaunched, this);
        // FindObjectsOfType returns every faction's missiles; DetectMissiles filters them by
        // faction.
        missiles = FindObjectsOfType<Missile>().ToList();
        mines = FindObjectsOfType<NautilidMine>().ToList();

        lifetime = GetComponent<Lifetime>();

        battleSimulation = FindObjectOfType<BattleSimulation>();
        battleSimulation.RegisterWeapon(this);

        // The first Move segment starts from the deployment point.
        endPos = transform.position;
        Vector3 scaledSize = new Vector3(RangeRadiusInMetres/10.0f, RangeRadiusInMetres / 10.0f, RangeRadiusInMetres / 10.0f);
        rangeVisualiser.transform.localScale = scaledSize;

        // The range visual and collider stay off until the countermeasure arrives.
        rangeVisualiser.SetActive(false);
        rangeCollider.enabled = false;
    }

	void OnDestroy()
	{
        if (Manager<PubSub>.Exists)
            Manager<PubSub>.Instance.Unsubscribe(this);
	}
	
	// Use this for initialization
	void Start () 
    {
        Complete = false;
        heightVisualiser = GetComponent<ShipHeightVisualiser>();

        defaulMaterial = countermeasureMesh.materials; 
	}
	
	// Update is called once per frame
	void Update () 
    {
        // While paused, the only behaviour is hiding the range visual once the mouse leaves the
        // countermeasure.
        if (paused)
        {
            switch (action)
            {
                case CountermeasuresAction.DetectMissiles:
                    if (rangeVisualiser.activeSelf == true)
                        CheckMouseOver();
                break;
            }
        }
        else
        {
            switch (action)
            {
                case CountermeasuresAction.MoveToTarget:
                    // t grows by 75 per second, so with a 0.016 s frame it reaches 1.2 and is
                    // clamped to 1; each segment finishes in about one frame.
                    t = Mathf.Clamp01(t + Time.deltaTime * 75.0f);
                    transform.position = Vector3.Lerp(startPos, endPos, t);
                break;
            }

            tickCounter += Time.deltaTime;
            // Example: tickCounter 2.3 gives floor 2, which is even, so the default materials
            // show; at 3.1 the floor is odd, so the blink materials show.
            if (Mathf.FloorToInt(tickCounter) != lastTick)
            {
                lastTick = Mathf.FloorToInt(tickCounter);
                if (lastTick % 2 == 0)
                {
                    countermeasureMesh.materials = defaulMaterial;
                }
                else
                {
                    countermeasureMesh.materials = blinkMaterial;
                }
            }
        }
	}

 	void OnTriggerEnter(Collider other)
 	{
        // Only while moving during simulation: touching the owning ship is ignored, and any other
        // collider spends the countermeasure with no lightning targets.
        if (paused == false)
        {
            if (action == CountermeasuresAction.MoveToTarget)
            {
                ShipInfo shipInfo = other.transform.root.GetComponent<ShipInfo>();
                if (shipInfo != null)
                {
                    if (shipInfo == this.Ship)
                        return;
                }

                action = CountermeasuresAction.Spent;
                StartCoroutine( Explode(null) );
            }
        }
 	}

    #region EventReceiverBehaviour
	/// <summary>
	/// Registers again at every simulation start so that BattleSimulation keeps ticking it each
	/// turn.
	/// </summary>
	public override void OnStartSimulation()
	{
        Complete = false;
        battleSimulation.RegisterWeapon(this);
        rangeVisualiser.SetActive(false);
        paused = false;
	}

    public override void OnEndSimulation()
    {
        // Recording the position when the simulation ends keeps the replay aligned with where the
        // object paused.
        paused = true; 
        RecorderAgent.Instance.RecordPosition(this.transform);
    }

    public override void OnMissileLaunched(Missile m)
    {
        // Only missiles from other factions are added.
        if (m.Launcher.Ship.Faction != this.Faction)
            this.missiles.Add(m);
    }

    public override void OnMissileDetonate(Missile m)
    {
        // Every detonation is recorded here, whatever the faction.
        if (this.missilesToRemove == null)
            this.missilesToRemove = new List<Missile>();
        this.missilesToRemove.Add(m);
    }
	#endregion


	#region IBattleCommandExecutor
    public bool Complete { get; set; }

    public ShipInfo Ship { get; set; }


	/// <summary>
	/// Spent has no case, so ticks after the explosion do nothing.
	/// </summary>
	public void Tick()
	{
        switch (action)
        {
            case CountermeasuresAction.Launching:
                Launch();
            break;

            case CountermeasuresAction.MoveToTarget:
                Move();
            break;

            case CountermeasuresAction.DetectMissiles:
                DetectMissiles();
            break;
        }
	}


	/// <summary>
	/// Marks the executor complete without changing action.
	/// </summary>
	public void Cancel()
	{
        Complete = true;
	}
    #endregion

    public void ShowRange()
    {
        // Only while deployed and paused; CheckMouseOver hides the visual again once the pointer
        // is no longer over this object.
        if (action == CountermeasuresAction.DetectMissiles && paused == true)
        {
            rangeVisualiser.SetActive(true);
        } 
    }

    private void Launch()
    {
        // Runs on the first Tick; the launch sound plays only if both an AudioSource and a clip
        // are present.
        trailParticles.enableEmission = true;
        trailParticles.Play(true);
        ParticleManager.Instance.Add(this.trailParticles, int.MaxValue);

        AudioSource audioSource = GetComponent<AudioSource>();
        if (audioSource != null && this.launchAudio != null)
        {
            audioSource.clip = this.launchAudio;    
            audioSource.Play();
        }

        action = CountermeasuresAction.MoveToTarget;
    }

    private void Move()
    {
        // Example: Velocity 20 gives a step of 2, so from distance 5 the values fall to 3, 1 and
        // then -1, and the countermeasure snaps to the target on the third tick.
        startPos = endPos;
        t = 0.0f;

        float step = Velocity/10.0f;
        endPos = startPos + direction * step;
        distance = distance - step;

        // Changing action away from MoveToTarget stops Update's lerp, so the snap to target holds
        // even though endPos lies past it.
        if (distance < 0.0f)
        {
            transform.position = target;
            ParticleManager.Instance.Stop(this.trailParticles);

            rangeCollider.radius = RangeRadiusInMetres / 10.0f;
            rangeCollider.enabled = true;

            action = CountermeasuresAction.DetectMissiles;
            // Once registered, it counts in CountermeasureAgent's deflection checks.
            CountermeasureAgent.Instance.Register(this);
        }
        // Recorded on every move tick so the replay follows the path.
        RecorderAgent.Instance.RecordPosition(this.transform);
    }

    private void DetectMissiles()
    {
        bool detonatorsActivated = false;
        List<Transform> targets = null;

        // Loop through all Missiles in scene, use detection radius to find missiles we may be 
        // able to detonate - Missiles are registered in the OnMissileLaunched events.
        foreach (var missile in missiles)
        {
            // The null check also catches missiles that Unity has already destroyed.
            if (missile != null && missile.Detonated == false && missile.Launcher.Ship.Faction != this.Faction)
            {
                // This condition reduces to "not already listed as detonated".
                if ((this.missilesToRemove != null && this.missilesToRemove.Contains(missile) == false) ||
                    (this.missilesToRemove == null))
                {
                    float distancetoCMDeployment = Vector3.Distance(transform.position, missile.transform.position);
                    if (distancetoCMDeployment < (RangeRadiusInMetres / 10.0f))
                    {
                        // Unarmed missiles in range are left alone and checked again on later
                        // ticks.
                        if (missile.Armed == true)
                        {
                            missile.Detonate(false);
                            detonatorsActivated = true;

                            if (targets == null)
                                targets = new List<Transform>();
                            targets.Add(missile.transform);
                        }
                    }
                }
            }
        }

        // Now loop through mines and do the same
        foreach (var mine in mines)
        {
            // Mines are checked regardless of faction, and no earlier explosion is checked for.
            float distancetoCMDeployment = Vector3.Distance(transform.position, mine.transform.position);
            if (distancetoCMDeployment < (RangeRadiusInMetres / 10.0f))
            {
                mine.Explode();
                detonatorsActivated = true;

                if (targets == null)
                    targets = new List<Transform>();
                targets.Add(mine.transform);
            }
        }

        // With no targets, action stays DetectMissiles and the check repeats next tick.
        if (detonatorsActivated == true)
        {
            action = CountermeasuresAction.Spent;
            StartCoroutine(Explode(targets));
        }
    }

    private IEnumerator Explode(List<Transform> targets)
    {
        action = CountermeasuresAction.Spent;
        // Turned off so the height display vanishes before the explosion.
        heightVisualiser.enabled = false;

        // Broadcast electric discharge to targets
        CreateDestructionEffects(targets);

        // The half-second delay lets the lightning play before the explosion.
        yield return new WaitForSeconds(0.5f);

        // Suicide
        explosion.Detonate();
        RecorderAgent.Instance.RecordDetonatorActivation(this.explosion);
        lifetime.Disable(30);

        // Removing it stops the agent's deflection checks from counting this spent countermeasure.
        CountermeasureAgent.Instance.Deregister(this);
    }

    private void CheckMouseOver()
    {
        bool mouseConfirmed = false;
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        // Every hit along the mouse ray is checked, so objects in front of this one do not hide
        // it.
        RaycastHit[] hits = Physics.RaycastAll(ray);
        if (hits != null && hits.Length > 0)
        {
            foreach (var hit in hits)
            {
                Countermeasures cm = hit.transform.root.GetComponent<Countermeasures>();
                if (cm != null)
                {
                    if (cm == this)
                    {
                        mouseConfirmed = true;
                    }
                }
            }
        }

        if (mouseConfirmed == false)
        {
            rangeVisualiser.SetActive(false);
        }
    }

    private void CreateDestructionEffects(List<Transform> targets)
    {
        if (targets == null)
            return;

        // One lightning effect per target, with the same values recorded for replay.
        foreach (var target in targets)
        {
            Debug.Log("Lightning vs " + target.name);
            GameObject effect = (GameObject)Instantiate(destructionEffect, transform.position, Quaternion.identity); 
            Lightning l = effect.GetComponent<Lightning>();
            l.Fire(this.transform, target, 0.75f);
            RecorderAgent.Instance.RecordLightning(destructionEffect, this.transform, target, 0.75f);
        }
    }


    /// <summary>
    /// Order of progression; Spent is final and Tick ignores it.
    /// </summary>
    private enum CountermeasuresAction
    {
        Launching,
        MoveToTarget,
        DetectMissiles,
        Spent
    }
}
