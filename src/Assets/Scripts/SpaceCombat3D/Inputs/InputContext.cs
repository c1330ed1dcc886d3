/// <summary>
/// The battle input contexts. InputManager.SetState switches to the InputState that the inspector maps to a
/// context (InputManager.States).
/// </summary>
public enum InputContext
{
    None,
    ChooseAction,
    ChooseTarget,
    Choose3DLocation,
    SelectShipDestination,
    SetFireMode,
    AdjustEnergy,
    AdjustShieldDistribution,
    WeaponInfo,
    ShipInfo,
    Map,
    Paused,
    Simulation,
    Replay,
    PostBattle,
    ExtendedDialogue
}
