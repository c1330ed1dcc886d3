/*
 * DoCommand places a 3D cursor ahead of the ship and registers this object as the callback.
 * LocationChanged tells the cursor whether a point lies within maxRange of the ship.
 * LocationSelected repeats that test, queues the countermeasure command and spawns a marker tied
 * to the ship.
 */
using UnityEngine;

/// <summary>
/// Countermeasures: the player places the point (within maxRange of the ship) that the ship's countermeasures are
/// fired at this round, marked by a countermeasure marker until the simulation starts.
/// </summary>
public class AntiMissileCountermeasuresCommand : MonoBehaviour, IUICommand, I3DLocationSelectedCallback
{
    public KeyCode shortcut = KeyCode.C;
    public float maxRange = 100f;
    // size of the 3D cursor
    public float cursorSize = 1f;

    public KeyCode Shortcut
    {
        get { return shortcut; }
    }

    public bool DoCommand()
    {
        ShipInfo ship = UICommand.PlanningShip(this);
        BattleManager battleManager = BattleManager.Instance;
        if (ship == null || InputManager.Instance == null)
        {
            return false;
        }
        if (!ship.CanFireCountermeasures)
        {
            return false;
        }

        // The cursor starts just outside the ship's exclusion zone but within range. A radius of
        // 20 gives 20 * 2 + 10 = 50, under a maxRange of 100. A radius of 60 would give 130, which
        // is capped to 100.
        float distance = Mathf.Min(maxRange, ship.CollisionExclusionZoneRadius * 2f + 10f);
        Vector3 start = Grid.Snap(ship.transform.position + ship.transform.forward * distance);
        // Resetting y keeps the starting cursor at the ship's own height, whatever the snap does
        // to it.
        start.y = ship.transform.position.y;
        InputManager.Instance.SelectTargetLocation(start, this, cursorSize);
        return true;
    }

    public bool LocationChanged(Vector3 target)
    {
        // Distance is measured from the ShipInfo above this component in the hierarchy. A missing
        // ship makes every point out of range.
        ShipInfo ship = GetComponentInParent<ShipInfo>();
        return ship != null && Vector3.Distance(ship.transform.position, target) <= maxRange;
    }

    public void LocationSelected(Vector3 target)
    {
        ShipInfo ship = GetComponentInParent<ShipInfo>();
        // Range is checked again on selection, so a point beyond maxRange is dropped without a
        // command or a marker.
        if (ship == null || !LocationChanged(target))
        {
            return;
        }

        BattleManager.Instance.CreateAntiMissileCounterMeasuresCommand(ship, target);

        if (ShipFactory.Instance != null && ShipFactory.Instance.CountermeasureMarkerPrefab != null)
        {
            // A marker is spawned only after the command is queued. If the prefab lacks a
            // CountermeasureMarker, it is still placed but is not linked to the ship.
            GameObject markerObject = Instantiate(ShipFactory.Instance.CountermeasureMarkerPrefab, target, Quaternion.identity) as GameObject;
            CountermeasureMarker marker = markerObject.GetComponent<CountermeasureMarker>();
            if (marker != null)
            {
                marker.Ship = ship;
            }
        }
    }
}
