/// <summary>
/// What happened to a managed object (a Lifetime or a particle system) during a round: created, enabled,
/// disabled, its renderer hidden, or a snapshot of its particles taken. Recorded for the replay.
/// </summary>
public enum LifetimeManagegementEvent {
    Create,
    Enable,
    Disable,
    DisableRenderer,
    Snaphot
}
