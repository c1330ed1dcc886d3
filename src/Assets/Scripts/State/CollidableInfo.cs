using FullSerializer;
using UnityEngine;

/// <summary>
/// How a ship takes part in collisions: its Mass (heavier ships are pushed less and hit harder) and the damage it
/// deals per unit of closing speed (CollisionDamage, speed in distance per simulation tick). A force applied to it
/// (a hulk knocked away on its death) sets the ship drifting: the ship moves by the drift every simulation tick and
/// the drift dies away with Drag.
/// </summary>
[fsObject(MemberSerialization = fsMemberSerialization.OptIn)]
public class CollidableInfo : EventReceiverBehaviour {
	public float Mass = 1f;
	public float CollisionDamage = 50f;
	// drift per simulation tick given by a force of 1 on a mass of 1
	public float ForceScale = 0.25f;
	// part of the drift lost each tick
	public float Drag = 0.02f;

	[fsProperty]
	private Vector3 drift;

	private Transform ship;

	void Awake() {
		ShipInfo info = GetComponentInParent<ShipInfo>();
		ship = info != null ? info.transform : transform.root;
	}

	void Start() {
		Manager<PubSub>.Instance.Subscribe(GameEvent.OnTick, this);
	}

	void OnDestroy() {
		if (Manager<PubSub>.Exists) {
			Manager<PubSub>.Instance.Unsubscribe(this);
		}
	}

	public void ApplyForce(Vector3 force) {
		drift += force * ForceScale / Mathf.Max(0.01f, Mass);
	}

	public override void OnTick() {
		if (drift.sqrMagnitude < 0.000001f) {
			drift = Vector3.zero;
			return;
		}

		ship.position += drift;
		drift *= 1f - Mathf.Clamp01(Drag);
		if (RecorderAgent.Instance != null) {
			RecorderAgent.Instance.RecordPosition(ship);
		}
	}
}
