/*
 * Mine driven by PubSub ticks. Each tick it drifts toward the nearest non-Nautilid ship within
 * MaxAttractionDistance unless the way is blocked, and records its position. A trigger contact
 * from such a ship only sets a flag, and the next tick explodes the mine. Explode damages ships by
 * distance and hands removal to Lifetime. The fsProperty flags let a resumed mission hide a mine
 * that already exploded.
 */
using System;
using System.Linq;
using UnityEngine;
using FullSerializer;

[fsObject(MemberSerialization = fsMemberSerialization.OptIn)]
[RequireComponent(typeof(Lifetime))]
public class NautilidMine : Obstacle
{
	public float Damage;
	public float MaxDamageRange;

	public float MaxAttractionDistance = 100.0f;
	public float MaxMovementSpeed = 0.15f;

	[fsProperty]
	private bool exploding;

	[fsProperty]
	private bool detectCollision;

	[fsProperty]
	private bool exploded;

	private Explosions explosion;
	private Lifetime lifetime;

	private void Awake()
	{
		MineAgent.Instance.RegisterMine(this.gameObject);

		Manager<PubSub>.Instance.Subscribe(GameEvent.OnEndSimulation, this);
		Manager<PubSub>.Instance.Subscribe(GameEvent.OnTick, this);
		Manager<PubSub>.Instance.Subscribe(GameEvent.OnResumingMission, this);
	}

	private void Start()
	{
		explosion = GetComponent<Explosions>();
		lifetime = GetComponent<Lifetime>();
	}

	void OnDestroy()
	{
		if(Manager<PubSub>.Exists)
		{
			Manager<PubSub>.Instance.Unsubscribe(this);
		}
	}

	public override void OnTick()
	{
		if(BattleManager.Instance == null)
		{
			return;
		}

		if(exploding)
		{
			return;
		}

		if(detectCollision && !exploding)
		{
			Explode();
			return;
		}

		ShipInfo[] ships = BattleManager.Instance.GetAllNonAllyShips(Faction.Nautilid);

		// FirstOrDefault yields null when there are no ships, so the mine does not move.
		ShipInfo closestShip = ships.OrderBy(x => Vector3.Distance(x.transform.position, transform.position)).FirstOrDefault();

		if(closestShip != null)
		{
			// Move towards
			Vector3 vectorToTarget = closestShip.transform.position - transform.position;
			float distanceToTarget = vectorToTarget.magnitude;

			bool closestShipObscured = false;

			if(distanceToTarget < MaxAttractionDistance)
			{
				vectorToTarget.Normalize();

				Ray ray = new Ray(transform.position, vectorToTarget);
				RaycastHit hit;
				// Only a hit within 5 units counts. A hit on anything but the closest ship's root
				// marks it obscured.
				if(Physics.Raycast(ray, out hit, 5.0f))
				{
					ShipInfo shipInfo = hit.transform.root.GetComponent<ShipInfo>();
					if(shipInfo == null || shipInfo != closestShip)
					{
						closestShipObscured = true;
					}
				}

				if(!closestShipObscured)
				{
					// Speed falls linearly to zero at the edge. With Max 100, MaxMovementSpeed
					// 0.15 and distance 40, the step is 0.6 × 1.5 = 0.9 units per tick.
					transform.position += (vectorToTarget) * ((1.0f - (distanceToTarget / MaxAttractionDistance)) * (MaxMovementSpeed * 10.0f));
				}
			}
		}

		// The mine records every tick it is not exploding, even when it does not move.
		RecorderAgent.Instance.RecordPosition(transform);
	}

	public override void OnResumingMission()
	{
		if(exploded)
		{
			Collider col = GetComponent<Collider>();
			col.enabled = false;

			gameObject.SetActive(false);
		}
	}

	void OnTriggerEnter(Collider other)
	{
		if(exploding)
		{
			return;
		}

		// Contacts outside the Simulation phase are ignored.
		if(BattleManager.Instance.Phase != BattlePhase.Simulation)
		{
			return;
		}

		ShipInfo shipInfo = other.gameObject.GetComponentInParent<ShipInfo>();

		if(shipInfo != null && shipInfo.Faction != Faction.Nautilid)
		{
			detectCollision = true;
		}
	}

	public override void OnEndSimulation()
	{
		RecorderAgent.Instance.RecordPosition(transform);
	}

	public void Explode()
	{
		if(exploding)
		{
			return;
		}

		// Both flags are set first, so the first call is the only one that runs.
		exploding = exploded = true;

		explosion.Detonate();

		Collider col = GetComponent<Collider>();
		col.enabled = false;

		RecorderAgent.Instance.RecordDetonatorActivation(explosion);

		GameObject[] allShips = BattleManager.Instance.AllShips.ToArray();

		for(int i = 0; i < allShips.Length; ++i)
		{
			MeshCollider shipCollider = allShips[i].GetComponentInChildren<MeshCollider>();

			if(shipCollider != null)
			{
				Vector3 closestPointToMine = shipCollider.ClosestPointOnBounds(transform.position);

				float distance = Vector3.Distance(closestPointToMine, transform.position);

				if(distance < MaxDamageRange)
				{
					// Damage falls off linearly from the nearest bounds point. With MaxDamageRange
					// 20 and distance 5, that gives 0.75 × Damage.
					float normDistance = 1.0f - (distance / MaxDamageRange);
					float damage = Damage * normDistance;
					float originalDamage = damage;

					Manager<DebugConsole>.Instance.Log(string.Format("Mine unmodified damage to {0} is {1}", allShips[i].name, damage), LogType.Error);

					ShipInfo shipInfo = allShips[i].GetComponentInChildren<ShipInfo>();

					if(shipInfo.IsFlagShip)
					{
						damage = SkillsAgent.Instance.ApplyFlagshipMissileAndMinesDamageModifier(damage);
					}

					// The flagship modifier is applied before the ship's own modifier. The
					// unmodified value is passed along as originalDamage.
					damage = shipInfo.ApplyDamageModifier(damage, closestPointToMine, false);

					shipInfo.Damage(damage, originalDamage, closestPointToMine, this);

					Manager<DebugConsole>.Instance.Log(string.Format("Damage applied (after shields/armour) {0}", damage), LogType.Error);
				}
			}
		}



		// The explosion duration plus one second, in ticks. A 2 s explosion at 10 ticks per second
		// gives 30.
		int ticksToLive = Mathf.RoundToInt((explosion.deathExplosion.duration + 1) * BattleSimulation.SimulationTicksPerSecond);
		Debug.Log("disable mine in ticks = " + ticksToLive);

		lifetime.Disable(ticksToLive);
	}
}
