/// <summary>
/// Energy given to weapons, shields and propulsion; ToString puts all three on one line.
/// </summary>
[System.Serializable]
public struct EnergyLevels
{
	public float Weapons;
	public float Shields;
	public float Propulsion;

	public override string ToString ()
	{
		return string.Format ("EnergyLevel - Weapons {0}  Shield {1} Propulsion {2}", Weapons, Shields, Propulsion);
	}
}
