using UnityEngine;

/// <summary>
/// Targeted fire: the player picks one enemy ship and the ship's weapons fire only at it from the next round.
/// </summary>
public class SelectTargetCommand : MonoBehaviour, IUICommand, ITargetSelectedCallback
{
    public KeyCode shortcut = KeyCode.T;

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
        if (battleManager.GetAllNonAllyShips(ship.Faction).Length == 0)
        {
            return false;
        }

        battleManager.StartSelectFireTarget(this);
        return true;
    }

    public void TargetSelected(ShipInfo target, int quantity)
    {
        ShipInfo ship = GetComponentInParent<ShipInfo>();
        if (ship != null && target != null)
        {
            BattleManager.Instance.CreateTargetEnemyCommand(ship, target);
        }
    }

    public void TargetSelectionCancelled()
    {
        BattleManager.Instance.CancelSelectFireTarget();
    }
}
