/*
 * A serializable inspector entry that gives ShipFactory a missile type's prefab, icon, damage
 * range and guidance type.
 */
using UnityEngine;

[System.Serializable]
public class MissilePrototypeInfo
{
    public string name;
    public MissileType missileType;
    public GameObject prefab;
    public Texture2D icon;
    public float DamageRange;
    public MissileGuidanceType GuidanceType;
}
