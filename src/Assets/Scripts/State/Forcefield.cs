using UnityEngine;

/// <summary>
/// The shield bubble of a ship: a hit that the shields absorb (ShipInfo.ApplyDamageModifier, or its replay) shows
/// the forceField object for hitDuration seconds, with an optional flash effect at the impact point facing out.
/// </summary>
public class Forcefield : MonoBehaviour {
	public GameObject forceField;
	public GameObject hitEffectPrefab;
	public float hitDuration = 0.5f;

	private float remaining;

	void Awake() {
		if (forceField != null) {
			forceField.SetActive(false);
		}
	}

	public void OnHit(Vector3 point) {
		if (!enabled) {
			return;
		}

		remaining = hitDuration;
		if (forceField != null) {
			forceField.SetActive(true);
		}

		if (hitEffectPrefab != null) {
			Vector3 outward = point - transform.position;
			Quaternion rotation = outward != Vector3.zero ? Quaternion.LookRotation(outward) : Quaternion.identity;
			GameObject flash = Instantiate(hitEffectPrefab, point, rotation) as GameObject;
			flash.transform.parent = transform;
			Destroy(flash, hitDuration);
		}
	}

	void Update() {
		if (remaining <= 0f) {
			return;
		}

		remaining -= Time.deltaTime;
		if (remaining <= 0f && forceField != null) {
			forceField.SetActive(false);
		}
	}
}
