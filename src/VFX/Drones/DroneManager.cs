/*
 * Tracks a mothership's drones per squadron index: the number still docked, the launched drone
 * objects, and each squadron's GameObject. Configure builds these parallel lists.
 * DetermineSquadronToLaunch, Launch and Dock move drones between docked and launched, adding them
 * to BattleSimulation or removing them. RegisterDeadDrone drops destroyed drones. When a
 * squadron's last launched drone leaves, DeleteSquadron takes the squadron out of the battle.
 * Saving stores object names; Resume defers restoration to OnResumingMission, which finds the
 * objects again with GameObject.Find.
 */
using System;
using System.Collections.Generic;
using FullSerializer;
using UnityEngine;

/// <summary>
/// Objects are saved by name. An empty string marks a squadron slot with no object, which keeps
/// indices aligned.
/// </summary>
[fsObject]
public class DroneManagerSaveData
{
    public List<int> Unlaunched;
    public List<List<string>> Launched;
    public List<string> Squadron;
}

[fsObject]
public class DroneManager : EventReceiverBehaviour
{
    /// <summary>
    /// Index i is squadron i. The lists unlaunched, launched and squadron must stay the same
    /// length.
    /// </summary>
    List<int> unlaunched;
    List<List<GameObject>> launched;
    /// <summary>
    /// A slot is null until SetSquadronObject assigns one, or when the object was not found on
    /// resume.
    /// </summary>
    List<GameObject> squadron;
    /// <summary>
    /// Held from Resume until OnResumingMission consumes it.
    /// </summary>
    DroneManagerSaveData saveData;

    [fsIgnore]
    public ShipInfo Mothership
    {
        get;
        set;
    }

    void Awake()
    {
        Mothership = GetComponent<ShipInfo>();
    }

    public DroneManagerSaveData GetSaveData()
    {
        DroneManagerSaveData saveData = new DroneManagerSaveData();

        // The list itself is stored, so later changes to unlaunched also appear in this save
        // object.
        saveData.Unlaunched = unlaunched;

        saveData.Launched = new List<List<string>>();

        foreach (List<GameObject> gol in launched)
        {
            List<string> names = new List<string>();
            foreach (GameObject go in gol)
                names.Add(go.name);
            saveData.Launched.Add(names);
        }

        saveData.Squadron = new List<string>();

        foreach (GameObject go in squadron)
        {
            if (go != null)
                saveData.Squadron.Add(go.name);
            else
                saveData.Squadron.Add(string.Empty);
        }

        return saveData;
    }

    public void Resume(DroneManagerSaveData saveData)
    {
        // Only the data is stored now; object lookups wait for the resume event.
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnResumingMission, this);
        this.saveData = saveData;
    }

    public override void OnResumingMission()
    {
        unlaunched = saveData.Unlaunched;

        // Squadrons
        squadron = new List<GameObject>();

        foreach (string name in saveData.Squadron)
        {
            if (!string.IsNullOrEmpty(name))
            {
                // A null result is still added so that squadron indices keep lining up with the
                // saved launched lists.
                GameObject go = GameObject.Find(name);
                squadron.Add(go);
                if (go != null)
                {
                    ShipInfo ship = go.GetComponent<ShipInfo>();
                    ship.Mothership = Mothership;
                    // Reattaches the restored squadron to its mothership's active list.
                    Mothership.ActiveSquadrons.Add(ship);
                }
            }
            else
                squadron.Add(null);
        }

        // Launched
        launched = new List<List<GameObject>>();

        // i pairs each saved launched list with squadron[i], so the saved Launched and Squadron
        // lists must have matching counts.
        int i = 0;
        foreach (List<string> names in saveData.Launched)
        {
            DroneSquadron droneSquadron = null; 

            if (squadron[i] != null) // might not have any launched
            {
               droneSquadron = squadron[i].GetComponent<DroneSquadron>();
            }

            // If the slot has no squadron object, the drones below get a null Squadron.
            if (droneSquadron != null)
                droneSquadron.DroneManager = this;                              // initialize DroneManager (already launched)

            List<GameObject> gos = new List<GameObject>();
            foreach (string name in names)
            {
                if (!string.IsNullOrEmpty(name))
                {
                    GameObject go = GameObject.Find(name);
                    if (go == null)
                    {
                        Debug.LogWarning("Drone not found when restoring! : " + name);
                        // A missing drone is skipped, so the restored list can be shorter than the
                        // saved one.
                        continue;
                    }
                    ShipInfo ship = go.GetComponent<ShipInfo>();
                    ship.Mothership = Mothership;
                    // already launched
                    DroneMovementAgent dma = go.GetComponent<DroneMovementAgent>();
                    dma.Squadron = droneSquadron;
                    gos.Add(go);
                }
            }
            launched.Add(gos);
            i++;
        }
    }

    public void Configure(int squadrons, int dronesPerSquadron, int available)
    {
        squadron = new List<GameObject>();
        unlaunched = new List<int>();

        for (int i = 0; i < squadrons; i++)
        {
            // Available drones fill squadrons in order. For example, 3 squadrons of 4 with 10
            // available gives 4, 4, 2; once the pool is spent, later squadrons get 0.
            int dronesToUse = dronesPerSquadron <= available ? dronesPerSquadron : available;
            Debug.Log(dronesToUse);
            unlaunched.Add(dronesToUse);
            available -= dronesToUse;
            squadron.Add(null);
        }

        launched = new List<List<GameObject>>();

        for (int i = 0; i < squadrons; i++)
        {
            launched.Add(new List<GameObject>());
        }
    }

    public GameObject GetSquadron(int id)
    {
        if (id >= squadron.Count)
            return null;

        return squadron[id];
    }

    public void SetSquadronObject(int id, GameObject s)
    {
        squadron[id] = s;
    }

    /// <summary>
    /// Picks the squadron with the most docked drones. The strict comparison sends ties to the
    /// lowest index, so [2, 4, 4] gives 1. Returns -1 when all counts are 0 or there are no
    /// squadrons.
    /// </summary>
    public int DetermineSquadronToLaunch()
    {
        int id = 0;
        int count = 0;

        for (int i = 0; i < unlaunched.Count; i++)
        {
            if (unlaunched[i] > count)
            {
                count = unlaunched[i];
                id = i;
            }
        }

        if (count > 0)
            return id;

        return -1;
    }

    public void Launch(int squadronNo, GameObject drone)
    {
        // The index is not range-checked; callers pass a squadron from DetermineSquadronToLaunch.
        unlaunched[squadronNo] = unlaunched[squadronNo] - 1;
        ShipInfo ship = drone.GetComponent<ShipInfo>();
        BattleSimulation.Instance.AddShip(ship);        // add to simulation
        launched[squadronNo].Add(drone);
    }

    public void Dock(GameObject drone)
    {
        ShipInfo ship = drone.GetComponent<ShipInfo>();
        DroneMovementAgent dma = drone.GetComponent<DroneMovementAgent>();
        // The squadron index comes from the drone's DroneSquadron, which must be set.
        int squadronId = dma.Squadron.SquadronId;

        // handle counts
        unlaunched[squadronId]++;
        launched[squadronId].Remove(drone);

        BattleSimulation.Instance.RemoveShip(ship);         // remove form simulation

        // disable squadron
        if (launched[squadronId].Count == 0)
            DeleteSquadron(dma.Squadron);

        // Clean up VFX

        Lifetime l = drone.GetComponent<Lifetime>();
        // The disable is recorded before the drone is deactivated.
        RecorderAgent.Instance.RecordGameObjectLifetimeEvent(l, LifetimeManagegementEvent.Disable);

        // disable
        drone.SetActive(false);
    }

    public int UnlaunchedDronesInSquadron(int squadronId)
    {
        if (squadronId >= 0 && squadronId < unlaunched.Count)
        {
            if (unlaunched[squadronId] > 0)
                return unlaunched[squadronId];
        }
        return 0;
    }

    /// <summary>
    /// With no launched drones this returns Vector3.one, not a computed point.
    /// </summary>
    public Vector3 MidPointOfSquadron(int squadronId)
    {
        if (launched[squadronId].Count == 0)
            return Vector3.one;

        Vector3 mid = Vector3.zero;
        foreach (GameObject go in launched[squadronId])
            mid += go.transform.position;
        // This is the average position; for example, (0,0,0) and (2,0,4) give (1,0,2).
        return (mid / (float)launched[squadronId].Count);
    }

    public void RegisterDeadDrone(GameObject drone)
    {
        // Before Configure or a resume has built the lists, dead drones are ignored.
        if (launched == null)
            return;

        foreach (List<GameObject> l in launched)
        {
            // Only the first list holding the drone is changed, and DronesCount drops only when
            // the drone was found.
            if (l.Remove(drone))
            {
                Mothership.DronesCount--;
                if (l.Count == 0)
                {
                    DroneMovementAgent dma = drone.GetComponent<DroneMovementAgent>();
                    DeleteSquadron(dma.Squadron);
                }
                return;
            }
        }
    }

    /// <summary>
    /// If the squadron is the selected ship, selection moves to the mothership. The squadron is
    /// then removed from the mothership's active list, OnDronesDocked is published with its object,
    /// it is removed from BattleManager and it is deactivated. The mothership is reached through
    /// ds.DroneManager, which must be set.
    /// </summary>
    static void DeleteSquadron(DroneSquadron ds)
    {
        ShipInfo ship = ds.GetComponent<ShipInfo>();
        if (BattleManager.Instance.ActiveShip == ship)
            BattleManager.Instance.SetActiveShip(ds.DroneManager.Mothership.gameObject, false);

        ds.DroneManager.Mothership.ActiveSquadrons.Remove(ship);

        Manager<PubSub>.Instance.Publish(GameEvent.OnDronesDocked, ds.gameObject);
        BattleManager.Instance.RemoveShip(ds.gameObject);
        ds.gameObject.SetActive(false);
    }
}
