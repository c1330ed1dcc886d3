/// <summary>
/// The moves an AI brain can pick for a round (AIBrainRemnant queues them in SelectMove and runs them in ExecuteMove).
/// </summary>
public enum AIBrainMoves {
    Attack,
    Heal,
    Escape,
    FireMissile,
    Flank
}
