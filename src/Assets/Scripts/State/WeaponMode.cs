/// <summary>
/// How a ship's weapons choose what to fire at: the nearest enemies in their arcs, nothing, or the one enemy
/// the player named.
/// </summary>
public enum WeaponMode {
	/// <summary>
	/// AutoFire is value 0, the default of an unset field.
	/// </summary>
	AutoFire,
	HoldFire,
	TargetedFire
}
