/*
 * Declares data-holder classes for weapons, fighters, squadrons and shop items; only SKUDTO has
 * public fields.
 */
using UnityEngine;
using Repository.DataTransferObjects;

public class WeaponDTO{
	private int WeaponType;
}

public class FighterDTO
{
	private WeaponDTO weapon;
	private int MaxLifePoints;
	private int CurrentLifePoints;
}

public class SquadronDTO
{
	private int FighterType;
	private int FighterCount;
	private FighterDTO[] Fighter;
}

public class SKUDTO 
{
	public string skuId;
	public int cost;
	public string description;
	public string fits;
}
