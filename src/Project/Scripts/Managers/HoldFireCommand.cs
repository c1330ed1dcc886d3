using UnityEngine;

/// <summary>
/// Orders the ship (or drone squadron) to hold fire from the next round.
/// </summary>
public class HoldFireCommand : MonoBehaviour, IUICommand
{
    public KeyCode shortcut = KeyCode.H;

    public KeyCode Shortcut
    {
        get { return shortcut; }
    }

    public bool DoCommand()
    {
        ShipInfo ship = UICommand.PlanningShip(this);
        if (ship == null)
        {
            return false;
        }
        if (ship.PendingWeaponMode == WeaponMode.HoldFire)
        {
            return false;
        }

        BattleManager.Instance.CreateHoldFireCommand(ship);
        return true;
    }
}
