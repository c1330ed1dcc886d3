/*
 * Input state that hides the command buttons, comms log button and ship selector on entry and
 * shows them again on exit. It leaves the selected-ship info as it was.
 */
using UnityEngine;

public class InputStateWeaponInfo : InputState
{
    public override void EnterState()
    {
        inputManager.ShowCommandButtons = false;
        inputManager.ShowCommsLogButton = false;
        inputManager.ShowShipSelector = false;
    }
    public override void ExitState()
    {
        inputManager.ShowCommandButtons = true;
        inputManager.ShowCommsLogButton = true;
        inputManager.ShowShipSelector = true;

    }
}
