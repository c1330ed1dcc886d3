using System.IO;
using CalriVik.SerializableEntities;
using FullSerializer;
using UnityEngine;

/// <summary>
/// Reads a scenario (a campaign mission or a skirmish location) from data/scenarios/{id}.json, a FullSerializer
/// JSON object with two members: "scenario", the ScenarioData, and "props" (optional), the PropSaveData array of
/// its scenery.
/// </summary>
public class ScenarioLoader
{
    public const string SCENARIO_FILE = "data/scenarios/{0}.json";

    private const string SCENARIO_KEY = "scenario";
    private const string PROPS_KEY = "props";

    private fsSerializer serializer = new fsSerializer();

    /// <summary>
    /// Loads the scenario with the given id.
    /// </summary>
    /// <returns>the scenario, or null (and an error logged) if its file is missing or unreadable</returns>
    public ScenarioData Load(string scenarioId)
    {
        string path = string.Format(SCENARIO_FILE, scenarioId);
        if (!File.Exists(path))
        {
            Debug.LogError("Scenario file not found: " + path);
            return null;
        }

        fsData data = ReadMember(path, SCENARIO_KEY);
        if (data == null)
        {
            Debug.LogError("Scenario file has no \"" + SCENARIO_KEY + "\" member: " + path);
            return null;
        }

        ScenarioData scenario = null;
        fsResult result = serializer.TryDeserialize(data, ref scenario);
        if (result.Failed || scenario == null)
        {
            Debug.LogError("Unable to read scenario " + path + ": " + result);
            return null;
        }

        if (string.IsNullOrEmpty(scenario.scenarioID))
        {
            scenario.scenarioID = scenarioId;
        }
        return scenario;
    }

    /// <summary>
    /// Loads the props of the scenario with the given id.
    /// </summary>
    /// <returns>the props; empty if the scenario has none or cannot be read</returns>
    public PropSaveData[] LoadProps(string scenarioId)
    {
        string path = string.Format(SCENARIO_FILE, scenarioId);
        if (!File.Exists(path))
        {
            return new PropSaveData[0];
        }

        fsData data = ReadMember(path, PROPS_KEY);
        if (data == null)
        {
            return new PropSaveData[0];
        }

        PropSaveData[] props = null;
        fsResult result = serializer.TryDeserialize(data, ref props);
        if (result.Failed || props == null)
        {
            Debug.LogError("Unable to read the props of scenario " + path + ": " + result);
            return new PropSaveData[0];
        }
        return props;
    }

    private fsData ReadMember(string path, string key)
    {
        fsData file;
        fsResult result = fsJsonParser.Parse(File.ReadAllText(path), out file);
        if (result.Failed)
        {
            Debug.LogError("Scenario file is not valid JSON: " + path + ": " + result);
            return null;
        }

        fsData member;
        if (!file.IsDictionary || !file.AsDictionary.TryGetValue(key, out member) || member.IsNull)
        {
            return null;
        }
        return member;
    }
}
