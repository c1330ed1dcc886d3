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
    StayAlive,
    DestroyAllAIImmediate
}
