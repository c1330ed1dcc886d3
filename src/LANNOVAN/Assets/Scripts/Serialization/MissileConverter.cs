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
		return fsResult.Success;
	}

	protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref Missile model)
	{
		MissileSaveData msd = new MissileSaveData();
		Serializer.TryDeserialize (data ["savedata"], ref msd);
		model.Resume (msd);
		return fsResult.Success;
	}
}
