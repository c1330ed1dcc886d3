using UnityEngine;

/// <summary>
/// A command component on a ship that the player can give from the battle UI or with its shortcut key.
/// </summary>
public interface IUICommand
{
    /// <summary>
    /// The key that gives the command (KeyCode.None for none).
    /// </summary>
    KeyCode Shortcut { get; }

    /// <summary>
    /// Gives the command; returns whether it was taken.
    /// </summary>
    bool DoCommand();
}

/// <summary>
/// What the ships' command components share.
/// </summary>
public static class UICommand
{
    /// <summary>
    /// The ship that a command component sits on, when it can take orders (alive, in the battle's planning phase); else null.
    /// </summary>
    public static ShipInfo PlanningShip(Component command)
    {
        ShipInfo ship = command.GetComponentInParent<ShipInfo>();
        BattleManager battleManager = BattleManager.Instance;
        return ship != null && ship.IsAlive && battleManager != null && battleManager.Phase == BattlePhase.Planning ? ship : null;
    }
}
