/*
 * Spawns game objects from inspector-set prototype tables. Ships, NPC ships, missiles, weapons,
 * loadout models and ghosts are found by scanning their array for the first entry whose type
 * matches. Markers, mines, repairbots, mist and countermeasures each come from a single prefab.
 * Many spawned objects are named with a prefix and the shared objectCounter, which is incremented
 * after each use. Both kinds of ship creation publish OnShipCreated through PubSub. A failed
 * lookup logs or returns quietly, giving null or a fallback value.
 */
using System.Linq;
using UnityEngine;
using FullSerializer;

/// <summary>
/// Opt-in serialization saves only members marked fsProperty, so objectCounter is saved and
/// brainCounter is not.
/// </summary>
[fsObject(MemberSerialization = fsMemberSerialization.OptIn)]
public class ShipFactory : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so the factory that awoke last is the one other code reaches.
	/// </summary>
	public static ShipFactory Instance;

	public ShipPrototypeInfo[] prototype;
	public NPCShipPrototypeInfo[] npcPrototype;
	public MissilePrototypeInfo[] missiles;
	public ShipWeaponPrototypeInfo[] weapons;
	public ShipLoadoutPrototypeInfo[] loadoutPrototype;
    public WeaponArcMaterialInfo[] weaponArcMaterials;
    public GameObject DroneSquadronPrefab;
	public GameObject HealthBarPrefab;
	public GameObject CountermeasurePrefab;
	public GameObject CountermeasureMarkerPrefab;
    public GameObject CameraFacingSpritePrefab;
	public GameObject WaypointMarker;
	public GameObject MinePrefab;
	public GameObject TimedZonePrefab;
	public GameObject RepairbotPrefab;
	public GameObject MistPrefab;

    public Material WeaponArcLineMaterial;
    public Material WeaponArcMaterial;
    public Material WeaponLineOfFireMaterial;

	// Persist this so that we don't get duplicate object IDs between sims
	[fsProperty]
	public int objectCounter;
	/// <summary>
	/// Gives each AI brain a sequential BrainId. Unlike objectCounter, it is not reset in Awake.
	/// </summary>
	public int brainCounter;

	void Awake()
	{
		// Reset on every Awake, so a restored count has to be written after Awake to carry
		// numbering on.
		objectCounter = 0;

		Instance = this;
	}

	public static int Cost(ShipType type)
	{
		return 0;
	}

	public GameObject CreateGhost(ShipType type)
	{
		// Duplicate entries for a type after the first are ignored, and FirstOrDefault yields null
		// when none match.
		var req = prototype.Where(x => x.shipType == type).FirstOrDefault();
		if (req == null)
		{
			Debug.LogWarning("WARNING: Attempt to create a silloette failed, not siloette defined : " + type.ToString());
			return null;
		}

		// Ghosts are neither named nor counted, so objectCounter stays unchanged.
		var ret = Instantiate(req.ghostPrefab) as GameObject;
		return ret;
	}

	public int GetDescriptionId(ShipType shipType)
	{
		var req = prototype.Where(x => x.shipType == shipType).FirstOrDefault();

		if (req != null)
		{
			// A missing prototype gives 0 with no log.
			return req.descriptionTextId;
		}

		return 0;
	}

	public float GetShipSpacing(ShipType type)
	{
		var req = prototype.Where(x => x.shipType == type).FirstOrDefault();
		if (req == null)
		{
			Debug.LogError("Attempt to get spacing for a ship type that does not have a prototype : " + type.ToString());
			// Falls back to a spacing of 1.
			return 1;
		}

		return req.spacing;
	}

	public Texture2D GetIcon(ShipType shipType)
	{
		var req = prototype.Where(x => x.shipType == shipType).FirstOrDefault();
		if (req == null)
		{
			// Returns null without logging.
			return null;
		}

		return req.icon;
	}

	public int GetTeam(ShipType shipType)
	{
		var req = prototype.Where(x => x.shipType == shipType).FirstOrDefault();
		if (req == null)
		{
			Debug.LogError("Prototype not found : " + shipType);
			// Falls back to team 0.
			return 0;
		}

		return req.team;
	}

	public GameObject CreateShip(ShipType type, Vector3 startingPosition, Vector3 startingRotationEuler, bool aiControlled = false)
	{
		var req = prototype.Where(x => x.shipType == type).FirstOrDefault();
		if (req == null)
		{
			Debug.LogError("Attempt to create a ship type that does not have a prototype : " + type.ToString());
			return null;
		}

		var ret = Instantiate(req.prefab, startingPosition, Quaternion.Euler(startingRotationEuler)) as GameObject;
		if (ret == null)
		{
			Debug.LogError("Creating an instance of ship failed : " + type.ToString());
			return null;
		}

		// With objectCounter at 7 the name is the type name followed by "0007". Counts past 9999
		// simply print more digits, for example 12345.
		ret.name = string.Format("{0}{1:0000}", type.ToString(), objectCounter);

		objectCounter++;

		if (aiControlled)
		{
			var shipInfo = ret.GetComponent<ShipInfo>();

			if (shipInfo == null)
			{
				Debug.LogWarning("ShipInfo is null on " + type.ToString());
			}

			shipInfo.AIControlled = aiControlled;
			// brainCounter moves on only when a brain is found, so ids stay gap-free across AI
			// ships.
			var brain = ret.GetComponent<AIBrain>();
			if (brain != null)
			{
				shipInfo.Brain = brain;
				brain.BrainId = brainCounter;
				brainCounter++;
			}
			else
			{
				Debug.LogWarning("WARNING: AI Controlled ship does not have a brain! - " + type.ToString());
			}
		}

		// Published after naming and AI setup, so subscribers see the final name and brain.
		Manager<PubSub>.Instance.Publish(GameEvent.OnShipCreated, ret);

		return ret;
	}

	public GameObject CreateNPCShip(NPCShipType shipType, Vector3 position, Vector3 euluerRotation)
	{
		var req = npcPrototype.Where(x => x.shipType == shipType).FirstOrDefault();

		if (req == null)
		{
			Debug.LogError("Attempt to create an NPC that does not have a prototype : " + shipType.ToString());
			return null;
		}

		// NPC ships get a name and count but no AI setup.
		var ret = Instantiate(req.prefab, position, Quaternion.Euler(euluerRotation)) as GameObject;
        ret.name = string.Format("{0}{1:0000}", req.shipType.ToString(), objectCounter);
		objectCounter++;

		Manager<PubSub>.Instance.Publish(GameEvent.OnShipCreated, ret);

		return ret;
	}

	/// <summary>
	/// When no prototype matches, the ref arguments keep whatever values the caller passed in.
	/// </summary>
	public void GetNPCNames(NPCShipType shipType, ref int shipNameId, ref int shipCaptainNameId)
	{
		var req = npcPrototype.Where(x => x.shipType == shipType).FirstOrDefault();

		if (req == null)
		{
			Debug.LogError("Attempt to access an NPC that does not have a prototype : " + shipType.ToString());
			return;
		}

		shipNameId = req.ShipNameTextId;
		shipCaptainNameId = req.ShipCaptainNameTextId;
	}

	public GameObject CreateMissile(MissileType missileType, Vector3 position, Quaternion rotation)
	{
		var req = missiles.Where(x => x.missileType == missileType).FirstOrDefault();

		if (req == null)
		{
			Debug.LogError("Attempt to create missile type that does not have a prototype : " + missileType.ToString());
			return null;
		}

		var ret = Instantiate(req.prefab, position, rotation) as GameObject;
		// Missiles use an underscore and five digits, so a count of 42 gives the type name and
		// "_00042".
		ret.name = string.Format("{0}_{1:00000}", missileType.ToString(), objectCounter);
		objectCounter++;

		var m = ret.GetComponent<Missile>();
		// Copies the prototype's guidance and damage range onto the new Missile component.
		m.GuidanceType = req.GuidanceType;
		m.DamageRange = req.DamageRange;

		return ret;
	}

	public GameObject CreateWeapon(WeaponType size, Vector3 position, Quaternion rotation)
	{
		var req = weapons.Where(x => x.weaponType == size).FirstOrDefault();

		if (req == null)
		{
			Debug.LogError("Attempt to create a weapon that does not have a prototype : " + size.ToString());
			return null;
		}

		// Weapons are not named or counted.
		var ret = Instantiate(req.prefab, position, rotation) as GameObject;

		return ret;
	}

	public MissileGuidanceType GetMissileGuidanceType(MissileType missileType)
	{
		var req = missiles.Where(x => x.missileType == missileType).FirstOrDefault();

		if (req == null)
		{
			Debug.LogError("Attempt to create missile type that does not have a prototype : " + missileType.ToString());
			// Falls back to Undefined when no prototype matches.
			return MissileGuidanceType.Undefined;
		}

		return req.GuidanceType;
	}

	public float GetMissileDamageRange(MissileType missileType)
	{
		var req = missiles.Where(x => x.missileType == missileType).FirstOrDefault();

		if (req == null)
		{
			Debug.LogError("Attempt to create missile type that does not have a prototype : " + missileType.ToString());
			// Falls back to a damage range of 1.
			return 1;
		}

		return req.DamageRange;
	}

    public WeaponArcMaterialInfo GetWeaponArcMaterials(WeaponType weaponType)
    {
        // Returns null without logging when the type has no entry.
        var req = weaponArcMaterials.Where(x => x.weaponType == weaponType).FirstOrDefault();
        return req;
    }

    public GameObject CreateLoadoutShip(ShipType shipType, Vector3 position)
    {
        var req = loadoutPrototype.Where(x => x.shipType == shipType).FirstOrDefault();
        if (req == null)
        {
            Debug.LogWarning("Attempt to create a loadout object that is not configured in ShipFactory : " + shipType.ToString());
            return null;
        }

        // Always spawned with identity rotation and never named or counted.
        var ret = Instantiate(req.Prefab, position, Quaternion.identity) as GameObject;
        return ret;
    }

	public GameObject CreateWaypointMarker(Vector3 position)
	{
		// Waypoint and timed-zone markers are unnamed and leave objectCounter unchanged.
		var ret = Instantiate(WaypointMarker, position, Quaternion.identity) as GameObject;
		return ret;
	}

	public GameObject CreateTimedZoneMarker(Vector3 position)
	{
		var ret = Instantiate(TimedZonePrefab, position, Quaternion.identity) as GameObject;
		return ret;
	}

	public GameObject CreateMine(Vector3 position)
	{
		var ret = Instantiate(MinePrefab, position, Quaternion.identity) as GameObject;
		// Mines, repairbots, mist and countermeasures share the same five-digit counter suffix, so
		// a count of 3 gives "Mine_00003".
		ret.name = string.Format("Mine_{0:00000}", objectCounter);
		objectCounter++;

		return ret;
	}

	public GameObject CreateRepairbot(Vector3 position, Quaternion rotation)
	{
		var ret = Instantiate(RepairbotPrefab, position, rotation) as GameObject;
		ret.name = string.Format("Repairbot_{0:00000}", objectCounter);
		objectCounter++;

		return ret;
	}

	public GameObject CreateMistProjectile(Vector3 position, Quaternion rotation)
	{
		var ret = Instantiate(MistPrefab, position, rotation) as GameObject;
		ret.name = string.Format("MistProjectile_{0:00000}", objectCounter);
		objectCounter++;

		return ret;
	}

	public GameObject CreateCountermeasures(Vector3 pos, Quaternion rotation)
    {
		var ret = Instantiate(CountermeasurePrefab, pos, rotation) as GameObject;
		ret.name = string.Format("Countermeasures_{0:00000}", objectCounter);
		objectCounter++;

		return ret;
    }

	/// <summary>
	/// Spawns a health bar, aims it at the ship and then parents it under the ship's transform so
	/// it follows the ship.
	/// </summary>
	void AddHealthBar(GameObject ship)
	{
		var healthbar = Instantiate(HealthBarPrefab) as GameObject;
		var h = healthbar.GetComponent<Healthbar>();
		h.SetTarget(ship);

		healthbar.transform.parent = ship.transform;
	}
}
