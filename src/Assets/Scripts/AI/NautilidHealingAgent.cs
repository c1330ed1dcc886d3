/*
 * Lets BioNautilidBoss ships heal faction-1 ships, restore their missile stock, and set off other
 * factions' missiles that come near. Ship, missile-launch and detonation events keep three lists:
 * BioNautilidBoss ships as healers, other faction-1 ships as healables, and missiles launched by
 * other factions. The agent is registered as an auxiliary executor. Each Tick heals and
 * regenerates every healable in range of each active healer, scaled down with distance. It then
 * starts a delayed detonation for each tracked missile within DetonateMissileRange of a healer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class NautilidHealingAgent : EventReceiverBehaviour, IBattleCommandExecutor
{
	public float HealingRange;
	public float MaxLifePointsRestoredPerTick;
	public float MissileGrownRate;
	public GameObject HealingCloudParticlesPrefab;
	public float DetonateMissileRange;

	
	private List<ShipInfo> healers;
	private List<HealableData> healables;
	private List<Missile> missiles;
	
	public List<ShipInfo> Healers
	{
		get { return healers; }
	}
	
	private void Awake()
	{
		healers = new List<ShipInfo>();	// NOTE: Maintaining a list of healers instead of adding as an attribute check is because currently there is no place to initialise the healer's healing area
		healables = new List<HealableData>();
	}

	private void Start()
	{
		Manager<PubSub>.Instance.Subscribe(GameEvent.OnShipCreated, this);
		Manager<PubSub>.Instance.Subscribe(GameEvent.OnShipDestroyed, this);
		Manager<PubSub>.Instance.Subscribe(GameEvent.OnMissileLaunched, this);
		Manager<PubSub>.Instance.Subscribe(GameEvent.OnMissileDetonate, this);
		Manager<PubSub>.Instance.Subscribe(GameEvent.OnResumingMission, this);
		BattleSimulation.Instance.RegisterAuxillaryExecutor(this);

		missiles = new List<Missile>(10);
	}
	
	private void OnDestroy()
	{
		if (Manager<PubSub>.Exists)
		{
			Manager<PubSub>.Instance.Unsubscribe(this);
		}
	}
	
	public override void OnShipCreated(GameObject go)
	{
		var ship = go.GetComponent<ShipInfo>();
		if (ship == null)
		{
			return;
		}
		
		if (ship.ShipType == ShipType.BioNautilidBoss)
		{
			healers.Add(ship);
		}
		else if (ship.Faction == 1)
		{
			HealableData hd = new HealableData();
			hd.Ship = ship;
			hd.Regenerator = go.GetComponent<MissileRegenerator>();

			healables.Add(hd);
		}
	}
	
	public override void OnShipDestroyed(ShipDestroyedEventArgs e)
	{
		ShipInfo ship = e.Victim;
		// Only healables are removed here; a destroyed healer stays in healers and is skipped by
		// the IsAlive checks in Tick.
		HealableData dh = healables.Where(x => x.Ship == ship).FirstOrDefault();
		if (dh != null)
		{
			healables.Remove(dh);
		}
	}

	public override void OnResumingMission()
	{
		// Drops healables whose ships are no longer alive when a mission resumes.
		var num = healables.RemoveAll(x => x.Ship.IsAlive == false);
		Debug.LogFormat("Healing agent, removed {0}", num);
	}

	public override void OnMissileLaunched(Missile missile)
	{
		
		if (missile.Launcher.Ship.Faction != 1)
		{
			missiles.Add(missile);
		}
	}
	
	public override void OnMissileDetonate(Missile missile)
	{
		missiles.Remove(missile);
	}

	#region IBattleCommandExecutor
	public ShipInfo Ship { get; set; }
	public bool Complete { get; set; }
	
	public void Cancel()
	{
	}
	
	public void Tick()
	{
		if (healers == null || healers.Count == 0)
		{
			return;
		}

		foreach (HealableData healable in healables)
		{
			foreach (var healer in healers)
			{
				// Stunned or dead healers neither heal nor regenerate.
				if (healer.IsStunned || !healer.IsAlive) continue;
				
				float dist = 0;
				if (healable.Ship.IsAlive && healable.Ship.LifePoints < healable.Ship.MaxLifePoints)
				{
					dist = Vector3.Distance(healer.transform.position, healable.Ship.transform.position);
					// Distance is measured between the two ships' exclusion-zone edges, so
					// touching ships count as 0.
					dist -= healer.CollisionExclusionZoneRadius + healable.Ship.CollisionExclusionZoneRadius;

					if (dist < HealingRange)
					{
						// LifePoints are regained over 75 ticks (approx 2.5 secs)
						float maxHealingThisTick = healable.Ship.MaxLifePoints / 10.0f / 75.0f;
						
						// Reduce healing this tick based on distance from target
						float healedAmt = (1.0f - (dist / HealingRange)) * maxHealingThisTick;

						if (!healer.IsAlive)
						{
							healedAmt *= 0.5f;
						}
						
						// E.g. MaxLifePoints 750 gives at most 1 point a tick at distance 0 and
						// half that at half HealingRange, summed over every healer in range.
						healable.Ship.IncreaseLifePoints(healedAmt);

						if (RandomEx.Instance.value < 0.1f)
						{
							CreateHealingCloud(healable.Ship);
						}
					}
				}

				// Missile regeneration uses the same range. dist is still 0 when healing was
				// skipped for a dead or full-health ship, so in that case it is computed here.
				if ((healable.Regenerator != null) && (healable.Ship.Missiles < healable.Ship.MaxMissiles))
				{
					if (dist == 0)
					{
						dist = Vector3.Distance(healer.transform.position, healable.Ship.transform.position);
						dist -= healer.CollisionExclusionZoneRadius + healable.Ship.CollisionExclusionZoneRadius;
					}
					if (dist < HealingRange)
					{
						// The rate falls linearly, from the full MissileGrownRate at contact to
						// zero at HealingRange.
						healable.Regenerator.Regenerate((1.0f - (dist / HealingRange)) * MissileGrownRate);
					}
				}
				
			}
		}
		
		// Missiles
		foreach (var healer in healers)
		{
			if (healer.IsStunned || !healer.IsAlive) continue;
			
			// RemoveAt(i--) keeps the index on the next missile after a removal; a removed missile
			// isn't checked again by later healers.
			for (int i =0; i < missiles.Count; i++)
			{
				Missile missile = missiles[i];
				float dist = Vector3.Distance(healer.transform.position, missile.transform.position);
				if (dist < DetonateMissileRange)
				{
					StartCoroutine(DetonateMissile(missile));
					missiles.RemoveAt(i--);
				}
			}
		}
	}

	
	private void CreateHealingCloud(ShipInfo ship)
	{
		// Random point on a sphere of the ship's radius. A ray cast back toward the centre finds a
		// hull point for the cloud, and nothing spawns if the ray misses.
		Vector3 v = RandomEx.onUnitSphere * ship.CollisionExclusionZoneRadius;
		
		RaycastHit hit;
		if (Physics.Raycast(ship.transform.position + v, -v, out hit))
		{
			var cloudGO = (GameObject) Instantiate(HealingCloudParticlesPrefab, hit.point, Quaternion.identity);
			var cloudPS = cloudGO.GetComponent<ParticleSystem>();
			// Parented to the ship so the cloud moves with it.
			cloudGO.transform.parent = ship.transform;
			ParticleManager.Instance.Add(cloudPS,100, true);
		}
	}

	private IEnumerator DetonateMissile(Missile m)
	{
		Vector3 v = m.transform.position + m.transform.forward * m.maxVelocity * 0.75f;	// Approximates to the ships position in its next tick
		var go = (GameObject) Instantiate(HealingCloudParticlesPrefab, v, Quaternion.identity);
		var cloudPS = go.GetComponent<ParticleSystem>();
		ParticleManager.Instance.Add(cloudPS,100, true);
		
		// The missile is detonated a second later unless it has been destroyed or has already
		// detonated.
		yield return new WaitForSeconds(1.0f);

		if (m != null && !m.Detonated)
		{
			m.Detonate(false);
		}
	}
	#endregion

	private class HealableData
	{
		public ShipInfo Ship;
		public MissileRegenerator Regenerator;
	}
}
