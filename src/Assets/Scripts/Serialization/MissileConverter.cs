/*
 * Nests a Missile's save-data object under a single "savedata" key through the serializer. On load
 * it deserializes that object and passes it to Resume on the existing missile.
 */
using UnityEngine;
using System.Collections.Generic;
using FullSerializer;
using Extensions;


public class MissileConverter : fsDirectConverter<Missile>
{
	protected override fsResult DoSerialize(Missile model, Dictionary<string, fsData> serialized)
	{
		MissileSaveData msd = model.GetSaveData (); 
		fsData modelData;
		fsResult result = Serializer.TrySerialize(msd, out modelData);
		serialized.Add("savedata", modelData);
		return result;
	}

	protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref Missile model)
	{
		MissileSaveData msd = new MissileSaveData();
		fsResult result = Serializer.TryDeserialize (data ["savedata"], ref msd);
		// A failed read returns before Resume, so the missile is left unchanged.
		if (result.Failed)
		{
			return result;
		}
		model.Resume (msd);
		return fsResult.Success;
	}
}
