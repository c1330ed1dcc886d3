/*
 * Saves a collision record by writing both colliders as SaveAgent object paths, plus its damage,
 * round, bounce and stop-management fields. On load it resolves those paths back to scene objects
 * with GameObject.Find. CreateInstance always builds a fresh ManagedCollisionInfo for
 * deserialization to fill.
 */
using UnityEngine;
using FullSerializer;
using Extensions;
using System.Collections.Generic;

public class ManagedCollisionInfoConverter : fsDirectConverter<ManagedCollisionInfo>
{
	public override object CreateInstance(FullSerializer.fsData data, System.Type storageType)
	{
		return new ManagedCollisionInfo ();
	}

	protected override fsResult DoSerialize(ManagedCollisionInfo model, Dictionary<string, fsData> serialized)
	{
		string collider1 = SaveAgent.GetObjectPath (model.collider1);
		SerializeMember (serialized, "collider1", collider1);
		string collider2 = SaveAgent.GetObjectPath (model.collider2);
		SerializeMember (serialized, "collider2", collider2);
		SerializeMember (serialized, "damagecalculated", model.damageCalculated);
		SerializeMember (serialized, "collisionroundtoend", model.collisionRoundToEnd);
		SerializeMember (serialized, "bounce", model.bounce);

		SerializeMember (serialized, "stopmanagement", model.stopManagement);
		return fsResult.Success;
	}

	protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref ManagedCollisionInfo model)
	{
		DeserializeMember (data, "stopmanagement", out model.stopManagement);
		DeserializeMember (data, "bounce", out model.bounce);
		DeserializeMember (data, "collisionroundtoend", out model.collisionRoundToEnd);
		DeserializeMember (data, "damagecalculated", out model.damageCalculated);

		string collider2 = string.Empty;
		DeserializeMember (data, "collider2", out collider2);
		// If the path finds nothing, collider2 becomes null and shipInfo2 and Id2 keep their
		// current values.
		GameObject col2 = GameObject.Find (collider2);
		model.collider2 = col2;
		if (col2 != null)
		{
			// The ShipInfo component and instance id are rebuilt from the found object instead of
			// being stored in the save.
			model.shipInfo2 = col2.GetComponent<ShipInfo> ();
			model.Id2 = col2.GetInstanceID ();
		}

		string collider1 = string.Empty;
		DeserializeMember (data, "collider1", out collider1);
		// collider1 resolves the same way as collider2, with the same null handling.
		GameObject col1 = GameObject.Find (collider1);
		model.collider1 = col1;
		if (col1 != null)
		{
			model.shipInfo1 = col1.GetComponent<ShipInfo> ();
			model.Id1 = col1.GetInstanceID ();
		}
		return fsResult.Success;
	}
}
