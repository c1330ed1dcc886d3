using FullSerializer;
using UnityEngine;

/// <summary>
/// A weapon mount of a ship. ShipInfo fits the weapon of weaponType there (ShipFactory), scaled by MeshScale. The
/// mount's number on the ship (Id) is its slot in the selected ship panel and in the saved autofire settings; it
/// covers one side of the ship (Quadrant) with a firing arc about its forward direction (ArcAngle wide, and
/// VerticalArcAngle high, in degrees). AutofireHeuristic is how its weapon picks among enemies on autofire. While
/// ShowArc is set the arc is drawn out to the weapon's range with the arc materials of the weapon type.
/// </summary>
[fsObject(MemberSerialization = fsMemberSerialization.OptIn)]
public class WeaponMountPoint : MonoBehaviour {
	public int Id;
	public WeaponType weaponType;
	public Quadrant Quadrant;
	public float ArcAngle = 90f;
	public float VerticalArcAngle = 90f;
	public float MeshScale = 1f;
	public bool DontShowWeaponMesh;
	public int ArcSegments = 24;

	[fsProperty]
	public WeaponAutofireHeuristic AutofireHeuristic;

	private bool showArc;
	private float meshRadius = -1f;
	private WeaponInfo weapon;

	/// <summary>
	/// The weapon fitted to the mount.
	/// </summary>
	public WeaponInfo Weapon {
		get {
			if (weapon == null) {
				weapon = GetComponentInChildren<WeaponInfo>();
			}
			return weapon;
		}
	}

	public bool ShowArc {
		get { return showArc; }
		set { showArc = value; }
	}

	/// <summary>
	/// Radius of the weapon's mesh (0 when it has none).
	/// </summary>
	public float MeshRadius {
		get {
			if (meshRadius < 0f) {
				meshRadius = CalculateMeshRadius();
			}
			return meshRadius;
		}
	}

	/// <summary>
	/// Whether point lies within the mount's firing arc (range not considered).
	/// </summary>
	public bool InArc(Vector3 point) {
		Vector3 local = transform.InverseTransformDirection(point - transform.position);
		if (local == Vector3.zero) {
			return true;
		}

		if (ArcAngle < 360f) {
			float horizontal = (float)System.Math.Atan2(local.x, local.z) * Mathf.Rad2Deg;
			if (Mathf.Abs(horizontal) > ArcAngle / 2f) {
				return false;
			}
		}

		float flat = Mathf.Sqrt(local.x * local.x + local.z * local.z);
		float vertical = (float)System.Math.Atan2(local.y, flat) * Mathf.Rad2Deg;
		return Mathf.Abs(vertical) <= VerticalArcAngle / 2f;
	}

	void LateUpdate() {
		if (!showArc || Weapon == null || ShipFactory.Instance == null) {
			return;
		}
		if (CameraManager.Instance != null && CameraManager.Instance.ActiveMode == CameraMode.Map) {
			return;
		}

		WeaponArcMaterialInfo materials = ShipFactory.Instance.GetWeaponArcMaterials(weaponType);
		if (materials == null) {
			return;
		}

		Camera cam = Camera.main;
		float range = Weapon.WeaponRange;
		Vector3 centre = transform.position;
		float heading = transform.eulerAngles.y;
		float half = Mathf.Min(ArcAngle, 360f) / 2f;

		if (materials.lineMaterial != null && half < 180f) {
			cam.DrawLine(materials.lineMaterial, centre, centre + Quaternion.Euler(0f, heading - half, 0f) * Vector3.forward * range);
			cam.DrawLine(materials.lineMaterial, centre, centre + Quaternion.Euler(0f, heading + half, 0f) * Vector3.forward * range);
		}
		if (materials.arcMaterial != null) {
			cam.DrawArc(materials.arcMaterial, centre, Vector3.up, range, heading - half, heading + half, ArcSegments);
		}
	}

	private float CalculateMeshRadius() {
		MeshFilter[] meshFilters = GetComponentsInChildren<MeshFilter>();
		Bounds bounds = new Bounds();
		bool found = false;
		foreach (MeshFilter meshFilter in meshFilters) {
			if (meshFilter.sharedMesh == null) {
				continue;
			}
			foreach (Vector3 vertex in meshFilter.sharedMesh.vertices) {
				if (!found) {
					bounds = new Bounds(vertex, Vector3.zero);
					found = true;
				} else {
					bounds.Encapsulate(vertex);
				}
			}
		}
		return found ? bounds.extents.magnitude * MeshScale : 0f;
	}
}
