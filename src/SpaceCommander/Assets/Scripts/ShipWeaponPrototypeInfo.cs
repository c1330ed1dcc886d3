/*
 * A serializable entry that maps a weapon type to the prefab that ShipFactory.CreateWeapon
 * instantiates.
 */
using UnityEngine;

[System.Serializable]
public class ShipWeaponPrototypeInfo
{
	public string name;
	public WeaponType weaponType;
	public GameObject prefab;
}
