/*
 * Runs the energy-adjustment dialog. EnterState hides the battle HUD pieces and takes the
 * AdjustEnergyUI singleton, PresentUI draws it, and ProcessCommand returns to ChooseAction once
 * the dialog has any result.
 */
using UnityEngine;

public class InputStateAdjustEnergy : InputState
{
    private AdjustEnergyUI adjustEnergyUI;

    public override void EnterState()
    {
        adjustEnergyUI = AdjustEnergyUI.Instance;

        inputManager.ShowCommandButtons = false;
        inputManager.ShowDialogueUI = false;
        inputManager.ShowShipSelector = false;
        inputManager.ShowCommsLogButton = false;
    }

    public override void ProcessCommand(InputCommandData command)
    {
        if (adjustEnergyUI.Result != DialogResult.None)
        {
            inputManager.SetState(InputContext.ChooseAction);
            // Skips the next command so the input that closed the dialog is not also handled by
            // ChooseAction.
            inputManager.IgnoreNextCommand = true;
        }
    }

    public override void PresentUI()
    {
        adjustEnergyUI.PresentUI();
    }
}
