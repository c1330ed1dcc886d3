/*
 * Launches a repair bot from the ship every 24 ticks while it is damaged, finishing once life is
 * full or a launch leaves no bots; the counter starts at zero, so the first launch comes on the
 * 24th damaged tick.
 */
using UnityEngine;

public class RepairCommandExecutor : IBattleCommandExecutor
{
    private int repairCounter;
    private int repairTime;

    public RepairCommandExecutor(ShipInfo ship)
    {
        Ship = ship;
        repairTime = 24;
    }

    public bool Complete { get; set; }

    public ShipInfo Ship { get; set; }

    public void Tick()
    {
        if (Ship.LifePoints == Ship.MaxLifePoints)
        {
            Complete = true;
        }
        else
        {
            repairCounter++;
            if (repairTime == repairCounter)
            {
                repairCounter = 0;
                Ship.LaunchRepairbot();
                if (Ship.AvailableRepairbots == 0)
                {
                    Complete = true;
                }
            }
        }
    }

    public void Cancel()
    {
    }
}
