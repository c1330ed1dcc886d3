using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VOSMT_3D;

//Likes to get close (just out of range of its weapons) before firing. 
//Has missiles to attack from a distance.
public class AIBrainNautilid : AIBrain
{
    public FloatRange MissileRange;
    public bool MustFaceMissileTarget;
    public int MissileCooldown;
    public bool CanFireMist;
    public bool CanHealAllies;
    public int MaxMineDropFrequency;
    public bool PrimaryAttackRamming;

    [Tooltip("Is this entity inititally dormant i.e. does not move")]
    public bool IsDormant;

    [Tooltip("Range (in units) to check for enemy weapons fire. Fire within this range will wake the entity")]
    public float DormantWeaponCheckRange;


    private enum AINautilidBrainMoves
    {
        None,
        Attack,
        Heal,
        Ram,
        Escape,
        FireMissile,
        Flank,
        FireMist,
        LayMine,
        HealOthers,
    }

    public int EmergencyEscapeDamagePerRound = 15;
    public int MaxMistFrequency = 10;
    public int MinMineDropDistance = 10;

    public bool RamWhenNearDeath = true;
    public float RamAttackRange = 30.0f;

    [Tooltip("Maximum shield % allowed when deciding to ram (only applies when ramming is a being considered as a primary attack)")]
    public float RamShieldMaxPercentage = 0.5f;

    private List<AINautilidBrainMoves> moves;
    private ShipInfo[] enemyShips;
    private float lookAtAngle;
    private Quadrant flankQuadrant;
    private int mistCooldownRemaining;
    private int mineDropCooldownRemaining;
    private Vector3 lastMineDropPosition;
    private List<ShipInfo> missileTargets;
    private int missileCooldownRemaining;
    private NautilidHealingAgent healingAgent;
    private bool isHealing;
    private bool mustAttack;

    //Just for gizmos
    bool gizmosFlagNeedToHeal;

    protected override void Awake()
    {
        base.Awake();

        moves = new List<AINautilidBrainMoves>();

        //Dormant property is on Ship, because all AI's should respond to dormancy
        Ship.IsDormant = IsDormant;
        // The wake range is only passed to the ship when it starts dormant.
        if (IsDormant)
            Ship.DormantCheckWeaponFireRange = DormantWeaponCheckRange;
    }

    private void Start()
    {
        // Found in Start, after every Awake, and read by INeedToHeal on each pass.
        healingAgent = FindObjectOfType<NautilidHealingAgent>();
    }

    public override void SetTarget(ShipInfo target)
    {
        base.SetTarget(target);

        //Special case for locked on behaviour
        if (mustAttack)
            moves.Add(AINautilidBrainMoves.Attack);

        // A Flank already queued by SelectMove blocks a second movement move here. IWantToFlank
        // sets flankQuadrant as a side effect, which _FindFlankLocation reads.
        if (moves.Count(x => x == AINautilidBrainMoves.Flank || x == AINautilidBrainMoves.Attack) == 0)
        {
            if (IWantToFlank(target))
                moves.Add(AINautilidBrainMoves.Flank);
            else
                moves.Add(AINautilidBrainMoves.Attack);
        }
    }

    public override IEnumerator SelectMove()
    {
        IsThinking = true;

        moves.Clear();
        // Cleared every pass so _FindFlankLocation falls back to the nearer left or right side
        // unless IWantToFlank picks a quadrant this time.
        flankQuadrant = Quadrant.None;

        // Still clears the move list and queues None, so ExecuteMove does nothing while offline,
        // stunned or dormant.
        if (Ship.IsNavigationOffline || Ship.IsStunned || Ship.IsDormant)
        {
            IsThinking = false;
            moves.Add(AINautilidBrainMoves.None);
            yield break;
        }
            
        //Although these happen differently per frame (due to large ship count battles), this needs to default to some value to stop the
        //battles taking too long
        yield return new WaitForSeconds(0.13f);
            
        enemyShips = BattleManager.Instance.GetAllNonAllyShips(Overlord.FactionID);
        // Cleared every pass; _FindFlankLocation reads it as the target, so it must be reassigned
        // before that runs.
        AssignedTarget = null;
            
        //STEP 1 - EXECUTE THE CORE TASK
        //= Allow switch from survival to attack if only 'my type' remains (feels natural). I will not switch to self-destruct 
        //if we run into any other enemy types.
        if (INeedToHeal() || isHealing)
        {
            // Latches healing. Only _FindHealLocation clears it, once the ship is within 5 units
            // of the heal spot and aligned, so healing continues even after life recovers.
            isHealing = true;
            moves.Add(AINautilidBrainMoves.Heal);
            if (Ship.MaxMissiles > 0 && IWantToFireAMissile())
                moves.Add(AINautilidBrainMoves.FireMissile);
        }
        else
        {
            if (IWantToRamSomething())
            {
                //NEARLY DEAD = RAM ANYTHING IN RANGE = THIS IS SO YOU CAN SELF DESTRUCT. THIS COMES FIRST, BECAUSE OTHERWISE NOTHING IS ALLOWED TO FIRE
                moves.Add(AINautilidBrainMoves.Ram);
            }
            else if (ImUnderAttack())
            {
                //= Increase rotation speed if under attack, i.e. the AI try to escape / evade 
                //FIRST, SEE IF I CAN ESCAPE
                //ALLOW: If I need to heal, and moving to heal will take me close the enemy, then use the current move
                moves.Add(AINautilidBrainMoves.Escape);
            }
            else if(CanFireMist && MistCooldown() && IsFacingAnEnemy(30f, 500f))
            {
                moves.Add(AINautilidBrainMoves.FireMist);
                mistCooldownRemaining = MaxMistFrequency;
            }
            else if(Ship.MaxMines > 0 && MineCooldown())
            {
                moves.Add(AINautilidBrainMoves.LayMine);
                // The cooldown starts when the move is chosen, not when the mine is laid in
                // ExecuteMove.
                mineDropCooldownRemaining = MaxMineDropFrequency;
            }
            else if (PrimaryAttackRamming)
            {
                //= Ramming battle don't bother with most considerations
                //- What about ranged missiles, don't use them
                bool mustHaveLowShields = !Overlord.OnlyMyTypeRemains(Ship.ShipType);

                if (RamTargetInRange(RamAttackRange, mustHaveLowShields))
                    moves.Add(AINautilidBrainMoves.Ram);
                else
                {
                    if (!mustHaveLowShields)
                    {
                        //We have been told to attack full throttle (i.e. when only over ship types remain, so try to avoid sweeping the board)
                        //so this will perpetually trigger attack mode when nothing else
                        mustAttack = true;
                        // No move is added this pass; the Attack arrives through SetTarget while
                        // mustAttack is set.
                        Overlord.RegisterBrainRequestingTarget(this);
                    }
                    else
                    {
                        moves.Add(AINautilidBrainMoves.Flank);
                        Overlord.RegisterBrainRequestingTarget(this);
                    }
                }
            }
            else if (IdealFiringRange.Max > 0)
            {
                //= If my range is out of range of a target I want to target (based on my ideal firing range);
                //= Can be out of range if a projectile travels slower, or if a beam stops tracking, or if a missile runs out of fuel or gets knocked off course
                Overlord.RegisterBrainRequestingTarget(this);
            }
            else if (CanHealAllies)
            {
                moves.Add(AINautilidBrainMoves.HealOthers);
            }

            //= Don't fire at distance to targets that are much less or greater than my ideal range. (doesn't want to overshoot)
            //= Check at 30 degree of facing ahead for distance to target, within lower half of ideal range
            //= Within lower half of ideal firing range

            //= Fire off all ranged missiles
            //= What if missiles are of differing ranges. Some are homing and others not
            //= This should not include missiles purely used for ramming given that they are within ideal range of the target
            if (Ship.MaxMissiles > 0 && IWantToFireAMissile())
                moves.Add(AINautilidBrainMoves.FireMissile);
        }

        IsThinking = false;
    }

    public override IEnumerator ExecuteMove()
    {
        IsThinking = true;

        //Stagger AI AS if not all AI's are waiting for the same amount of time, then they calculate their path on
        //the same frame, causing a pause
        //NOTE: The bigger the battle the longer the delay needed in this method
        yield return new WaitForSeconds(RandomEx.Range(0.13f, 0.65f));
            
        foreach(var move in moves)
        {
            switch (move)
            {
                case AINautilidBrainMoves.Heal:
                    yield return StartCoroutine(_FindHealLocation());
                    break;

                case AINautilidBrainMoves.Attack:
                    yield return StartCoroutine(_FindAttackLocation());
                    break;

                case AINautilidBrainMoves.Escape:
                    yield return StartCoroutine(_FindSafeLocation());
                    break;

                case AINautilidBrainMoves.Flank:
                    yield return StartCoroutine(_FindFlankLocation());
                    break;

                case AINautilidBrainMoves.FireMist:
                    //- Nautilid only: Whenever they have no target / ENEMIES aren't turned towards them and they have nothing else to do
                    FireMist();
                    break;

                case AINautilidBrainMoves.FireMissile:
                    FireMissile();
                    break;

                case AINautilidBrainMoves.LayMine:
                    //= Only drop mines when you have missiles remaining to fire (base the mine damage on average material damage)
                    LayMine();
                    break;

                case AINautilidBrainMoves.Ram:
                    RamEnemy(targetShip);
                    break;
            }
        }

        IsThinking = false;
    }

    private bool INeedToHeal()
    {
        // Ramming ships never retreat to heal.
        if (PrimaryAttackRamming)
            return false;

        //If there's (almost) no healing agents, don't run away from everyone
        if (healingAgent.Healers.Count == 0)
            return false;

        var shipCountForFaction = BattleManager.Instance.ShipCountForFaction(Ship.Faction);

        //No healing if there's no enemies
        if (shipCountForFaction <= 3)
            return false;

        //= If my life is < 33% I need to turn away and try find something to heal me (that includes when just spawning in)
        //= also going to make them very nervous
        var need = Ship.LifePoints <= Ship.MaxLifePoints / 3;
        gizmosFlagNeedToHeal = need;
        return need;
    }

    protected override bool ImUnderAttack()
    {
        //Just like other ship types, binary state for now, doesn't consider the angle of bullet fire
        if (PrimaryAttackRamming)
            return false;

        //= If my lifepoints goes down by X amount within Y seconds
        bool underAttack = Ship.DamageThisRound > EmergencyEscapeDamagePerRound;
        gizmosFlagUnderAttack = underAttack;
        return underAttack;
    }

    //As per faction object settings
    private bool IWantToRamSomething()
    {
        if (!RamWhenNearDeath)
            return false;

        float pc = Ship.LifePoints / Ship.MaxLifePoints;
        if (pc > 0.2f)
            return false;

        // Near death the search range is doubled, e.g. RamAttackRange 30 checks out to 60, and
        // shields are never required.
        return RamTargetInRange(RamAttackRange * 2f, false);
    }

    private bool IsOutOfRangeOfTargetToFire()
    {
        //Can either turn, or move
        float dist = Vector3.Distance(transform.position, targetShip.transform.position);
        return dist > Ship.Weapons[0].WeaponRange;
    }

    private bool IsDestinationInForwardArc(Vector3 destination)
    {
        //Need to get to the place
        Vector3 dir = (destination - transform.position);
        float angle = Vector3.Angle(dir, transform.forward);
        if (angle < 45f)
            return true;
        return false;
    }

    //Steps can be preempted due to fast moving battle conditions, so need to have thresholds.
    //I.e. hold off for a certain percentage of current materiale pushes before firing;
    //- Doesn't fire unless number of missiles are guaranteed to do a certain percent of damage (in most cases)
    private bool IWantToFireAMissile()
    {
        //Depending on damage of missiles, we want to cluster the volley
        if (Ship.Missiles <= 0)
            return false;

        // Ticks once per call that has missiles left, so the cooldown counts thinking passes.
        // After a reset to MissileCooldown 3, the next calls leave 2 and 1 (no fire), then 0, and
        // that pass may fire. The value may go below zero while no target qualifies.
        missileCooldownRemaining--;

        if (missileCooldownRemaining > 0)
            return false;

        //ASESSMENT FOR RANGED MISSILES (ramming are purely close range)

        //Need to ensure we have enough missiles (at the moment ship has a predefined number of missiles per round, 2)
        var numRounds = Mathf.Min(Ship.MissilesPerRound, Ship.Missiles);

        if (!Overlord.IsMissileFireAllowed(numRounds))
            return false;

        //Note: Have a look at material for targets also
        missileTargets = enemyShips.Where(x =>
        {
            var dist = Vector3.Distance(transform.position, x.transform.position);
            return MissileRange.Within(dist);
        }).ToList();

        //Don't waste missiles
        if (missileTargets == null || missileTargets.Count == 0)
            return false;

        //- Alternatively, could focus down on a specific sub-system of an uneeding target
        //Either seek out a target that is far away and being shot the whole time, or, if already in missile range,
        //turn to face a target that is not (turning has its advantages also)
        if(missileTargets.Count > 1)
            missileTargets = missileTargets.OrderBy(x => Vector3.Distance(transform.position, x.transform.position)).ToList();

        if (MustFaceMissileTarget)
        {
            // Vector3.Angle is unsigned (0 to 180), so 120 keeps everything except a rear cone
            // with a 60 degree half-angle.
            missileTargets.RemoveAll(x => !IsFacingEnemy(x, 120f, MissileRange.Max));
        }

        return missileTargets != null && missileTargets.Count > 0;
    }

    private bool IsFacingAnEnemy(float angleRange, float maxDistance)
    {
        foreach (var enemy in enemyShips)
        {
            if (IsFacingEnemy(enemy, angleRange, maxDistance))
                return true;
        }
        return false;
    }

    private bool IsFacingEnemy(ShipInfo enemy, float angleRange, float maxDistance)
    {
        Vector3 dir = (enemy.transform.position - transform.position);
        float angle = Vector3.Angle(dir, transform.forward);

        if (angle < angleRange && Vector3.Distance(enemy.transform.position, transform.position) < maxDistance)
            return true;

        return false;
    }

    //If we can see a part of the enemy that is potentially alot more vulnerable, move to it
    private bool IWantToFlank(ShipInfo target)
    {
        var targetWeakest = FindWeakestQuadrant(target);
        var currentQuadrant = Armour.DetermineQuadrant(target.transform, transform.position);

        //If we don't have a better option to flank not need to flank
        if (targetWeakest == currentQuadrant)
            return false;

        //To avoid shield damage dragging out frenzies, pick off ships that don't have their shield up
        if (target.Shields != null && target.Shields.GetAllShieldLevelPC() < 0.25f)
            return false;

        //If can't get to the weakest side, don't both
        var flankable = IsFlankable(currentQuadrant, targetWeakest);
        if (!flankable)
            return false;

        //Only flank if you can get close enough to attack first
        var distanceBetweenSurfaces = Vector3.Distance(transform.position, target.transform.position);
        // Subtracts both collision radii. Centres 100 apart with radii 10 and 5 give 85; if the
        // target's guns on this side reach 80, the ship is outside them and flanks.
        distanceBetweenSurfaces -= target.CollisionExclusionZoneRadius + Ship.CollisionExclusionZoneRadius;
        //Indoor skirmish: criteria added to avoid flanking battleships to death, where they have no weapons
        var targetQuadrantWeapons = target.Weapons.Where(x => x.MountPoint.Quadrant == currentQuadrant).ToArray();

        // A side with no weapons returns false, so the ship attacks directly rather than flanking.
        // ToArray never returns null, so the length test decides.
        if (targetQuadrantWeapons != null && targetQuadrantWeapons.Length > 0)
        {
            var weaponRange = targetQuadrantWeapons.Max(x => x.WeaponRange);
            if (distanceBetweenSurfaces > weaponRange)
            {
                // flankQuadrant is only set when flanking is chosen.
                flankQuadrant = targetWeakest;
                return true;
            }
        }

        return false;
    }

    private bool RamTargetInRange(float range, bool mustHaveLowShields)
    {
        // Sorted nearest first, so the first enemy that passes wins and is stored in targetShip
        // for RamEnemy.
        ShipInfo[] potentialTargets = enemyShips.OrderBy(x => Vector3.Distance(x.transform.position, Ship.transform.position)).ToArray();
        foreach (var enemy in potentialTargets)
        {
            //Note: Was used in Advanture Liberator - speed decay was too fast/temporary so you ended up
            //firing off lots of missiles randomly, this ensure that it lines up any targets, and then shoots away (simple missile AI when add-hoc)
            //= When the body rotation speed lines up before any target is obtained to start flying over
            bool facingEnemy = IsFacingEnemy(enemy, Ship.MaxTurnRate * 75f, range + Ship.CollisionExclusionZoneRadius);
            if(facingEnemy)
            {
                //There is a collision, is there any point if shields are still up?
                if(enemy.Shields == null || !mustHaveLowShields)
                {
                    targetShip = enemy;
                    return true;
                }

                var quadrant = Armour.DetermineQuadrant(enemy.transform, transform.position);
                // Uses the shield of the side this ship would strike, not the overall level.
                var shieldPc = enemy.Shields.GetShieldLevelPC((int)quadrant);

                //If ship has low shields on this quadrant, then smashing into the side will do substantial damage
                if(shieldPc < RamShieldMaxPercentage)
                {
                    targetShip = enemy;
                    return true;
                }
            }
        }

        return false;
    }
    #region States/Actions
    //Find the most optimum flank angle to get to based on the target's current quadrants
    private IEnumerator _FindFlankLocation()
    {
        //AssignedTarget is a specific ship thats trying to stay close to this brain
        targetShip = AssignedTarget;

        float maxRange = 67.5f * Ship.MaxVelocity;
        // With no target weapons the distance comes from own speed; otherwise a longest range of
        // 80 gives 100.
        if (targetShip.Weapons != null && targetShip.Weapons.Count > 0)
        {
            maxRange = targetShip.Weapons.Max(x => x.WeaponRange);

            //Give it a bit of elbow room, so it can avoid shots
            maxRange *= 1.25f;
        }


        //Try and auto-detect which side to go to, off the current weapons target
        if (flankQuadrant == Quadrant.None)
        {
            //Find out which side to flank from current position
            Vector3 right = targetShip.transform.position + targetShip.transform.right * maxRange;
            Vector3 left = targetShip.transform.position + -targetShip.transform.right * maxRange;

            float rd = Vector3.Distance(transform.position, right);
            float ld = Vector3.Distance(transform.position, left);

            yield return new WaitForSeconds(0.13f);


            // Picks whichever side point, left or right of the target at maxRange, is nearer to
            // this ship.
            if (rd < ld)
                destination = Overlord.GetLocationNearTarget(targetShip, Ship, right);
            else
                destination = Overlord.GetLocationNearTarget(targetShip, Ship, left);
        }
        else
        {
            //Flanking to a specific side

            Vector3 moveAway = Vector3.zero;

            switch (flankQuadrant)
            {
                case Quadrant.Fore:
                    moveAway = targetShip.transform.forward;
                    break;

                case Quadrant.Aft:
                    moveAway = -targetShip.transform.forward;
                    break;

                case Quadrant.Port:
                    // In Unity transform.right is starboard, so port is its negation.
                    moveAway = -targetShip.transform.right;
                    break;

                case Quadrant.Starboard:
                    moveAway = targetShip.transform.right;
                    break;
            }

            Vector3 offset = moveAway * maxRange;
            destination = Overlord.GetLocationNearTarget(targetShip, Ship, targetShip.transform.position + offset);
        }

        CreateMovementCommand(destination);
    }

    //Have to do both up here, since by the is running that declares the yield statement these can't be defined in a child method
    private IEnumerator _FindHealLocation()
    {
        //When we reach our destination, also specify that we want to check heal location before allowing back into play
        float fwdBaseAngle = 0;
        destination = Overlord.FindHealLocation(this, healingAgent, out fwdBaseAngle);

        yield return new WaitForSeconds(0.13f);

        float dist = Vector3.Distance(transform.position, destination);
        if (dist < 5f)
        {
            //Now turn around to face to healing base
            if(Mathf.Abs(Mathf.DeltaAngle(transform.eulerAngles.y, fwdBaseAngle)) < 22.5f)
                isHealing = false;

            BattleManager.Instance.CreateRotateCommand(Ship, fwdBaseAngle);
        }
        else
        {
            CreateMovementCommand(destination);
        }
    }

    private IEnumerator FindSafeLocation()
    {
        destination = Overlord.FindSafeLocation(this);

        //= Times score with the potential shots being fired - decide on a sweet spot where we take longer to get away from
        //this is a potential mine / explosive / missile trap
        //let the ship get out of the cyclone
        yield return new WaitForFixedUpdate();
        
        CreateMovementCommand(destination);
    }

    private IEnumerator FindClosestTarget()
    {
        ShipInfo[] ships = BattleManager.Instance.GetAllNonAllyShips(Overlord.FactionID);

        //Even though the wait seems high, its the only way  to avoid a sudden pause in battle on first frame
        yield return new WaitForSeconds(RandomEx.Range(0.1f, 0.5f));

        ships = ships.OrderBy(x => Vector3.Distance(Ship.transform.position, x.transform.position)).ToArray();
        // Needs at least one non-allied ship; an empty array makes ships[0] throw.
        targetShip = ships[0];
    }

    private IEnumerator FindFlagshipTarget()
    {
        Debug.LogWarning("*** FindFlagshipTarget() - NOT IMPLEMENTED ***");
        yield return new WaitForFixedUpdate();
    }

    private IEnumerator FindSeperatedTarget()
    {
        Debug.LogWarning("*** FindFlagshipTarget() - NOT IMPLEMENTED ***");
        yield return new WaitForFixedUpdate();
    }

    private IEnumerator FindWeakestTarget()
    {
        Debug.LogWarning("*** FindFlagshipTarget() - NOT IMPLEMENTED ***");
        yield return new WaitForFixedUpdate();
    }

    private IEnumerator ConsiderFiringMissile()
    {
        yield return new WaitForFixedUpdate();
    }

    private void TurnAwayFromTarget()
    {
        //Uses some big guns, or indirect fire.
        //Prefers to turn away from target
        destination = targetShip.transform.position + transform.right * (targetShip.CollisionExclusionZoneRadius + IdealFiringRange.Mid);
        destination = Overlord.GetLocationNearTarget(targetShip, Ship, destination);

        CreateMovementCommand(destination);
    }

    private IEnumerator MoveCloserToTarget()
    {
        //Even though the wait seems high, its the only way  to avoid a sudden pause in battle on first frame
        yield return new WaitForSeconds(RandomEx.Range(0.1f, 0.5f));
        // -999 is the sentinel OnDrawGizmos uses to skip drawing the look direction.
        lookAtAngle = -999;


        //- Work off closest part of the mesh collider to me whilst moving                    
        MeshCollider mc = targetShip.GetMeshCollider();
        Vector3 targetPos = mc.ClosestPointOnBounds(Ship.transform.position);


        Vector3 dir = (targetPos - Ship.transform.position).normalized;
        // Flattened after normalizing, so a height difference shortens the horizontal offset below
        // IdealFiringRange.Mid.
        dir.y = 0;
        destination = targetPos - dir * IdealFiringRange.Mid;
        destination.y = Ship.transform.position.y;
        destination = Overlord.GetLocationNearTarget(targetShip, Ship, destination);

        CreateMovementCommand(destination);
    }

    #endregion

    private bool MistCooldown()
    {
        // Only ticks on passes that reach this check; the else-if chain skips it when healing,
        // ramming or escaping. With MaxMistFrequency 10 the next mist can come on the tenth pass
        // that gets here.
        if (mistCooldownRemaining > 0)
            mistCooldownRemaining--;

        return mistCooldownRemaining <= 0;
    }

    private bool MineCooldown()
    {
        if (mineDropCooldownRemaining > 0)
            mineDropCooldownRemaining--;

        bool allowedDrop = mineDropCooldownRemaining <= 0;

        //We have to be X - units away from our last drop location to place the next mine
        if (Vector3.Distance(transform.position, lastMineDropPosition) < MinMineDropDistance)
            allowedDrop = false;

        return allowedDrop;
    }

    #region Fire functions

    private void FireMist()
    {
        //Trigger mist on itself
        var weapon = GetComponentsInChildren<WeaponInfo>().Where(x => x.Category == WeaponCategory.Mist).FirstOrDefault();
        BattleManager.Instance.CreateFireWeaponCommand(weapon, 10);
    }

    private void FireMissile()
    {
        var mLaunchers = GetComponentsInChildren<MissileLauncher>();

        //- Will designate a target to prevent AI choking
        //- Don't fire missiles if any target is close 
        //- Don't fire off outside range of brain
        //- For Ships that don't have missiles, then use in IdealFiringRange also!

        //For all missiles to fire this round
        //= When missiles runs out, it switches back to pilot AI somehow
        var numRounds = Mathf.Min(Ship.MissilesPerRound, Ship.Missiles);
        var shipCount = 0;
        for (int i = 0; i < numRounds; i++)
        {
            MissileLaunchSettings setting = new MissileLaunchSettings();

            //When we run out of ships to target restart with missiles already assigned
            shipCount %= missileTargets.Count;
            ShipInfo target = null;

            //Tends to be more fun with multiple target selections
            //If on first select/queue up, the closest target is our assigned, then assign it
            //but only if the assigned target is in our missile target queue list
            if (i == 0 && AssignedTarget != null && missileTargets.Contains(AssignedTarget))
                target = AssignedTarget;
            //1)- We should always target an enemy that is not committed    

            //- Need to force multiple steering, launced three at once with staggered life time
            if (target == null)
                target = missileTargets[shipCount];

            Vector3 pos = target.GetMeshCollider().ClosestPointOnBounds(Ship.transform.position);
            //Choose the closest unused launcher (when just 1 target left, it will be continually in use, unless we
            //keep repeating the selection)
            var launcherItem = mLaunchers.OrderBy(x => Vector3.Distance(x.transform.position, pos)).FirstOrDefault();
            if (launcherItem != null)
            {
                setting.Launcher = launcherItem;
                setting.TargetShip = target;
                BattleManager.Instance.CreateFireMissileCommand(setting);

                //Reset cooldown
                missileCooldownRemaining = MissileCooldown;
            }

            shipCount++;
        }
    }

    private void LayMine()
    {
        //- This is just the base damage for mines this faction ship lays down, the mine implementation in the ship battle manager pulls in ship level statistics per level
        BattleManager.Instance.CreateDropMineCommand(Ship);
        lastMineDropPosition = transform.position;
    }

    private void RamEnemy(ShipInfo target)
    {
        BattleManager.Instance.CreateRamCommand(Ship, targetShip);
        BattleManager.Instance.CreateAutoFireCommand(Ship);
    }
    #endregion

    void OnDrawGizmosSelected()
    { 
        Gizmos.color = Color.black;
        if (IdealFiringRange != null)
        {
            GizmosEx.DrawCircle(transform.position, IdealFiringRange.Min, 12);
            Gizmos.color = Color.grey;
            GizmosEx.DrawCircle(transform.position, IdealFiringRange.Mid, 15);
            Gizmos.color = Color.white;
            GizmosEx.DrawCircle(transform.position, IdealFiringRange.Max, 20);
        }
    }

    void OnDrawGizmos()
    {
        if (!Application.isPlaying)
            return;

        if (destination != Vector3.zero)
        {
            // Yellow while flanking to a chosen quadrant, red with a target, grey with none.
            Gizmos.color = targetShip != null ? flankQuadrant != Quadrant.None ? Color.yellow : Color.red : Color.gray;
            Gizmos.DrawSphere(destination, 1);
            Gizmos.DrawLine(transform.position, destination);
        }

        if (lookAtAngle != -999f)
        {
            Vector3 p = VectorUtils.RotateY(Vector3.forward, Mathf.Deg2Rad * lookAtAngle) * IdealFiringRange.Mid;
            Gizmos.color = Color.blue;
            Gizmos.DrawRay(transform.position, p);
        }

        if(gizmosFlagNeedToHeal)
            Gizmos.DrawIcon(transform.position, "heal.png");

        if(gizmosFlagUnderAttack)
            Gizmos.DrawIcon(transform.position, "attack.png");

        //All my moves for this AI pass, should be one, possibly two - (two is heal or target, and ranged missile)
        Vector3 displayOffset = new Vector3(0, Ship.CollisionExclusionZoneRadius, 0);
        // Each move overwrites CollisionZoneColor, so the last move in the list sets the colour.
        foreach (var item in moves)
        {
            switch (item)
            {
                case AINautilidBrainMoves.Attack:
                    Gizmos.DrawIcon(transform.position + displayOffset, "move_attack.png");
                    Ship.CollisionZoneColor = Color.red;
                    break;

                case AINautilidBrainMoves.Escape:
                    Gizmos.DrawIcon(transform.position + displayOffset, "move_escape.png");
                    Ship.CollisionZoneColor = Color.yellow;
                    break;

                case AINautilidBrainMoves.Heal:
                    Gizmos.DrawIcon(transform.position + displayOffset, "move_heal.png");
                    Ship.CollisionZoneColor = Color.green;
                    break;

                default:
                    Ship.CollisionZoneColor = Color.grey;
                    break;
            }
        }
    }
}
