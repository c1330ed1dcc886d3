/*
 * A serializable per-type ship entry that ShipFactory searches for the prefab, ghost prefab, icon,
 * spacing, team and description text id.
 */
using UnityEngine;

[System.Serializable]
public class ShipPrototypeInfo
{
	public string name;
	public ShipType shipType;
	public GameObject prefab;
	public GameObject ghostPrefab;
	public Texture2D icon;
	public float spacing;
	public int team;
	public int descriptionTextId;
}
