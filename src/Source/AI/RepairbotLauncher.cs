/*
 * Gives a ship a damageable launch point that spawns repair drones bound to the parent ShipInfo
 * and can send all of that ship's drones drifting away.
 */
using System.Linq;
using UnityEngine;

public class RepairbotLauncher : MonoBehaviour
{
    Health health;
    ShipInfo ship;
    public float damagePoints = 20;

    public Health Health
    {
        get
        {
            return health;
        }
    }

    private void Awake()
    {
        this.health = GetComponent<Health>();
        if ( this.health == null )
        {
            this.health = this.gameObject.AddComponent<Health>();
        }
        // Health starts full at damagePoints, which is 20 unless set otherwise on the component.
        this.health.CurrentHealth = this.health.MaxHealth = this.damagePoints;

        this.ship = this.GetComponentInParent<ShipInfo>();
    }

    /// <summary>
    /// Launch a repairbot
    /// </summary>
    public void Launch()
    {
        Debug.Log( ship.name + " is launching a repairbot" );
        GameObject drone = ShipFactory.Instance.CreateRepairbot( this.transform.position, this.transform.rotation );

        var repairbot = drone.GetComponent<Repairbot>();
        repairbot.Ship = ship;
    }

    public void Terminate()
    {
        // Scans every Repairbot in the scene and keeps those serving this ship, so drones from
        // other launchers on the same ship are terminated too.
        var repairbots = GameObject.FindObjectsOfType<Repairbot>()
            .Where(x => x.Ship == this.ship);

        if (repairbots.Count() > 0)
        {
            foreach ( var repairbot in repairbots )
            {
                repairbot.Terminate();
            }
        }
    }
}
