/*
 * After the battle, hides the ship selector, ship info and command buttons. The comms log button
 * and post-battle panel appear only when postBattleUI reports success, and ExitState hides the
 * panel.
 */
using UnityEngine;

/// <summary>
/// InputState for after the battle has ended
/// </summary>
public class InputStatePostBattle : InputState
{

    public CalriVik.StarHammerVP.PostBattleUI postBattleUI;

    public override void EnterState()
    {
        base.EnterState();
        inputManager.ShowShipSelector = false;
        inputManager.ShowSelectedShipInfo = false;
        inputManager.ShowCommandButtons = false;
        inputManager.ShowCommsLogButton = postBattleUI.Succeeded;
        if (postBattleUI.Succeeded)
            postBattleUI.Visible = true;
    }

    public override void ExitState()
    {
        postBattleUI.Visible = false;
    }
}
