/// <summary>
/// How an AIOverlord scores enemy ships when it hands out attack targets: Pirate, Alien and Remnant are the
/// campaign factions' strategies (scenario data), the AIStrategy* values the ones BattleManager draws for skirmishes.
/// </summary>
public enum AIStrategy {
    Pirate,
    Alien,
    Remnant,
    AIStrategyStrike,
    AIStrategyLinear,
    AIStrategyDefend
}
