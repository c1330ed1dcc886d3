using System;
using System.Collections.Generic;
using System.IO;
using FullSerializer;
using UnityEngine;

/// <summary>
/// The game's state that lives across scenes: the configuration, what is being played, the active campaign
/// and its saves, the skirmish or replay set-up, the tutorial status and the completed campaign scenarios.
/// Files are kept under Application.persistentDataPath, written through FullSerializer: config.json, tutorial.json, completed.json and
/// campaign0.sav (the autosave) to campaign{SAVE_SLOTS}.sav.
/// </summary>
public class GlobalData : MonoBehaviour
{
    public const int SAVE_SLOTS = 10;

    private const string CONFIG_FILE = "config.json";
    private const string TUTORIAL_FILE = "tutorial.json";
    private const string COMPLETED_FILE = "completed.json";
    private const string CAMPAIGN_FILE = "campaign{0}.sav";

    private fsSerializer serializer = new fsSerializer();
    private TutorialStatus tutorialStatus;
    private List<string> completedScenarios;

    public static GlobalData Instance
    {
        get { return Manager<GlobalData>.Instance; }
    }

    public ConfigData Config
    {
        get;
        private set;
    }

    public StateData State = new StateData();
    public CampaignData ActiveCampaign;
    public SkirmishData SkirmishData;
    public MissionReplayData MissionReplayData;
    public HubStartActionInfo HubStartAction;
    public string Version;

    /// <summary>
    /// Reads the saved configuration; the first time, the defaults are saved.
    /// </summary>
    public void LoadConfig()
    {
        string path = FilePath(CONFIG_FILE);
        Config = Read<ConfigData>(path);
        if (Config == null)
        {
            Config = new ConfigData();
            SaveConfig();
        }
        Debug.Log("Config loaded from " + path);
    }

    public void SaveConfig()
    {
        Write(FilePath(CONFIG_FILE), Config);
    }

    #region Tutorial and completed scenarios
    public TutorialStatus TutorialStatus
    {
        get
        {
            if (tutorialStatus == null)
            {
                tutorialStatus = Read<TutorialStatus>(FilePath(TUTORIAL_FILE)) ?? new TutorialStatus();
            }
            return tutorialStatus;
        }
    }

    public void SaveTutorialState()
    {
        Write(FilePath(TUTORIAL_FILE), TutorialStatus);
    }

    /// <summary>
    /// The campaign scenarios ever completed, for the mission simulator.
    /// </summary>
    public List<string> CompletedScenarios
    {
        get
        {
            if (completedScenarios == null)
            {
                completedScenarios = Read<List<string>>(FilePath(COMPLETED_FILE)) ?? new List<string>();
            }
            return completedScenarios;
        }
    }

    public void AddCompletedScenario(string scenarioId)
    {
        if (!CompletedScenarios.Contains(scenarioId))
        {
            CompletedScenarios.Add(scenarioId);
            Write(FilePath(COMPLETED_FILE), CompletedScenarios);
        }
    }
    #endregion

    #region Campaign saves
    /// <summary>
    /// True when there is a campaign to load: the autosave (loaded as the active campaign if none is) or a saved slot.
    /// </summary>
    public bool IsCampaignInProgress
    {
        get
        {
            if (ActiveCampaign == null && CanCampaignResume)
            {
                LoadCampaign(0);
            }
            for (int slot = 0; slot <= SAVE_SLOTS; slot++)
            {
                if (File.Exists(CampaignPath(slot)))
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// True when the last campaign played can be resumed from its autosave.
    /// </summary>
    public bool CanCampaignResume
    {
        get { return File.Exists(CampaignPath(0)); }
    }

    public void AutoSaveCampaign()
    {
        SaveCampaign(0);
    }

    public void SaveCampaign(int slotNo)
    {
        Write(CampaignPath(slotNo), ActiveCampaign);
        Debug.Log("Campaign saved to slot " + slotNo);
    }

    /// <summary>
    /// Loads a slot (0 is the autosave) as the active campaign.
    /// </summary>
    /// <returns>the campaign, or null if the slot is empty or unreadable</returns>
    public CampaignData LoadCampaign(int slotNo)
    {
        CampaignData campaign = Read<CampaignData>(CampaignPath(slotNo));
        if (campaign != null)
        {
            ActiveCampaign = campaign;
        }
        return campaign;
    }

    /// <summary>
    /// The campaigns of slots 1 to SAVE_SLOTS, null for an empty slot.
    /// </summary>
    public List<CampaignData> GetAllCampaignSaves()
    {
        List<CampaignData> saves = new List<CampaignData>();
        for (int slot = 1; slot <= SAVE_SLOTS; slot++)
        {
            saves.Add(Read<CampaignData>(CampaignPath(slot)));
        }
        return saves;
    }

    public DateTime GetSavegameTimeStamp(int slotNo)
    {
        string path = CampaignPath(slotNo);
        return File.Exists(path) ? File.GetLastWriteTime(path) : DateTime.MinValue;
    }

    public void DeleteAutosave()
    {
        File.Delete(CampaignPath(0));
    }
    #endregion

    private static string FilePath(string name)
    {
        return Path.Combine(Application.persistentDataPath, name);
    }

    private static string CampaignPath(int slotNo)
    {
        return FilePath(string.Format(CAMPAIGN_FILE, slotNo));
    }

    private void Write<T>(string path, T value)
    {
        fsData data;
        serializer.TrySerialize(value, out data).AssertSuccess();
        File.WriteAllText(path, fsJsonPrinter.PrettyJson(data));
    }

    private T Read<T>(string path) where T : class
    {
        if (!File.Exists(path))
        {
            return null;
        }
        try
        {
            fsData data = fsJsonParser.Parse(File.ReadAllText(path));
            T value = null;
            serializer.TryDeserialize(data, ref value).AssertSuccess();
            return value;
        }
        catch (Exception ex)
        {
            Debug.LogError("Could not read " + path + ": " + ex.Message);
            return null;
        }
    }
}

/// <summary>
/// Player settings. Volumes are mixer levels in dB.
/// </summary>
public class ConfigData
{
    public float SfxVol = 0f;
    public float MusicVol = 0f;
    public float ScrollSpeed = 1f;
    public bool ShowDamageMarkers = true;
    public bool ShowUIDuringSimulation = true;
}
