/// <summary>
/// The kinds of event recorded during a simulation round (RecorderAgent) and played back by ReplayAgent.
/// </summary>
public enum ReplayEventType {
    Motion,
    ChangeMaterial,
    WeaponFire,
    ActivateDetonator,
    LaunchMissile,
    DetonateMissile,
    ParticleSystemEvent,
    GameObjectEvent,
    Trail,
    Forcefield,
    Mist,
    DamageIndicator,
    Lightning
}
