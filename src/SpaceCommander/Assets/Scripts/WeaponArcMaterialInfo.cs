using UnityEngine;

[System.Serializable]
public class WeaponArcMaterialInfo
{
    public WeaponType weaponType;
    public Material lineMaterial;
    public Material arcMaterial;
}
