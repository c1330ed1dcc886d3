using UnityEngine;

/// <summary>
/// Marks a point of a ship that weapons aim at (ShipInfo.ClosestTargetPoint); a ship without any is aimed at its
/// centre.
/// </summary>
public class WeaponsTarget : MonoBehaviour {
}
