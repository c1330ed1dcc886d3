/// <summary>
/// The sound effects that AudioManager plays.
/// </summary>
public enum AudioEffectType
{
    MenuSelectOption,
    MenuCancelOption,
    BattleCommand,
    SelectTarget,
    CancelSelectTarget,
    AdjustEnergyStart,
    AdjustEnergyExit,
    DialogTextStart,
    DialogTextNext
}
