/// <summary>
/// What a mission objective asks of the player (see BattleManager.CheckMissionObjectiveComplete).
/// </summary>
public enum MissionObjectiveType
{
    LastShipStanding,
    ProtectShip,
    EscortShip,
    TravelTo,
    SingleTargetElimination,
    DefendPoint,
    ProximityZone,
    StayAlive = ProximityZone,  // InputManager's name for the zone held for a number of rounds (it shows the rounds left)
    DestroyAllAIImmediate
}
