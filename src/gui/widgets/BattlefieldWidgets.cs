/*
 * Tracks which ships are targeted by pending missile fire and keeps one overlay object per
 * targeted ship, shared by every launcher aiming at it. Launchers register to get a widget id and
 * may later cancel, while missile detonation and ship destruction arrive through the PubSub
 * subscriptions made in Start. An overlay is destroyed when its last launcher leaves or its target
 * dies, and overlays are hidden while the simulation runs and shown again when it ends.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class BattlefieldWidgets : EventReceiverBehaviour
{
    public static BattlefieldWidgets Instance;

    public Texture2D missileIcon;
    public FloatRange scaleRange;
    public FloatRange iconSizeRange;
    public GameObject missileTargetOverlayPrefab;

    public GameObject missileAreaObject;

    /// <summary>
    /// Static, so ids keep rising across instances; it starts at 1, so 0 never names a tracked
    /// target.
    /// </summary>
    private static int NextId = 1;

    private class TrackedMissile
    {
        public int WidgetId;
        public ShipInfo target;
        public List<MissileLauncher> missileLauncher;
        public GameObject overlay;
    }

    private List<TrackedMissile> missileTargets;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnStartSimulation, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnEndSimulation, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnMissileDetonate, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnShipDestroyed, this);
        // The list is created only here, so registering before Start would find it null.
        missileTargets = new List<TrackedMissile>();
    }

    void OnDestroy()
    {
        if (Manager<PubSub>.Exists)
        {
            Manager<PubSub>.Instance.Unsubscribe(this);
        }
    }

    public int RegisterMissileTarget(MissileLauncher launcher, ShipInfo target)
    {
        int id = 0;
        // Lookup is by target, so a second launcher on the same ship reuses its entry and id.
        TrackedMissile tm = missileTargets.Where(x => x.target == target).FirstOrDefault();
        if (tm == null)
        {
            tm = new TrackedMissile();
            tm.target = target;
            id = NextId++;
            tm.WidgetId = id;
            tm.missileLauncher = new List<MissileLauncher>();
            tm.overlay = GameObject.Instantiate(missileTargetOverlayPrefab) as GameObject;
            AnimatedOverlay overlay = tm.overlay.GetComponent<AnimatedOverlay>();
            overlay.target = target.transform;
            missileTargets.Add(tm);
        }
        else
        {
            id = tm.WidgetId;
        }
        // Launchers are kept in a list, so one launcher registered twice needs two removals before
        // the overlay goes.
        tm.missileLauncher.Add(launcher);

        return id;
    }

    public void CancelMissileFire(MissileLauncher launcher, int widgetId)
    {
        Debug.Log("Cancel widget " + widgetId);
        TrackedMissile tm = missileTargets.Where(x => x.WidgetId == widgetId).FirstOrDefault();
        if (tm != null)
        {
            tm.missileLauncher.Remove(launcher);
            if (tm.missileLauncher.Count == 0)
            {
                Destroy(tm.overlay);
                missileTargets.Remove(tm);
            }
        }
    }

    public override void OnMissileDetonate(Missile m)
    {
        Debug.Log("Missile detonate with id " + m.WidgetId);
        TrackedMissile tm = missileTargets.Where(x => x.WidgetId == m.WidgetId).FirstOrDefault();
        if (tm != null)
        {
            // Detonation releases only the launcher that fired; the overlay stays while other
            // launchers still aim at the target.
            tm.missileLauncher.Remove(m.Launcher);
            if (tm.missileLauncher.Count == 0)
            {
                Destroy(tm.overlay);
                missileTargets.Remove(tm);
            }
        }
    }

    public override void OnShipDestroyed(ShipDestroyedEventArgs e)
    {
        ShipInfo ship = e.Victim;
        // Ship destruction drops the entry at once, whatever launchers remain in it.
        TrackedMissile tm = missileTargets.Where(x => x.target == ship).FirstOrDefault();
        if (tm != null)
        {
            Destroy(tm.overlay);
            missileTargets.Remove(tm);
        }
    }


    public override void OnStartSimulation()
    {
        foreach (TrackedMissile tm in missileTargets)
        {
            tm.overlay.SetActive(false);
        }
    }

    public override void OnEndSimulation()
    {
        foreach (TrackedMissile tm in missileTargets)
        {
            tm.overlay.SetActive(true);
        }
    }
}
