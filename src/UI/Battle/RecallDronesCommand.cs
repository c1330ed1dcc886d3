/*
 * Sets Recalled on the parent DroneSquadron and turns on Docking for the DroneMovementAgent of
 * each living child ship of the parent ShipInfo. It returns false and changes nothing when either
 * parent component is missing or the squadron is already recalled or drifting.
 */
using UnityEngine;

/// <summary>
/// Command of a drone squadron: recalls its drones, which fly back and dock with their mothership.
/// </summary>
public class RecallDronesCommand : MonoBehaviour, IUICommand
{
    public KeyCode shortcut = KeyCode.None;

    public KeyCode Shortcut
    {
        get { return shortcut; }
    }

    public bool DoCommand()
    {
        ShipInfo squadronShip = GetComponentInParent<ShipInfo>();
        DroneSquadron squadron = GetComponentInParent<DroneSquadron>();
        if (squadronShip == null || squadron == null || squadron.Recalled || squadron.Drifting)
        {
            return false;
        }

        // Recalled is set before the loop, so any later call is refused even when no child had an
        // agent.
        squadron.Recalled = true;
        if (squadronShip.Children != null)
        {
            foreach (ShipInfo drone in squadronShip.Children)
            {
                if (drone == null || !drone.IsAlive)
                {
                    continue;
                }
                DroneMovementAgent movement = drone.GetComponent<DroneMovementAgent>();
                if (movement != null)
                {
                    movement.Docking = true;
                }
            }
        }
        return true;
    }
}
