/*
 * A serializable entry that maps an NPC ship type to its prefab and the text ids for its ship and
 * captain names.
 */
using UnityEngine;

[System.Serializable]
public class NPCShipPrototypeInfo
{
    public NPCShipType shipType;
    public GameObject prefab;
    public int ShipNameTextId;
    public int ShipCaptainNameTextId;
}
