/*
 * Holds per-ship upgrade settings as public fields, one allow flag and one percentage per
 * upgradable stat; it requires a ShipInfo on the same object and contains no logic.
 */
using UnityEngine;

[RequireComponent(typeof(ShipInfo))]
public class ShipUpgradeInfo : MonoBehaviour
{
	public bool AllowVelocityUpgrade;
	public float VelocityUpgradePerLevelPC;

    public bool AllowTurnRateUpgrade;
    public float TurnRateUpgradePerLevelPC;

    public bool AllowShieldUpgrade;
    public float ShieldUpgradePC;

    public bool AllowWeaponPowerUpgrade;
    public float WeaponPowerUpgradePerLevelPC;

    public bool AllowMissilePowerUpgrade;
    public float MissilePowerUpgradePerLevelPC;

    public bool AllowHullStrengthUpgrade;
    public float HullStrengthUpgradePerLevelPC;
}
