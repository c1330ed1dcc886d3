using UnityEngine;

/// <summary>
/// Valueholder for all settings that are affected by adjust energy dialog
/// </summary>
public class AdjustEnergySettings 
{
	public ShipInfo Ship;
	public float Weapons;
	public float Shields;
	public float Propulsion;

	public AdjustEnergySettings()
	{
		Ship = null;
	}

	/// <summary>
	/// The engines argument is stored as Propulsion. The default constructor leaves all three at
	/// zero.
	/// </summary>
	public AdjustEnergySettings(ShipInfo ship, float weapons, float shields, float engines)
	{
		Ship = ship;
		Weapons = weapons;
		Shields = shields;
		Propulsion = engines;
	}
}
