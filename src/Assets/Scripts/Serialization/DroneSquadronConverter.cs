/*
 * Writes a DroneSquadron's id, drift, battery and recall state plus the names of its drone
 * GameObjects. On load it restores those values and rebuilds the drone list, finding each named
 * object in the scene or creating a new drone ship under that name.
 */
using UnityEngine;
using System;
using System.Linq.Expressions;
using System.Collections.Generic;
using FullSerializer;
using Extensions;
using Random = UnityEngine.Random;


public class DroneSquadronConverter : fsDirectConverter<DroneSquadron>
{
	protected override fsResult DoSerialize(DroneSquadron model, Dictionary<string, fsData> serialized)
	{
		SerializeMember (serialized, "squadronid", model.SquadronId);
		SerializeMember (serialized, "drifting", model.Drifting);
		SerializeMember (serialized, "batteries", model.BatteriesRemaining);
		SerializeMember (serialized, "recalled", model.Recalled);
		List<string> droneNames = new List<string> ();
		// Only the drone names are saved, and loading matches them back through GameObject.Find.
		model.Drones.ForEach (x => {droneNames.Add(x.name);});
		SerializeMember (serialized, "drones", droneNames);
		return fsResult.Success;
	}

	protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref DroneSquadron model)
	{
		int squadronId;
		DeserializeMember (data, "squadronid", out squadronId);
		model.SquadronId = squadronId;
		bool drifting;
		DeserializeMember (data, "drifting", out drifting);
		model.Drifting = drifting;

		float batteries;
		DeserializeMember (data, "batteries", out batteries);
		model.BatteriesRemaining = batteries;
		// The drifting local is reused here to read the recalled flag.
		DeserializeMember (data, "recalled", out drifting);
		model.Recalled = drifting;

		List<string> droneNames;
		DeserializeMember (data, "drones", out droneNames);
		foreach (string name in droneNames) 
		{
			GameObject go = GameObject.Find (name);
			if (go == null) 
			{
				// A drone absent from the scene is created through the ship factory with zero
				// vectors, then renamed to the saved name.
				go = ShipFactory.Instance.CreateShip (ShipType.Drone, Vector3.zero, Vector3.zero, false);
				go.name = name;
			}
			// Drones are appended, so any entries already in model.Drones stay in the list.
			model.Drones.Add (go);
		}

		return fsResult.Success;
	}
}
