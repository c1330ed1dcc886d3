using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The state of a campaign: fleet, strike group, crew, hubs and scenarios, warscale, reinforcements and the
/// battle in progress. Saved and loaded whole by GlobalData.
/// </summary>
public class CampaignData
{
    public enum CampaignDifficulty { Easy, Normal, Hard }

    public const int CREW_SLOTS = 4;

    public CampaignDifficulty Difficulty = CampaignDifficulty.Normal;

    // hubs and scenarios
    public int CurrentHub = 1;
    public int HubTier = 1;
    public int HubMissionCompleted;
    public List<int> AvailableHubs = new List<int>();
    public List<int> CompletedHubs = new List<int>();
    public List<string> AvailableScenarios = new List<string>();
    public List<string> CompletedScenarios = new List<string>();
    public List<string> CompletedScenariosThisHub = new List<string>();
    public Dictionary<string, List<int>> FailedObjectives = new Dictionary<string, List<int>>();
    public float Warscale;

    // fleet
    public List<FleetShipInfo> PlayerFleet = new List<FleetShipInfo>();
    public List<StrikeGroupInfo> StrikeGroup = new List<StrikeGroupInfo>();
    public List<ReinforcementOrderInfo> ReinforcementsOrdered = new List<ReinforcementOrderInfo>();
    public int NextShipId;
    public int NextCaptainNameId;
    public int NextNicknameNumber;
    public int[] NextShipNumber = new int[System.Enum.GetValues(typeof(ShipType)).Length + 1];

    // crew
    public List<CharacterInstance> CharacterList = new List<CharacterInstance>();
    public string[] ActiveCrew = new string[CREW_SLOTS];
    public TraitBias FlagshipCrewBias = TraitBias.None;
    public float FlagshipCrewBiasPotency;
    public List<int> HubDialoguePlayed = new List<int>();
    public List<DialogueData> Dialogue = new List<DialogueData>();

    // the battle in progress
    public bool InBattle;
    public string InBattleScenarioId = string.Empty;
    public Vector3 InBattleWorldSpaceLocation;
    public string InBattleSaveData;

    // counters for achievements
    public int LostEscorts;
    public int RemnantKilled;
    public int NautilidsKilled;
    public int CountermeasuresLaunched;

    public void SetCrewBias(TraitBias bias, float potency)
    {
        FlagshipCrewBias = bias;
        FlagshipCrewBiasPotency = potency;
    }

    /// <summary>
    /// Adds a line to the comms log; an empty character and text mark the end of a transmission.
    /// </summary>
    public void AddConversationLine(string characterId, string text)
    {
        Dialogue.Add(new DialogueData(characterId, text));
    }

    /// <summary>
    /// Remembers that an objective of a scenario was failed.
    /// </summary>
    public void StoreFailedObjective(string scenarioId, int objectiveIndex)
    {
        List<int> failed;
        if (!FailedObjectives.TryGetValue(scenarioId, out failed))
        {
            failed = new List<int>();
            FailedObjectives[scenarioId] = failed;
        }
        if (!failed.Contains(objectiveIndex))
        {
            failed.Add(objectiveIndex);
        }
    }
}
