/*
 * Resolves GameObjects by name and saves or restores their active flag, name and transform.
 * CreateInstance accepts either a bare name string or a saved dictionary. It looks the name up
 * among active scene objects with GameObject.Find, then falls back to every loaded GameObject,
 * inactive ones included. DoDeserialize then overwrites the found object's transform, name and
 * active state, and fails if no object was found.
 */
using UnityEngine;
using System;
using System.Linq.Expressions;
using System.Collections.Generic;
using FullSerializer;
using Extensions;


public class GameObjectConverter : fsDirectConverter<GameObject>
{
	public override object CreateInstance (fsData data, Type storageType)
	{
		var objectpath = string.Empty;
		if (data.IsString)
		{
			objectpath = data.AsString;
		}
		else
		{
			var dict = data.AsDictionary;
			objectpath = dict["name"].AsString;
		}

		GameObject go = GameObject.Find(objectpath);
		if (go == null)
		{
			// Array.Find returns the first exact name match or null, so a name found nowhere
			// yields a null instance.
			go = Array.Find(Resources.FindObjectsOfTypeAll<GameObject>(), x => x.name == objectpath);
		}
		return go;
	}

	protected override fsResult DoSerialize(GameObject model, Dictionary<string, fsData> serialized)
	{
		SerializeMember (serialized, "activeSelf", model.activeSelf);
		SerializeMember (serialized, "name", model.name);
		// Position is stored in world space while scale is local, and each component gets its own
		// dotted key.
		SerializeMember (serialized, "position.x", model.transform.position.x);
		SerializeMember (serialized, "position.y", model.transform.position.y);
		SerializeMember (serialized, "position.z", model.transform.position.z);

		// All four quaternion components are kept rather than Euler angles.
		SerializeMember (serialized, "rotation.x", model.transform.rotation.x);
		SerializeMember (serialized, "rotation.y", model.transform.rotation.y);
		SerializeMember (serialized, "rotation.z", model.transform.rotation.z);
		SerializeMember (serialized, "rotation.w", model.transform.rotation.w);

		SerializeMember (serialized, "localScale.x", model.transform.localScale.x);
		SerializeMember (serialized, "localScale.y", model.transform.localScale.y);
		SerializeMember (serialized, "localScale.z", model.transform.localScale.z);
		return fsResult.Success;
	}

	protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref GameObject model)
	{
		if (model == null)
		{
			return fsResult.Fail("GameObject not found");
		}

		Vector3 localScale = Vector3.zero;
		DeserializeMember (data, "localScale.x", out localScale.x);
		DeserializeMember (data, "localScale.y", out localScale.y);
		DeserializeMember (data, "localScale.z", out localScale.z);

		Quaternion rotation = Quaternion.identity;
		DeserializeMember (data, "rotation.x", out rotation.x);
		DeserializeMember (data, "rotation.y", out rotation.y);
		DeserializeMember (data, "rotation.z", out rotation.z);
		DeserializeMember (data, "rotation.w", out rotation.w);

		Vector3 position = Vector3.zero;
		DeserializeMember (data, "position.x", out position.x);
		DeserializeMember (data, "position.y", out position.y);
		DeserializeMember (data, "position.z", out position.z);

		model.transform.position = position;
		model.transform.rotation = rotation;
		model.transform.localScale = localScale;

		string name = string.Empty;
		DeserializeMember(data, "name", out name);
		model.name = name;
		

		bool active = false;
		DeserializeMember (data, "activeSelf", out active);
		// SetActive(false) on an object saved as inactive disables it, and later GameObject.Find
		// lookups will then skip it.
		model.SetActive (active);
		return fsResult.Success;
	}
}
