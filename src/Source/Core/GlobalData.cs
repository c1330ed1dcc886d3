using System.IO;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The game's state that lives across scenes: the configuration, kept in config.json under
/// Application.persistentDataPath.
/// </summary>
public class GlobalData : MonoBehaviour {
	private const string CONFIG_FILE = "config.json";

	public static GlobalData Instance {
		get { return Manager<GlobalData>.Instance; }
	}

	public ConfigData Config {
		get;
		private set;
	}

	/// <summary>
	/// Reads the saved configuration; the first time, the defaults are saved.
	/// </summary>
	public void LoadConfig() {
		string path = Path.Combine(Application.persistentDataPath, CONFIG_FILE);
		if (File.Exists(path)) {
			Config = JsonConvert.DeserializeObject<ConfigData>(File.ReadAllText(path));
		} else {
			Config = new ConfigData();
			SaveConfig();
		}
		Debug.Log("Config loaded from " + path);
	}

	public void SaveConfig() {
		File.WriteAllText(Path.Combine(Application.persistentDataPath, CONFIG_FILE), JsonConvert.SerializeObject(Config, Formatting.Indented));
	}
}

/// <summary>
/// Player settings. Volumes are mixer levels in dB.
/// </summary>
public class ConfigData {
	public float SfxVol = 0f;
	public float MusicVol = 0f;
	public float ScrollSpeed = 1f;
	public bool ShowDamageMarkers = true;
	public bool ShowUIDuringSimulation = true;
}
