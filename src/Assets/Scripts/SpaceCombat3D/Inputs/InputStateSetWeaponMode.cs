using UnityEngine;

/// <summary>
/// player is changing fire modes of ship weapons.
/// </summary>
public class InputStateSetWeaponMode : InputState
{
    private ShipInfo activeShip;
    public override void EnterState()
    {
        inputManager.ShowShipSelector = false;
        // Taken on entry, so the buttons keep showing this ship even if the active ship changes
        // later.
        activeShip = BattleManager.Instance.ActiveShip;
    }

    public override void PresentUI()
    {
        GUIEx.BeginScaling(1920, 1080);
        inputManager.DrawFireModeButtons(activeShip);
        GUIEx.EndScaling();
    }

}
