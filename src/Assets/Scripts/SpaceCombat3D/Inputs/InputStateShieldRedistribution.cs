/*
 * Shows ShieldBalanceUI for moving power between shields, and that UI calls back OnDone or
 * OnCancel. Escape and Return do the same. Done applies the changes before hiding, while Cancel
 * only hides. Both return to ChooseAction and ignore the next command.
 */
using UnityEngine;


/// <summary>
/// player is moving power between shields
/// </summary>
public class InputStateShieldRedistribution : InputState
{
    public ShieldBalanceUI shieldBalanceUI;

    protected override void Awake()
    {
        base.Awake();
        shieldBalanceUI.InputStateController = this;
    }

    public override void EnterState()
    {
        shieldBalanceUI.Show = true;
        // Logs a ShieldBalance design event through GA.API each time the state is entered.
        GA.API.Design.NewEvent("ShieldBalance");
        inputManager.ShowCommandButtons = false;
        inputManager.ShowCommsLogButton = false;
        inputManager.ShowShipSelector = false;
    }

    public override void ProcessCommand(InputCommandData command)
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            OnCancel();
        }
        if (Input.GetKeyDown(KeyCode.Return))
        {
            OnDone();
        }
    }

    public void OnDone()
    {
        shieldBalanceUI.Apply();
        shieldBalanceUI.Show = false;
        inputManager.SetState(InputContext.ChooseAction);
        // Skips the next command so the key or click that closed the panel is not handled again by
        // ChooseAction.
        inputManager.IgnoreNextCommand = true;
    }

    public void OnCancel()
    {
        shieldBalanceUI.Show = false;
        inputManager.SetState(InputContext.ChooseAction);
        inputManager.IgnoreNextCommand = true;
    }
}
