/*
 * Scores a team's turn as a signed warscale: positive when its offensive score wins, negative when
 * its defensive score wins, with ties counting as offensive.
 */
using UnityEngine;

public class WarscaleUtils
{
    public static float CalculateWarscale(EnergyLevels teamEnergyLevel, float weaponDamage, float missileDamage, int shipsLost, int alliesLost)
    {
        float offensive_score = teamEnergyLevel.Weapons * 10;
        float defensive_score = teamEnergyLevel.Shields * 10;

        float total_damage = weaponDamage + missileDamage;
        // Zero total damage gives both shares 0, so no bonus applies and nothing divides by zero.
        float percentage_turret_damage = total_damage > 0 ? weaponDamage / total_damage : 0;
        float percentage_missile_damage = total_damage > 0 ? missileDamage / total_damage : 0;

        // Each bonus is bounded by its share: at most +2 offensive and +8 defensive.
        if (percentage_turret_damage > 0.85f) {
            offensive_score += percentage_turret_damage * 2.0f;
        }

        if (percentage_missile_damage > 0.2f) {
            defensive_score += percentage_missile_damage * 8.0f;
        }

        defensive_score -= shipsLost * 1.35f;
        defensive_score -= alliesLost * 1.35f;

        offensive_score = SkillsAgent.Instance.ApplyWarscaleModifier(WarscaleType.Offensive, offensive_score);
        defensive_score = SkillsAgent.Instance.ApplyWarscaleModifier(WarscaleType.Defensive, defensive_score);

        Debug.Log(string.Format("Offensive WS {0} Defensive WS {1}", offensive_score, defensive_score));

        float warscale = 0;
        if (offensive_score >= defensive_score) {
            warscale = offensive_score;
        } else {
            warscale = -defensive_score;
        }

        // E.g. Weapons 3, Shields 2, weapon damage 90, missile damage 10, one ship lost: offensive
        // 30 + 0.9 * 2 = 31.8, defensive 20 - 1.35 = 18.65; with unchanged skill modifiers the
        // result is 31.8, rounded to two decimals.
        warscale = Mathf.Round(warscale * 100.0f) / 100.0f;

        GA.API.Design.NewEvent("TurretDamage", percentage_turret_damage);
        GA.API.Design.NewEvent("MissileDamage", percentage_missile_damage);
        GA.API.Design.NewEvent("TeamEnergy:Weapons", teamEnergyLevel.Weapons);
        GA.API.Design.NewEvent("TeamEnergy:Shields", teamEnergyLevel.Shields);
        GA.API.Design.NewEvent("TeamEnergy:Engines", teamEnergyLevel.Propulsion);

        return warscale;
    }
}
