/*
 * Converts an UnexplodedOrdance to and from FullSerializer data, keeping its launcher as a scene
 * object path instead of a reference. Loading reads the three plain values, then finds the
 * launcher by that path.
 */
using System;
using System.Collections.Generic;
using FullSerializer;
using UnityEngine;
using System.Linq;

/// <summary>
/// The serializer converter for unexploded ordnace.
/// </summary>
public class UnexplodedOrdanceConverter : fsDirectConverter<UnexplodedOrdance>
{
	public override object CreateInstance(fsData data, Type storageType)
	{
		return new UnexplodedOrdance();
	}

	protected override fsResult DoSerialize(UnexplodedOrdance model, Dictionary<string, fsData> serialized)
	{
		// Stored as a path so it can be looked up again on load; the format must match what
		// GameObject.Find accepts below.
		SerializeMember(serialized, "launcher_transform", SaveAgent.GetObjectPath(model.LauncherTransform.gameObject));
		SerializeMember(serialized, "count", model.Count);
		SerializeMember(serialized, "missile_type", model.MissileType);
		SerializeMember(serialized, "next_explosion", model.NextExplosion);

		return fsResult.Success;
	}

	protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref UnexplodedOrdance model)
	{
		DeserializeMember(data, "next_explosion", out model.NextExplosion);
		DeserializeMember(data, "missile_type", out model.MissileType);
		DeserializeMember(data, "count", out model.Count);

		string transformPath;
		DeserializeMember(data, "launcher_transform", out transformPath);
		// The launcher object must already be in the scene when this runs.
		GameObject go = GameObject.Find(transformPath);
		model.LauncherTransform = go.transform;

		return fsResult.Success;
	}
}
