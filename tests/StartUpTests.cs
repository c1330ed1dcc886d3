/*
 * Checks that startup sets the mixer volumes from the saved config, reaches the main menu and
 * records an activate event keyed by the Steam user id; that the host runs a command file named
 * relative to its working directory and returns 0; and that a second startup adds no game
 * analytics events.
 */
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Cloud.Analytics;
using Xunit;

public class StartUpTests : Game {
	[Fact]
	public void StartUpSetsTheMixerFromTheSavedConfigAndReachesTheMainMenu() {
		File.WriteAllText(Path.Combine(DataPath, "config.json"), JsonConvert.SerializeObject(new ConfigData { SfxVol = -12f, MusicVol = -30f }));
		Engine.LoadScene("startup");
		// taken before the main menu replaces the startup scene
		AudioMixer mixer = Object.FindObjectOfType<StartUp>().mixer;

		RunUntil(() => Engine.LoadedScene == "main_menu");

		float sfx, music;
		Assert.True(mixer.GetFloat("SFXVol", out sfx));
		Assert.True(mixer.GetFloat("MusicVol", out music));
		Assert.Equal(-12f, sfx);
		Assert.Equal(-30f, music);
		Assert.Contains(UnityAnalytics.Events, e => e.Key == "activate" && (string)e.Value["key"] == "Key:" + Steamworks.SteamUser.GetSteamID());
	}

	[Fact]
	public void TheHostReadsACommandFileNamedFromTheDirectoryItIsStartedIn() {
		File.WriteAllText(Path.Combine(DataPath, "commands.txt"), "wait 1\nquit\n");
		// the file name is relative, so it resolves against this directory
		Directory.SetCurrentDirectory(DataPath);
		Assert.Equal(0, Program.Main(new[] { "commands.txt" }));
		Assert.True(Engine.QuitRequested);
	}

	[Fact]
	public void TheFirstRunEventIsSentOnce() {
		Engine.LoadScene("startup");
		RunUntil(() => Engine.LoadedScene == "main_menu");
		int events = GA.API.Events.Count;
		Engine.LoadScene("startup");
		RunUntil(() => Engine.LoadedScene == "main_menu");
		Assert.Equal(events, GA.API.Events.Count);
	}
}
