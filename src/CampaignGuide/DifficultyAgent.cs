/*
 * Scales combat numbers by the difficulty of the active campaign. At Start it sets the static
 * Instance and picks one of three inspector-set profiles. Battle code then passes player weapon
 * damage, player missile damage against non-player ships, and non-player firing precision through
 * it. Each adjustment applies only when the game type is Campaign; otherwise the value is returned
 * unchanged.
 */
using System;
using UnityEngine;

public class DifficultyAgent : MonoBehaviour
{
    /// <summary>
    /// A set of multipliers; one instance per difficulty is assigned in the inspector.
    /// </summary>
    [Serializable]
    public class DifficultyProfile
    {
        public float weaponsDamageFactor;
        public float missileDamageFactor;
        public float enemyPrecisionFactor;
    }
    public static DifficultyAgent Instance;
    public DifficultyProfile easyProfile;
    public DifficultyProfile normalProfile;
    public DifficultyProfile hardProfile;
    GlobalData globalData;
    CampaignData.CampaignDifficulty difficulty;
    DifficultyProfile profile;


	// Use this for initialization
	void Start ()
    {
        Instance = this;
        globalData = Manager<GlobalData>.Instance;
        if (globalData.ActiveCampaign == null) return; // a skirmish: the profiles apply to campaigns only
        difficulty = globalData.ActiveCampaign.Difficulty;
        // A difficulty outside these three leaves profile unset.
        if (difficulty == CampaignData.CampaignDifficulty.Easy)
            profile = easyProfile;
        else if (difficulty == CampaignData.CampaignDifficulty.Normal)
            profile = normalProfile;
        else if (difficulty == CampaignData.CampaignDifficulty.Hard)
            profile = hardProfile;
	}

    public float AdjustWeaponDamage(ShipInfo firer, float damage)
    {
        // Only player-fired weapons are scaled. For example, damage 10 with a factor of 0.8
        // returns 8.
        if (globalData.State.GameType == GameType.Campaign)
            if (firer.Faction == Faction.Player)
                damage *= profile.weaponsDamageFactor;

        return damage;
    }

    public float AdjustMissileDamage(ShipInfo launcher, ShipInfo victim, float damage)
    {   
        // Both ships must be present, the launcher must be the player's, and the victim must not
        // be the player's.
        if (globalData.State.GameType == GameType.Campaign)
            if (launcher != null && victim != null && launcher.Faction == Faction.Player && victim.Faction != Faction.Player)
            damage *= profile.missileDamageFactor;

        return damage;
    }

    /// <summary>
    /// Precision is scaled only for non-player firers, which makes the factor an enemy-accuracy
    /// setting.
    /// </summary>
    public float AdjustPrecision(ShipInfo firer, float precision)
    {
        if (globalData.State.GameType == GameType.Campaign)
            if (firer.Faction != Faction.Player)
                return precision * profile.enemyPrecisionFactor;

        return precision;
    }
}
