/*
 * Input state that hides the command buttons, comms log button, selected-ship info and ship
 * selector on entry and shows all four again on exit. It handles no commands and draws no UI of
 * its own.
 */
using UnityEngine;

[RequireComponent(typeof(InputManager))]
public class InputStateShipInfo : InputState 
{	
    public InputStateShipInfo()
    {
    }

	public override void EnterState()
	{
		inputManager.ShowCommandButtons = false;
		inputManager.ShowCommsLogButton = false;
        inputManager.ShowSelectedShipInfo = false;
        inputManager.ShowShipSelector = false;
	}
	
    public override void ProcessCommand(InputCommandData command)
    {
	}
	
	public override void PresentUI () {
    }
    
    public override void ExitState()
    {
        inputManager.ShowCommandButtons = true;
        inputManager.ShowCommsLogButton = true;
        inputManager.ShowSelectedShipInfo = true;
        inputManager.ShowShipSelector = true;
    }
}
