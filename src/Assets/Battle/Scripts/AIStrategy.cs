/// <summary>
/// How an AIOverlord scores enemy ships when it hands out attack targets: Pirate, Alien and Remnant are the
/// campaign factions' strategies (scenario data), the AIStrategy* values are the ones BattleManager draws for
/// skirmishes, each scored as one of the three: Strike as Alien (the weakest enemy first), Linear as Pirate (distance
/// and bearing alone, a flagship last) and Defend as Remnant (the enemy furthest from its allies first).
/// </summary>
public enum AIStrategy {
    Pirate,
    Alien,
    Remnant,
    AIStrategyStrike,
    AIStrategyLinear,
    AIStrategyDefend
}
