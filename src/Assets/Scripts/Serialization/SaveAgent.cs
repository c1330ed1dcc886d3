using System;
using System.Collections.Generic;
using System.Linq;
using FullSerializer;
using UnityEngine;

/// <summary>
/// Saves the campaign battle in progress into a save slot: every object that holds battle state (components
/// marked [fsObject], through their [fsProperty] members or their converters, and particle systems) is written
/// with its transform into a FullSerializer JSON document kept in CampaignData.InBattleSaveData. Objects created
/// during the battle carry what is needed to create them again (LoadAgent). Also names objects by their path.
/// </summary>
/// <remarks>
/// The document: { "scenario": id, "objects": [ { "path": "Root/Child", "create": "ship" | "missile"
/// | "mine" | "repairbot" (roots only), "type": ship or missile type, "ai": bool, "gameObject": GameObjectConverter
/// data, "components": [ { "type": full type name, "index": n-th of that type on the object, "data": ... } ] } ] },
/// parents before children.
/// </remarks>
public class SaveAgent
{
	internal const string SCENARIO_KEY = "scenario";
	internal const string OBJECTS_KEY = "objects";
	internal const string PATH_KEY = "path";
	internal const string CREATE_KEY = "create";
	internal const string TYPE_KEY = "type";
	internal const string AI_KEY = "ai";
	internal const string GAMEOBJECT_KEY = "gameObject";
	internal const string COMPONENTS_KEY = "components";
	internal const string INDEX_KEY = "index";
	internal const string DATA_KEY = "data";

	internal const string CREATE_SHIP = "ship";
	internal const string CREATE_MISSILE = "missile";
	internal const string CREATE_MINE = "mine";
	internal const string CREATE_REPAIRBOT = "repairbot";

	private static SaveAgent instance;

	public static SaveAgent Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new SaveAgent();
			}
			return instance;
		}
	}

	/// <summary>
	/// Saves the active campaign, with the battle in progress, to a slot.
	/// </summary>
	public void Save(int slotNo)
	{
		GlobalData globalData = Manager<GlobalData>.Instance;
		CampaignData campaign = globalData.ActiveCampaign;
		if (campaign == null)
		{
			Debug.LogError("SaveAgent: there is no campaign to save the battle into");
			return;
		}

		// The battle is written before the campaign flags change, then everything is saved
		// together.
		string saveData = SaveBattle(globalData.State.CampaignScenarioId);

		campaign.InBattle = true;
		campaign.InBattleScenarioId = globalData.State.CampaignScenarioId;
		campaign.InBattleWorldSpaceLocation = globalData.State.WorldSpaceLocation;
		campaign.InBattleSaveData = saveData;
		globalData.SaveCampaign(slotNo);

		Debug.Log("Battle saved to slot " + slotNo + " (" + saveData.Length + " characters)");
	}

	/// <summary>
	/// The path of an object in the scene, "Root/Child/Object", as GameObject.Find takes it.
	/// </summary>
	public static string GetObjectPath(GameObject go)
	{
		if (go == null)
		{
			return null;
		}

		// A path is unique only while names along it are unique. GameObject.Find returns the first
		// match. A name that contains "/" makes the path unreadable.
		string path = go.name;
		for (Transform t = go.transform.parent; t != null; t = t.parent)
		{
			path = t.name + "/" + path;
		}
		return path;
	}

	/// <summary>
	/// A serializer that knows the game's converters.
	/// </summary>
	internal static fsSerializer CreateSerializer()
	{
		fsSerializer serializer = new fsSerializer();
		serializer.AddConverter(new GameObjectConverter());
		serializer.AddConverter(new ParticleSystemConverter());
		serializer.AddConverter(new MissileConverter());
		serializer.AddConverter(new DroneManagerConverter());
		serializer.AddConverter(new DroneSquadronConverter());
		serializer.AddConverter(new ManagedCollisionInfoConverter());
		serializer.AddConverter(new UnexplodedOrdanceConverter());
		return serializer;
	}

	/// <summary>
	/// Whether a component's state goes into a save.
	/// </summary>
	internal static bool IsSaved(Component c)
	{
		// [fsObject] on a base class also counts.
		return c is ParticleSystem || Attribute.IsDefined(c.GetType(), typeof(fsObjectAttribute), true);
	}

	private string SaveBattle(string scenarioId)
	{
		fsSerializer serializer = CreateSerializer();

		// the objects that hold battle state, and their parents up to the root
		HashSet<GameObject> found = new HashSet<GameObject>();
		List<GameObject> objects = new List<GameObject>();
		// FindObjectsOfType returns only active objects, so inactive objects are not saved.
		foreach (Component c in UnityEngine.Object.FindObjectsOfType<Component>())
		{
			if (!IsSaved(c))
			{
				continue;
			}
			// Ancestors are added so that every part of a path exists at load. An object reached
			// twice is added once.
			for (Transform t = c.transform; t != null; t = t.parent)
			{
				if (found.Add(t.gameObject))
				{
					objects.Add(t.gameObject);
				}
			}
		}

		// parents before children, so that loading places them in that order
		List<fsData> entries = new List<fsData>();
		// OrderBy is stable, so objects at the same depth keep the order in which they were found.
		foreach (GameObject go in objects.OrderBy(x => Depth(x)))
		{
			entries.Add(SaveObject(serializer, go));
		}

		Dictionary<string, fsData> document = new Dictionary<string, fsData>();
		// A null scenario id is written as an empty string.
		document[SCENARIO_KEY] = new fsData(scenarioId ?? string.Empty);
		document[OBJECTS_KEY] = new fsData(entries);
		return fsJsonPrinter.CompressedJson(new fsData(document));
	}

	private fsData SaveObject(fsSerializer serializer, GameObject go)
	{
		Dictionary<string, fsData> entry = new Dictionary<string, fsData>();
		entry[PATH_KEY] = new fsData(GetObjectPath(go));

		// Only roots carry create info, which matches LoadAgent creating only paths without "/".
		if (go.transform.parent == null)
		{
			AddCreateInfo(go, entry);
		}

		fsData objectData;
		fsResult result = serializer.TrySerialize(typeof(GameObject), go, out objectData);
		if (result.Succeeded)
		{
			entry[GAMEOBJECT_KEY] = objectData;
		}
		else
		{
			Debug.LogWarning("SaveAgent: unable to save " + GetObjectPath(go) + ": " + result);
		}

		List<fsData> components = new List<fsData>();
		Dictionary<Type, int> counts = new Dictionary<Type, int>();
		foreach (Component c in go.GetComponents<Component>())
		{
			if (!IsSaved(c))
			{
				continue;
			}

			Type type = c.GetType();
			int index;
			// The count rises before serializing, so a component that fails still takes its index.
			// This keeps the indices in line with the component order at load.
			counts.TryGetValue(type, out index);
			counts[type] = index + 1;

			fsData data;
			result = serializer.TrySerialize(type, c, out data);
			if (result.Failed)
			{
				Debug.LogWarning("SaveAgent: unable to save " + type.Name + " of " + GetObjectPath(go) + ": " + result);
				continue;
			}

			Dictionary<string, fsData> component = new Dictionary<string, fsData>();
			component[TYPE_KEY] = new fsData(type.FullName);
			component[INDEX_KEY] = new fsData((long)index);
			component[DATA_KEY] = data;
			components.Add(new fsData(component));
		}
		entry[COMPONENTS_KEY] = new fsData(components);

		return new fsData(entry);
	}

	// what LoadAgent needs to create the object again when the new battle lacks it
	private void AddCreateInfo(GameObject go, Dictionary<string, fsData> entry)
	{
		ShipInfo ship = go.GetComponent<ShipInfo>();
		if (ship != null)
		{
			// NPC ships get no create kind, so a load creates them again only if the new battle
			// has them already.
			if (!ship.IsNPC)
			{
				entry[CREATE_KEY] = new fsData(CREATE_SHIP);
				entry[TYPE_KEY] = new fsData(ship.ShipType.ToString());
				entry[AI_KEY] = new fsData(ship.AIControlled);
			}
			return;
		}

		Missile missile = go.GetComponent<Missile>();
		if (missile != null)
		{
			entry[CREATE_KEY] = new fsData(CREATE_MISSILE);
			entry[TYPE_KEY] = new fsData(missile.missileType.ToString());
			return;
		}

		if (go.GetComponent<NautilidMine>() != null)
		{
			entry[CREATE_KEY] = new fsData(CREATE_MINE);
			return;
		}

		if (go.GetComponent<Repairbot>() != null)
		{
			entry[CREATE_KEY] = new fsData(CREATE_REPAIRBOT);
		}
	}

	private static int Depth(GameObject go)
	{
		int depth = 0;
		for (Transform t = go.transform.parent; t != null; t = t.parent)
		{
			depth++;
		}
		return depth;
	}
}
