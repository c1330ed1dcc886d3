/// <summary>
/// The orders a ship can be given for a simulation timeslice (BattleCommandInfo.Command).
/// </summary>
public enum BattleCommand
{
	ChangeOrientation,
	HoldFire,
	AutoFire,
	FireWeapon,
	TargetEnemy,
	StopRepairs,
	FireCountermeasures,
	AdjustEnergyDistribution,
	FireMissiles,
	LayMine,
	LaunchDrones,
	RamEnemy
}
