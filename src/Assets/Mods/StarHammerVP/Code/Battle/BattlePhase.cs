/// <summary>
/// Where a battle round stands (BattleManager.Phase).
/// </summary>
public enum BattlePhase
{
    None,
    Planning,
    Simulation,
    PostSimulation,
    GameOver
}
