/*
 * DoCommand checks that the ship is the active one, may fire, is not repairing and has a working
 * launcher. It then starts target selection using the guidance of that launcher's armed missile.
 * TargetSelected caps the requested count by this round's allowance and the ship's stock, then
 * queues one command per missile, spread over the working launchers sorted by distance to the
 * target.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// Missile fire: the player picks an enemy ship (with the guidance of the ship's missiles) and how many missiles to
/// fire at it this round; each missile is queued from a working launcher, the launchers nearest the target first.
/// </summary>
public class FireMissileCommand : MonoBehaviour, IUICommand, ITargetSelectedCallback
{
    public KeyCode shortcut = KeyCode.M;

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
        if (!ship.CanFireMissile || ship.IsRepairing)
        {
            return false;
        }

        // Only the first working launcher's armed missile type decides the guidance used for
        // target selection.
        MissileLauncher launcher = WorkingLaunchers(ship).FirstOrDefault();
        if (launcher == null || ShipFactory.Instance == null)
        {
            return false;
        }

        MissileGuidanceType guidance = ShipFactory.Instance.GetMissileGuidanceType(launcher.ArmedMissileType);
        battleManager.StartSelectMissileTarget(guidance, this, ship.Faction, ship.PendingWeaponTarget);
        return true;
    }

    public void TargetSelected(ShipInfo target, int quantity)
    {
        ShipInfo ship = GetComponentInParent<ShipInfo>();
        if (ship == null || target == null)
        {
            return;
        }

        // Example: MissilesPerRound 4, MissilesLaunched 1 and Missiles 10 give available 3, so a
        // request for 5 fires 3. A count of 0 or less skips the loop.
        int available = Mathf.Min(ship.MissilesPerRound - ship.MissilesLaunched, ship.Missiles);
        int count = Mathf.Min(quantity, available);
        MissileLauncher[] launchers = WorkingLaunchers(ship)
            .OrderBy(x => Vector3.Distance(x.transform.position, target.transform.position))
            .ToArray();
        // If no launcher is working when the target is chosen, nothing is queued and
        // MissilesLaunched is unchanged.
        if (launchers.Length == 0)
        {
            return;
        }

        for (int i = 0; i < count; i++)
        {
            MissileLaunchSettings settings = new MissileLaunchSettings();
            // Launchers are reused by wrapping around: 3 missiles over 2 launchers go nearest,
            // farther, nearest.
            settings.Launcher = launchers[i % launchers.Length];
            settings.TargetShip = target;
            if (BattlefieldWidgets.Instance != null)
            {
                settings.BattlefieldWidgetId = BattlefieldWidgets.Instance.RegisterMissileTarget(settings.Launcher, target);
            }
            BattleManager.Instance.CreateFireMissileCommand(settings);
            // Each queued missile is counted here, which lowers the allowance for another
            // selection in the same round. Missiles itself is not decremented in this code.
            ship.MissilesLaunched++;
        }
    }

    public void TargetSelectionCancelled()
    {
    }

    private static MissileLauncher[] WorkingLaunchers(ShipInfo ship)
    {
        if (ship.MissileLaunchers == null)
        {
            return new MissileLauncher[0];
        }
        // A launcher counts as working only if it exists, has a Health component and that Health
        // is alive.
        return ship.MissileLaunchers.Where(x => x != null && x.Health != null && x.Health.IsAlive).ToArray();
    }
}
