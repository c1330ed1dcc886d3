// The main menu, data archives and help scenes.
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

public static partial class Scenes {
	static readonly AudioMixer mixer = new AudioMixer { name = "MasterMixer" };

	static Camera MainCamera() {
		// The MainCamera tag is what Camera.main looks up, so Commands.Show and Place see this
		// camera.
		Camera camera = Make<Camera>("Main Camera");
		camera.tag = "MainCamera";
		return camera;
	}

	static AudioClip Clip(string name) {
		// One second of mono audio: 44100 samples at 44100 Hz, not streamed.
		return AudioClip.Create(name, 44100, 1, 44100, false);
	}

	// the scene's AudioManager with a sound for every effect
	static void Audio() {
		AudioManager audio = Make<AudioManager>("AudioManager");
		audio.gameObject.AddComponent<AudioSource>();
		audio.gameObject.AddComponent<AudioSource>();
		// One prototype per AudioEffectType value, its clip named after that value.
		audio.effects = System.Enum.GetValues(typeof(AudioEffectType)).Cast<AudioEffectType>()
			.Select(t => new AudioEffectPrototype { audioEffectType = t, clip = Clip(t.ToString()) }).ToArray();
	}

	static TextAsset Text(string path) {
		// The asset is named after the file without its extension, so data/intro.txt becomes
		// "intro"; a missing file throws.
		return new TextAsset(File.ReadAllText(path)) { name = Path.GetFileNameWithoutExtension(path) };
	}

	static GameObject FaderPrefab(string name) {
		return Engine.Prefab(() => {
			CameraFader fader = Make<CameraFader>(name);
			// The builder gives the CameraFader a 4x4 texture named "black".
			fader.blackTexture = Placeholder("black", 4, 4);
			return fader.gameObject;
		});
	}

	static GameObject ConfirmPrefab() {
		return Engine.Prefab(() => Make<ConfirmDialog>("ConfirmDialog").gameObject);
	}

	static GameObject OptionsPrefab() {
		return Engine.Prefab(() => Make<Options>("Options").gameObject);
	}

	static GraphicsOptionsUI GraphicsOptions() {
		// Both the main menu and the hub build this, and each also hands the result to its options
		// handler.
		GraphicsOptionsUI options = Make<GraphicsOptionsUI>("GraphicsOptions");
		options.resolutionGrid = Make<UIGrid>("ResolutionGrid", options.transform);
		options.resolutionWidgetPrefab = Engine.Prefab(() => {
			ResolutionOptionWidget widget = Make<ResolutionOptionWidget>("ResolutionOption");
			widget.Text = Make<UILabel>("Text", widget.transform);
			widget.Background = Make<UISprite>("Background", widget.transform);
			// Each resolution row calls its own OnSelect when clicked, through a UIButton added to
			// the row.
			widget.gameObject.AddComponent<UIButton>().onClick.Add(Call(widget, "OnSelect"));
			return widget.gameObject;
		});
		Button("ApplyButton", options.transform, options, "OnApply");
		Button("CloseButton", options.transform, options, "OnClose");
		return options;
	}

	static SaveGameUI SaveGame() {
		// Built by both the main menu and the hub, each keeping it as its saveGameUI.
		SaveGameUI save = Make<SaveGameUI>("SaveGame");
		save.headerLabel = Make<UILabel>("Header", save.transform);
		save.loadsaveButton = Make<UIButton>("LoadSaveButton", save.transform);
		save.loadsaveButtonLabel = Make<UILabel>("Label", save.loadsaveButton.transform);
		save.scrollView = Make<UIScrollView>("ScrollView", save.transform);
		save.saveSlotGrid = Make<UIGrid>("SlotGrid", save.scrollView.transform);
		Button("CancelButton", save.transform, save, "OnCancel");
		// Each slot template holds three labels: slot, description and date.
		save.savegameSlotTemplate = Engine.Prefab(() => {
			SaveSlotWidget slot = Make<SaveSlotWidget>("SaveSlot");
			slot.slotLabel = Make<UILabel>("Slot", slot.transform);
			slot.descriptionLabel = Make<UILabel>("Description", slot.transform);
			slot.dateLabel = Make<UILabel>("Date", slot.transform);
			return slot.gameObject;
		});
		return save;
	}

	static void MainMenuScene() {
		Camera camera = MainCamera();
		Audio();

		// The orbit circles an empty Planet object at the origin, at distance 400 and elevation
		// 40, with rotationTime 240.
		Transform planet = new GameObject("Planet").transform;
		RotateAroundFocalPoint orbit = Make<RotateAroundFocalPoint>("CameraOrbit");
		orbit.target = planet;
		orbit.distance = 400f;
		orbit.elavation = 40f;
		orbit.rotationTime = 240f;

		Make<HintAgent>("HintAgent");
		Credits credits = Make<Credits>("Credits");
		credits.creditStyle = new GUIStyle();
		credits.whiteTexture = Placeholder("white", 4, 4);
		credits.timeForEachCredit = 4f;
		// Three credit lines with text ids 600 to 602.
		credits.lines = new[] {
			new CreditLine { textId = 600, creditee = "CalriVik" },
			new CreditLine { textId = 601, creditee = "Torletro" },
			new CreditLine { textId = 602, creditee = "SoldaLix" }
		};

		GraphicsOptionsUI graphics = GraphicsOptions();
		MainMenuOptionsHandler options = Make<MainMenuOptionsHandler>("OptionsHandler");
		options.optionsPrefab = OptionsPrefab();
		options.graphicsOptionsUI = graphics;

		MainMenu menu = Make<MainMenu>("MainMenu");
		menu.logoTexture = Placeholder("logo", 800, 300);
		menu.skin = new GUISkin();
		menu.loadingFadePrefab = FaderPrefab("LoadingFade");
		menu.exitFadePrefab = FaderPrefab("ExitFade");
		menu.confirmPrefab = ConfirmPrefab();
		menu._options = options;
		menu.graphicsOptionsUI = graphics;
		menu.saveGameUI = SaveGame();
		menu.logoPanel = Make<SlidingUIPanel>("LogoPanel");
		menu.logoPanel.hiddenPosition = new Vector2(0, -400);
		menu.logoPanel.visiblePosition = new Vector2(0, 60);
		menu.buttonPanel = Make<SlidingUIPanel>("ButtonPanel");
		menu.buttonPanel.hiddenPosition = new Vector2(-500, 0);
		menu.buttonPanel.visiblePosition = new Vector2(0, 0);
		// Seven button slots of 360x60 start at (80, 420) and step 80 in y, leaving a gap of 20;
		// the last, options, starts at y 900.
		Rect[] rects = Enumerable.Range(0, 7).Select(i => new Rect(80, 420 + i * 80, 360, 60)).ToArray();
		menu.resumeCampaignRect = rects[0];
		menu.loadCampaignRect = rects[1];
		menu.newCampaignRect = rects[2];
		menu.skirmiskRect = rects[3];
		menu.dataArchivesRect = rects[4];
		menu.helpRect = rects[5];
		menu.optionsRect = rects[6];
		// The exit button stands apart, 160x60 at (1740, 1000).
		menu.exitRect = new Rect(1740, 1000, 160, 60);
		// The difficulty screen reuses the slots: its label takes the first slot's rect, and easy,
		// normal and hard take slots 1 to 3, the same as load, new campaign and skirmish.
		menu.difficultyLabelRect = new Rect(80, 420, 360, 60);
		menu.easyRect = rects[1];
		menu.normalRect = rects[2];
		menu.hardRect = rects[3];
	}

	// the campaign's opening: three pictures with their texts, each after a fade
	static void IntroScene() {
		MainCamera();
		Audio();
		CinematicManager intro = Make<CinematicManager>("Intro");
		intro.background = Make<UITexture>("Background", intro.transform);
		intro.proceedButton = Button("ProceedButton", intro.transform, intro, "OnClickProceed").gameObject;
		intro.blackFader = FaderPrefab("BlackFader");
		intro.text = Text("data/intro.txt");
		// Three pictures, intro1 to intro3, and three labels, Text1 to Text3, one per picture.
		intro.images = Enumerable.Range(1, 3).Select(i => Placeholder("intro" + i, 1920, 1080)).ToArray();
		intro.label = Enumerable.Range(1, 3).Select(i => Make<UILabel>("Text" + i, intro.transform)).ToArray();
	}

	// the archive screens share a look: a background and the scanline effect
	static T ArchiveScreen<T>(string name) where T : Component {
		// Every archive and help scene goes through here, so each gets a main camera, an
		// AudioManager and a ScanlineEffect on its screen object; the callers then read that
		// effect back with GetComponent.
		MainCamera();
		Audio();
		T screen = Make<T>(name);
		ScanlineEffect scanline = screen.gameObject.AddComponent<ScanlineEffect>();
		// Both colours are a little darker than white; the tint also leans green and has alpha
		// 0.9.
		scanline.dimColor = new Color(0.8f, 0.8f, 0.8f, 1f);
		scanline.imageTintColor = new Color(0.8f, 1f, 0.8f, 0.9f);
		return screen;
	}

	static void DataArchivesScene() {
		DataArchivesUI ui = ArchiveScreen<DataArchivesUI>("DataArchives");
		ui.skin = new GUISkin();
		ui.backgroundTexture = Placeholder("archivesBackground", 1024, 768);
		ui.scanlineRenderer = ui.GetComponent<ScanlineEffect>();
		ui.buttonText = new[] { "Story", "Timeline", "Ships", "Nautilid Intel" };
		// Icon names drop the spaces from the button text, so "Nautilid Intel" becomes
		// "iconNautilidIntel".
		ui.buttonIconTextures = ui.buttonText.Select(t => Placeholder("icon" + t.Replace(" ", ""), 64, 64)).ToArray();
		// Four 190x190 buttons at x 100, 310, 520 and 730, 20 apart, all at y 300.
		ui.buttonRect = Enumerable.Range(0, 4).Select(i => new Rect(100 + i * 210, 300, 190, 190)).ToArray();
	}

	static void StoryScene() {
		StoryUI ui = ArchiveScreen<StoryUI>("Story");
		ui.skin = new GUISkin();
		ui.backgroundTexture = Placeholder("archivesBackground", 1024, 768);
		ui._scanlineRenderer = ui.GetComponent<ScanlineEffect>();
		ui.lightOn = Placeholder("lightOn", 24, 24);
		ui.lightOff = Placeholder("lightOff", 24, 24);
		// Pages come from data/archives/story1.txt to story3.txt, each with a 300x200 image.
		ui.pageText = Enumerable.Range(1, 3).Select(i => Text("data/archives/story" + i + ".txt")).ToArray();
		ui.imageTexture = Enumerable.Range(1, 3).Select(i => Placeholder("story" + i, 300, 200)).ToArray();
		// All three pages place their image in the same rect at (640, 450).
		ui.imagePositionRect = Enumerable.Range(1, 3).Select(i => new Rect(640, 450, 300, 200)).ToArray();
		ui.lineSpacing = 26;
	}

	static void TimelineScene() {
		TimelineUI ui = ArchiveScreen<TimelineUI>("Timeline");
		ui.skin = new GUISkin();
		ui.backgroundTexture = Placeholder("archivesBackground", 1024, 768);
		ui.scanlineRenderer = ui.GetComponent<ScanlineEffect>();
		ui.timelineText = Text("data/archives/timeline.txt");
	}

	static void ShipsInfoScene() {
		ShipsUI ui = ArchiveScreen<ShipsUI>("Ships");
		ui.skin = new GUISkin();
		ui.backgroundTexture = Placeholder("archivesBackground", 1024, 768);
		ui.scanlineRenderer = ui.GetComponent<ScanlineEffect>();
		ui.lightOn = Placeholder("lightOn", 24, 24);
		ui.lightOff = Placeholder("lightOff", 24, 24);
		string[] ships = { "light", "medium", "heavy", "victory" };
		// Info text and images follow the same order, from ship_light to ship_victory.
		ui.shipInfoText = ships.Select(s => Text("data/archives/ship_" + s + ".txt")).ToArray();
		ui.shipImageTexture = ships.Select(s => Placeholder("ship_" + s, 256, 192)).ToArray();
	}

	static void NautilidIntelScene() {
		NautilidUI ui = ArchiveScreen<NautilidUI>("NautilidIntel");
		ui.skin = new GUISkin();
		ui.backgroundTexture = Placeholder("archivesBackground", 1024, 768);
		ui.scanlineEffect = ui.GetComponent<ScanlineEffect>();
		ui.nautilidInfoText = Text("data/archives/nautilid.txt");
	}

	static void HelpScene() {
		HelpUI ui = ArchiveScreen<HelpUI>("Help");
		ui.skin = new GUISkin();
		ui.scanlineEffect = ui.GetComponent<ScanlineEffect>();
		// Two help pages: how to play, then combat.
		ui.helpPageTexture = new[] { Placeholder("helpHowToPlay", 1024, 768), Placeholder("helpCombat", 1024, 768) };
	}
}
