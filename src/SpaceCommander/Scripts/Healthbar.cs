using UnityEngine;

/// <summary>
/// A health bar hanging over a ship: the bar's width is the part of the ship's life left; it faces the camera and is
/// hidden once the ship is destroyed.
/// </summary>
public class Healthbar : MonoBehaviour
{
	public Transform bar;
	// height over the ship's centre, in ship exclusion radii
	public float heightAboveShip = 1.5f;

	private ShipInfo ship;

	public void SetTarget(GameObject target)
	{
		ship = target != null ? target.GetComponent<ShipInfo>() : null;
		Place();
	}

	void LateUpdate()
	{
		Place();
	}

	private void Place()
	{
		if (ship == null)
		{
			return;
		}

		if (!ship.IsAlive)
		{
			gameObject.SetActive(false);
			return;
		}

		transform.position = ship.transform.position + Vector3.up * ship.CollisionExclusionZoneRadius * heightAboveShip;
		Camera cam = Camera.main;
		if (cam != null)
		{
			transform.rotation = cam.transform.rotation;
		}
		if (bar != null)
		{
			Vector3 scale = bar.localScale;
			scale.x = ship.HealthPC;
			bar.localScale = scale;
		}
	}
}
