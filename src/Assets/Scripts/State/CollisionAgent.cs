using UnityEngine;

/// <summary>
/// Reports its ship's collisions: when one of the ship's colliders meets a collider of another ship (a trigger
/// contact, or a collision contact), CollisionResolutionAgent is told about the pair; when they part, that too.
/// </summary>
public class CollisionAgent : MonoBehaviour {
	private ShipInfo ship;

	void Awake() {
		ship = GetComponentInParent<ShipInfo>();
	}

	void OnTriggerEnter(Collider other) {
		Report(other, true);
	}

	void OnTriggerExit(Collider other) {
		Report(other, false);
	}

	void OnCollisionEnter(Collision collision) {
		Report(collision.collider, true);
	}

	void OnCollisionExit(Collision collision) {
		Report(collision.collider, false);
	}

	private void Report(Collider other, bool enter) {
		if (ship == null || other == null || CollisionResolutionAgent.Instance == null) {
			return;
		}

		ShipInfo otherShip = other.GetComponentInParent<ShipInfo>();
		if (otherShip == null || otherShip == ship) {
			return;
		}

		if (enter) {
			CollisionResolutionAgent.Instance.RegisterCollision(ship.gameObject, otherShip.gameObject);
		} else {
			CollisionResolutionAgent.Instance.RegisterSeparation(ship.gameObject, otherShip.gameObject);
		}
	}
}
