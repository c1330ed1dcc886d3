/*
 * Saves a DroneManager as its save-data object under the "status" key, and restores it by passing
 * that object to Resume on the existing instance.
 */
using UnityEngine;
using System.Linq.Expressions;
using System.Collections.Generic;
using FullSerializer;
using Extensions;


public class DroneManagerConverter : fsDirectConverter<DroneManager>
{
	protected override fsResult DoSerialize(DroneManager model, Dictionary<string, fsData> serialized)
	{
		DroneManagerSaveData data = model.GetSaveData ();
		// The layout under this key is set by DroneManagerSaveData, not here.
		SerializeMember (serialized, "status", data);
		return fsResult.Success;
	}

	protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref DroneManager model)
	{
		DroneManagerSaveData droneData = null;
		DeserializeMember (data, "status", out droneData);
		model.Resume (droneData);
		return fsResult.Success;
	}
}
