/// <summary>
/// Kind of weapon: beams hit at once, explosive projectiles fly to their target, mist lays a shield-draining trail.
/// </summary>
public enum WeaponCategory
{
	/// <summary>
	/// Beam is 0, the value of an unset WeaponCategory field.
	/// </summary>
	Beam,
	ExplosiveProjectile,
	Mist
}
