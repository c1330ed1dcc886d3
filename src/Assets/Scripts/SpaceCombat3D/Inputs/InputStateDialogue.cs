using UnityEngine;

/// <summary>
/// Input state where conversatons are allowed but nothing else which might use input events.
/// </summary>
public class InputStateDialogue : InputState
{
    public override void EnterState()
    {
        inputManager.ShowCommsLogButton = false;
        inputManager.ShowCommandButtons = false;
        // AllowInput is static, so input stays off everywhere until ExitState turns it back on.
        InputManager.AllowInput = false;
    }

    public override void ExitState()
    {
        InputManager.AllowInput = true;
    }
}
