using UnityEngine;

/// <summary>
/// What is being played now: the game type, the campaign scenario and where it lies, the hub view, the save slot.
/// </summary>
public class StateData
{
    /// <summary>
    /// Starts as Unknown, and CurrentHubScope starts as None. LoadSlot starts at 0.
    /// </summary>
    public GameType GameType = GameType.Unknown;
    public string CampaignScenarioId;
    public Vector3 WorldSpaceLocation;
    public HubScope CurrentHubScope = HubScope.None;
    public int LoadSlot;
}
