using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A campaign hub, read from data/hub{HubNo}.shvphub (JSON): its texts, the warscale needed to reach it,
/// the hub camera and its scenarios, of which the initial ones are open at the start.
/// </summary>
public class HubInfo
{
    /// <summary>
    /// Which warscale opens the hub: any, a defensive one of at least warScaleToAccess, or an offensive one.
    /// </summary>
    public enum WarscaleType
    {
        All,
        /// <summary>
        /// Needs warscale at or below -warScaleToAccess: 20 needs -20 or lower (IsHubAccessible).
        /// </summary>
        Destruction,
        /// <summary>
        /// Needs warscale at or above warScaleToAccess.
        /// </summary>
        Taking
    }

    /// <summary>
    /// Set by HubLoader from the file number, replacing any value in the JSON.
    /// </summary>
    public int HubNo;
    public int hubNameId;
    public int hubDescriptionId;
    public WarscaleType WarscaleTypeToAccess;
    public float warScaleToAccess;
    public bool useCinematicTreatment;
    public Vector3 hubCameraPosition;
    public Vector3 hubCameraOrientation;
    /// <summary>
    /// These initial values stay in place when the JSON omits the field, so the collections are
    /// empty rather than null.
    /// </summary>
    public List<string> initialScenarios = new List<string>();
    public HubScenarioInfo[] scenarios = new HubScenarioInfo[0];
}

/// <summary>
/// A scenario (mission or event) of a hub: its texts, where it lies on the global map, the crew member it
/// unlocks, and the scenarios that it closes and opens when completed.
/// </summary>
public class HubScenarioInfo
{
    public string scenarioId;
    public int nameId;
    public int descriptionId;
    public Vector3 globalMapLocation;
    public string characterUnlocked = string.Empty;
    public List<string> closedScenariosWhenComplete = new List<string>();
    public List<string> newScenariosWhenComplete = new List<string>();
}
