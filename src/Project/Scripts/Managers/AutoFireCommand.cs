using UnityEngine;

/// <summary>
/// Orders the ship's weapons to fire at will (each at the enemy its autofire preference picks) from the next round.
/// </summary>
public class AutoFireCommand : MonoBehaviour, IUICommand
{
    public KeyCode shortcut = KeyCode.A;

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
        if (ship.PendingWeaponMode == WeaponMode.AutoFire)
        {
            return false;
        }

        BattleManager.Instance.CreateAutoFireCommand(ship);
        return true;
    }
}
