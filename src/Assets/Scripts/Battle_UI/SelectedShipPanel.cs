/*
 * Shows the battle's active ship in a HUD panel: title, captain, insignia, missile or
 * countermeasure counter, repair and drone icons, per-system health widgets, weapon widgets and
 * one control panel per active drone squadron. A ship change that arrives through PubSub
 * repopulates everything. Damage and drone-docking events refresh only the matching parts, and
 * only for the ship last received. Each frame, Update polls BattleManager's active ship and
 * redraws the missile, repair and drone pieces only when the matching cached last* value has
 * changed. It also moves a red highlight ring onto the weapon whose widget is under the UI cursor.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SelectedShipPanel : EventReceiverBehaviour
{
    public Color shieldHealthyColor;
    public Color shieldEmptyColor;
    public Color shieldDeadColor;

    public Color healthGoodColor;
    public Color healthAvgColor;
    public Color healthBadColor;
    public Color healthLabelColor;
    public Color healthNAColor;

    public UIPanel			basePanel;

    public ShipSystemHealthWidget hullHealth;
    public ShipSystemHealthWidget propulsionHealth;
    public ShipSystemHealthWidget repairsHealth;
    public ShipSystemHealthWidget missileBayHealth;
    public ShipSystemHealthWidget countermeasureHealth;
    public ShipSystemHealthWidget droneBayHealth;

    public UILabel			shipNameLabel;
    public UILabel			captainNameLabel;
    public UILabel			captainLevelLabel;
    public UITexture        insigniaIcon;
    public UILabel			missilesLabel;
    public UILabel			missilesAvailableLabel;
    public UILabel			droneStatusLabel;

    public WeaponWidget[]   weapons;

    public UIGrid           droneSquadronTable;

    public GameObject       droneControlPanel;

    public UITexture			missileTargetedIcon;
    public UITexture			repairsIcon;
    public UITexture			droneIcon;

    public Texture2D noMissileTargettedTexture;
    public Texture2D missileTargettedTexture;
    public Texture2D noCountermeasuresTexture;
    public Texture2D countermeasuresTexture;
    public Texture2D noDronesTexture;
    public Texture2D dronesTexture;
    public Texture2D repairInactiveTexture;
    public Texture2D repairActiveTexture;

    public Texture2D[] insigniaTextures;

    private TextRepository generalStrings;
    private bool visible;

    private string shipTitle;
    private int weaponsCount;
    private string captainLevel;
    private string countermeasuresLabel;
    private ShipInfo activeShip;

    /// <summary>
    /// Drone control panels made by CreateDroneControlPanel. Each UpdateDrones call destroys and
    /// clears them before rebuilding, and Visible toggles them along with the base panel.
    /// </summary>
    private List<GameObject> dronePanels = new List<GameObject>();
    private bool lastRepairs;
    private bool lastDrones;
    /// <summary>
    /// Launch count last shown. It starts at -1 so that a ship with zero launched missiles still
    /// gets its first refresh in Update.
    /// </summary>
    private int lastMissiles = -1;
    /// <summary>
    /// The ring sits on the hovered weapon's object. lastHoverObject lets Update rebuild it only
    /// when the hovered UI object changes.
    /// </summary>
    private HighlightRing hoverRing;
    private GameObject lastHoverObject;

    public bool Visible
    {
        get { return visible; }
        set
        {
            visible = value;
            basePanel.gameObject.SetActive(value);
            // The drone panels are toggled here as well, so they follow the panel's visibility.
            if (dronePanels != null && dronePanels.Count > 0)
            {
                foreach (var p in dronePanels)
                {
                    p.SetActive(value);
                }
            }
        }
    }

	// Use this for initialization
	void Start ()
	{
        // The panel reacts to four events, and each one has a matching override below.
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnEndSimulation, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnChangeActiveShip, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnShipDamaged, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnDronesDocked, this);
        generalStrings = RepositoryManager<TextRepository>.Instance.GetRepository("GeneralStrings");

	    // Starts hidden.
	    Visible = false;
	}

    private void OnDestroy()
    {
        if (Manager<PubSub>.Exists)
        {
            Manager<PubSub>.Instance.Unsubscribe(this);
        }
    }

    // Update is called once per frame
    void Update ()
    {
        // Polls the battle's active ship rather than the activeShip field set by events. With no
        // active ship, nothing is refreshed.
        var ship = BattleManager.Instance.ActiveShip;
        if (ship == null)
        {
            return;
        }

        // Only parts whose cached value differs are redrawn, which keeps label and texture writes
        // out of most frames.
        if (lastMissiles != ship.MissilesLaunched)
            UpdateMissileLabel(ship);
        if (lastRepairs != ship.PendingRepairs)
            UpdateRepairsIcon(ship);
        if (lastDrones != ship.DroneLaunchQueued)
            UpdateDrones(ship);
        if (UICamera.hoveredObject != lastHoverObject)
        {
            // The old ring component is removed before a new one may be added. Unity's null
            // comparison on a destroyed object then reports it as gone.
            if (hoverRing != null)
            {
                Destroy(hoverRing);
            }
            if (UICamera.hoveredObject != null)
            {
                var w = UICamera.hoveredObject.GetComponent<WeaponWidget>();
                // A ring is added only for widgets bound to a mount with a non-zero mesh radius,
                // since that radius sizes the ring.
                if (w != null && w.Weapon != null && w.Weapon.MeshRadius != 0)
                {
                    hoverRing = w.Weapon.gameObject.AddComponent<HighlightRing>();
                    hoverRing.Radius = w.Weapon.MeshRadius;
                    hoverRing.ShowHighlight(Color.red);
                    // Raises the ring by half its radius; for example, radius 4 gives a y offset
                    // of 2.
                    hoverRing.Offset = new Vector3(0, hoverRing.Radius / 2, 0);
                }
            }
            lastHoverObject = UICamera.hoveredObject;
        }
	}

    public override void OnEndSimulation()
    {
        Visible = false;
    }

    #region Pubsub

    /// <summary>
    /// Drone panels are rebuilt only when the docked squadron's Mothership is the ship currently
    /// shown.
    /// </summary>
    public override void OnDronesDocked(GameObject droneSquadron)
    {
        var flight = droneSquadron.GetComponent<ShipInfo>();
        if (flight.Mothership == activeShip)
        {
            UpdateDrones(activeShip);
        }
    }

    public override void OnChangeActiveShip(ShipInfo ship)
    {
        // NoShip is ignored, so the panel keeps showing the previous ship.
        if (ship == ShipInfo.NoShip)
        {
            return;
        }

        activeShip = ship;

        //reset
        for (int i = 0; i < weapons.Length; i++)
        {
            // Every widget is cleared first, so slots the new ship has no mount for do not keep a
            // previous ship's weapon.
            weapons[i].Weapon = null;
        }

        //Weapons
        var weaponMounts = ship.transform.GetComponentsInChildren<WeaponMountPoint>();
        for (int i = 0; i < weaponMounts.Length; i++)
        {
            var id = weaponMounts[i].Id;
            // Each mount's Id is used directly as an index into weapons, so ids must lie between 0
            // and weapons.Length - 1.
            weapons[id].Weapon = weaponMounts[i];
        }

        captainLevel = ship.DevelopmentLevel.ToString();
        shipTitle = (ship.ShipName + " - " + ship.Description).ToUpper();

        shipNameLabel.text = shipTitle;
        captainNameLabel.text = ship.CaptainsName;
        captainLevelLabel.text = generalStrings.GetStringFormatted(95, captainLevel).ToUpper();
        // Level 1 maps to texture 0, and level 4 or above maps to texture 3, so insigniaTextures
        // needs at least four entries. Levels of 0 or below also pick texture 0.
        insigniaIcon.mainTexture = insigniaTextures[Mathf.Clamp(ship.DevelopmentLevel - 1, 0, 3)];

        // The missile and repair helpers also update their last* caches, so Update does not redraw
        // them again on the next frame.
        UpdateMissileLabel(ship);
        UpdateRepairsIcon(ship);

        //Update health
        hullHealth.UpdateHealth(ship.HealthPC, this);
        UpdateDamagedSystems(ship);
        UpdateDrones(ship);
    }

    public override void OnShipDamaged(ShipDamagedEventArgs e)
    {
        // Damage to any ship other than the displayed one is ignored.
        if (e.Ship == activeShip)
        {
            UpdateDamagedSystems(e.Ship);
        }
    }

    #endregion

    #region UI Handling

    private void UpdateMissileLabel(ShipInfo ship)
    {
        // A ship with both systems shows missiles; the countermeasure branch runs only when
        // MaxMissiles is 0.
        bool missilesSystem = ship.MaxMissiles > 0;
        bool countermeasuresSystem = ship.MaxCountermeasureCharges > 0;

        if (missilesSystem)
        {
            missilesAvailableLabel.text = string.Format("{0}/{1}", ship.MissilesLaunched, ship.MissilesPerRound);
            lastMissiles = ship.MissilesLaunched;
            var missileTexture = noMissileTargettedTexture;
            if (ship.MissilesLaunched > 0)
            {
                missileTexture = missileTargettedTexture;
            }
            missileTargetedIcon.mainTexture = missileTexture;
            missilesLabel.text = generalStrings.GetString(174).ToUpper();
        }
        else if (countermeasuresSystem)
        {
            // Countermeasure mode reuses the launched and per-round counters and only swaps the
            // textures and the caption.
            missilesAvailableLabel.text = string.Format("{0}/{1}", ship.MissilesLaunched, ship.MissilesPerRound);
            lastMissiles = ship.MissilesLaunched;
            var missileTexture = noCountermeasuresTexture;
            if (ship.MissilesLaunched > 0)
            {
                missileTexture = countermeasuresTexture;
            }
            missileTargetedIcon.mainTexture = missileTexture;
            missilesLabel.text = generalStrings.GetString(232).ToUpper();
        }

        if (missilesSystem || countermeasuresSystem)
        {
            missilesAvailableLabel.enabled = true;
            missilesLabel.enabled = true;
            missileTargetedIcon.enabled = true;
        }
        else
        {
            missilesAvailableLabel.enabled = false;
            missilesLabel.enabled = false;
            missileTargetedIcon.enabled = false;
            // With neither system, the widgets are hidden and the cache is reset to 0, so Update
            // redraws only once MissilesLaunched becomes non-zero.
            lastMissiles = 0;
        }
    }

    private void UpdateDamagedSystems(ShipInfo ship)
    {
        // Widgets receive remaining health as one minus the damage fraction; for example,
        // EngineDamage 0.25 shows 0.75. Where the ship lacks a system, null is passed instead.
        propulsionHealth.UpdateHealth(1 - ship.EngineDamage, this);
        if (ship.RepairSystem == null)
        {
            repairsHealth.UpdateHealth(null, this);
        }
        else
        {
            repairsHealth.UpdateHealth(ship.RepairSystem.Health, this);
        }
        if (ship.MaxMissiles > 0)
        {
            missileBayHealth.UpdateHealth(1 - ship.MissileBayDamage, this);
        }
        else
        {
            missileBayHealth.UpdateHealth(null, this);
        }
        if (ship.MaxCountermeasureCharges > 0)
        {
            countermeasureHealth.UpdateHealth(1 - ship.CountermeasuresDamage, this);
        }
        else
        {
            countermeasureHealth.UpdateHealth(null, this);
        }
        if (ship.MaxSquadrons > 0)
        {
            droneBayHealth.UpdateHealth(1 - ship.DroneLaunchBayDamage, this);
        }
        else
        {
            droneBayHealth.UpdateHealth(null, this);
        }
    }

    /// <summary>
    /// Rebuilds the drone UI from scratch on every call: old panels are destroyed, then one panel
    /// is created per active squadron.
    /// </summary>
    private void UpdateDrones(ShipInfo ship)
    {
        //Reset
        if (dronePanels.Count > 0)
        {
            foreach (var p in dronePanels)
            {
                Destroy(p);
            }
            dronePanels.Clear();
        }
        // Ships without drone bays hide the label and icon, and lastDrones is left unchanged in
        // that case.
        if (ship.MaxSquadrons == 0)
        {
            droneStatusLabel.enabled = false;
            droneIcon.enabled = false;
        }
        else
        {
            droneIcon.enabled = true;
            droneIcon.mainTexture = ship.DroneLaunchQueued ? dronesTexture : noDronesTexture;

            if (ship.ActiveSquadrons != null && ship.ActiveSquadrons.Count > 0)
            {
                foreach (var squadron in ship.ActiveSquadrons)
                {
                    CreateDroneControlPanel(squadron);
                    
                }
                // Asks the NGUI grid to lay out the newly added children.
                droneSquadronTable.repositionNow = true;
            }

            var sb = new System.Text.StringBuilder(256);
            droneStatusLabel.enabled = true;
            // The status text has two lines: one formatted with MaxSquadrons and one with the
            // active squadron count.
            sb.AppendFormat(generalStrings.GetStringFormatted(409, ship.MaxSquadrons));
            sb.AppendLine();
            sb.AppendFormat(generalStrings.GetStringFormatted(410, ship.ActiveSquadrons.Count));
            droneStatusLabel.text = sb.ToString();
            lastDrones = ship.DroneLaunchQueued;
        }
    }

    private void CreateDroneControlPanel(ShipInfo droneProxy)
    {
        // NGUITools.AddChild instantiates the prefab under the grid, so the grid's repositioning
        // places it.
        var p = NGUITools.AddChild(droneSquadronTable.gameObject, droneControlPanel);
        p.name = "DroneSquadronUI";
        p.SetActive(true);

        var ui = p.GetComponent<DroneSquadronUI>();
        ui.Ship = droneProxy;
        // Tracking the panel lets UpdateDrones destroy it later and lets Visible toggle it.
        dronePanels.Add(p);
    }

    private void UpdateRepairsIcon(ShipInfo ship)
    {
        // Ships with no repair bots hide the icon and return before lastRepairs is updated.
        if (ship.MaxRepairbots == 0)
        {
            repairsIcon.gameObject.SetActive(false);
            return;
        }

        repairsIcon.gameObject.SetActive(true);
        repairsIcon.mainTexture = ship.PendingRepairs ? repairActiveTexture : repairInactiveTexture;
        lastRepairs = ship.PendingRepairs;
    }

    #endregion
}
