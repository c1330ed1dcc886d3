// The scene table: each builder creates the objects that the scene's scripts look up and sets the
// fields that the editor would set. Missing art is a blank placeholder texture.
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Audio;

public static partial class Scenes {
	public static void Register() {
		Engine.RegisterScene("startup", StartUpScene);
		Engine.RegisterScene("main_menu", MainMenuScene);
		Engine.RegisterScene("data_archives", DataArchivesScene);
		Engine.RegisterScene("story", StoryScene);
		Engine.RegisterScene("timeline", TimelineScene);
		Engine.RegisterScene("ships_info", ShipsInfoScene);
		Engine.RegisterScene("nautilid_intel", NautilidIntelScene);
		Engine.RegisterScene("help", HelpScene);
		Engine.RegisterScene("intro", IntroScene);
		Engine.RegisterScene("hub", HubScene);
		Engine.RegisterScene("battle", BattleScene);
		Engine.RegisterScene("config_skirmish", SkirmishScene);
		Engine.RegisterScene("fleet_loadout", FleetLoadoutScene);
		Engine.RegisterScene("endgame", EndgameScene);
		Engine.RegisterScene("creditroll", CreditRollScene);
		DeveloperScenes();
	}

	static T Make<T>(string name, Transform parent = null) where T : Component {
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.SetParent(parent, false);
		return go.AddComponent<T>();
	}

	// the inspector values of a component, as the editor would set them: data/inspector/{type}.json, when there
	static T Inspector<T>(T component) where T : Component {
		string path = "data/inspector/" + typeof(T).Name + ".json";
		if (File.Exists(path)) JsonConvert.PopulateObject(File.ReadAllText(path), component);
		return component;
	}

	static Texture2D Placeholder(string name, int width = 256, int height = 128) {
		return new Texture2D(width, height) { name = name };
	}

	static EventDelegate Call(MonoBehaviour target, string method) {
		return new EventDelegate(target, method);
	}

	// an NGUI button that calls a method of the target
	static UIButton Button(string name, Transform parent, MonoBehaviour target, string method) {
		UIButton button = Make<UIButton>(name, parent);
		button.onClick.Add(Call(target, method));
		return button;
	}

	static void StartUpScene() {
		StartUp startUp = Make<StartUp>("StartUp");
		startUp.mixer = mixer;
		startUp.calriVikLogo = Placeholder("calriVikLogo");
		startUp.torletroLogo = Placeholder("torletroLogo");
		startUp.soldaLixLogo = Placeholder("soldaLixLogo");
		startUp.black = Placeholder("black", 4, 4);
		startUp.loadingStyle = new GUIStyle();
		GameObject dialog = new GameObject("SerialEntryDialog");
		startUp.serialEntryDialog = dialog;
		startUp.serialField = Make<UIInput>("SerialField", dialog.transform);
		startUp.proceedButton = Button("ProceedButton", dialog.transform, startUp, "OnEnterSerial");
		Button("CancelButton", dialog.transform, startUp, "OnCancelSerial");
		startUp.serialOKLabel = Make<UILabel>("SerialOKLabel", dialog.transform);
		// the always-on pieces; the error reports go to REPORT_URL (the product id is added at its end)
		Make<ExceptionLogger>("ExceptionLogger").url = System.Environment.GetEnvironmentVariable("REPORT_URL") ?? "http://127.0.0.1:8765/report.php?product_id=";
		Make<ScreenshotAgent>("ScreenshotAgent");
		Make<FPS>("FPS");
		Make<Version>("Version").style = new GUIStyle();
		Make<UnityAnalyticsIntegration>("UnityAnalytics");
		// the music lives on from here (DontDestroyOnLoad); the main menu finds it by name
		MusicMixer music = new GameObject("MusicMixer", typeof(AudioListener), typeof(AudioSource)).AddComponent<MusicMixer>();
		music.mixer = mixer;
		music.themeMusic = Clip("theme");
		music.hubMusic = Clip("hub");
		music.victoryMusic = Clip("victory");
		music.defeatMusic = Clip("defeat");
	}
}
