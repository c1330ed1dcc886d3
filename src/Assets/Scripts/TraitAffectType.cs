/// <summary>
/// What a crew trait improves, by a percentage (SkillsAgent applies them).
/// </summary>
public enum TraitAffectType {
	/// <summary>
	/// FleetMovementSpeed is value 0, the default of an unset field.
	/// </summary>
	FleetMovementSpeed,
	EscortMovementSpeed,
	FlagshipMovementSpeed,
	FlagshipTurnRate,
	FlagshipPitch,
	FlagshipShieldSkill,
	FlagshipCritical,
	FlagshipMissileAndMinesDamage,
	FlagshipMissilesAndDroneTurningCircle,
	FlagshipSprayAndMistDebuff,
	FlagshipBiasToFleet,
	Repairs,
	ShieldRepair,
	OffensiveWarscale,
	DefensiveWarscale
}
