/*
 * A serializable entry that pairs a ship type with the prefab that ShipFactory.CreateLoadoutShip
 * spawns.
 */
using UnityEngine;

[System.Serializable]
public class ShipLoadoutPrototypeInfo
{
    public ShipType shipType;
    public GameObject Prefab;
}
