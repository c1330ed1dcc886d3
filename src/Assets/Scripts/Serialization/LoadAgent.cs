using System;
using System.Collections.Generic;
using System.Linq;
using FullSerializer;
using UnityEngine;

/// <summary>
/// Restores a battle saved by SaveAgent into a new battle scene, once BattleManager has set up the scenario as at
/// its start: objects created during the battle are created again under their saved names, objects spent by
/// the time of the save (missiles, mines, repairbots) are removed, transforms and component state are read
/// back, created ships join the battle, and GameEvent.OnResumingMission lets every component finish.
/// </summary>
public class LoadAgent
{
	private static LoadAgent instance;

	public static LoadAgent Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new LoadAgent();
			}
			return instance;
		}
	}

	/// <summary>
	/// Restores the saved battle.
	/// </summary>
	/// <param name="saveData">CampaignData.InBattleSaveData</param>
	/// <returns>false if there is nothing to restore or it cannot be read</returns>
	public bool Load(string saveData)
	{
		if (string.IsNullOrEmpty(saveData))
		{
			Debug.LogError("LoadAgent: there is no saved battle");
			return false;
		}

		try
		{
			fsData document;
			fsResult parsed = fsJsonParser.Parse(saveData, out document);
			fsData objectsData;
			// Anything other than a dictionary with a list under "objects" fails before the scene
			// is touched.
			if (parsed.Failed || !document.IsDictionary || !document.AsDictionary.TryGetValue(SaveAgent.OBJECTS_KEY, out objectsData) || !objectsData.IsList)
			{
				Debug.LogError("LoadAgent: the saved battle cannot be read: " + parsed);
				return false;
			}

			// Items that are not dictionaries are dropped.
			List<Dictionary<string, fsData>> entries = objectsData.AsList.Where(x => x.IsDictionary).Select(x => x.AsDictionary).ToList();
			fsSerializer serializer = SaveAgent.CreateSerializer();

			// objects created during the battle: create them again under their saved names
			HashSet<string> savedRoots = new HashSet<string>();
			List<GameObject> created = new List<GameObject>();
			foreach (Dictionary<string, fsData> entry in entries)
			{
				string path = GetString(entry, SaveAgent.PATH_KEY);
				// Only roots are created, since SaveAgent writes create info only for roots.
				// Children must come with their root.
				if (string.IsNullOrEmpty(path) || path.Contains("/"))
				{
					continue;
				}

				// Every saved root is recorded, including those already in the scene, so
				// RemoveSpentObjects keeps them.
				savedRoots.Add(path);
				// An object already in the new battle under the saved path is reused, not created
				// twice.
				if (GameObject.Find(path) == null)
				{
					GameObject go = Create(entry);
					if (go != null)
					{
						// The saved name makes later GameObject.Find calls by path, here and in
						// converters, reach the created object.
						go.name = path;
						created.Add(go);
					}
				}
			}

			// This runs after creation, so the objects just created are saved roots and stay.
			RemoveSpentObjects(savedRoots);

			// transforms first (parents before children), then the state of the components
			foreach (Dictionary<string, fsData> entry in entries)
			{
				string path = GetString(entry, SaveAgent.PATH_KEY);
				GameObject go = string.IsNullOrEmpty(path) ? null : GameObject.Find(path);
				fsData objectData;
				if (go == null || !entry.TryGetValue(SaveAgent.GAMEOBJECT_KEY, out objectData))
				{
					continue;
				}

				// The found object is passed as the model so that it is the one restored.
				object model = go;
				fsResult result = serializer.TryDeserialize(objectData, typeof(GameObject), ref model);
				if (result.Failed)
				{
					Debug.LogWarning("LoadAgent: unable to restore " + path + ": " + result);
				}
			}

			// Components are restored only after every transform, so state that looks objects up
			// by path sees the final hierarchy.
			foreach (Dictionary<string, fsData> entry in entries)
			{
				string path = GetString(entry, SaveAgent.PATH_KEY);
				GameObject go = string.IsNullOrEmpty(path) ? null : GameObject.Find(path);
				if (go == null)
				{
					Debug.LogWarning("LoadAgent: saved object not found: " + path);
					continue;
				}
				RestoreComponents(serializer, go, entry);
			}

			// ships created again join the battle (drones are run by their squadrons)
			foreach (GameObject go in created)
			{
				ShipInfo ship = go.GetComponent<ShipInfo>();
				// Drones are left out because their squadrons run them.
				if (ship != null && ship.ShipType != ShipType.Drone)
				{
					BattleManager.Instance.AddShip(go);
				}
			}

			// Published after all state is read back, so listeners see the restored battle.
			Manager<PubSub>.Instance.Publish(GameEvent.OnResumingMission, null);

			Debug.Log("Battle restored: " + entries.Count + " objects, " + created.Count + " created again");
			return true;
		}
		catch (Exception e)
		{
			// Objects already created or restored stay as they are when an exception stops the
			// load.
			Debug.LogError("LoadAgent: unable to restore the saved battle");
			Debug.LogException(e);
			return false;
		}
	}

	private GameObject Create(Dictionary<string, fsData> entry)
	{
		string kind = GetString(entry, SaveAgent.CREATE_KEY);
		string type = GetString(entry, SaveAgent.TYPE_KEY);
		string path = GetString(entry, SaveAgent.PATH_KEY);

		switch (kind)
		{
			case SaveAgent.CREATE_SHIP:
				fsData ai;
				bool aiControlled = entry.TryGetValue(SaveAgent.AI_KEY, out ai) && ai.IsBool && ai.AsBool;
				// Enum.Parse throws on an unknown or missing type, and that ends the whole load
				// through the catch in Load. The position is zero because the saved transform is
				// applied later.
				return ShipFactory.Instance.CreateShip((ShipType)Enum.Parse(typeof(ShipType), type), Vector3.zero, Vector3.zero, aiControlled);
			case SaveAgent.CREATE_MISSILE:
				return ShipFactory.Instance.CreateMissile((MissileType)Enum.Parse(typeof(MissileType), type), Vector3.zero, Quaternion.identity);
			case SaveAgent.CREATE_MINE:
				return ShipFactory.Instance.CreateMine(Vector3.zero);
			case SaveAgent.CREATE_REPAIRBOT:
				return ShipFactory.Instance.CreateRepairbot(Vector3.zero, Quaternion.identity);
		}

		// An entry without a create kind lands here too, since a null kind matches no case.
		Debug.LogWarning("LoadAgent: saved object not in the battle and not to be created: " + path);
		return null;
	}

	// missiles, mines and repairbots of the new battle that were gone by the time of the save
	private void RemoveSpentObjects(HashSet<string> savedRoots)
	{
		List<GameObject> spent = new List<GameObject>();
		spent.AddRange(UnityEngine.Object.FindObjectsOfType<Missile>().Select(x => x.gameObject));
		spent.AddRange(UnityEngine.Object.FindObjectsOfType<NautilidMine>().Select(x => x.gameObject));
		spent.AddRange(UnityEngine.Object.FindObjectsOfType<Repairbot>().Select(x => x.gameObject));

		foreach (GameObject go in spent)
		{
			// Only roots are checked, and they are matched by name against the saved roots.
			if (go.transform.parent == null && !savedRoots.Contains(go.name))
			{
				// Deactivated first because Destroy takes effect only at the end of the frame.
				// Until then the object would still take part.
				go.SetActive(false);
				UnityEngine.Object.Destroy(go);
			}
		}
	}

	private void RestoreComponents(fsSerializer serializer, GameObject go, Dictionary<string, fsData> entry)
	{
		fsData componentsData;
		if (!entry.TryGetValue(SaveAgent.COMPONENTS_KEY, out componentsData) || !componentsData.IsList)
		{
			return;
		}

		Component[] components = go.GetComponents<Component>();
		foreach (fsData item in componentsData.AsList)
		{
			if (!item.IsDictionary)
			{
				continue;
			}

			Dictionary<string, fsData> saved = item.AsDictionary;
			string typeName = GetString(saved, SaveAgent.TYPE_KEY);
			fsData indexData;
			// A missing index means the first component of that type.
			int index = saved.TryGetValue(SaveAgent.INDEX_KEY, out indexData) && indexData.IsInt64 ? (int)indexData.AsInt64 : 0;
			fsData data;
			if (!saved.TryGetValue(SaveAgent.DATA_KEY, out data))
			{
				continue;
			}

			// The nth component of the type, counted as SaveAgent counts it. This holds only if
			// the object has its components in the same order as when it was saved.
			Component component = components.Where(x => x.GetType().FullName == typeName).ElementAtOrDefault(index);
			if (component == null)
			{
				Debug.LogWarning("LoadAgent: " + typeName + " not found on " + SaveAgent.GetObjectPath(go));
				continue;
			}

			object model = component;
			fsResult result = serializer.TryDeserialize(data, component.GetType(), ref model);
			if (result.Failed)
			{
				Debug.LogWarning("LoadAgent: unable to restore " + typeName + " of " + SaveAgent.GetObjectPath(go) + ": " + result);
			}
		}
	}

	private static string GetString(Dictionary<string, fsData> data, string key)
	{
		fsData value;
		// A value that is not a string counts as missing.
		return data.TryGetValue(key, out value) && value.IsString ? value.AsString : null;
	}
}
