/*
 * Holds one ship's battle state in a Unity component: its stats, energy split, weapon mode and
 * target, ammunition, subsystem damage, kills and links to child ships. Awake collects the ship's
 * own and child components, and Start applies skill and upgrade modifiers and subscribes to PubSub
 * game events. During planning, Pending values such as power, weapon mode, target and repairs are
 * edited. OnStartSimulation commits some of them, OnEndSimulation copies the committed ones back
 * and snapshots Previous values, and CancelActions rolls planning back to them. Tick runs each
 * simulation step, and ApplyDamageModifier and Damage handle incoming hits. Members tagged
 * fsProperty are saved, and OnResumingMission relinks references by object name.
 */
using UnityEngine;
using System.Collections.Generic;
using FullSerializer;
using System.Linq;
using VOSMT_3D;

/// <summary>
/// With OptIn serialization FullSerializer writes only members tagged fsProperty; references and
/// everything else are rebuilt in Awake and Start or relinked by name on resume.
/// </summary>
[fsObject(MemberSerialization = fsMemberSerialization.OptIn)]
public class ShipInfo : EventReceiverBehaviour, IBattleCommandExecutor {
	/// <summary>
	/// Faction ids that are compared against Faction; SHIPFACTION_HIGHEST repeats the largest id,
	/// 2.
	/// </summary>
	public const int SHIPFACTION_COALITION = 0;
	public const int SHIPFACTION_NAUTILID = 1;
	public const int SHIPFACTION_REMNANT = 2;
	public const int SHIPFACTION_HIGHEST = 2;

	public ShipType ShipType;
	[fsProperty]
	public string ShipName;
	public int DescriptionTextId;
	[fsProperty]
	public string CaptainsName;
	public bool IsSubSystemDamageSupported;

	[fsProperty]
	public int DevelopmentLevel = 1;

	/// <summary>
	/// Cache for ShipButtonLabel, filled on its first read and never rebuilt afterwards.
	/// </summary>
	string buttonLabel;

	Health health;

	public bool TiltWhenKilled;

	public int HealingLifePointsPerRound;
	public int MaxRepairbots;
	/// <summary>
	/// Base turn rate; Start scales it by flagship skills or upgrades, and TurnRate derives the
	/// effective value from it.
	/// </summary>
	public float MaxTurnRate = 0.5f;
	/// <summary>
	/// How many grid planes the ghost may sit above or below the ship's current plane; CanMoveUp
	/// and CanMoveDown require the difference to stay strictly below this.
	/// </summary>
	public int MaxPitch = 1;

	public bool NeverTiltChangingPitch;

	public Transform CollisionZoneRoot;
	/// <summary>
	/// Also used as the highlight ring radius, the engine loop setting and the editor gizmo sphere
	/// radius.
	/// </summary>
	public float CollisionExclusionZoneRadius = 5f;
	public bool ShowExclusionInEditor = true;
	public Color CollisionZoneColor = Color.gray;

	public bool UseEnergyDistribution;
	public int Faction;
	public int MaxMissiles;
	public int MaxCountermeasureCharges;
	public int MissilesPerRound;
	public int MaxMines;

	[fsProperty]
	public int ShipId { get ; set; }
	[fsProperty]
	public int Missiles;
	public bool UseUnexplodedOrdinance;
	public int CountermeasureCharges;
	// default is 0
	public int ShipIndex;

	/// <summary>
	/// Counted down once per Tick; when it reaches 0, EnergyDebuffLevel returns to 1.
	/// </summary>
	[fsProperty]
	public int EnergyDebuffTicksRemaining;
	[fsProperty]
	public float EnergyDebuffLevel;
	public UnityEngine.Transform[] DroneLaunchPoint;

	[fsProperty]
	public bool IsStunned;
	[fsProperty]
	public int StunnedRoundsRemaining;

	[fsProperty]
	public bool IsDormant;
	/// <summary>
	/// Enemy fire, missile launches or detonations closer than this distance wake a dormant ship in
	/// CheckForWakeup.
	/// </summary>
	public float DormantCheckWeaponFireRange;
	
	public List<WeaponInfo> Weapons;
	public MissileLauncher[] MissileLaunchers;
	public CountermeasuresInfo[] CountermeasersLaunchers;

	[fsProperty]
	public bool Moved;
	[fsProperty]
	public bool IsRepairing;

	public ShipInfo() { }

	public static ShipInfo NoShip = null;

	/// <summary>
	/// Looks the id up in the "GeneralStrings" repository and passes "**Unknown**" as the fallback;
	/// an id of 0 skips the lookup entirely.
	/// </summary>
	public string Description {
		get {
			string description = "**Unknown**";
			if(DescriptionTextId != 0){
				TextRepository textRepository = RepositoryManager<TextRepository>.Instance.GetRepository("GeneralStrings");
				if(textRepository != null){
					description = textRepository.GetString(DescriptionTextId, description);
				}
			}
			return description;
		}
	}

	/// <summary>
	/// Upper-cased ShipName, with the captain's name on a second line when one is set; built once
	/// and cached in buttonLabel.
	/// </summary>
	public string ShipButtonLabel {
		get {
			if(string.IsNullOrEmpty(buttonLabel)){
				buttonLabel = ShipName.ToUpper();
				if(!string.IsNullOrEmpty(CaptainsName)){
					buttonLabel = buttonLabel + "\n" + CaptainsName;
				}
			}
			return buttonLabel;
		}
	}

	public int MaxLifePoints {
		get {
			return (int)health.MaxHealth;
		}
	}

	public bool IsAlive {
		get {
			return health.IsAlive;
		}
	}

	/// <summary>
	/// False when no ghost exists, which is the case for AI-controlled ships and ships without a
	/// MoveCommand.
	/// </summary>
	public bool GhostActive {
		get {
			if(Ghost == null){
				return false;
			}
			return Ghost.activeSelf;
		}
	}

	public bool IsFlagShip;
	public bool IsNPC;

	public GameObject fireArcPrefab;
	public int MaxSquadrons;
	public int DronesPerSquadron;
	[fsProperty]
	public int DronesCount;
	public GameObject DronePrefab;
	public List<ShipInfo> ActiveSquadrons { get; set; }
	public bool DroneLaunchQueued { get; set; }
	public bool PendingRepairs { get; set; }
	public bool PendingMissileLaunch { get; set; }

	[fsProperty]
	public float Velocity { get; set; }

	/// <summary>
	/// With energy distribution, half of MaxTurnRate is fixed and the other half scales with
	/// pending propulsion plus bonus, clamped to at most 2.3866668. Example: MaxTurnRate 0.5,
	/// pending 1/3, bonus 0 gives 0.25 + 0.5*0.333/2 ≈ 0.333. The pending value is used, so
	/// planning changes take effect at once.
	/// </summary>
	public float TurnRate {
		get{ 
			if(UseEnergyDistribution) {
				return Mathf.Clamp(MaxTurnRate/2f + (MaxTurnRate * (PendingPropulsionPower + PropulationBonus))/2f, 0f, 2.3866668f);
			} else {
				return MaxTurnRate;
			}
		}
	}

	[fsProperty]
	public float DeltaHeight { get ; set; }
	public PropulsionInfo Propulsion {
		get {
			return propulsionInfo;
		}
	}

	UnityEngine.Transform[] targetPoints;
	PropulsionInfo propulsionInfo;
	MeshCollider meshCollider;
	Shields shields;
	Forcefield forcefieldEffect;
	Explosions explosions;
	DamageModifier damageModifier;
	public Shields Shields {
		get {
			return shields;
		}
	}
	public DamageModifier DamageModifier {
		get {
			return damageModifier;
		}
	}
	bool resuming;

	/// <summary>
	/// The ghost is shown only for a living ship whose movement agent already has a path.
	/// </summary>
	public void ShowGhost(){
		if(Ghost != null){
			if(IsAlive && MovementAgent.HasPath){
				Ghost.SetActive(true);
			}
		}
	}

	public void HideGhost(){
		if(Ghost != null){
			Ghost.SetActive(false);
		}
	}

	public bool IsCounterMeasuresActive { get ; set ; }

	/// <summary>
	/// weaponMountPoints is filled only by CreateWeapons, which runs for non-proxy ships, so
	/// proxies skip this.
	/// </summary>
	public void ShowWeaponArcs(bool showWeaponArc)
	{
		if(weaponMountPoints != null)
		{
			foreach(WeaponMountPoint weaponMountPoint in weaponMountPoints )
			{
				weaponMountPoint.ShowArc = showWeaponArc;
			}
		}
	}

	/// <summary>
	/// Heights are measured in grid planes by rounding y / GridPlaneSpacing. Example: spacing 10,
	/// ship at y 20 (plane 2), ghost at y 30 (plane 3), MaxPitch 1: the difference of 1 is not
	/// below 1, so this is false. The ghost must also stay below the top plane GridPlanes-1.
	/// </summary>
	public bool CanMoveUp {
		get{
			if(Ghost != null){
				int ghostHeight = Mathf.RoundToInt(Ghost.transform.position.y/Grid.GridPlaneSpacing);
				int currentHeight = Mathf.RoundToInt(transform.position.y/Grid.GridPlaneSpacing);
				if(ghostHeight < (Grid.GridPlanes-1) && (ghostHeight - currentHeight) < MaxPitch){
					return true;
				}
			}
			return false;
		}
	}
	
	
	/// <summary>
	/// Mirror of CanMoveUp: the ghost must be above plane 0, and the drop from the current plane
	/// must be less than MaxPitch.
	/// </summary>
	public bool CanMoveDown {
		get{ 
			if(Ghost != null){
				int ghostHeight = Mathf.RoundToInt(Ghost.transform.position.y/Grid.GridPlaneSpacing);
				int currentHeight = Mathf.RoundToInt(transform.position.y/Grid.GridPlaneSpacing);
				if(ghostHeight > 0 && (currentHeight - ghostHeight) < MaxPitch){
					return true;
				}
			}
			return false;
		}
	}

	public float MinVelocity {
		get {
			return propulsionInfo != null ? propulsionInfo.MinVelocity : 0;
		}
	}
	
	/// <summary>
	/// With energy distribution, the speed lies between min and max by (pending propulsion + bonus)
	/// × debuff. Example: Min 2, Max 8, pending 1/3, bonus 0, debuff 1 gives 2 + 6*0.333 = 4.
	/// Coalition ships then get escort or fleet skill modifiers, and player ships with a velocity
	/// upgrade are multiplied by 1 + (level-1)*pc, for example ×1.2 at level 3 with pc 0.1.
	/// </summary>
	public float MaxVelocity {
		get {
			float Max = 0;
			if(propulsionInfo == null) {
				return Max;
			}
			if(this.UseEnergyDistribution) {
				float factor = (PendingPropulsionPower + PropulationBonus) * EnergyDebuffLevel;
				Max = propulsionInfo.MinVelocity + (propulsionInfo.MaxVelocity - propulsionInfo.MinVelocity) * factor; 
				if(this.Faction == ShipInfo.SHIPFACTION_COALITION && IsFlagShip){
					Max = SkillsAgent.Instance.ApplyFlagshipMovementSpeedModifier(Max);
				}

			} else {
				Max = propulsionInfo.MaxVelocity;
			}

			if(this.Faction == ShipInfo.SHIPFACTION_COALITION)
			{
				if(IsNPC)
				{
					Max = SkillsAgent.Instance.ApplyEscortMovementSpeedModifier(Max);
				} else {
					Max = SkillsAgent.Instance.ApplyFleetMovementSpeedModifier(Max);
					if(shipUpgrades != null && shipUpgrades.AllowVelocityUpgrade) {
						float bonus = 1f + ((this.DevelopmentLevel-1) * shipUpgrades.VelocityUpgradePerLevelPC);
						Max *= bonus;
					}
				}
			}

			return Max;
		}
	}

	/// <summary>
	/// The mode to return to when targeted fire ends; ChangeWeaponsMode records it only on entering
	/// TargetedFire, and OnShipDestroyed restores it when the target dies.
	/// </summary>
	WeaponMode PreviousWeaponMode { get ; set ; }

	/// <summary>
	/// The committed mode, changed only through ChangeWeaponsMode.
	/// </summary>
	public WeaponMode WeaponMode {
		get ; private set ;
	}

	[fsProperty]
	WeaponMode pendingWeaponMode;
	/// <summary>
	/// Leaving TargetedFire clears the pending target. Setting a non-null PendingWeaponTarget sets
	/// this back to TargetedFire, and setting TargetedFire here never touches the target, so the
	/// two setters do not recurse.
	/// </summary>
	public WeaponMode PendingWeaponMode {
		get {
			return pendingWeaponMode;
		}
		set {
			pendingWeaponMode = value;
			if(value != WeaponMode.TargetedFire){
				PendingWeaponTarget = null;
			}
		}
	}

	ShipInfo weaponsTarget;

	public ShipInfo WeaponsTarget {
		get{
			return weaponsTarget;
		}
		private set {
			weaponsTarget = value;
		}
	}

	ShipInfo pendingWeaponsTarget;
	AnimatedOverlay weaponTargetOverlay;

	/// <summary>
	/// The target's object name is stored so that OnResumingMission can find the target again with
	/// GameObject.Find, because the reference itself is not serialized.
	/// </summary>
	[fsProperty]
	string pendingWeaponTargetName;

	/// <summary>
	/// Proxies pass the target on to every child. The overlay is instantiated for the first target,
	/// retargeted for later ones, and destroyed when the target is cleared, but only when
	/// WeaponTargetOverlayPrefab is set.
	/// </summary>
	public ShipInfo PendingWeaponTarget {
		get{
			return pendingWeaponsTarget;
		}
		set {
			this.pendingWeaponsTarget = value;
			if(value != null){
				PendingWeaponMode = WeaponMode.TargetedFire;
				pendingWeaponTargetName = value.name;
			} else {
				pendingWeaponTargetName = string.Empty;
			}

			if(IsProxy){
				foreach(ShipInfo child in Children)
				{
					child.PendingWeaponTarget = value;
				}
			}

			if(WeaponTargetOverlayPrefab != null)
			{
				if(value == null){
					if(weaponTargetOverlay != null){
						GameObject.Destroy(weaponTargetOverlay.gameObject);
						weaponTargetOverlay = null;
					}
				} else {
					if(weaponTargetOverlay == null){
						GameObject rootOverlay = GameObject.Instantiate(WeaponTargetOverlayPrefab);
						weaponTargetOverlay = rootOverlay.GetComponent<AnimatedOverlay>();
					}
					weaponTargetOverlay.target = value.transform;			
				}
			}
		}
	}

	public GameObject WeaponTargetOverlayPrefab;
	/// <summary>
	/// Write-only; this has no effect until a target overlay exists.
	/// </summary>
	public bool TargetOverlayVisible {
		set { 
			if(weaponTargetOverlay != null){
				weaponTargetOverlay.enabled = value; 
			}
		}
	}
	
	[fsProperty]
	public int AvailableRepairbots { get ; set ; }
	/// <summary>
	/// Sums Repairs over every Health on the ship and its children, so subsystem repairs are
	/// included.
	/// </summary>
	public float TotalRepairs {
		get {
			Health[] healths = this.GetComponentsInChildren<Health>();
			float totalRepairs = 0;
			foreach(var health in healths) {
				totalRepairs += health.Repairs;
			}
			return totalRepairs;
		}
	}

	public RepairbotLauncher RepairSystem {
		get {
			return repairbotLauncher;
		}
	}
	/// <summary>
	/// The average missing-health fraction over launchers that have a Health. Example: launchers at
	/// 1.0 and 0.5 give (0 + 0.5)/2 = 0.25. It returns 0 when no launcher has a Health, and
	/// CanFireMissile stops at 1, when every counted launcher is at zero.
	/// </summary>
	public float MissileBayDamage {
		get {
			float Total = 0;
			int TotalOfValues = 0;
			for (int i = 0; i < MissileLaunchers.Length; i++)
			{
				if(MissileLaunchers[i].Health != null)
				{
					Total += 1 - MissileLaunchers[i].Health.HealthPC;
					TotalOfValues++;
				}
			}
			if(TotalOfValues == 0)
			{
				return 0;
			}
			return (Total / TotalOfValues);
		}
	}

	/// <summary>
	/// ramBoosterEngineHealth is found in Start from a RamCommand child; ships without one report
	/// 0.
	/// </summary>
	public float EngineDamage {
		get {
			if (ramBoosterEngineHealth != null) {
				return 1 - ramBoosterEngineHealth.HealthPC;
			}
			return 0;
		}
	}

	Health ramBoosterEngineHealth;

	/// <summary>
	/// The same averaging as MissileBayDamage, applied over countermeasure launchers.
	/// </summary>
	public float CountermeasuresDamage {
		get {
			float Total = 0;
			int TotalOfValues = 0;
			for (int i = 0; i < CountermeasersLaunchers.Length; i++)
			{
				if(CountermeasersLaunchers[i].Health != null)
				{
					Total += 1 - CountermeasersLaunchers[i].Health.HealthPC;
					TotalOfValues++;
				}
			}
			if(TotalOfValues == 0)
			{
				return 0;
			}
			return (Total / TotalOfValues);
		}
	}
	/// <summary>
	/// Only the first drone launch point's Health is considered.
	/// </summary>
	public float DroneLaunchBayDamage {
		get {
			if(DroneLaunchPoint != null
			   && DroneLaunchPoint.Length > 0 
			   && DroneLaunchPoint[0] != null){
				Health dlpH = DroneLaunchPoint[0].GetComponent<Health>();
				return 1 - dlpH.HealthPC;
			}
			return 0;
		}
	}

	/// <summary>
	/// Computed once in Awake from raw mesh vertices in each mesh's local space. The default Bounds
	/// starts at the origin with size zero, so the origin is always inside it.
	/// </summary>
	public UnityEngine.Bounds ModelBounds { get; private set;}

	/// <summary>
	/// The length of the bounds' diagonal.
	/// </summary>
	public float Size
	{
		get {	
			return ModelBounds.size.magnitude; 
		}
	}
	
	public MovementAgent MovementAgent {
		get {
			return movementAgent;
		}
	}

	/// <summary>
	/// The mean of the per-round levels that OnStartSimulation records; ships without energy
	/// distribution report a fixed 0.33 for each system.
	/// </summary>
	public EnergyLevels AverageEnergyDistribution {
		get{
			EnergyLevels el = new EnergyLevels();
			if(UseEnergyDistribution) {
				foreach(EnergyLevels level in energyLevelsPerTurn) {
					el.Propulsion += level.Propulsion;
					el.Shields += level.Shields;
					el.Weapons += level.Weapons;
				}
				el.Propulsion /= energyLevelsPerTurn.Count;
				el.Weapons /= energyLevelsPerTurn.Count;
				el.Shields /= energyLevelsPerTurn.Count;
			} else {
				el.Propulsion = 0.33f;
				el.Shields = 0.33f;
				el.Weapons = 0.33f;
			}
			return el;
		} 
	}
	
	/// <summary>
	/// Ships this ship destroyed; child and proxy ships record theirs on the Mothership instead
	/// (see AddKill).
	/// </summary>
	List<ShipInfo> kills;
	List<EnergyLevels> energyLevelsPerTurn;
	public AIBrain Brain { get; set; }
	
	/// <summary>
	/// Damage per enemy ship, created lazily by AddWeaponDamageToEnemy.
	/// </summary>
	Dictionary<ShipInfo, float> damageToEnemies;
	ShipDestinationSelector destinationSelector;
	
	/// <summary>
	/// A proxy stands for a group of child ships and forwards weapon targets and modes to Children;
	/// children point back through Mothership.
	/// </summary>
	public List<ShipInfo> Children;
	public ShipInfo Mothership;
	public bool IsProxy;
	public bool IsChild;
	
	[fsProperty]
	List<string> childNames;
	WeaponMountPoint[] weaponMountPoints;
	/// <summary>
	/// Hits per phase, trimmed to the last 5 in OnEndSimulation.
	/// </summary>
	List<int> hitsPerPhase;
	[fsProperty]
	public List<int> HitsPerPhase { 
		get {
			return hitsPerPhase;
		}
	}
	public int HitsLastPhase {
		get {
			if(hitsPerPhase == null || hitsPerPhase.Count == 0) {
				return 0;
			}
			return hitsPerPhase[hitsPerPhase.Count-1];
		}
	}

	public HighlightRing HighlightRing { get; set; }

	public int MissilesLaunched { get ; set ; }

	public float HealthPC { 
		get {
			return health.HealthPC;
		}
	}
	
	/// <summary>
	/// Reset in OnStartSimulation, incremented by RegisterHit, and pushed into hitsPerPhase at the
	/// end of the simulation.
	/// </summary>
	int hitsThisPhase = 0;
	
	[fsProperty]
	public int Hits { get ; set ; }
	[fsProperty]
	public int Misses { get ; set ; }
	public ShipDestinationSelector DestinationSelector {
		get {
			return destinationSelector;
		}
	}

	/// <summary>
	/// Example: with MissilesPerRound 2 and MissilesLaunched 2 this is false until OnEndSimulation
	/// or CancelActions resets MissilesLaunched to 0.
	/// </summary>
	public bool CanFireMissile {
		get {
			if(MaxMissiles == 0 || Missiles == 0){
				return false;
			}

			if(MissilesLaunched >= MissilesPerRound){
				return false;
			}

			if(MissileBayDamage >= 1)
			{
				return false;
			}

			return true;
		}
	}

	/// <summary>
	/// NPC ships never repair, and a destroyed repairbot launcher also blocks repairs.
	/// </summary>
	public bool CanDoRepairs {
		get {
			if(MaxRepairbots == 0){
				return false;
			}
			
			if(repairbotLauncher == null){
				return false;
			}
			
			if(IsNPC){
				return false;
			}
			
			if(!repairbotLauncher.Health.IsAlive){
				return false;
			}
			
			return true;
		}
	}
	
	/// <summary>
	/// True only when the hull is below full health; the IsRepairing check returns false like the
	/// final line.
	/// </summary>
	public bool NeedRepairs {
		get {
			if(health.HealthPC < 1){
				return true;
			}

			if(IsRepairing){
				return false;
			}
			
			return false;
		}
	}

	public bool CanLaunchDrones {
		get {
			if(this.DronePrefab == null)
			{
				return false;
			}

			if(this.DroneLaunchBayDamage >= 1)
			{
				return false;
			}
			return true;
		}
	}

	public bool CanFireCountermeasures {
		get {
			if(this.MaxCountermeasureCharges <= 0)
			{
				return false;
			}

			if(this.CountermeasureCharges <= 0)
			{
				return false;
			}

			if(CountermeasuresDamage >= 1)
			{
				return false;
			}

			return true;
		}
	}

	public float LifePoints {
		get {
			return health.CurrentHealth;
		}
	}

	/// <summary>
	/// Reset in OnStartSimulation; hits diverted to subsystems in Damage are not added.
	/// </summary>
	public float DamageThisRound { get ; private set ; }

	[fsProperty]
	public float WeaponDamageInflicted { get; set; }
	[fsProperty]
	public float MissileDamageInflicted { get; set; }


	#region Power Distribution

	Vector3[] previousMovementPath;
	
	float PreviousTurnRate { get; set; }
	float PreviousPropulsionPower { get; set; }
	float PreviousDestinationHeight { get; set; }
	float PreviousDeltaHeight { get; set ; }
	
	/// <summary>
	/// The committed split; OnStartSimulation copies only PendingPropulsionPower into
	/// PropulsionPower, CancelActions copies all three committed values back into the Pending ones,
	/// and the Previous properties hold snapshots taken in OnEndSimulation.
	/// </summary>
	[fsProperty]
	public float AttackPower;
	[fsProperty]
	public float DefencePower;
	[fsProperty]
	public float PropulsionPower;
	
	[fsProperty]
	public float AttackBonus;
	[fsProperty]
	public float DefenceBonus;
	/// <summary>
	/// Added to PendingPropulsionPower in TurnRate and MaxVelocity; SetInitialPowerDistribution
	/// adds crew bias potency to it.
	/// </summary>
	[fsProperty]
	public float PropulationBonus;
	
	[fsProperty]
	public float PendingAttackPower;
	[fsProperty]
	public float PendingDefencePower;
	[fsProperty]
	public float PendingPropulsionPower;

	#endregion

	public bool AIControlled;
	public GameObject Ghost;

	[fsProperty]
	public bool IsNavigationOffline;
	[fsProperty]
	public float DestinationHeight = 0;
	/// <summary>
	/// Restored from PreviousPowerUV by CancelActions; the snapshot is taken in OnEndSimulation.
	/// </summary>
	[fsProperty]
	public Vector2 PowerUV;
	[fsProperty]
	Vector2 PreviousPowerUV;

	MovementAgent movementAgent;
	RepairbotLauncher repairbotLauncher;

	/// <summary>
	/// Ticks until the next repairbot launch. LaunchRepairbot sets it to 7 and Tick decrements it,
	/// launching when it drops below 0, so a bot leaves every 8 ticks; from its initial 0 the first
	/// bot launches on the first tick.
	/// </summary>
	int repairbotCounter = 0;

	ShipUpgradeInfo shipUpgrades;

	/// <summary>
	/// Health is required. Proxies only get empty child lists. Other ships fill ammunition (drones
	/// = squadrons × per squadron, e.g. 2 × 4 = 8), build weapons and find subsystems. They are
	/// also forced onto a kinematic Rigidbody and given a HighlightRing. OnResumingMission is
	/// subscribed here, before Start, so a resume published in between sets resuming and Start
	/// skips the default setup.
	/// </summary>
	void Awake(){
		health = GetComponent<Health>();
		if(health == null){
			Debug.LogError("ERROR! ShipInfo has no health! " + this.name);
		}
		Manager<PubSub>.Instance.Subscribe(GameEvent.OnResumingMission, this);
		shipUpgrades = GetComponent<ShipUpgradeInfo>();

		if(IsProxy){
			Children = new List<ShipInfo>();
			childNames = new List<string>();
		} else {
			Missiles = MaxMissiles;
			CountermeasureCharges = MaxCountermeasureCharges;
			this.DronesCount = MaxSquadrons * DronesPerSquadron;
			destinationSelector = this.GetComponent<ShipDestinationSelector>();
			CreateWeapons();
			MissileLaunchers = GetComponentsInChildren<MissileLauncher>();
			CountermeasersLaunchers = GetComponentsInChildren<CountermeasuresInfo>();
			explosions = this.GetComponent<Explosions>();
			repairbotLauncher = GetComponentInChildren<RepairbotLauncher>();
			this.movementAgent = GetComponent<MovementAgent>();
			propulsionInfo = this.GetComponent<PropulsionInfo>();
			if(propulsionInfo == null){
				Debug.LogWarning("Ship does not have propulsion!! " + this.name);
			}
			shields = this.GetComponent<Shields>();
			if(shields == null && Faction == ShipInfo.SHIPFACTION_COALITION){ //nautilids can have no shield
				Debug.LogWarning("WARNING!! No shields found, is that ok?? : " + this.name);
			}
			if(shields != null){
				this.forcefieldEffect = GetComponent<Forcefield>();
			}
			damageModifier = this.GetComponent<DamageModifier>();
			
			this.ModelBounds = CalculateBounds();
			
			meshCollider = GetComponentInChildren<MeshCollider>();
			if(meshCollider == null){
				Debug.LogError("ERROR : Ship does not have a mesh collider configured in ShipInfo : " + this.name);
			}
			CollidableInfo collidableInfo = GetComponentInChildren<CollidableInfo>();
			if(collidableInfo == null)
			{
				Debug.LogWarning("WARNING: Ship does not have CollidableInfo! - " + this.name);
			}
			CollisionAgent collisionAgent = GetComponentInChildren<CollisionAgent>();
			if(collisionAgent == null)
			{
				Debug.LogWarning("WARNING: Ship does not have a CollisionAgent! - " + this.name);
			}
			
			Rigidbody rigidBody = this.gameObject.GetComponent<Rigidbody>();
			if(rigidBody == null){
				rigidBody = this.gameObject.AddComponent<Rigidbody>();
			}
			
			if(meshCollider != null){
				meshCollider.isTrigger = false;
			}
			// The Rigidbody is kinematic, so the ship is moved by code, while interpolation and
			// continuous detection keep collisions with moving objects detected.
			rigidBody.interpolation = RigidbodyInterpolation.Interpolate;
			rigidBody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
			rigidBody.isKinematic = true;
			
			explosions = this.GetComponent<Explosions>();
			
			this.HighlightRing = this.GetComponent<HighlightRing>();
			if(this.HighlightRing == null)
			{
				this.HighlightRing = this.gameObject.AddComponent<HighlightRing>();
			}
			// The ring radius follows the collision exclusion zone so that both show the same
			// area.
			this.HighlightRing.Radius = CollisionExclusionZoneRadius;
			
			hitsPerPhase = new List<int>();
			kills = new List<ShipInfo>();
			energyLevelsPerTurn = new List<EnergyLevels>();
		}
		ActiveSquadrons = new List<ShipInfo>();
	}
	// Use this for initialization
	void Start () {
		// The ram booster engine's Health comes from a RamCommand child; it feeds EngineDamage,
		// RepairRamBoosters and aft subsystem damage.
		RamCommand ramCommand = GetComponentInChildren<RamCommand>();
		if(ramCommand != null)
		{
			ramBoosterEngineHealth = ramCommand.GetComponent<Health>();
		}
		Manager<PubSub>.Instance.Subscribe(GameEvent.OnShipDestroyed, this);
		if(IsProxy){
			// Proxies start in HoldFire; their children receive modes through ChangeWeaponsMode.
			ChangeWeaponsMode(WeaponMode.HoldFire, null);
		} else {
			FindTargetPoints();
			// The default power split, repairbots, height and AutoFire mode apply only to a fresh
			// mission; on resume the serialized values are kept.
			if(!resuming){
				SetInitialPowerDistribution();
				AvailableRepairbots = MaxRepairbots;
				DestinationHeight = transform.position.y;
				PreviousDestinationHeight = DestinationHeight;
				ChangeWeaponsMode(WeaponMode.AutoFire, null);
				PreviousWeaponMode = PendingWeaponMode = WeaponMode.AutoFire;
			}
			Manager<PubSub>.Instance.Subscribe(GameEvent.OnStartSimulation, this);
			Manager<PubSub>.Instance.Subscribe(GameEvent.OnEndSimulation, this);
			Manager<PubSub>.Instance.Subscribe(GameEvent.OnChangeActiveShip, this);
			// Only ships dormant at Start listen for enemy fire events; CheckForWakeup ignores
			// them once the ship wakes.
			if(IsDormant){
				Manager<PubSub>.Instance.Subscribe(GameEvent.OnWeaponFired, this);
				Manager<PubSub>.Instance.Subscribe(GameEvent.OnMissileDetonate, this);
				Manager<PubSub>.Instance.Subscribe(GameEvent.OnMissileLaunched, this);
			}

			// A planning ghost is created only for player-controlled ships that have a
			// MoveCommand.
			bool canMove = this.GetComponentInChildren<MoveCommand>() != null;
			
			if(!AIControlled && canMove){
				CreateGhost();
			}
			
			if(MaxSquadrons > 0){
				DroneManager droneManager = GetComponent<DroneManager>();
				droneManager.Configure(MaxSquadrons, DronesPerSquadron, DronesCount);
			}

			// Flagships take skill modifiers, and other ships take DevelopmentLevel upgrades.
			// Example hull upgrade: level 4, 10% per level, MaxHealth 500 gives 500 × 1.3 = 650,
			// and health is refilled to the new maximum.
			if(IsFlagShip) {
				SkillsAgent.Instance.ApplyFlagshipShieldSkillModifier(this.shields);
				this.MaxTurnRate = SkillsAgent.Instance.ApplyFlagshipTurnRateModifier(this.MaxTurnRate);
				this.MaxPitch = SkillsAgent.Instance.ApplyFlagshipPitchModifier(this.MaxPitch);
			} else if (shipUpgrades != null) {
				if(shipUpgrades.AllowTurnRateUpgrade) {
					float bonus = 1f + ((this.DevelopmentLevel-1) * shipUpgrades.TurnRateUpgradePerLevelPC);
					this.MaxTurnRate *= bonus; 
				}

				if(shipUpgrades.AllowShieldUpgrade && this.shields != null && shipUpgrades.ShieldUpgradePC != 0f){
					float bonus = 1f + ((this.DevelopmentLevel-1) * shipUpgrades.ShieldUpgradePC);
					this.shields.UpdateMaxShieldLevels(bonus);
				}

				if(shipUpgrades.AllowHullStrengthUpgrade) {
					float bonus = 1f + ((this.DevelopmentLevel-1) * shipUpgrades.HullStrengthUpgradePerLevelPC);
					this.health.MaxHealth = Mathf.RoundToInt((float)this.MaxLifePoints * bonus);
					this.health.CurrentHealth = health.MaxHealth;
				}

			}

			if(propulsionInfo != null) {
				propulsionInfo.StartEngineLoop(CollisionExclusionZoneRadius);
			}
			// The starting speed is the midpoint between min and max, with MaxVelocity using the
			// current pending power. Example: 2 and 4 give 3.
			EnergyDebuffLevel = 1;
			Velocity = (MinVelocity + MaxVelocity)/2f;
			
			// Overwrites any inspector value with the child named "CollisionZones".
			CollisionZoneRoot = transform.FindChild("CollisionZones");
			if(CollisionZoneRoot == null){
				Debug.LogWarning(this.name + " : unable to find 'CollisionZones'. Is that OK?");
			}
		}
	}

	void OnDestroy(){
		if(Manager<PubSub>.Exists) {
			// Removes this ship from every subscription, but only when the PubSub manager still
			// exists.
			Manager<PubSub>.Instance.Unsubscribe(this);
		}
	}

	public override void OnChangeActiveShip (ShipInfo active)
	{
		// The target overlay is visible only while this ship is the active one.
		if( PendingWeaponMode == WeaponMode.TargetedFire 
		   && PendingWeaponTarget != null
		   && weaponTargetOverlay != null){
			weaponTargetOverlay.enabled = (active == this);
		}
	}
	
	public override void OnShipDestroyed (ShipDestroyedEventArgs e)
	{
		// Every ship receives every destruction. Proxies drop dead children and report them to the
		// mothership's DroneManager. A ship that loses its target returns to the mode used before
		// targeted fire. The destroyed ship stops its engine loop, ring and flares.
		ShipInfo shipDestroyed = e.Victim;

		if(IsProxy) {
			if(Children.Contains(shipDestroyed)) {
				Children.Remove(shipDestroyed);
				childNames.Remove(shipDestroyed.name);
				DroneManager dm = Mothership.GetComponent<DroneManager>();
				if(dm != null) {
					dm.RegisterDeadDrone(shipDestroyed.gameObject);
				}
			}
		}

		if(shipDestroyed == this.WeaponsTarget) {
			ChangeWeaponsMode(this.PreviousWeaponMode, null);
			if(weaponTargetOverlay != null){
				GameObject.Destroy(weaponTargetOverlay.gameObject);
				weaponTargetOverlay = null;
			}
		}
		
		if(shipDestroyed == this)
		{
			if(propulsionInfo != null) {
				propulsionInfo.StopEngineLoop();
			}
			if(this.HighlightRing != null){
				this.HighlightRing.Show = false;
			}
			EngineFlareController efc = GetComponent<EngineFlareController>();
			if(efc != null) {
				efc.Stop();
			}
		}
	}
	
	public override void OnWeaponFired (WeaponInfo weaponInfo){
		// Only fire from another faction can wake this ship.
		if(weaponInfo.Ship.Faction != this.Faction) {
			CheckForWakeup(weaponInfo.transform.position);
		}
	}
	
	public override void OnMissileLaunched (Missile missile){
		if(missile.Launcher.Ship.Faction != this.Faction) {
			CheckForWakeup(missile.transform.position);
		}
	}
		
	public override void OnMissileDetonate (Missile missile){
		if(missile.Launcher.Ship.Faction != this.Faction) {
			CheckForWakeup(missile.transform.position);
		}
	}

	/// <summary>
	/// Proxies keep no per-round state. Commits repairs and propulsion, hides the planning visuals,
	/// and records this round's energy split for AverageEnergyDistribution.
	/// </summary>
	public override void OnStartSimulation () {
		if(IsProxy){
			return;
		}

		hitsThisPhase = 0;
		DamageThisRound = 0;
		HideGhost();
		foreach(WeaponMountPoint weaponMount in weaponMountPoints){
			weaponMount.ShowArc = false;
		}
		
		// IsRepairing is only switched on here; Tick switches it off once repairs end and all bots
		// have returned.
		if(PendingRepairs)
		{
			IsRepairing = PendingRepairs;
		}
		
		PropulsionPower = PendingPropulsionPower;
		if(weaponTargetOverlay != null){
			weaponTargetOverlay.enabled = false;
		}

		EnergyLevels el = new EnergyLevels();
		el.Weapons = AttackPower;
		el.Shields = DefencePower;
		el.Propulsion = PropulsionPower;
		energyLevelsPerTurn.Add(el);
	}
	
	/// <summary>
	/// Stunned ships have their movement cancelled at each round end. Example:
	/// StunnedRoundsRemaining 2 clears IsStunned after the second round.
	/// </summary>
	public override void OnEndSimulation () {
		if(IsProxy){
			return;
		}

		if(base.gameObject.activeSelf){
			RecorderAgent.Instance.RecordPosition(this.transform);
		}

		if(IsStunned){
			movementAgent.Cancel();
			StunnedRoundsRemaining--;

			if(StunnedRoundsRemaining == 0){
				IsStunned = false;
			}
		}

		DeltaHeight = 0;
		DestinationHeight = transform.position.y;

		MissilesLaunched = 0;
		DroneLaunchQueued = false;
		PendingMissileLaunch = false;
		// The mode is set before the target: setting a non-TargetedFire mode clears the target,
		// and a non-null committed target then sets TargetedFire again.
		PendingWeaponMode = this.WeaponMode;
		PendingWeaponTarget = this.WeaponsTarget;
		
		// Snapshots read back by CancelActions during the next planning phase.
		PreviousTurnRate = TurnRate;
		PreviousPropulsionPower = PropulsionPower;
		PreviousDestinationHeight = DestinationHeight;
		PreviousDeltaHeight = DeltaHeight;
		PreviousPowerUV = PowerUV;
		
		hitsPerPhase.Add (hitsThisPhase);
		if(hitsPerPhase.Count > 5) {
			hitsPerPhase.RemoveAt(0);
		}

	}

	/// <summary>
	/// Proxies rebuild Children from the serialized names; missing objects are logged and skipped.
	/// The pending target is then found by name and routed through its setter, which also rebuilds
	/// the overlay.
	/// </summary>
	public override void OnResumingMission () {
		resuming = true;

		if(IsProxy){	
			foreach(string childName in childNames)
			{
				GameObject childgo = GameObject.Find(childName);
				if(childgo != null){
					Children.Add(childgo.GetComponent<ShipInfo>());
				} else {
					Debug.LogWarning(childName + " - Warning: unable to find child game object! : " + childName);
				}
			}
		}

		if(!string.IsNullOrEmpty(pendingWeaponTargetName)) {
			Debug.Log(this.name + " resume with pending weapon target " + pendingWeaponTargetName);
			GameObject targetgo = GameObject.Find(pendingWeaponTargetName);
			if(targetgo != null){
				PendingWeaponTarget = targetgo.GetComponent<ShipInfo>();
			}
		}
	}

	/// <summary>
	/// Satisfies IBattleCommandExecutor; the getter always returns this ship, and the setter
	/// ignores its value.
	/// </summary>
	public ShipInfo Ship {
		get {
			return this;
		}
		set {
		}
	}
	
	public bool Complete { 
		get; 
		set; 
	}

	/// <summary>
	/// Non-proxy positions are recorded even for dead ships, and everything after the alive check
	/// runs only for living ships.
	/// </summary>
	public void Tick(){
		if(!IsProxy){
			RecorderAgent.Instance.RecordPosition(this.transform);
		}

		if(!IsAlive){
			return;
		}
		
		if(EnergyDebuffTicksRemaining > 0){
			EnergyDebuffTicksRemaining--;
			if(EnergyDebuffTicksRemaining == 0){
				EnergyDebuffLevel = 1f;
			}
		}

		if(IsRepairing){
			// Once repairs are switched off, IsRepairing stays true until every bot is back, i.e.
			// AvailableRepairbots equals MaxRepairbots.
			if(!PendingRepairs){ //Ended repairs
				if(AvailableRepairbots == MaxRepairbots){ //All bots returned
					IsRepairing = false;
				}
			} else {
				if(AvailableRepairbots > 0) {
					repairbotCounter--;
					if(repairbotCounter < 0){
						Ship.LaunchRepairbot();
					}
				} 
			}
		}
		if(movementAgent!=null){
			movementAgent.Tick();
		}
		if(shields != null){
			shields.CalculateDebuff();
			if(shields.canRegenerate){
				shields.Regenerate();
			}
		}
	}

	public void Cancel(){

	}
	
	/// <summary>
	/// Rolls planning back to the committed values and the last OnEndSimulation snapshots; the path
	/// is reset to its default unless navigation is offline.
	/// </summary>
	public void CancelActions(){
		if(!IsNavigationOffline){
			movementAgent.Path.CreateDefault(this);
		}
		
		DestinationHeight = PreviousDestinationHeight;
		DeltaHeight = PreviousDeltaHeight;
		PendingAttackPower = AttackPower;
		PendingDefencePower = DefencePower;
		PendingPropulsionPower = PropulsionPower;
		PowerUV = PreviousPowerUV;
		PendingWeaponTarget = this.WeaponsTarget;
		PendingWeaponMode = this.WeaponMode;
		PendingMissileLaunch = false;
		PendingRepairs = false;
		MissilesLaunched = 0;
		DroneLaunchQueued = false;
		
		Moved = false;
	}
	
	/// <summary>
	/// Flagships are excluded. Example: level 3 at 5% per level multiplies damage by 1.1.
	/// </summary>
	public float ApplyWeaponPowerUpgrade(float damage) {
		if(shipUpgrades == null || !shipUpgrades.AllowWeaponPowerUpgrade || this.IsFlagShip) {
			return damage;
		}

		damage *= 1f + ((this.DevelopmentLevel-1) * shipUpgrades.WeaponPowerUpgradePerLevelPC);
		return damage;
	}
	
	/// <summary>
	/// The same formula as ApplyWeaponPowerUpgrade, using the missile upgrade settings.
	/// </summary>
	public float ApplyMissileDamageUpgrade(float damage) {
		if(shipUpgrades == null || !shipUpgrades.AllowMissilePowerUpgrade || this.IsFlagShip) {
			return damage;
		}

		damage *= 1f + ((this.DevelopmentLevel-1) * shipUpgrades.MissilePowerUpgradePerLevelPC);
		return damage;
	}

	public void SetLifePoints(float value)
	{ 
		// Values above MaxHealth are cut down to it; lower values pass through unchanged.
		if(value > health.MaxHealth)
		{
			value = health.MaxHealth;
		}
		health.CurrentHealth = value;
	}
	
	/// <summary>
	/// The same vertex-encapsulating bounds as CalculateBounds, computed fresh on each call.
	/// </summary>
	public UnityEngine.Bounds CalcSize(){
		MeshFilter[] meshFilters = gameObject.GetComponentsInChildren<MeshFilter>();
		UnityEngine.Bounds calcBounds = new UnityEngine.Bounds();
		for (int i = 0; i < meshFilters.Length; i++)
		{
			if (meshFilters[i].sharedMesh != null){
				foreach (var vertex in meshFilters[i].sharedMesh.vertices) {
					calcBounds.Encapsulate(vertex);
				}
			}
		}
		return calcBounds;
	}

	public MeshCollider GetMeshCollider(){
		return meshCollider;
	}
	
	public void Debuff(float amount, int duration){
		// A new debuff replaces the remaining duration and subtracts from the current level, so
		// debuffs stack. Example: 1 - 0.4 = 0.6, then 0.6 - 0.4 = 0.2, which is raised to the 0.3
		// floor.
		EnergyDebuffTicksRemaining = duration;
		EnergyDebuffLevel -= amount;
		if(EnergyDebuffLevel < 0.3f){
			EnergyDebuffLevel = 0.3f;
		}
		Debug.Log(name + " debuffed by "+amount+". Now at "+(EnergyDebuffLevel));
	}
	
	/// <summary>
	/// Returns the current health after healing.
	/// </summary>
	public float IncreaseLifePoints(float points){
		health.IncreaseHealth(points);
		return health.CurrentHealth;
	}

	public void RepairMissileBayDamage(float points) {
		// Each call heals only the first damaged launcher, in array order.
		for (int i = 0; i< MissileLaunchers.Length; i++)
		{
			if(MissileLaunchers[i].Health.HealthPC < 1)
			{
				MissileLaunchers[i].Health.IncreaseHealth(points);
				break;
			}
		}
	}

	public void RepairCountermeasuresDamage(float points) {
		for (int i = 0; i< CountermeasersLaunchers.Length; i++)
		{
			if(CountermeasersLaunchers[i].Health.HealthPC < 1)
			{
				CountermeasersLaunchers[i].Health.IncreaseHealth(points);
				break;
			}
		}
	}
	
	public void RepairDroneLaunchBayDamage(float points) {
		// Only the first drone launch point is repaired.
		Health dlpH = DroneLaunchPoint[0].GetComponent<Health>();
		dlpH.IncreaseHealth(points);
	}

	public void RepairRamBoosters(float points) {
		// Healing is skipped when the booster is already at full health.
		if (ramBoosterEngineHealth.HealthPC < 1) {
			ramBoosterEngineHealth.IncreaseHealth(points);
		}
	}

	/// <summary>
	/// Dead ships take no damage. Shields reduce the damage first, and a forcefield hit is shown
	/// and recorded only if they changed the amount. The damage modifier then adjusts what remains,
	/// with critical handling controlled by the caller.
	/// </summary>
	public float ApplyDamageModifier(float damage, Vector3 impactPoint, bool applyCriticalModifier){
		if(!IsAlive) {
			return 0f;
		}

		if(shields != null){
			float reduced = shields.ReduceDamage(impactPoint, damage);
			if(reduced != damage && forcefieldEffect != null){
				forcefieldEffect.OnHit(impactPoint);
				RecorderAgent.Instance.RecordForcefield(forcefieldEffect, impactPoint);
			}
			damage = reduced;
		}
		if(damageModifier != null){
			damage = damageModifier.ModifierDamage(impactPoint, damage, applyCriticalModifier);
		}
		return damage;
	}
	
	public void RegisterHit(){
		hitsThisPhase++;
	}

	public bool Damage(float damageAmount, float unmodifiedDamage, Vector3 impactPoint, object inflictor){
		// OnShipDamaged is published before any subsystem diversion. With subsystem damage
		// supported, a 25% roll may send the hit to a subsystem; then the hull, DamageThisRound
		// and markers are untouched, and the method returns false. Otherwise it returns true only
		// when this hit killed the ship.
		if(IsAlive && damageAmount > 0)
		{
			ShipDamagedEventArgs shipDamagedArgs = new ShipDamagedEventArgs();
			shipDamagedArgs.Ship = this;
			shipDamagedArgs.Damage = damageAmount;
			shipDamagedArgs.IsStunned = false;
			Manager<PubSub>.Instance.Publish(GameEvent.OnShipDamaged, shipDamagedArgs);
			if(IsSubSystemDamageSupported){
				int p = RandomEx.Range(0,100);
				if(p < 25){
					if(this.ApplySubsystemDamage(damageAmount, impactPoint)){
						return false;
					}
				}
			}
			DamageThisRound += damageAmount;
			health.ReduceHealth(damageAmount);
			if(!health.IsAlive){
				this.Die(inflictor);
			} else if(explosions != null){
				// An impact point of Vector3.zero produces no hit explosion.
				if(impactPoint != Vector3.zero){
					explosions.HitExplosion(impactPoint, damageAmount);
				}
			}
		
			Color hitStatsColor = new Color(0.909f, 0.368f, 0.203f);
			//bit of hacking to get 'bouncing' and normal damage ('resisited') figure
			//to appear at the same time as separate figures
			if(unmodifiedDamage != 0 && unmodifiedDamage != damageAmount){
				float damageResisted = (damageAmount - unmodifiedDamage);
				DamageMarker.Instance.Add(impactPoint, unmodifiedDamage, damageResisted, hitStatsColor);
			} else {
				DamageMarker.Instance.Add(impactPoint, damageAmount, hitStatsColor);
			}
			
			return !health.IsAlive;
		}
		return false;
	}

	public void SetPendingEnergySettings(AdjustEnergySettings settings) {
		PendingDefencePower = settings.Shields;
		PendingAttackPower = settings.Weapons;
		PendingPropulsionPower = settings.Propulsion;
		
		// MaxVelocity and TurnRate read pending propulsion, so an existing path is recalculated
		// for the new power split.
		if(MovementAgent.HasPath) {
			DestinationSelector.Recalculate();
		}
		
		Moved = true;
	}


	public void AddWeaponDamageToEnemy(ShipInfo enemy, float damage) {
		if(damageToEnemies == null) {
			damageToEnemies = new Dictionary<ShipInfo, float>();
		}
		// Damage accumulates per enemy, and the total goes to WeaponDamageInflicted.
		if(!damageToEnemies.ContainsKey(enemy)){
			damageToEnemies.Add(enemy, damage);
		} else {
			damageToEnemies[enemy] += damage;
		}
		WeaponDamageInflicted += damage;
	}
	
	public int KillsCount {
		get {
			if(kills == null) {
				return 0;
			}
			return kills.Count;
		}
	}
	
	public void AddKill(ShipInfo victim){
		// Child and proxy kills are credited up the Mothership chain; only a flagship kill of
		// another faction publishes OnShipDestroyedByFlagship.
		if(IsChild || IsProxy){
			if(Mothership != null){
				Mothership.AddKill(victim);
			}
		} else {
			if(kills == null) {
				kills = new List<ShipInfo>();
			}
			kills.Add(victim);
			if(IsFlagShip && victim.Faction != this.Faction) {
				Manager<PubSub>.Instance.Publish(GameEvent.OnShipDestroyedByFlagship, victim);
			}
		}
	}

	public ShipInfo GetStrongestKill(){
		ShipInfo retval = null;
		if(kills == null) {
			return null;
		}

		// Returns the first kill, in kill order, with the highest MaxLifePoints, or null when
		// there are no kills.
		if(kills.Count > 0){
			int max = kills.Max(x => x.MaxLifePoints);
			retval = kills.First(x => x.MaxLifePoints == max);
		}
		return retval;
	}

	public float GetDamageToEnemy(ShipInfo enemy){
		if(damageToEnemies == null || !damageToEnemies.ContainsKey(enemy)){
			return 0;
		}
		return damageToEnemies[enemy];
	}

	public void ChangeWeaponsMode(WeaponMode weaponMode, ShipInfo target){
		// PreviousWeaponMode is recorded only on entering TargetedFire, so retargeting while
		// already targeting keeps the original mode. Children get the mode and target directly,
		// without their own previous mode.
		if(weaponMode == WeaponMode.TargetedFire && this.WeaponMode != WeaponMode.TargetedFire) {
			this.PreviousWeaponMode = this.WeaponMode;
		}
		this.WeaponMode = weaponMode;
		this.WeaponsTarget = target;
		if(IsProxy){
			foreach(ShipInfo child in Children){
				child.WeaponMode = weaponMode;
				child.WeaponsTarget = target;
			}
		}
	}

	public void LaunchRepairbot(){
		if(repairbotLauncher == null) {
			return;
		}
		// Each launch uses up one available bot and restarts the launch countdown at 7.
		if(AvailableRepairbots == 0) {
			return;
		}
		repairbotLauncher.Launch();
		this.AvailableRepairbots -= 1;
		repairbotCounter = 7;
	}

	public void StopRepairs(){
		// Searches the whole scene for repairbots belonging to this ship and docks each one.
		Repairbot[] repairbots = 
			GameObject
				.FindObjectsOfType<Repairbot>()
				.Where(x=>x.Ship == this)
				.ToArray();
		foreach(Repairbot bot in repairbots){
			bot.Dock();
		}
	}

	public void AddChild(ShipInfo child){
		// The name list is kept in step with Children for resume.
		Children.Add(child);
		childNames.Add(child.name);
	}

	void CreateWeapons(){
		// Weapons are built only when a ShipFactory exists. Each weapon is parented to its mount
		// and scaled uniformly by MeshScale; mount points that are flagged have all their
		// renderers, including the weapon's, disabled.
		weaponMountPoints = GetComponentsInChildren<WeaponMountPoint>();
		if(ShipFactory.Instance != null){
			foreach(WeaponMountPoint mountPoint in weaponMountPoints){
				GameObject weaponObject = ShipFactory.Instance.CreateWeapon(mountPoint.weaponType, mountPoint.transform.position, mountPoint.transform.rotation);
				weaponObject.transform.parent = mountPoint.transform;
				weaponObject.transform.localScale = new Vector3(mountPoint.MeshScale, mountPoint.MeshScale, mountPoint.MeshScale);
				WeaponInfo weaponInfo = weaponObject.GetComponent<WeaponInfo>();
				if(weaponInfo != null){
					Weapons.Add(weaponInfo);
				} else { 
					Debug.LogError ("Weapon does not have Weapon Info!");
				}

				mountPoint.ShowArc = false;
				if(mountPoint.DontShowWeaponMesh)
				{
					MeshRenderer[] meshRenderers = mountPoint.GetComponentsInChildren<MeshRenderer>();
					foreach(MeshRenderer meshRenderer in meshRenderers)
					{
						meshRenderer.enabled = false;
					}
				}
			}
		}
	}





	void SetInitialPowerDistribution()
	{
		// Starts at thirds, with propulsion taking the remainder, 1 - 2/3.
		AttackPower = 1.0f / 3.0f;
		DefencePower = 1.0f / 3.0f;
		PropulsionPower = 1.0f - (AttackPower + DefencePower);
		
		if (SkillsAgent.Instance != null)
		{
			TraitBias Bias = SkillsAgent.Instance.FlagshipCrewBias;
			// Potency is given in percent, for example 20 becomes 0.2; non-flagships pass it
			// through the fleet modifier. An offensive bias replaces AttackBonus, while the other
			// biases add to their bonus.
			float Potency = SkillsAgent.Instance.FlagshipCrewBiasPotency / 100f;
			
			if(IsFlagShip == false)
			{
				Potency = SkillsAgent.Instance.ApplyFlagshipBiasToFleetModifier(Potency);
			}
			
			if (Bias == TraitBias.Offensive)
			{
				AttackBonus = Potency;
			}
			else if (Bias == TraitBias.Neutral)
			{
				PropulationBonus = PropulationBonus + Potency;
			}
			else if (Bias == TraitBias.Defensive)
			{
				DefenceBonus = DefenceBonus + Potency;
			}
		}
		
		PendingAttackPower = AttackPower;
		PendingDefencePower = DefencePower;
		PendingPropulsionPower = PropulsionPower;
	}


	void FindTargetPoints(){
		// Ships without WeaponsTarget children use their own transform as the only target point.
		WeaponsTarget[] weaponTargets = GetComponentsInChildren<WeaponsTarget>();
		if(weaponTargets == null || weaponTargets.Length == 0){
			targetPoints = new Transform[1];
			targetPoints[0] = this.transform;
		} else {
			targetPoints = new Transform[weaponTargets.Length];
			for(int i = 0; i < weaponTargets.Length; i++){
				targetPoints[i] = weaponTargets[i].transform;
			}
		}
	}

	/// <summary>
	/// Picks the target point with the smallest squared distance and falls back to the ship
	/// position when no points are set; on a tie the earlier point is kept.
	/// </summary>
	public Vector3 ClosestTargetPoint(Vector3 from){
		if(targetPoints == null || targetPoints.Length == 0){
			return transform.position;
		}
		Vector3 targetPoint = targetPoints[0].position;
		
		if(targetPoints.Length > 1){
			float distance = Vector3.SqrMagnitude(from - targetPoint);
			for(int i = 1; i < targetPoints.Length; i++){
				float iDistance = Vector3.SqrMagnitude(from - targetPoints[i].position);
				if(iDistance < distance){
					targetPoint = targetPoints[i].position;
					distance = iDistance;
				}
			}
		}
		
		return targetPoint;
	}

	void Die(object inflictor){
		// OnShipDestroyed is published first, so every listener, this ship included, reacts before
		// shields are zeroed, repairs stop, movement is cancelled and the wreck detonates.
		ShipDestroyedEventArgs shipDestroyedArgs = new ShipDestroyedEventArgs();
		shipDestroyedArgs.Victim = this;
		shipDestroyedArgs.Inflictor = inflictor;
		
		Manager<PubSub>.Instance.Publish(GameEvent.OnShipDestroyed, shipDestroyedArgs);
	
		if(this.shields != null){
			shields.SetZero();
		}
	
		if(IsRepairing){
			repairbotLauncher.Terminate();
		}
	
		this.MovementAgent.Cancel();

		ApplyDeadMaterial();
		Detonate();
		
		CollidableInfo colInfo = GetComponentInChildren<CollidableInfo>();
		if(colInfo != null)
		{
			Vector3 effect = transform.forward;
			
			// The wreck is pushed forward and down when in the lower half of the battle area,
			// otherwise up. Example: area height 100, y 30 gives -0.5.
			effect.y = transform.position.y <= BattleManager.Instance.BattleAreaHeight/2 ? -0.5f : 0.5f;
			colInfo.ApplyForce(effect);
		}
	}
	
	public void ApplyDeadMaterial()
	{
		// The death texture is applied only when a dead material is configured, and the forcefield
		// object and effect are turned off.
		Explosions explosions = this.GetComponent<Explosions>();
		if(explosions != null && explosions.deadMaterial != null){
			explosions.ApplyDeathTexture();
		}

		if(this.forcefieldEffect != null){
			forcefieldEffect.forceField.SetActive(false);
			forcefieldEffect.enabled = false;
		}
	}

	void Detonate(){
		Explosions explosions = this.GetComponent<Explosions>();
		
		// The detonation is also recorded through RecorderAgent.
		if(explosions != null)
		{
			explosions.Detonate();
			RecorderAgent.Instance.RecordDetonatorActivation(explosions);
		}
	}
	
	bool ApplySubsystemDamage(float damage, Vector3 impactPoint){
		// A true result means the damage was absorbed by a subsystem. Half the time a random beam
		// weapon in the hit quadrant takes it; otherwise the quadrant decides. Aft goes to the ram
		// booster, Top to a random missile launcher, Bottom to the repairbot launcher. Port and
		// Starboard go to the drone bay, or to countermeasures when drones cannot launch.
		Quadrant q = Armour.DetermineQuadrant(transform, this.ModelBounds, impactPoint);
		if(RandomEx.Range (0, 100) < 50){
			List<WeaponInfo> matchWeapons =
				Weapons
					.Where(x=>x.Category == WeaponCategory.Beam)
					.Where(x=>x.MountPoint.Quadrant == q)
					.ToList();
			if(matchWeapons != null && matchWeapons.Count > 0){
				int index = RandomEx.Range(0, matchWeapons.Count);
				matchWeapons[index].ApplyDamage(damage);
				return true;
			}
		}

		switch(q){
		case Quadrant.Aft:
			if(ramBoosterEngineHealth != null){
				ramBoosterEngineHealth.ReduceHealth(damage);
				return true;
			}
			break;
		case Quadrant.Top:
			if(MissileLaunchers != null && MissileLaunchers.Length > 0){
				int index = RandomEx.Range(0, MissileLaunchers.Length);
				MissileLaunchers[index].Health.ReduceHealth(damage);
				return true;
			}
			break;
		case Quadrant.Bottom:
			if(MaxRepairbots > 0){
				repairbotLauncher.Health.ReduceHealth(damage);
				return true;
			}
			break;
		case Quadrant.Port:
		case Quadrant.Starboard:
			if(CanLaunchDrones){
				Health dlpH = DroneLaunchPoint[0].GetComponent<Health>();
				if(dlpH != null){
					dlpH.ReduceHealth(damage);
				}
				return true;
			} else {
				if(MaxCountermeasureCharges > 0 && CountermeasersLaunchers != null && CountermeasersLaunchers.Length > 0){
					int index = RandomEx.Range(0, CountermeasersLaunchers.Length);
					CountermeasersLaunchers[index].Health.ReduceHealth(damage);
					return true;
				}
			}
			break;
		}

		return false;
	}

	void CreateGhost(){
		// Runs at most once per ship; the new ghost is linked back to this ship and hidden until a
		// path exists.
		if(this.Ghost != null){
			return;
		}
		if(ShipFactory.Instance == null){
			return;
		}
		this.Ghost = ShipFactory.Instance.CreateGhost(this.ShipType);
		if(this.Ghost != null){
			ShipGhost ghostScript = this.Ghost.GetComponent<ShipGhost>();
			if(ghostScript == null){
				Debug.LogError("Invalid Ghost prefab...no ghost script : " + this.ShipType.ToString());
			} else {
				ghostScript.Ship = this;
			}
			HideGhost();
		} else {
			Debug.LogError("ERROR!!! No ghost configured for type : " + this.ShipType.ToString()); 
		}
	}

	/// <summary>
	/// Encapsulating from a default Bounds keeps the local origin inside the result.
	/// </summary>
	UnityEngine.Bounds CalculateBounds(){
		MeshFilter[] meshFilters = gameObject.GetComponentsInChildren<MeshFilter>();
		UnityEngine.Bounds calcBounds = new UnityEngine.Bounds();
		for (int i = 0; i < meshFilters.Length; i++)
		{
			if (meshFilters[i].sharedMesh != null){
				foreach (var vertex in meshFilters[i].sharedMesh.vertices) {
					calcBounds.Encapsulate(vertex);
				}
			}
		}
		return calcBounds;
	}

	void CheckForWakeup(Vector3 source){
		// The wake-up range is strict, so a distance equal to the range does not wake the ship.
		// Waking clears IsDormant, which makes later events return early, and requires a
		// DormancyController.
		if(!IsAlive){
			return;
		}

		if(!IsDormant){
			return;
		}

		float distance = Vector3.Distance(source, transform.position);
		if(distance < DormantCheckWeaponFireRange){
			IsDormant = false;
			DormancyController dormancy = GetComponent<DormancyController>();
			dormancy.Awaken();
		}
	}

	void OnDrawGizmos(){
		if(ShowExclusionInEditor){
			// Without Health, as in edit mode, the zone colour is used; dead ships draw black, at
			// alpha 0.33.
			Color gizmoColor = health == null || Ship.IsAlive ? CollisionZoneColor : Color.black;
			gizmoColor.a = 0.33f;
			Gizmos.color = gizmoColor;
			Gizmos.DrawSphere(transform.position, CollisionExclusionZoneRadius);
		}
	}
}
