using UnityEngine;

/// <summary>
/// One order queued for a ship during planning (BattleManager's Create*Command) and carried out by BattleSimulation
/// in the next timeslice. Which of the values are set depends on the command.
/// </summary>
public class BattleCommandInfo
{
	public BattleCommand Command { get; private set; }

	public ShipInfo Ship { get; set; }

	/// <summary>
	/// Enemy ship: TargetEnemy, RamEnemy.
	/// </summary>
	public ShipInfo Target { get; set; }

	/// <summary>
	/// Target angle: ChangeOrientation.
	/// </summary>
	public float FloatValue { get; set; }

	/// <summary>
	/// Delay in ticks: FireWeapon.
	/// </summary>
	public int IntValue { get; set; }

	/// <summary>
	/// The weapon to fire: FireWeapon.
	/// </summary>
	public WeaponInfo Weapon { get; set; }

	/// <summary>
	/// Target location: FireCountermeasures.
	/// </summary>
	public Vector3 Destination { get; set; }

	public AdjustEnergySettings EnergySettings { get; set; }

	public MissileLaunchSettings MissileLaunchSettings { get; set; }

	public BattleCommandInfo(BattleCommand command)
	{
		Command = command;
	}
}
