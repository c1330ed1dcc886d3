/// <summary>
/// Who plays a team: the person at the keyboard (the default) or the computer.
/// </summary>
public enum PlayerType
{
    Human,
    CPU
}
