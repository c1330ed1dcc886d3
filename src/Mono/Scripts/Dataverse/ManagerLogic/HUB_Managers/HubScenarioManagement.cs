using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Scenario bookkeeping for campaign hubs: id parsing, the open and completed lists, and hub access
/// by warscale.
/// </summary>
public class HubScenarioManagement
{

    /// <summary>
    /// Returns the hub for a given scenario id if the id syntax is correct
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public int GetHubFromScenarioId(string id)
    {
        // Example: "H3M1" gives hub 3. One leading character, then the hub number up to the first
        // M, or the first E if there is no M. Int32.Parse throws if the characters between are not
        // a number.
        var endIndex = id.IndexOf("M");
        if (endIndex == -1)
        {
            endIndex = id.IndexOf("E");
            if (endIndex == -1)
                return -1;
        }
        var hubNo = Int32.Parse(id.Substring(1, endIndex - 1));
        return hubNo;
    }

    /// <summary>
    /// Generates a new list of scenarios from the initial scenarios in the specified hub
    /// </summary>
    /// <param name="hub">Hub to get the new scenario list from</param>
    /// <returns></returns>
    public List<HubScenarioInfo> MakeInitialScenarioList(HubInfo hub)
    {
        // Order follows hub.scenarios, not initialScenarios. Ids the hub doesn't define are
        // dropped.
        return hub.scenarios.Where(x => hub.initialScenarios.Contains(x.scenarioId)).ToList();
    }

    public List<HubScenarioInfo> MakeMissionList(HubInfo hub, List<string> missionIds)
    {
        return hub.scenarios.Where(x => missionIds.Contains(x.scenarioId)).ToList();
    }


    public List<HubScenarioInfo> UpdateAvailableScenarios(CampaignData state, HubInfo hub, string lastScenarioId)
    {
        Debug.Log("UpdateAvailableScenario. Last was " + lastScenarioId);
        if (hub == null)
            Debug.Log("hub parameter is null!!");

        var lastScenario = hub.scenarios.Where(x => x.scenarioId == lastScenarioId).FirstOrDefault();
        // For an unknown id, state is left unchanged and null is returned.
        if (lastScenario == null)
        {
            Manager<DebugConsole>.Instance.Log(string.Format("Cannot find scenario {0} in hub {1}!!", lastScenarioId, hub.HubNo), LogType.Error);
            return null;
        }

        // Null lists are replaced with new ones, which are written back to state below.
        List<string> availableScenarios = state.AvailableScenarios;
        if (availableScenarios == null)
        {
            availableScenarios = new List<string>();
        }

        List<string> completedScenarios = state.CompletedScenarios;
        if (completedScenarios == null)
        {
            completedScenarios = new List<string>();
        }

        List<string> completedScenariosThisHub = state.CompletedScenariosThisHub;
        if (completedScenariosThisHub == null)
        {
            completedScenariosThisHub = new List<string>();
        }

        // The id is added even if already completed, so a replayed scenario appears twice.
        completedScenarios.Add(lastScenarioId);
        completedScenariosThisHub.Add(lastScenarioId);
        availableScenarios.Remove(lastScenarioId);

        // Closing runs before opening, so an id both closed and opened here ends up open unless it
        // is completed.
        foreach (var closeScenario in lastScenario.closedScenariosWhenComplete)
        {
            Debug.Log(string.Format("Check to close '{0}'", closeScenario));
                
            if (availableScenarios.Contains(closeScenario))
            {
                Debug.Log("Removing scenario " + closeScenario);
                availableScenarios.Remove(closeScenario);
            }
        }

        foreach (var openScenario in lastScenario.newScenariosWhenComplete)
        {
            // Completed, already open and empty ids are not added.
            if (!completedScenarios.Contains(openScenario) && !availableScenarios.Contains(openScenario) && !string.IsNullOrEmpty(openScenario))
            {
                availableScenarios.Add(openScenario);
            }
        }

        state.CompletedScenarios = completedScenarios;
        state.AvailableScenarios = availableScenarios;
        state.CompletedScenariosThisHub = completedScenariosThisHub;

        // The returned list holds only ids this hub defines, in hub order. State keeps every id.
        var newAvailable = hub.scenarios.Where(x => availableScenarios.Contains(x.scenarioId)).ToList();
        
        Debug.Log("Available scenarios:");
        foreach (var scen in newAvailable)
        {
            Debug.Log("\t" + scen.scenarioId);
        }

        Debug.Log("Completed scenarios:");
        foreach (var scen in completedScenarios)
        {
            Debug.Log("\t" + scen);
        }

        return newAvailable;

    }

    /// <summary>
    /// Counts the non event scenarios in the supplied list
    /// </summary>
    /// <param name="scenarios">List of Scenarios</param>
    /// <returns>Number of scenarios that are not events</returns>
    public int CountScenarios(List<HubScenarioInfo> scenarios)
    {
        return scenarios.Count(x => !IsEvent(x));
    }

    /// <summary>
    /// Counts the non event scenarios in the supplied list
    /// </summary>
    /// <param name="scenarios">List of Scenarios</param>
    /// <returns>Number of scenarios that are not events</returns>
    public int CountScenarios(List<string> scenarios)
    {
        return scenarios.Count(x => !IsEvent(x));
    }

    /// <summary>
    /// Determines whether the specified scenario belongs to an event.
    /// </summary>
    /// <param name="info">Scenario info.</param>
    /// <returns><c>true</c> if the specified scenario is an event; otherwise, <c>false</c>.</returns>
    public bool IsEvent(HubScenarioInfo info)
    {
        // Looks for E right after a one- or two-digit hub number ("H1E2", "H12E1"). An id shorter
        // than 4 characters throws.
        return (info.scenarioId[2] == 'E' || info.scenarioId[3] == 'E');
    }

    public bool IsEvent(string scenarioId)
    {
        return (scenarioId[2] == 'E' || scenarioId[3] == 'E');
    }

    /// <summary>
    /// Saves the hub to global data.
    /// </summary>
    /// <param name="activeHub">Hub info.</param>
    /// <param name="availableScenarios">List<HubScenarioInfo>.</param>
    public void SaveHubToGlobalData(HubInfo activeHub, List<HubScenarioInfo> availableScenarios)
    {
        Manager<GlobalData>.Instance.ActiveCampaign.CurrentHub = activeHub.HubNo;
        // Replaces the saved list with exactly these ids.
        Manager<GlobalData>.Instance.ActiveCampaign.AvailableScenarios = availableScenarios.Select(x => x.scenarioId).ToList();
    }

    public bool IsHubAccessible(HubInfo info, float warscale)
    {
        bool unlocked = false;
        switch (info.WarscaleTypeToAccess)
        {
            case HubInfo.WarscaleType.All:
                unlocked = true;
                break;

            case HubInfo.WarscaleType.Destruction:
                // Example: with warScaleToAccess 20, Destruction needs -20 or lower and Taking
                // needs 20 or higher.
                unlocked = (warscale <= -info.warScaleToAccess);
                break;

            case HubInfo.WarscaleType.Taking:
                unlocked = (warscale >= info.warScaleToAccess);
                break;
        }

        return unlocked;
    }

}
