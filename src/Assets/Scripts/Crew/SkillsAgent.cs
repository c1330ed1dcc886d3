using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The crew's skills in play: the trait affects of the active crew (by level and chosen bias) as percentage
/// modifiers of ship values, the flagship crew bias, and the XP and level rules of crew and captains.
/// </summary>
public class SkillsAgent : MonoBehaviour
{
	public const int MAX_LEVEL = 4;
	public const float BASE_XP = 10f;

	public static SkillsAgent Instance;

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	private CampaignData Campaign
	{
		get
		{
			// Outside a campaign there is no campaign, so every modifier returns the value
			// unchanged, the bias is None and the potency is 0.
			GlobalData globalData = Manager<GlobalData>.Instance;
			return globalData.State.GameType == GameType.Campaign ? globalData.ActiveCampaign : null;
		}
	}

	public TraitBias FlagshipCrewBias
	{
		get { return Campaign != null ? Campaign.FlagshipCrewBias : TraitBias.None; }
	}

	public float FlagshipCrewBiasPotency
	{
		get { return Campaign != null ? Campaign.FlagshipCrewBiasPotency : 0f; }
	}

	/// <summary>
	/// The summed percentage of a trait affect over the active crew: each level reached gives the affects of the
	/// trait of that level, defensive or offensive as the bias chosen for it.
	/// </summary>
	private float GetTraitAffect(TraitAffectType type)
	{
		CampaignData campaign = Campaign;
		if (campaign == null || StaticData.Instance == null)
		{
			return 0f;
		}
		float total = 0f;
		foreach (string characterId in campaign.ActiveCrew)
		{
			// Empty crew slots give nothing.
			if (string.IsNullOrEmpty(characterId))
			{
				continue;
			}
			CharacterInstance character = campaign.CharacterList.Find(x => x.characterId == characterId);
			CharacterPrototype prototype = StaticData.Instance.GetCharacterPrototype(characterId);
			if (character == null || prototype == null)
			{
				continue;
			}
			// Loop index 0 is the level 1 trait. A member whose level is above the prototype's
			// trait count gains nothing more from it.
			for (int level = 0; level < character.DevelopmentLevel && level < prototype.traits.Length; level++)
			{
				Trait trait = prototype.traits[level];
				// Any bias other than Defensive, None included, takes the offensive affects.
				TraitAffect[] affects = character.TraitBiasActive[level] == TraitBias.Defensive ? trait.defensiveTraitAffect : trait.offensiveTraitAffect;
				foreach (TraitAffect affect in affects)
				{
					if (affect.traitType == type)
					{
						total += affect.traitQuantity;
					}
				}
			}
		}
		return total;
	}

	private float Apply(TraitAffectType type, float value)
	{
		// Percentages add up before they scale the value. For example, affects of 10 and 15 on 200
		// give 200 * 1.25 = 250. A total of -100 gives 0.
		return value * (1f + GetTraitAffect(type) / 100f);
	}

	public float ApplyFleetMovementSpeedModifier(float value) { return Apply(TraitAffectType.FleetMovementSpeed, value); }
	public float ApplyEscortMovementSpeedModifier(float value) { return Apply(TraitAffectType.EscortMovementSpeed, value); }
	public float ApplyFlagshipMovementSpeedModifier(float value) { return Apply(TraitAffectType.FlagshipMovementSpeed, value); }
	public float ApplyFlagshipTurnRateModifier(float value) { return Apply(TraitAffectType.FlagshipTurnRate, value); }
	/// <summary>
	/// Rounded after scaling: 7 with +10% is 7.7, which gives 8.
	/// </summary>
	public int ApplyFlagshipPitchModifier(int value) { return Mathf.RoundToInt(Apply(TraitAffectType.FlagshipPitch, value)); }
	public float ApplyFlagshipCriticalModifier(float value) { return Apply(TraitAffectType.FlagshipCritical, value); }
	public float ApplyFlagshipMissileAndMinesDamageModifier(float value) { return Apply(TraitAffectType.FlagshipMissileAndMinesDamage, value); }
	public float ApplyFlagshipMissilesAndDroneTurningCircleModifier(float value) { return Apply(TraitAffectType.FlagshipMissilesAndDroneTurningCircle, value); }
	public float ApplyFlagshipSprayAndMistDebuffModifier(float value) { return Apply(TraitAffectType.FlagshipSprayAndMistDebuff, value); }
	public float ApplyFlagshipBiasToFleetModifier(float value) { return Apply(TraitAffectType.FlagshipBiasToFleet, value); }
	public float ApplyRepairsModifier(float value) { return Apply(TraitAffectType.Repairs, value); }
	public float ApplyShieldRepairModifier(float value) { return Apply(TraitAffectType.ShieldRepair, value); }

	public void ApplyFlagshipShieldSkillModifier(Shields shields)
	{
		if (shields != null)
		{
			// The shields get only the factor, so +20% passes 1.2.
			shields.UpdateMaxShieldLevels(Apply(TraitAffectType.FlagshipShieldSkill, 1f));
		}
	}

	public float ApplyWarscaleModifier(WarscaleType type, float value)
	{
		return Apply(type == WarscaleType.Offensive ? TraitAffectType.OffensiveWarscale : TraitAffectType.DefensiveWarscale, value);
	}

	/// <summary>
	/// XP of the flagship's crew for a battle: a base and the warscale reached, scaled by the tier's modifier.
	/// </summary>
	public int CalculateCrewXP(float warscale, float warscaleModifier)
	{
		// The warscale's sign does not count. For example, a warscale of -6 with a modifier of 1.5
		// gives (10 + 6) * 1.5 = 24.
		return Mathf.RoundToInt((BASE_XP + Mathf.Abs(warscale)) * warscaleModifier);
	}

	/// <summary>
	/// XP of each escort's captain: half the crew's.
	/// </summary>
	public int CalculateFleetXP(float warscale, float warscaleModifier)
	{
		// Integer division rounds down, so 25 crew XP gives 12.
		return CalculateCrewXP(warscale, warscaleModifier) / 2;
	}

	public void AddCrewXP(CampaignData campaign, int xp)
	{
		foreach (string characterId in campaign.ActiveCrew)
		{
			CharacterInstance character = campaign.CharacterList.Find(x => x.characterId == characterId);
			if (character != null)
			{
				character.XP += xp;
				// The level is recomputed from the whole total, so one award can raise several
				// levels.
				character.DevelopmentLevel = GetLevel(character.XP);
			}
		}
	}

	/// <summary>
	/// The flagship's captain gains the crew's XP, the other ships of the strike group the fleet's.
	/// </summary>
	public void AddFleetXP(CampaignData campaign, int crewXP, int fleetXP)
	{
		foreach (StrikeGroupInfo member in campaign.StrikeGroup)
		{
			FleetShipInfo ship = campaign.PlayerFleet.Find(x => x.shipId == member.shipId);
			if (ship != null)
			{
				ship.captainXp += member.isFlagship ? crewXP : fleetXP;
				ship.captainLevel = GetLevel(ship.captainXp);
			}
		}
	}

	/// <summary>
	/// The level that an XP total reaches: level n starts at DevelopmentLevelThreshold[n - 1].
	/// </summary>
	private int GetLevel(int xp)
	{
		int[] threshold = StaticData.Instance.DevelopmentLevelThreshold;
		int level = 1;
		// Every XP total is at least level 1, and threshold[0] is never checked. The level stops
		// at MAX_LEVEL or the end of the table. With thresholds 0, 100, 250 and 500, 260 XP gives
		// level 3.
		while (level < MAX_LEVEL && level < threshold.Length && xp >= threshold[level])
		{
			level++;
		}
		return level;
	}

	/// <summary>
	/// Progress from the start of a level to the next, 0 to 1; 1 at the top level.
	/// </summary>
	public float GetLevelProgressPC(int level, int xp)
	{
		int[] threshold = StaticData.Instance.DevelopmentLevelThreshold;
		// The level must be 1 or more, or threshold[level - 1] is out of range.
		if (level >= MAX_LEVEL || level >= threshold.Length)
		{
			return 1f;
		}
		int min = threshold[level - 1];
		int max = threshold[level];
		// With thresholds 100 and 250, 175 XP gives 0.5. XP outside the range is clamped.
		return Mathf.Clamp01((float)(xp - min) / (max - min));
	}
}
