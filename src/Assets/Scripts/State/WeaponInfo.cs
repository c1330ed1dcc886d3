using System.Collections.Generic;
using System.Linq;
using FullSerializer;
using UnityEngine;

/// <summary>
/// A ship's weapon, fitted to a WeaponMountPoint. BattleSimulation ticks it through each timeslice: when reloaded it
/// fires as its ship's weapon mode says (autofire: the enemy in arc and range that the mount's autofire heuristic
/// prefers; targeted fire: only the ship's target; hold fire: nothing), or when a FireWeapon command's delay runs out
/// (mist weapons fire only so). A shot hits with the weapon's accuracy: beams strike at once, explosive projectiles
/// fly to the target and strike when they arrive, mist weapons launch a mist projectile. The damage is the effect
/// prefab's Damage (WeaponController) scaled by its DamageCurve over the part of the range, by the ship's weapon
/// energy and upgrades and by the difficulty, then by the target's shields and armour. A stun beam also stuns the
/// target. The weapon has its own hit points (subsystem damage); a destroyed weapon does not fire.
/// </summary>
[fsObject(MemberSerialization = fsMemberSerialization.OptIn)]
public class WeaponInfo : EventReceiverBehaviour, IBattleCommandExecutor {
	public WeaponCategory Category;
	public float WeaponRange = 100f;
	// the weapon effect: a BeamController for beams, a ProjectileController for projectiles
	public GameObject weaponEffectPrefab;
	// where shots leave the weapon (the weapon itself when not set)
	public Transform muzzle;
	public int reloadTicks = 10;
	// chance of a hit, 0 to 1
	public float accuracy = 0.85f;
	public float beamDuration = 0.5f;
	// speed of projectiles when the effect prefab gives none
	public float projectileVelocity = 50f;
	public float damagePoints = 20f;
	public AudioClip fireSound;

	private class Flight {
		public GameObject projectile;
		public Vector3 start;
		public Vector3 end;
		public float distance;
		public float travelled;
		public bool hit;
		public bool live;
		public ShipInfo target;
		public float fireDistance;
	}

	[fsProperty]
	private int reloadCounter;

	private ShipInfo ship;
	private WeaponMountPoint mountPoint;
	private Health health;
	private int fireDelay = -1;
	private bool cancelled;
	private List<Flight> flights = new List<Flight>();

	public WeaponMountPoint MountPoint {
		get {
			if (mountPoint == null) {
				mountPoint = GetComponentInParent<WeaponMountPoint>();
			}
			return mountPoint;
		}
	}

	public Health Health {
		get { return health; }
	}

	/// <summary>
	/// Projectiles fired and still in flight.
	/// </summary>
	public int ProjectilesActive {
		get { return flights.Count(x => x.live); }
	}

	#region IBattleCommandExecutor
	public ShipInfo Ship {
		get {
			if (ship == null) {
				ship = GetComponentInParent<ShipInfo>();
			}
			return ship;
		}
		set { ship = value; }
	}

	public bool Complete { get; set; }

	public void Tick() {
		if (Ship == null || !Ship.IsAlive || !health.IsAlive || Ship.IsStunned || Ship.IsDormant) {
			return;
		}

		if (fireDelay >= 0) {
			if (fireDelay == 0) {
				fireDelay = -1;
				FireOnCommand();
			} else {
				fireDelay--;
			}
		}

		if (reloadCounter > 0) {
			reloadCounter--;
			return;
		}

		if (Category == WeaponCategory.Mist) {
			return;
		}

		ShipInfo target = ChooseTarget();
		if (target != null) {
			Fire(target);
		}
	}

	public void Cancel() {
		cancelled = true;
		fireDelay = -1;
		Complete = ProjectilesActive == 0;
	}
	#endregion

	void Awake() {
		health = GetComponent<Health>();
		if (health == null) {
			health = gameObject.AddComponent<Health>();
		}
		health.CurrentHealth = health.MaxHealth = damagePoints;
	}

	void Start() {
		Manager<PubSub>.Instance.Subscribe(GameEvent.OnStartSimulation, this);
	}

	void OnDestroy() {
		if (Manager<PubSub>.Exists) {
			Manager<PubSub>.Instance.Unsubscribe(this);
		}
	}

	public override void OnStartSimulation() {
		cancelled = false;
		Complete = false;
	}

	/// <summary>
	/// Fire once (at the current target for beams and projectiles) after ticks simulation ticks (FireWeapon command).
	/// </summary>
	public void DelayedFire(int ticks) {
		fireDelay = Mathf.Max(0, ticks);
	}

	/// <summary>
	/// Damage to the weapon itself (subsystem damage).
	/// </summary>
	public void ApplyDamage(float damage) {
		health.ReduceHealth(damage);
	}

	public void RepairDamage(float points) {
		health.IncreaseHealth(points);
	}

	/// <summary>
	/// Shows a beam from the weapon to target, or to endPoint when there is no target (a miss).
	/// </summary>
	public void VisualiseBeam(Transform target, Vector3 endPoint, bool hit) {
		BeamController beam = CreateEffect<BeamController>();
		if (beam == null) {
			return;
		}

		if (target != null && hit) {
			beam.ShowBeam(Muzzle, target, beamDuration);
		} else {
			beam.ShowBeam(Muzzle, endPoint, beamDuration);
		}
	}

	/// <summary>
	/// Shows a projectile flying from the weapon to endPoint, exploding there on a hit.
	/// </summary>
	public void VisualiseProjectile(Vector3 endPoint, bool hit) {
		StartFlight(endPoint, hit, false, null, 0f);
	}

	private Transform Muzzle {
		get { return muzzle != null ? muzzle : transform; }
	}

	private WeaponController EffectController {
		get { return weaponEffectPrefab != null ? weaponEffectPrefab.GetComponent<WeaponController>() : null; }
	}

	private ShipInfo ChooseTarget() {
		switch (Ship.WeaponMode) {
			case WeaponMode.HoldFire:
				return null;

			case WeaponMode.TargetedFire:
				ShipInfo target = Ship.WeaponsTarget;
				if (target != null && target.IsAlive && CanHit(target)) {
					return target;
				}
				return null;

			default:
				if (BattleManager.Instance == null) {
					return null;
				}
				List<ShipInfo> candidates = BattleManager.Instance.GetAllNonAllyShips(Ship.Faction).Where(x => CanHit(x)).ToList();
				if (candidates.Count == 0) {
					return null;
				}
				WeaponAutofireHeuristic heuristic = MountPoint != null ? MountPoint.AutofireHeuristic : WeaponAutofireHeuristic.NearestTarget;
				switch (heuristic) {
					case WeaponAutofireHeuristic.WeakestTarget:
						return candidates.OrderBy(x => x.HealthPC).ThenBy(x => DistanceTo(x)).First();
					case WeaponAutofireHeuristic.StrongestTarget:
						return candidates.OrderByDescending(x => x.MaxLifePoints).ThenBy(x => DistanceTo(x)).First();
					default:
						return candidates.OrderBy(x => DistanceTo(x)).First();
				}
		}
	}

	// distance from the weapon to the nearest point of the target's hull
	private float DistanceTo(ShipInfo target) {
		Vector3 origin = Muzzle.position;
		MeshCollider hull = target.GetMeshCollider();
		Vector3 point = hull != null ? hull.ClosestPointOnBounds(origin) : target.ClosestTargetPoint(origin);
		return Vector3.Distance(origin, point);
	}

	private bool CanHit(ShipInfo target) {
		if (target == null || !target.IsAlive || target.IsProxy || !target.gameObject.activeInHierarchy) {
			return false;
		}
		if (DistanceTo(target) > WeaponRange) {
			return false;
		}
		return MountPoint == null || MountPoint.InArc(target.ClosestTargetPoint(Muzzle.position));
	}

	private void FireOnCommand() {
		if (Category == WeaponCategory.Mist) {
			SprayMist();
			return;
		}

		ShipInfo target = ChooseTarget();
		if (target != null) {
			Fire(target);
		}
	}

	private void SprayMist() {
		if (ShipFactory.Instance == null) {
			return;
		}

		GameObject mist = ShipFactory.Instance.CreateMistProjectile(Muzzle.position, Muzzle.rotation);
		if (mist == null) {
			return;
		}

		ProjectileController projectile = mist.GetComponent<ProjectileController>();
		if (projectile != null) {
			projectile.Launch(Ship, Muzzle.forward, WeaponRange);
		}
		PlayFireSound();
		Manager<PubSub>.Instance.Publish(GameEvent.OnWeaponFired, this);
	}

	private void Fire(ShipInfo target) {
		reloadCounter = reloadTicks;

		Vector3 origin = Muzzle.position;
		Vector3 aimPoint = target.ClosestTargetPoint(origin);
		float distance = Vector3.Distance(origin, aimPoint);

		float precision = accuracy;
		if (DifficultyAgent.Instance != null) {
			precision = DifficultyAgent.Instance.AdjustPrecision(Ship, precision);
		}
		bool hit = RandomEx.Instance.value < precision;
		if (hit) {
			Ship.Hits++;
		} else {
			Ship.Misses++;
		}

		PlayFireSound();
		Manager<PubSub>.Instance.Publish(GameEvent.OnWeaponFired, this);

		if (Category == WeaponCategory.ExplosiveProjectile) {
			Vector3 endPoint = hit ? aimPoint : MissPoint(target, origin, aimPoint);
			StartFlight(endPoint, hit, true, target, distance);
			if (RecorderAgent.Instance != null) {
				RecorderAgent.Instance.RecordWeaponFire(this, endPoint, hit);
			}
			return;
		}

		if (hit) {
			VisualiseBeam(target.transform, aimPoint, true);
			if (RecorderAgent.Instance != null) {
				RecorderAgent.Instance.RecordWeaponFire(this, target.transform, true);
			}
			Strike(target, aimPoint, distance);
		} else {
			Vector3 missPoint = MissPoint(target, origin, aimPoint);
			VisualiseBeam(null, missPoint, false);
			if (RecorderAgent.Instance != null) {
				RecorderAgent.Instance.RecordWeaponFire(this, missPoint, false);
			}
		}
	}

	// a point past the target, beside it
	private Vector3 MissPoint(ShipInfo target, Vector3 origin, Vector3 aimPoint) {
		float radius = Mathf.Max(1f, target.CollisionExclusionZoneRadius);
		Vector3 beside = aimPoint + RandomEx.onUnitSphere * radius * 1.5f;
		Vector3 direction = (beside - origin).normalized;
		return origin + direction * (Vector3.Distance(origin, aimPoint) + radius);
	}

	// deals the damage of a hit at impactPoint, fired from distance away
	private void Strike(ShipInfo target, Vector3 impactPoint, float distance) {
		if (target == null || !target.IsAlive) {
			return;
		}

		WeaponController controller = EffectController;
		float damage = controller != null ? controller.Damage : 0f;
		if (controller != null && controller.DamageCurve != null && controller.DamageCurve.length > 0) {
			damage *= controller.DamageCurve.Evaluate(Mathf.Clamp01(distance / WeaponRange));
		}
		if (Ship.UseEnergyDistribution) {
			damage *= 0.5f + 1.5f * (Ship.AttackPower + Ship.AttackBonus) * Ship.EnergyDebuffLevel;
		}
		damage = Ship.ApplyWeaponPowerUpgrade(damage);
		if (DifficultyAgent.Instance != null) {
			damage = DifficultyAgent.Instance.AdjustWeaponDamage(Ship, damage);
		}

		bool critical = Ship.IsFlagShip && Ship.Faction == Faction.Player;
		float finalDamage = target.ApplyDamageModifier(damage, impactPoint, critical);

		target.RegisterHit();
		Ship.AddWeaponDamageToEnemy(target, finalDamage);
		bool destroyed = target.Damage(finalDamage, damage, impactPoint, this);
		if (destroyed) {
			Ship.AddKill(target);
			return;
		}

		BeamController beam = controller as BeamController;
		if (beam != null && beam.Stun && beam.StunDurationRounds > 0 && target.IsAlive) {
			target.IsStunned = true;
			target.StunnedRoundsRemaining = Mathf.Max(target.StunnedRoundsRemaining, beam.StunDurationRounds);

			ShipDamagedEventArgs stunned = new ShipDamagedEventArgs();
			stunned.Ship = target;
			stunned.Damage = 0f;
			stunned.IsStunned = true;
			Manager<PubSub>.Instance.Publish(GameEvent.OnShipDamaged, stunned);
		}
	}

	private T CreateEffect<T>() where T : WeaponController {
		if (weaponEffectPrefab == null) {
			return null;
		}
		GameObject effect = Instantiate(weaponEffectPrefab, Muzzle.position, Muzzle.rotation) as GameObject;
		T controller = effect.GetComponent<T>();
		if (controller == null) {
			Destroy(effect);
		}
		return controller;
	}

	private void StartFlight(Vector3 endPoint, bool hit, bool live, ShipInfo target, float fireDistance) {
		Flight flight = new Flight();
		flight.start = Muzzle.position;
		flight.end = endPoint;
		flight.distance = Vector3.Distance(flight.start, endPoint);
		flight.hit = hit;
		flight.live = live;
		flight.target = target;
		flight.fireDistance = fireDistance;

		ProjectileController projectile = CreateEffect<ProjectileController>();
		if (projectile != null) {
			flight.projectile = projectile.gameObject;
			if (flight.distance > 0f) {
				flight.projectile.transform.rotation = Quaternion.LookRotation(endPoint - flight.start);
			}
		}
		flights.Add(flight);
	}

	void Update() {
		if (flights.Count == 0) {
			return;
		}

		for (int i = flights.Count - 1; i >= 0; i--) {
			Flight flight = flights[i];
			ProjectileController projectile = flight.projectile != null ? flight.projectile.GetComponent<ProjectileController>() : null;
			float speed = projectile != null && projectile.velocity > 0f ? projectile.velocity : projectileVelocity;
			flight.travelled += speed * Time.deltaTime;

			float t = flight.distance > 0f ? Mathf.Clamp01(flight.travelled / flight.distance) : 1f;
			if (flight.projectile != null) {
				flight.projectile.transform.position = Vector3.Lerp(flight.start, flight.end, t);
			}
			if (t < 1f) {
				continue;
			}

			flights.RemoveAt(i);
			if (projectile != null) {
				if (flight.hit) {
					projectile.DestructionEffect();
				}
				Destroy(flight.projectile);
			}
			if (flight.live && flight.hit) {
				Strike(flight.target, flight.end, flight.fireDistance);
			}
		}

		if (cancelled && ProjectilesActive == 0) {
			Complete = true;
		}
	}

	private void PlayFireSound() {
		if (fireSound == null) {
			return;
		}
		AudioSource source = GetComponent<AudioSource>();
		if (source == null) {
			source = gameObject.AddComponent<AudioSource>();
			source.spatialBlend = 1f;
		}
		source.PlayOneShot(fireSound);
	}
}
