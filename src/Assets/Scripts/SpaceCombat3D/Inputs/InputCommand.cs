/// <summary>
/// The mouse command that InputManager reads each frame and hands to the current InputState.
/// </summary>
public enum InputCommand
{
    None,
    LeftStartDrag,
    LeftClick,
    RightClick
}
