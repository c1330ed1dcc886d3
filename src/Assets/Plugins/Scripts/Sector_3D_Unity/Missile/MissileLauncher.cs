/*
 * Gives a ship's missile launcher its own Health and finds the owning ShipInfo on the root object.
 * Under opt-in serialization only damagePoints, the sole fsProperty, is serialized.
 */
using UnityEngine;
using System;
using FullSerializer;

[fsObject(MemberSerialization = fsMemberSerialization.OptIn)]
public class MissileLauncher : MonoBehaviour, I3DLocationSelectedCallback
{
    [fsProperty]
    public float damagePoints = 20;

    public MissileType ArmedMissileType;



    ShipInfo ship;
    Health health;
    public ShipInfo Ship
    {
        get { return ship; }
    }

    public Health Health
    {
        get { return health; }
    }

    void Awake()
    {
        health = GetComponent<Health>();

        if (health == null)
        {
            health = gameObject.AddComponent<Health>();
        }

        // Current and maximum health both start at damagePoints, 20 by default.
        health.CurrentHealth = health.MaxHealth = damagePoints;
    }

    void Start()
    {
        // Ship stays null until Start runs.
        ship = transform.root.GetComponent<ShipInfo>();

        if (ship == null)
        {
            Debug.LogError("MissileLauncher cannot find ShipInfo " + transform.root.name);
        }
    }

    [Obsolete]
    public bool LocationChanged(Vector3 target)
    {
        return true;
    }

    [Obsolete]
    public void LocationSelected(Vector3 target)
    {
        // Only the launcher is set on the settings; the ship's launch counter rises as the command
        // is created.
        MissileLaunchSettings settings = new MissileLaunchSettings();
        settings.Launcher = this;

        BattleManager.Instance.CreateFireMissileCommand(settings);
        ship.MissilesLaunched++;
    }
}
