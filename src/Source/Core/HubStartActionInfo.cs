/// <summary>
/// What the hub does when it starts.
/// </summary>
public enum HubStartAction
{
    StartCampaign,
    ResumeCampaign,
    RetryMission,
    UpdateAvailableMissions,
    ProceedFromWin = UpdateAvailableMissions,   // BattleManager's names for what the hub does after a battle won or lost
    ProceedFromDefeat = RetryMission,
    Continue = UpdateAvailableMissions, // and SkipMission's
    Repair = RetryMission
}

/// <summary>
/// The hub's start action, with the outcome of the scenario just played.
/// </summary>
public class HubStartActionInfo
{
    public HubStartAction Action;
    public string LastScenario;
    public bool LastScenarioSuccess;
    public float Warscale;

    public HubStartActionInfo()
    {
    }

    public HubStartActionInfo(HubStartAction action)
    {
        Action = action;
    }
}
