using UnityEngine;

/// <summary>
/// Launches a squadron of the ship's drones in the next round, while it has drones left, a squadron free and a
/// working drone bay.
/// </summary>
public class LaunchDronesCommand : MonoBehaviour, IUICommand
{
    public KeyCode shortcut = KeyCode.D;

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
        if (!ship.CanLaunchDrones || ship.DroneLaunchQueued || ship.IsRepairing || ship.DroneLaunchBayDamage >= 0.5f)
        {
            return false;
        }
        if (ship.ActiveSquadrons.Count >= ship.MaxSquadrons)
        {
            return false;
        }

        DroneManager droneManager = ship.GetComponent<DroneManager>();
        if (droneManager == null || droneManager.DetermineSquadronToLaunch() == -1)
        {
            return false;
        }

        battleManager.CreateLaunchDronesCommand(ship);
        return true;
    }
}
