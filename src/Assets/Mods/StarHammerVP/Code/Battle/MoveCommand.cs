using UnityEngine;

/// <summary>
/// The move command of a ship that the player steers: gives the ship its default course for the round, straight
/// ahead at its speed and destination height (BattleManager sets it at the start of each planning phase); the player
/// then drags the ship's ghost to change it.
/// </summary>
public class MoveCommand : MonoBehaviour, IUICommand
{
    public KeyCode shortcut = KeyCode.None;

    public KeyCode Shortcut
    {
        get { return shortcut; }
    }

    public bool DoCommand()
    {
        ShipInfo ship = GetComponentInParent<ShipInfo>();
        if (ship == null || !ship.IsAlive || ship.IsNavigationOffline || ship.MovementAgent == null)
        {
            return false;
        }

        ship.MovementAgent.Path.CreateDefault(ship);
        ship.MovementAgent.HasPath = ship.MovementAgent.Path.PointsCount > 0;
        return ship.MovementAgent.HasPath;
    }
}
