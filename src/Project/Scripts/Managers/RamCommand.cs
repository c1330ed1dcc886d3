using System.Linq;
using UnityEngine;

/// <summary>
/// Ramming: the player picks an enemy in the ship's movement arc (nearest its bow first); next round the ship holds
/// fire and drives at it on its ram boosters.
/// </summary>
public class RamCommand : MonoBehaviour, IUICommand, ITargetSelectedCallback
{
    public KeyCode shortcut = KeyCode.X;

    public KeyCode Shortcut
    {
        get { return shortcut; }
    }

    public bool DoCommand()
    {
        ShipInfo ship = UICommand.PlanningShip(this);
        BattleManager battleManager = BattleManager.Instance;
        if (ship == null || battleManager.ActiveShip != ship)
        {
            return false;
        }
        if (ship.IsProxy || ship.IsNavigationOffline || ship.IsRepairing || ship.MissilesLaunched > 0 || ship.EngineDamage >= 1f)
        {
            return false;
        }

        ShipInfo[] targets = battleManager.GetPotentialRamTargets(ship).Where(x => x.IsAlive && !x.IsProxy).ToArray();
        if (targets.Length == 0)
        {
            return false;
        }

        battleManager.SelectRamTarget(targets[0], targets, this);
        return true;
    }

    public void TargetSelected(ShipInfo target, int quantity)
    {
        ShipInfo ship = GetComponentInParent<ShipInfo>();
        if (ship != null && target != null)
        {
            BattleManager.Instance.CreateRamCommand(ship, target);
        }
    }

    public void TargetSelectionCancelled()
    {
    }
}
