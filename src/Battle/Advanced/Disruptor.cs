/*
 * Gives a ship a periodic area debuff against nearby ships of both factions. When the simulation
 * starts, it registers itself with BattleSimulation as a weapon, but only if its ship is alive. On
 * each simulation Tick it does nothing while the ship is dead, stunned or cooling down. Otherwise
 * it weakens every ship in range, with closer ships hit harder, and spawns a visual effect. The
 * cooldown is held in debuffDelay, an absolute tick number that each successful debuff pushes
 * forward.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(ShipInfo))]
public class Disruptor : EventReceiverBehaviour, IBattleCommandExecutor
{
    public int DisruptionDuration = 200;
    public float DisruptionAmount = 0.4f;
    public float DisruptionRange = 50.0f;
    public int DisruptionInterval = 100;

    public GameObject lightningPrefab;
    public GameObject disruptEffect;

    /// <summary>
    /// Tick number before which Tick does nothing; Start sets it to 0 so the first eligible tick
    /// can fire.
    /// </summary>
    int debuffDelay;

	// Use this for initialization
	void Start ()
    {
        Ship = GetComponent<ShipInfo>();
		debuffDelay = 0;
        // Registration with the simulation happens only through this event, so a Disruptor added
        // after the simulation has started never ticks.
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnStartSimulation, this);
	}
	
	void OnDestroy()
	{
		if (Manager<PubSub>.Exists)
			Manager<PubSub>.Instance.Unsubscribe(this);
	}

    public ShipInfo Ship
    {
        get;
        set;
    }

    public bool Complete
    {
        get;
        set;
    }

    public override void OnStartSimulation()
    {
        if (!Ship.IsAlive)
            return;

        Complete = false;
        BattleSimulation.Instance.RegisterWeapon(this);
    }

    public void Tick()
    {
        if (!Ship.IsAlive)
            return;

        if (Ship.IsStunned)
            return;

        // Cooldown gate. It is checked once per Tick, so both Disrupt calls below still run in the
        // tick that sets a new delay.
        if (BattleSimulation.Instance.TotalTicks < debuffDelay)
            return;

        Disrupt(BattleManager.Instance.AllFactionShips(Faction.Player));
        Disrupt(BattleManager.Instance.AllFactionShips(Faction.Enemy));
    }

    public void Cancel()
    {
        Complete = true;
    }

    void Disrupt(List<ShipInfo> ships)
    {
        bool didSomething = false;
		
        foreach (ShipInfo ship in ships)
        {
            float distance = Vector3.Distance(ship.transform.position, transform.position);
			// Distance is measured to the edge of the target's exclusion zone, so a ship whose
			// zone covers this object gets a negative distance and the full amount.
			distance -= ship.CollisionExclusionZoneRadius;
			
            if (distance < DisruptionRange)
            {
			    float disruptionAmount = DisruptionAmount;
				
			    if ((ship.Faction == Faction.Player) && ship.IsFlagShip)
				    disruptionAmount = SkillsAgent.Instance.ApplyFlagshipSprayAndMistDebuffModifier(disruptionAmount);
				
                if (disruptionAmount > 0.0f)
                {
                    // Mathf.Lerp clamps its t to 0..1, so the amount falls from full at the zone
                    // edge to a quarter at the range limit. For example, with amount 0.4, distance
                    // 25 and range 50, t is 0.5 and the result is 0.25.
                    float amount = Mathf.Lerp(disruptionAmount, disruptionAmount / 4.0f, distance / DisruptionRange);
                    Debug.Log(string.Format("Disrupt range = {0} Max range = {1} amount = {2} max amount = {3}", distance, DisruptionRange, amount, DisruptionAmount));
                    ship.Debuff(amount, DisruptionDuration);
                    // Each hit restarts the cooldown from the current tick. For example, at tick
                    // 300 with an interval of 100, the next disruption can come at tick 400.
                    debuffDelay = BattleSimulation.Instance.TotalTicks + DisruptionInterval;
                    didSomething = true;
                }
            }

        }

        // One effect is spawned per list that had a hit, so a tick that hits both factions spawns
        // two.
        if (didSomething)
        {
            GameObject disruptEffectGO = (GameObject)Instantiate(disruptEffect, transform.position, Quaternion.identity);
            Lifetime lifetime = disruptEffectGO.GetComponent<Lifetime>();
            DisruptorEffect de = disruptEffectGO.GetComponent<DisruptorEffect>();
            // The effect's duration in seconds is converted to simulation ticks, and 10 ticks are
            // added before the Lifetime component disables the effect object.
            lifetime.Disable(Mathf.RoundToInt(BattleSimulation.SimulationTicksPerSecond * de.DisruptorEffectDuration) + 10);
        }
    }
}
