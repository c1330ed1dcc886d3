// The battle scene: BattleManager and BattleSimulation with what they look up (the cameras with their grids, the
// factories, the agents of the simulation and of achievements, the AI overlords, the backdrop, the music, the input and the
// battle's screens: objective, comms, post-battle).
// Screens get placeholder art and widgets (Widgets); tuning values live in data/inspector.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static partial class Scenes {
	/// <summary>
	/// Builds the whole battle scene in a fixed order: first the BattleManager and
	/// BattleSimulation, then the agents, factories, overlords, cameras and backdrop, then the
	/// screens and input states, and last the links that hand the cameras, grids and screens to the
	/// BattleManager. WeaponTestScene calls this same builder and adds its test object afterwards.
	/// </summary>
	static void BattleScene() {
		BattleManager battle = Make<BattleManager>("BattleManager");
		battle.battleSimulation = Make<BattleSimulation>("BattleSimulation");
		Resources.Register("HighlightLineMaterial", Material("HighlightLine"));
		Audio();
		StaticDataObject();   // with the crew portraits that the comms panel shows
		Make<SkillsAgent>("SkillsAgent");
		Make<NameGenerator>("NameGenerator");
		// Inspector fills the fields from data/inspector/DifficultyAgent.json when that file
		// exists, and only then does Serialized receive the component.
		Serialized(Inspector(Make<DifficultyAgent>("DifficultyAgent")));
		// The ReplayAgent sits on the same GameObject as the RecorderAgent instead of getting an
		// object of its own.
		Make<RecorderAgent>("RecorderAgent").gameObject.AddComponent<ReplayAgent>();
		Make<ParticleManager>("ParticleManager");
		Make<PathIntersectionAgent>("PathIntersectionAgent");
		Make<MineAgent>("MineAgent");
		Make<CountermeasureAgent>("CountermeasureAgent");
		Make<UnexplodedOrdinanceAgent>("UnexplodedOrdinanceAgent");
		Make<CollisionResolutionAgent>("CollisionResolutionAgent");
		// Engine.Prefab is given a builder lambda, so the Mist particle system with its Mist
		// component is made inside that lambda and not on this line.
		Make<MistController>("MistController").MistParticlesPrefab = Engine.Prefab(() => Make<ParticleSystem>("Mist").gameObject.AddComponent<Mist>().gameObject);
		Serialized(Inspector(Make<NautilidHealingAgent>("NautilidHealingAgent"))).HealingCloudParticlesPrefab = Particles("HealingCloud");
		Make<DamageMarker>("DamageMarker").skin = new GUISkin();
		Make<AchievementAgent>("AchievementAgent");
		TimeRemainingUI timeLeft = Make<TimeRemainingUI>("TimeRemaining");
		timeLeft.fullColor = Color.green;
		timeLeft.emptyColor = Color.red;
		BattleMusic music = new GameObject("BattleMusic", typeof(AudioSource)).AddComponent<BattleMusic>();
		music.mixer = mixer;
		// AudioClip.Create takes samples, channels and frequency, so 44100 * 120 mono samples at
		// 44100 Hz give a 120-second intro and 44100 * 300 give a 300-second loop; neither clip
		// has sample data set.
		music.themes = new[] { new BattleTheme { intro = AudioClip.Create("battleIntro", 44100 * 120, 1, 44100, false),
			loops = new[] { AudioClip.Create("battleLoop", 44100 * 300, 1, 44100, false) } } };
		ShipFactory factory = ShipFactoryObject();
		factory.TimedZonePrefab = Engine.Prefab(() => Serialized(Make<TimedZone>("TimedZone")).gameObject);
		factory.WaypointMarker = Engine.Prefab(() => Model("WaypointMarker", Sized(4, 4, 4), false).AddComponent<WaypointController>().gameObject);
		Make<PropsFactory>("PropsFactory").propPrototypes = Props();
		Make<SpriteFactory>("SpriteFactory").spriteMesh = Engine.Prefab(() => Model("Sprite", Sized(1, 0, 1), false).AddComponent<FaceCamera>().gameObject);
		// Makes two overlords, named AIOverlord plus the faction number. Both read the same
		// AIOverlord.json, because Inspector names the file by type, and FactionID is set after
		// that so the JSON cannot override it.
		foreach (int faction in new[] { ShipInfo.SHIPFACTION_NAUTILID, ShipInfo.SHIPFACTION_REMNANT }) {
			AIOverlord overlord = Inspector(Make<AIOverlord>("AIOverlord" + faction));
			overlord.FactionID = faction;
			overlord.gameObject.AddComponent<HeatMap3D>();
		}

		// the cameras, one for each mode, each with its grid
		CameraManager cameras = Make<CameraManager>("CameraManager");
		// Five modes, so the keys run F1 for Default, F2 Overhead, F3 FixedAngle, F4 Side and F5
		// Map. The order here is also the order of battle.Grids further down.
		cameras.config = new[] { CameraMode.Default, CameraMode.Overhead, CameraMode.FixedAngle, CameraMode.Side, CameraMode.Map }
			.Select((mode, i) => new CameraManager.CameraConfig { mode = mode, shortcutKey = KeyCode.F1 + i, camera = BattleCamera(mode) }).ToArray();

		// the backdrop: sun, planet and Novus, kept about the orbit camera
		Sun sun = Inspector(Make<Sun>("Sun"));
		sun.lightTransform = Part("Light", sun.transform, Vector3.zero).transform;
		PlanetPositioner planet = Make<PlanetPositioner>("Planet");
		planet.quad = Part("Quad", planet.transform, Vector3.zero).transform;
		// The curve runs from 2 at key 0 down to 1 at key 1000.
		planet.curve = new AnimationCurve(new Keyframe(0, 2), new Keyframe(1000, 1));
		Novus novus = Make<Novus>("Novus");
		novus.planet = Part("NovusPlanet", novus.transform, Vector3.zero).transform;
		novus.clouds = Part("NovusClouds", novus.transform, Vector3.zero).transform;

		// the battle's screens
		Transform ui = new GameObject("UI Root").transform;
		TutorialObject();   // the hints; MissionDialogueUI holds its conversations back while one shows
		MissionDialogueUI dialogue = Make<MissionDialogueUI>("MissionDialogue", ui);
		dialogue.lineLeftObject = CommsLine("LineLeft");   // the comms log's entries, as in the hub
		dialogue.lineRightObject = CommsLine("LineRight");
		dialogue.endTransmissionObject = Engine.Prefab(() => Make<UIWidget>("EndTransmission").gameObject);
		// Widgets must run first: it creates dialogueTable, extendedDialogue and commsLogButtons
		// as children named after the fields. The table is then moved under extendedDialogue,
		// keeping its local placement, and the two log buttons below rely on those same objects.
		Widgets(dialogue).dialogueTable.transform.SetParent(dialogue.extendedDialogue.transform, false);   // the log's lines, in the log
		Button("OpenLog", dialogue.commsLogButtons.transform, dialogue, "OnOpenLog");
		Button("CloseLog", dialogue.extendedDialogue.transform, dialogue, "OnCloseLog");
		MissionEvents events = Make<MissionEvents>("MissionEvents");
		events.missionDialogueUI = dialogue;
		CalriVik.StarHammerVP.PostBattleUI postBattle = Make<CalriVik.StarHammerVP.PostBattleUI>("PostBattle", ui);
		postBattle.dialogUI = dialogue;
		// Each ship entry is a UIButton with a UIParameter and a child Label.
		postBattle.shipButton = Engine.Prefab(() => {
			UIButton ship = Make<UIButton>("ShipButton");
			ship.gameObject.AddComponent<UIParameter>();
			Make<UILabel>("Label", ship.transform);
			return ship;
		});
		// The canvas exists only after Widgets(postBattle) has made it, so the Next button has to
		// be added here and not earlier.
		Button("NextButton", Widgets(postBattle).canvas.transform, postBattle, "OnClickNext");

		// the planning screens: the selected ship's panel, the ship selector, energy, weapon and ship info
		ObjectiveUI objective = battle.objectiveUI = Make<ObjectiveUI>("Objective", ui);
		objective.panel = Make<UIPanel>("ObjectivePanel", objective.transform);
		objective.objectiveLabel = Make<UILabel>("ObjectiveText", objective.panel.transform);
		objective.newObjectiveIndicator = Part("NewObjective", objective.panel.transform, Vector3.zero);
		InputManager input = Make<InputManager>("InputManager");
		input.activeShipDisplay = Make<SelectedShipPanel>("SelectedShip", ui);
		// Six weapon widgets, Weapon0 to Weapon5, each a child of the selected-ship panel with its
		// own widgets filled.
		input.activeShipDisplay.weapons = Enumerable.Range(0, 6).Select(i => Widgets(Make<WeaponWidget>("Weapon" + i, input.activeShipDisplay.transform))).ToArray();
		input.activeShipDisplay.insigniaTextures = Enumerable.Range(1, 4).Select(i => Placeholder("insignia" + i, 32, 32)).ToArray();
		input.activeShipDisplay.droneControlPanel = Engine.Prefab(() => {
			DroneSquadronUI panel = Widgets(Make<DroneSquadronUI>("DroneSquadronUI"));
			foreach (string order in new[] { "SetTarget", "HoldFire", "Recall" }) Button("Drones" + order, panel.transform, panel, "OnClick" + order);
			return panel.gameObject;
		});
		// Runs after the hand-set fields on purpose: Widget skips any field that already holds a
		// value, so the weapons, insignia and drone panel are kept and only the remaining fields
		// get placeholders.
		Widgets(input.activeShipDisplay);
		input.shipSelector = Widgets(Make<ShipSelector>("ShipSelector"));
		// The JSON values go in before Widgets, so they are not replaced by placeholders.
		// backgroundTexture is set on the next line, after Widgets, so the 512x480 texture
		// replaces whatever Widgets put there.
		input.adjustEnergyUI = Widgets(Inspector(Make<AdjustEnergyUI>("AdjustEnergy", ui)));
		input.adjustEnergyUI.backgroundTexture = Placeholder("adjustEnergyBackground", 512, 480);
		input.dialogueUI = dialogue;
		input.weaponInfoUI = Widgets(Make<WeaponInfoPopupUI>("WeaponInfo", ui));
		// The Close buttons of this screen and of the ship, shortcut-key and pause screens share
		// caption id 6.
		Button("CloseWeaponInfo", input.weaponInfoUI.transform, input.weaponInfoUI, "OnClickClose", 6);
		Button("NextAutofire", input.weaponInfoUI.autofireButtons.transform, input.weaponInfoUI, "OnClickNextAutofire");
		Button("PreviousAutofire", input.weaponInfoUI.autofireButtons.transform, input.weaponInfoUI, "OnClickPreviousAutofire");
		input.shipDisplayUI = Widgets(Make<ShipDisplayUI>("ShipDisplay", ui));
		Button("CloseShipDisplay", input.shipDisplayUI.transform, input.shipDisplayUI, "OnHide", 6);
		input.confirmDialogPrefab = ConfirmPrefab();
		Widgets(Make<ActiveShipDisplay>("ActiveShipDisplay", ui));

		// each input context with its state (InputState and the context's name, or the name after the colon) and the screens
		// that the states look up (target choice, 3D cursor, shield balance, pause menu with its shortcut keys)
		input.States = ("ChooseAction ChooseTarget Choose3DLocation SelectShipDestination:ShipDestination SetFireMode:SetWeaponMode AdjustEnergy " +
			"AdjustShieldDistribution:ShieldRedistribution WeaponInfo ShipInfo Map Paused:Pause Simulation PostBattle Replay ExtendedDialogue:Dialogue")
			.Split(' ').Select(s => s.Split(':')).Select(s => new InputManager.InputStateInfo { State = Parse<InputContext>(s[0]),
				Behaviour = (InputState)input.gameObject.AddComponent(typeof(InputState).Assembly.GetType("InputState" + s[s.Length - 1])) }).ToArray();
		// GetComponent finds this state only because the States list added it. Each entry parses
		// its InputContext from the part before the colon and adds the type InputState plus the
		// last part, so "Paused:Pause" gives InputStatePause and "Map" gives InputStateMap.
		input.GetComponent<InputStatePostBattle>().postBattleUI = postBattle;
		ReplayControlsUI replay = input.GetComponent<InputStateReplay>().replayControls = Widgets(Make<ReplayControlsUI>("ReplayControls", ui));
		// Widgets made these four as plain GameObjects, so each needs a UIButton. Play and pause
		// get their own handlers, and both speed buttons call OnPressSpeedButton.
		foreach (GameObject b in new[] { replay.playButton, replay.pauseButton, replay.slowPlayspeedButton, replay.normalPlayspeedButton })
			b.AddComponent<UIButton>().onClick.Add(Call(replay, b == replay.playButton ? "OnPressPlay" : b == replay.pauseButton ? "OnPressPause" : "OnPressSpeedButton"));
		replay.restartButton.onClick.Add(Call(replay, "OnPressRestart"));
		replay.continueButton.onClick.Add(Call(replay, "OnContinue"));
		// The map state and the BattleManager share the one objective screen.
		input.GetComponent<InputStateMap>().objectiveUI = battle.objectiveUI;
		input.GetComponent<InputStateShieldRedistribution>().shieldBalanceUI = Widgets(Make<ShieldBalanceUI>("ShieldBalance", ui));
		input.GetComponent<InputStateChoose3DLocation>().Cursor3DPrefab = Engine.Prefab(() => Serialized(Model("Cursor3D", Sized(2, 2, 2), false).AddComponent<Cursor3D>()).gameObject);
		InputStateChooseTarget chooseTarget = input.GetComponent<InputStateChooseTarget>();
		SelectTargetWidget target = chooseTarget.widget = Widgets(Make<SelectTargetWidget>("SelectTarget", ui));
		Button("TargetOK", target.transform, chooseTarget, "OnClickOK", 40);
		Button("TargetCancel", target.transform, chooseTarget, "OnClickCancel", 24);
		target.previousButton.AddComponent<UIButton>().onClick.Add(Call(chooseTarget, "OnClickPrev"));
		target.nextButton.AddComponent<UIButton>().onClick.Add(Call(chooseTarget, "OnClickNext"));
		// Widgets made the quantity label and the quantity panel as siblings, so the label is
		// moved into the panel, keeping its local placement.
		target.quantityLabel.transform.SetParent(target.quantityPanel.transform, false);
		// Both missile-count buttons show the same tooltip text id, 285.
		Button("MoreMissiles", target.quantityPanel.transform, target, "OnClickIncrease").gameObject.AddComponent<LocalisedTooltip>().textId = 285;
		Button("FewerMissiles", target.quantityPanel.transform, target, "OnClickDecrease").gameObject.AddComponent<LocalisedTooltip>().textId = 285;
		InputStatePause pause = input.GetComponent<InputStatePause>();
		pause.optionsDialogPrefab = OptionsPrefab();
		// The pause menu reuses the confirm dialog prefab that the input manager holds, instead of
		// building a second one.
		pause.confirmDialogPrefab = input.confirmDialogPrefab;
		pause.graphicsOptionsUI = GraphicsOptions();
		pause.saveGameUI = SaveGame();
		pause.shortcutKeyUI = Make<ShortcutKeyUI>("ShortcutKeys", ui);
		// The widget prefab is set before Widgets(pause.shortcutKeyUI) so that Widgets keeps it
		// and does not fill the field with a placeholder.
		pause.shortcutKeyUI.shortcutKeyWidgetPrefab = Engine.Prefab(() => Widgets(Make<ShortcutKeyWidget>("ShortcutKey")).gameObject);
		Widgets(pause.shortcutKeyUI);
		Make<UILabel>("Title", pause.shortcutKeyUI.transform).gameObject.AddComponent<UILocaliser>().textId = 367;
		Button("CloseShortcutKeys", pause.shortcutKeyUI.transform, pause.shortcutKeyUI, "OnClose", 6);
		// Widgets runs inside Icons' argument, so each InputManagerButton field holds a value
		// before Icons reads it.
		foreach (InputManager.InputStateInfo state in input.States) Icons(Widgets(state.Behaviour));
		Icons(Widgets(input));
		BattlefieldWidgets widgets = Widgets(Make<BattlefieldWidgets>("BattlefieldWidgets"));

		battle.cameraManager = cameras;
		// Picks up the Grid that BattleCamera gave each camera, in config order: Default,
		// Overhead, FixedAngle, Side, Map.
		battle.Grids = cameras.config.Select(c => c.camera.GetComponent<Grid>()).ToArray();
		battle.missionEvents = events;
		battle.fullscreenFader = Make<FullScreenFade>("FullScreenFade", ui);
		battle.combatMessageUI = Widgets(Make<CombatMessage>("CombatMessage", ui));
		battle.cinematicUI = Widgets(Make<OpeningCinematicUI>("OpeningCinematic", ui));
		battle.newReinforcementsUI = Widgets(Make<NewReinforcementsUI>("NewReinforcements", ui));
		battle.postBattleUI = postBattle;
		battle.postBattleFailedUI = Make<UIPanel>("PostBattleFailed", ui);
		Button("ContinueButton", battle.postBattleFailedUI.transform, battle, "OnClickProceed");
		battle.cameraFadePrefab = FaderPrefab("BattleFade");
		// One overlay prefab serves both weapon and missile targets, and BattlefieldWidgets gets
		// the same one further down. It has a single 32x32 animation frame.
		battle.weaponsTargetOverlayPrefab = battle.missileTargetOverlayPrefab = Engine.Prefab(() => {
			AnimatedOverlay overlay = Widgets(Make<AnimatedOverlay>("TargetOverlay"));
			overlay.animationFrames = new[] { Placeholder("target", 32, 32) };
			return overlay.gameObject;
		});
		widgets.missileTargetOverlayPrefab = battle.missileTargetOverlayPrefab;
	}

	// an NGUI button captioned from the general strings
	static UIButton Button(string name, Transform parent, MonoBehaviour target, string method, int caption) {
		// Builds the plain button first, then adds a child Label whose UILocaliser shows the text
		// with id caption.
		UIButton button = Button(name, parent, target, method);
		Make<UILabel>("Label", button.transform).gameObject.AddComponent<UILocaliser>().textId = caption;
		return button;
	}

	// the icon buttons of the battle screen, each named after its field (IMGUI shows and presses them by that name)
	static T Icons<T>(T owner) {
		// GetFields without flags returns public instance fields only, and the type must be
		// exactly InputManagerButton. A field named pauseButton, for example, gets its normal
		// texture named "pauseButton".
		foreach (FieldInfo f in owner.GetType().GetFields().Where(f => f.FieldType == typeof(InputManagerButton)))
			((InputManagerButton)f.GetValue(owner)).normal.name = f.Name;
		return owner;
	}

	static GameObject Particles(string name) {
		// Each prefab is a single ParticleSystem object carrying the given name.
		return Engine.Prefab(() => Make<ParticleSystem>(name).gameObject);
	}

	static GameObject BattleCamera(CameraMode mode) {
		// Names come from the enum, for example "OverheadCamera". Every camera is tagged
		// MainCamera, but only the Default one starts active.
		Camera camera = Make<Camera>(mode + "Camera");
		camera.tag = "MainCamera";
		camera.gameObject.SetActive(mode == CameraMode.Default);
		camera.farClipPlane = 5000;
		camera.orthographic = mode == CameraMode.Overhead;   // the map camera looks from a distance, as a perspective camera
		if (mode == CameraMode.Overhead) camera.transform.rotation = Quaternion.Euler(90, 0, 0);   // straight down: OverheadCamera sets only its position
		camera.gameObject.AddComponent<Lines>();
		Serialized(Inspector(camera.gameObject.AddComponent<Grid>()));
		// Default gets an OrbitCamera, Overhead an OverheadCamera and Map a MapCamera. FixedAngle
		// and Side both fall to FixedCamera, and only the OrbitCamera skips Serialized.
		if (mode == CameraMode.Default) Inspector(camera.gameObject.AddComponent<OrbitCamera>());
		else if (mode == CameraMode.Overhead) Serialized(Inspector(camera.gameObject.AddComponent<OverheadCamera>()));
		else if (mode == CameraMode.Map) Serialized(Inspector(camera.gameObject.AddComponent<MapCamera>()));
		else Serialized(Inspector(camera.gameObject.AddComponent<FixedCamera>()));
		return camera.gameObject;
	}

	// a screen's art and widgets as the editor would have them: a blank placeholder for each texture, material and style
	// left unset, and for each widget or part (a child named after its field, itself given its widgets)
	static T Widgets<T>(T component) where T : Component {
		// Takes public instance fields, inherited ones included, and places every new part under
		// this component's own object.
		foreach (FieldInfo f in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
			Widget(component, f, component.transform);
		return Serialized(component);
	}

	/// <summary>
	/// Fills one field that is still null and not marked HideInInspector. Art is tried first; if it
	/// gives nothing, a GameObject or Transform field gets a child part. A concrete Component type
	/// gets a new child carrying that component, and MonoBehaviours are filled in turn.
	/// Serializable classes from the game's assembly are created with new and have their fields
	/// filled as parts under the same parent, not under a child of their own.
	/// </summary>
	static void Widget(object owner, FieldInfo f, Transform parent) {
		Type t = f.FieldType;
		if (f.GetValue(owner) != null || f.IsDefined(typeof(HideInInspector), false)) return;
		object value = Art(t, f.Name) ?? (t == typeof(GameObject) ? Part(f.Name, parent, Vector3.zero)
			: t == typeof(Transform) ? Part(f.Name, parent, Vector3.zero).transform : (object)null);
		// Abstract types are left out because AddComponent cannot create them.
		if (value == null && t.IsSubclassOf(typeof(Component)) && !t.IsAbstract) {
			Component c = Part(f.Name, parent, Vector3.zero).AddComponent(t);
			value = c is MonoBehaviour ? Widgets(c) : c;
		} else if (value == null && t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly == typeof(ShipInfo).Assembly) {
			value = Activator.CreateInstance(t);
			foreach (FieldInfo g in t.GetFields(BindingFlags.Instance | BindingFlags.Public)) Widget(value, g, parent);
		}
		// Fields of any other type are left null.
		if (value != null) f.SetValue(owner, value);
	}
}
