using UnityEngine;

/// <summary>
/// Starts repairs (the ship sends out its repairbots from the next round) or stops them: a repair still pending is
/// simply withdrawn, repairs under way are stopped with a StopRepairs command (once).
/// </summary>
public class RepairCommand : MonoBehaviour, IUICommand
{
    public KeyCode shortcut = KeyCode.R;

    public KeyCode Shortcut
    {
        get { return shortcut; }
    }

    public bool DoCommand()
    {
        ShipInfo ship = UICommand.PlanningShip(this);
        BattleManager battleManager = BattleManager.Instance;
        if (ship == null)
        {
            return false;
        }

        if (ship.IsRepairing)
        {
            if (!ship.PendingRepairs)
            {
                return false;
            }
            battleManager.CreateStopRepairsCommand(ship);
            return true;
        }

        if (ship.PendingRepairs)
        {
            ship.PendingRepairs = false;
            return true;
        }

        if (!ship.CanDoRepairs || ship.MissilesLaunched > 0)
        {
            return false;
        }

        ship.PendingRepairs = true;
        ship.Moved = true;
        return true;
    }
}
