/*
 * Holds one drone squadron's battery and state flags, and keeps the squadron object at its drones'
 * midpoint. Each end of simulation in which the squadron is not recalled uses one battery.
 * Reaching zero, or the mothership being destroyed, triggers DisableAll: every child drone drifts
 * and its trail is hidden. Drifting is then set, and BeginLaunch will no longer refill the
 * batteries.
 */
using System;
using System.Collections.Generic;
using FullSerializer;
using UnityEngine;

[fsObject]
public class DroneSquadron : EventReceiverBehaviour
{
    public float MaxBatteries;
    public List<GameObject> Drones;
    /// <summary>
    /// Index into the owning DroneManager's per-squadron lists.
    /// </summary>
    public int SquadronId { get; set; }
    public DroneManager DroneManager { get; set; }      // optimization
    public float BatteriesRemaining { get; set; }
    public bool Recalled { get; set; }
    public bool Drifting { get; set; }			        // Drifting is "unrecoverably disabled"

    void Awake()
    {
        Drifting = false;
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnEndSimulation, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnShipDestroyed, this);
        Drones = new List<GameObject>();
    }

    void OnDestroy()
    {
        if (Manager<PubSub>.Exists)
            Manager<PubSub>.Instance.Unsubscribe(this);
    }


    /// <summary>
    /// Starting a launch clears the recall and refills the batteries, unless the squadron is
    /// drifting.
    /// </summary>
    public void BeginLaunch()
    {
        if (!Drifting)
        {
            Recalled = false;
            BatteriesRemaining = MaxBatteries;
        }
    }

    public void DisableAll()
    {
        ShipInfo ship = GetComponent<ShipInfo>();

        if (ship != null)
        {
            foreach (var child in ship.Children)
            {
                if (child != null)
                {
                    DroneMovementAgent dma = child.GetComponent<DroneMovementAgent>();
                    dma.Drift();
                    Trail trail = child.GetComponentInChildren<Trail>();
                    if (trail != null)
                    {
                        trail.enabled = false;
                        LineRenderer lr = trail.GetComponent<LineRenderer>();
                        if (lr != null)
                            lr.enabled = false;
                    }
                }
            }
        }

        Drifting = true;
    }

    public override void OnShipDestroyed(ShipDestroyedEventArgs e)
    {
        // DroneManager must be assigned before any ship-destroyed event reaches this squadron.
        if (e.Victim == DroneManager.Mothership)
        {
            DisableAll();
        }
    }

    public override void OnEndSimulation()
    {
        if (Recalled == false)
        {
            // For example, MaxBatteries 3 disables the squadron at the end of the third simulation
            // without a recall after launch.
            BatteriesRemaining--;
            if (BatteriesRemaining <= 0.0f)
                DisableAll();
        }
    }

    void LateUpdate()
    {
        // LateUpdate runs after the frame's Update calls, so the midpoint reflects drone positions
        // from this frame.
        if (DroneManager != null)
            transform.position = DroneManager.MidPointOfSquadron(SquadronId);
    }
}
