/*
 * Drives one repair drone as a state machine that steps only while `simulate` is true. The drone
 * sinks from its launch point and picks a spot on its ship by raycasting. It then lifts out to a
 * clearance distance, swings around the ship at that radius, lands, and repairs until a random
 * duration ends or the ship reaches full life points. Update advances movement each frame and
 * FixedUpdate applies repairs, and both share the action and timer fields. Dock and Terminate
 * redirect the cycle from outside, and the ship's name is kept so the ship reference can be found
 * again after a mission resumes.
 */
using FullSerializer;
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// With opt-out member serialization every field is saved, including action and timer, except those
/// marked fsIgnore; the ship itself is reattached later by name.
/// </summary>
[fsObject(MemberSerialization = fsMemberSerialization.OptOut)]
public class Repairbot : EventReceiverBehaviour
{
    /// <summary>
    /// Update has cases for Launching, Lift, Moving, Land, Repairing and Drifting; None, which
    /// remains when Start finds no BattleManager, and Docking have no case, so the bot stands still
    /// in them.
    /// </summary>
    private enum Action
    {
        None,
        Launching,
        Lift,
        Moving,
        Land,
        Repairing,
        Docking,
        Drifting
    }

    /// <summary>
    /// Whole-second index of the last repair tick; starting at -1 makes the first fixed step in
    /// Repairing apply a repair at once.
    /// </summary>
    private int lastRepair = -1;

    [fsIgnore]
    public ParticleSystem particles;
    [fsIgnore]
    private ShipInfo _ship;
    private bool simulate;
    private Action action;
    /// <summary>
    /// Seconds spent in the current phase; Lift, Moving and Land each use it as an interpolation
    /// factor going from 0 to 1, so each lasts about one second.
    /// </summary>
    private float timer;
    /// <summary>
    /// Current distance from the ship centre; together with the unit vector offsetDir it places the
    /// bot at ship position plus offsetDir times offsetDist.
    /// </summary>
    private float offsetDist;
    private Vector3 targetPos;
    /// <summary>
    /// Chosen repair point relative to the ship centre; its length is the final landing distance,
    /// and Dock leaves it unchanged.
    /// </summary>
    private Vector3 targetLocalPos;
    private Vector3 offsetDir;
    private Vector3 targetDir;
    private float targetDist;
    private int repairDuration;
    /// <summary>
    /// Set by Dock and never cleared; it makes Lift aim at launchPos, Land destroy the bot, and
    /// DoRepairs skip choosing a new spot.
    /// </summary>
    private bool isDocking;
    private Vector3 launchPos;
    private Ray ray;
    private string shipName;

    [fsIgnore]
    public ShipInfo Ship
    {
        get
        {
            return _ship;
        }
        // Only a non-null value refreshes the cached name, so clearing the reference keeps the
        // name for OnResumingMission to look up.
        set
        {
            _ship = value;
            if ( value != null )
            {
                shipName = _ship.name;
            }
        }
    }

    private void Awake()
    {
        // Subscribed in Awake, before Start's BattleManager check, so a restored bot can be
        // relinked to its ship.
        Manager<PubSub>.Instance.Subscribe( GameEvent.OnResumingMission, this );
        simulate = true;
    }

    // Use this for initialization
    private void Start()
    {
        // Without a BattleManager the bot stays in None and never subscribes to simulation events,
        // so Update moves nothing.
        if ( BattleManager.Instance == null )
            return;

        this.action = Action.Launching;

        // Kept as the destination for a later Dock.
        launchPos = this.transform.position;

        Manager<PubSub>.Instance.Subscribe( GameEvent.OnStartSimulation, this );
        Manager<PubSub>.Instance.Subscribe( GameEvent.OnEndSimulation, this );
    }

    void OnDestroy()
    {
        if ( Manager<PubSub>.Exists )
        {
            Manager<PubSub>.Instance.Unsubscribe( this );
        }
    }

    public override void OnStartSimulation()
    {
        simulate = true;
        // Particles pause and resume with the simulation only while repairing; in other states
        // they are already stopped.
        if ( this.action == Action.Repairing )
        {
            particles.Play();
        }
    }

    public override void OnEndSimulation()
    {
        simulate = false;
        if ( this.action == Action.Repairing )
        {
            particles.Pause();
        }
    }

    public override void OnResumingMission()
    {
        // GameObject.Find matches an active object by name, so if no such object is found Ship
        // keeps its old value.
        var shipObj = GameObject.Find( shipName );
        if ( shipObj != null )
        {
            Ship = shipObj.GetComponent<ShipInfo>();
        }
        simulate = false;
    }

    // Update is called once per frame
    private void Update()
    {
        if ( !simulate )
            return;

        switch ( action )
        {
            case Action.Launching:
                DoActionLaunching();
                break;

            case Action.Lift:
                DoActionLift();
                break;

            case Action.Moving:
                DoActionMove();
                break;

            case Action.Land:
                DoActionLand();
                break;

            case Action.Repairing:
                DoActionRepair();
                break;

            case Action.Drifting:
                DoActionDrift();
                break;

            default:
                break;
        }
    }

    private void FixedUpdate()
    {
        if ( !simulate )
            return;

        // Repairs run at the fixed timestep, while DoActionRepair in Update only keeps the bot
        // pinned to the moving ship.
        if ( this.action == Action.Repairing )
        {
            DoRepairs();
        }
    }

    /// <summary>
    /// When repairing, this starts a lift toward the launch direction at once; in other states only
    /// the flag and target change, and the next Lift end reads targetPos.
    /// </summary>
    public void Dock()
    {
        isDocking = true;

        targetPos = launchPos;

		particles.Stop();

        if ( this.action == Action.Repairing )
        {
            targetDir = this.launchPos - Ship.transform.position;
            targetDir.Normalize();
            targetDist = CalcDistanceToLift();

            this.action = Action.Lift;

            timer = 0;
        }
    }

	public void Terminate()
	{
		this.particles.Stop();
		this.action = Action.Drifting;
	}

    /// <summary>
    /// Sinks 1.5 units per second and retries the raycast every frame; only a hit leaves Launching,
    /// so a miss keeps the bot falling and trying again.
    /// </summary>
    private void DoActionLaunching()
    {
        Vector3 pos = this.transform.position;
        pos.y -= Time.deltaTime * 1.5f;
        this.transform.position = pos;
        
        offsetDir = (this.transform.position - Ship.transform.position).normalized;
        this.offsetDist = Vector3.Distance(Ship.transform.position, this.transform.position);

        targetDir = this.offsetDir;
        targetDist = Ship.CollisionExclusionZoneRadius;

        ChooseRepairLocation();
    }

    /// <summary>
    /// Mathf.Lerp clamps its factor to 1, so an overshooting timer still gives exactly targetDist;
    /// e.g. offsetDist 5, targetDist 12, timer 0.5 gives 8.5.
    /// </summary>
    private void DoActionLift()
    {
        float dist = Mathf.Lerp(this.offsetDist, targetDist, timer);
        this.transform.position = Ship.transform.position + (dist * offsetDir);

        timer += Time.deltaTime;

        if ( this.timer > 1 )
        {
            this.offsetDist = targetDist;

            if ( isDocking )
            {
                // A docking bot swings toward the launch point instead of the raycast hit.
                targetDir = ( targetPos - this.Ship.transform.position ).normalized;
            }

            this.action = Action.Moving;
            this.timer = 0;
        }
    }

    private void DoActionMove()
    {
        // Slerp keeps the bot on a sphere of radius offsetDist while it turns from the old
        // direction to the new, and the rotation points its up axis away from the ship.
        var dir = Vector3.Slerp(this.offsetDir, targetDir, this.timer);
        this.transform.position = Ship.transform.position + (this.offsetDist * dir);
        this.transform.rotation = Quaternion.FromToRotation(Vector3.up, dir );

        this.timer += Time.deltaTime;

        if ( this.timer >= 1 )
        {
            this.timer = 0;
            this.offsetDir = targetDir;
            this.targetDist = this.targetLocalPos.magnitude;

            this.action = Action.Land;
        }
    }

    private void DoActionLand()
    {
        // The timer here advances before interpolating, unlike Lift and Move.
        this.timer += Time.deltaTime;

        var dist = Mathf.Lerp(this.offsetDist, targetDist, timer);
        this.transform.position = Ship.transform.position + (this.offsetDir * dist);

        if ( this.timer >= 1 )
        {
            if ( isDocking )
            {
                // Destroy takes effect after the current frame's update, so the increment below
                // still runs and returns the drone to the ship's count.
                Destroy( this.gameObject );
                Ship.AvailableRepairbots++;
            }
            else
            {
                this.timer = 0;
                this.offsetDist = targetDist;
                lastRepair = -1;
                // Seconds to stay at this spot before DoRepairs picks another.
                repairDuration = RandomEx.Range( 3, 5 );
                this.action = Action.Repairing;
                particles.Play();
            }
        }
    }

    private void DoActionRepair()
    {
        this.transform.position = Ship.transform.position + (this.offsetDir * this.offsetDist);
    }

    private void DoRepairs()
    {
        this.timer += Time.deltaTime;

        // One tick per whole second of timer: 0.02 gives index 0, which differs from -1, so it
        // ticks; 0.98 is still 0; 1.0 gives 1 and ticks again.
        int repairIndex = Mathf.FloorToInt(this.timer);
        if ( repairIndex != lastRepair )
        {
            lastRepair = repairIndex;

            // One subsystem per tick, in this priority: repair system health, drone bay, missile
            // bay, countermeasures, then the first damaged weapon at ten times the amount, and
            // engines only if no weapon needed it.
            var repair = SkillsAgent.Instance.ApplyRepairsModifier( 0.05f );

            if ( Ship.RepairSystem.Health.HealthPC < 1 )
            {
                Ship.RepairSystem.Health.IncreaseHealth( repair );
            }
            else if ( Ship.DroneLaunchBayDamage > 0 )
            {
                Ship.RepairDroneLaunchBayDamage( repair );
            }
            else if ( Ship.MissileBayDamage > 0 )
            {
                Ship.RepairMissileBayDamage( repair );
            }
            else if ( Ship.CountermeasuresDamage > 0 )
            {
                Ship.RepairCountermeasuresDamage( repair );
            }
            else
            {
                var weaponsDone = this.RepairWeapons( repair * 10 );
                if ( !weaponsDone && Ship.EngineDamage > 0 )
                {
                    Ship.RepairRamBoosters( repair );
                }
            }

            // Hull repair is 0.8% of missing life points before the skill modifier, with a floor
            // of 0.1: 100 missing gives 0.8, and 5 missing gives 0.04, which is raised to 0.1 if
            // the modifier leaves it lower.
            var dmg = Ship.MaxLifePoints - Ship.LifePoints;
            repair = SkillsAgent.Instance.ApplyRepairsModifier( dmg * 0.008f );

            repair = Mathf.Max( 0.1f, repair );

            Ship.IncreaseLifePoints( repair );

            // Dock switches the action to Lift, so no more repair ticks follow.
            if ( Ship.LifePoints == Ship.MaxLifePoints )
            {
                Dock();
                Ship.PendingRepairs = false;
            }
        }

        // The isDocking check stops a dock that began in this call from being replaced by a new
        // repair spot.
        if ( timer >= repairDuration && !isDocking )
        {
            ChooseRepairLocation();
        }
    }

    /// <summary>
    /// Returns after the first weapon below full health, so only one weapon is repaired per tick;
    /// false means no weapon needed repair.
    /// </summary>
    private bool RepairWeapons( float repair )
    {
        foreach ( var weapon in Ship.Weapons )
        {
            if ( weapon.Health.HealthPC < 1 )
            {
                weapon.RepairDamage( repair );
                return true;
            }
        }

        return false;
    }

    private void ChooseRepairLocation()
    {
        particles.Stop();

        // Casts from a random point on a sphere 1.5 times the exclusion radius toward the ship
        // centre, up to 200 units and only against Pickable colliders, to find an outward-facing
        // point on the ship.
        Vector3 pos = ( RandomEx.onUnitSphere * Ship.CollisionExclusionZoneRadius * 1.5f ) + Ship.transform.position;

        var mask = LayerMask.GetMask( new string[] { "Pickable" } );

        RaycastHit hit = new RaycastHit();
        this.ray = new Ray( pos, Ship.transform.position - pos );

        // On a miss nothing changes; from Launching the next frame retries, and from Repairing the
        // duration check retries on the next fixed step.
        if ( Physics.Raycast( ray, out hit, 200f, mask ) )
        {
            targetPos = hit.point;
            targetLocalPos = targetPos - Ship.transform.position;
            targetDir = targetPos - Ship.transform.position;
            targetDir.Normalize();

            targetDist = CalcDistanceToLift();

            Debug.Log( "Lift to " + targetDist );

            this.action = Action.Lift;
            timer = 0;
        }
        else
        {
            Debug.Log( "didn't hit" );
        }
    }

    /// <summary>
    /// Moves straight away from the ship at 0.5 units per second; nothing here ends the drift or
    /// destroys the bot.
    /// </summary>
    private void DoActionDrift()
    {
        var dir = this.transform.position - Ship.transform.position;
        dir.Normalize();

        this.transform.position += dir * Time.deltaTime * 0.5f;
    }

    /// <summary>
    /// Scales the ship's bounds size on each axis by the direction and returns the length: size
    /// (10,4,20) with direction (0,0,1) gives 20, and with (0.6,0.8,0) it gives (6,3.2,0), length
    /// 6.8.
    /// </summary>
    private float CalcDistanceToLift()
    {
        var size = Ship.ModelBounds.size;
        size.x *= targetDir.x;
        size.y *= targetDir.y;
        size.z *= targetDir.z;
        return size.magnitude;
    }

    /// <summary>
    /// Scene-view aid drawn while playing: a line from the last ray origin to the ship, and a
    /// sphere at the target, green while landing and blue otherwise.
    /// </summary>
    private void OnDrawGizmos()
    {
        if ( !Application.isPlaying || Ship == null)
            return;

        Gizmos.color = Color.green;
        Gizmos.DrawLine( ray.origin, Ship.transform.position );

        Gizmos.color = this.action == Action.Land ? Color.green : Color.blue;
        Gizmos.DrawSphere( Ship.transform.position + (this.targetDir * this.targetDist), 1 );
    }
}
