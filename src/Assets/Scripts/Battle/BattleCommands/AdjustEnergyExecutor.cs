/*
 * Blends a ship's attack and defence power toward the weapons and shields levels in the settings,
 * a tenth of the way per tick, and reports Complete after roughly ten ticks.
 */
using UnityEngine;

public class AdjustEnergyExecutor : IBattleCommandExecutor
{
	private float		t;
	private float		startAttack;
	private float		startDefence;

	public AdjustEnergyExecutor (ShipInfo ship, AdjustEnergySettings settings)
	{
		Ship = ship;
		Settings = settings;
		t = 0;
		// The blend starts from the ship's power at the moment this executor is created.
		startAttack = Ship.AttackPower;
		startDefence = Ship.DefencePower;
	}

	#region IBattleCommandExecutor implementation

	public ShipInfo Ship { get; set; }

	public bool Complete { get; set; }

	private AdjustEnergySettings Settings { get; set; }

	public void Cancel ()
	{

	}

	public void Tick ()
	{
		t += 0.1f;
		Ship.AttackPower = Mathf.Lerp( startAttack, Settings.Weapons, t );
		Ship.DefencePower = Mathf.Lerp( startDefence, Settings.Shields, t );
		if ( t >= 1 ) Complete = true;
	}

	#endregion
}
