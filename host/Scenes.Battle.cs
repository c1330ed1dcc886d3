// The battle scene: BattleManager and BattleSimulation with what they look up (the cameras with their grids, the
// factories, the agents of the simulation, the AI overlords, the backdrop, the input and the battle's screens).
// Screens get placeholder art and widgets (Widgets); tuning values live in data/inspector.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static partial class Scenes {
	static void BattleScene() {
		BattleManager battle = Make<BattleManager>("BattleManager");
		battle.battleSimulation = Make<BattleSimulation>("BattleSimulation");
		Resources.Register("HighlightLineMaterial", Material("HighlightLine"));
		Audio();
		Serialized(Inspector(Make<StaticData>("StaticData")));
		Make<SkillsAgent>("SkillsAgent");
		Make<NameGenerator>("NameGenerator");
		Serialized(Inspector(Make<DifficultyAgent>("DifficultyAgent")));
		Make<RecorderAgent>("RecorderAgent");
		Make<ParticleManager>("ParticleManager");
		Make<PathIntersectionAgent>("PathIntersectionAgent");
		Make<CollisionResolutionAgent>("CollisionResolutionAgent");
		Make<MistController>("MistController").MistParticlesPrefab = Particles("Mist");
		Serialized(Inspector(Make<NautilidHealingAgent>("NautilidHealingAgent"))).HealingCloudParticlesPrefab = Particles("HealingCloud");
		Make<DamageMarker>("DamageMarker").skin = new GUISkin();
		ShipFactoryObject();
		Make<PropsFactory>("PropsFactory").propPrototypes = Props();
		Make<SpriteFactory>("SpriteFactory").spriteMesh = Engine.Prefab(() => Model("Sprite", Sized(1, 0, 1), false).AddComponent<FaceCamera>().gameObject);
		foreach (int faction in new[] { ShipInfo.SHIPFACTION_NAUTILID, ShipInfo.SHIPFACTION_REMNANT }) {
			AIOverlord overlord = Inspector(Make<AIOverlord>("AIOverlord" + faction));
			overlord.FactionID = faction;
			overlord.gameObject.AddComponent<HeatMap3D>();
		}

		// the cameras, one for each mode, each with its grid
		CameraManager cameras = Make<CameraManager>("CameraManager");
		cameras.config = new[] { CameraMode.Default, CameraMode.Overhead, CameraMode.FixedAngle, CameraMode.Side, CameraMode.Map }
			.Select((mode, i) => new CameraManager.CameraConfig { mode = mode, shortcutKey = KeyCode.F1 + i, camera = BattleCamera(mode) }).ToArray();

		// the backdrop: sun, planet and Novus, kept about the orbit camera
		Sun sun = Inspector(Make<Sun>("Sun"));
		sun.lightTransform = Part("Light", sun.transform, Vector3.zero).transform;
		PlanetPositioner planet = Make<PlanetPositioner>("Planet");
		planet.quad = Part("Quad", planet.transform, Vector3.zero).transform;
		planet.curve = new AnimationCurve(new Keyframe(0, 2), new Keyframe(1000, 1));
		Novus novus = Make<Novus>("Novus");
		novus.planet = Part("NovusPlanet", novus.transform, Vector3.zero).transform;
		novus.clouds = Part("NovusClouds", novus.transform, Vector3.zero).transform;

		// the battle's screens
		Transform ui = new GameObject("UI Root").transform;
		MissionDialogueUI dialogue = Widgets(Make<MissionDialogueUI>("MissionDialogue", ui));
		MissionEvents events = Make<MissionEvents>("MissionEvents");
		events.missionDialogueUI = dialogue;
		CalriVik.StarHammerVP.PostBattleUI postBattle = Make<CalriVik.StarHammerVP.PostBattleUI>("PostBattle", ui);
		postBattle.dialogUI = dialogue;
		postBattle.shipButton = Make<UIButton>("ShipButton", postBattle.transform);
		postBattle.shipButton.gameObject.AddComponent<UIParameter>();
		Make<UILabel>("Label", postBattle.shipButton.transform);
		Button("NextButton", Widgets(postBattle).canvas.transform, postBattle, "OnClickNext");

		InputManager input = Make<InputManager>("InputManager");
		input.activeShipDisplay = Make<SelectedShipPanel>("SelectedShip", ui);
		input.activeShipDisplay.weapons = Enumerable.Range(0, 6).Select(i => Widgets(Make<WeaponWidget>("Weapon" + i, input.activeShipDisplay.transform))).ToArray();
		input.activeShipDisplay.insigniaTextures = Enumerable.Range(1, 4).Select(i => Placeholder("insignia" + i, 32, 32)).ToArray();
		input.activeShipDisplay.droneControlPanel = Engine.Prefab(() => Widgets(Make<DroneSquadronUI>("DroneSquadronUI")).gameObject);
		Widgets(input.activeShipDisplay);
		input.shipSelector = Widgets(Make<ShipSelector>("ShipSelector"));
		input.adjustEnergyUI = Widgets(Make<AdjustEnergyUI>("AdjustEnergy", ui));
		input.dialogueUI = dialogue;
		input.weaponInfoUI = Widgets(Make<WeaponInfoPopupUI>("WeaponInfo", ui));
		input.shipDisplayUI = Widgets(Make<ShipDisplayUI>("ShipDisplay", ui));
		input.States = new[] { InputContext.ChooseAction, InputContext.Simulation, InputContext.PostBattle }.Select(context => new InputManager.InputStateInfo {
			State = context, Behaviour = Widgets((InputState)input.gameObject.AddComponent(typeof(InputState).Assembly.GetType("InputState" + context))) }).ToArray();
		input.GetComponent<InputStatePostBattle>().postBattleUI = postBattle;
		Widgets(input);

		battle.cameraManager = cameras;
		battle.Grids = cameras.config.Select(c => c.camera.GetComponent<Grid>()).ToArray();
		battle.missionEvents = events;
		battle.fullscreenFader = Make<FullScreenFade>("FullScreenFade", ui);
		battle.combatMessageUI = Widgets(Make<CombatMessage>("CombatMessage", ui));
		battle.cinematicUI = Widgets(Make<OpeningCinematicUI>("OpeningCinematic", ui));
		battle.objectiveUI = Widgets(Make<ObjectiveUI>("Objective", ui));
		battle.newReinforcementsUI = Widgets(Make<NewReinforcementsUI>("NewReinforcements", ui));
		battle.postBattleUI = postBattle;
		battle.postBattleFailedUI = Make<UIPanel>("PostBattleFailed", ui);
		Button("ContinueButton", battle.postBattleFailedUI.transform, battle, "OnClickProceed");
		battle.cameraFadePrefab = FaderPrefab("BattleFade");
		battle.weaponsTargetOverlayPrefab = battle.missileTargetOverlayPrefab = Engine.Prefab(() => {
			AnimatedOverlay overlay = Widgets(Make<AnimatedOverlay>("TargetOverlay"));
			overlay.animationFrames = new[] { Placeholder("target", 32, 32) };
			return overlay.gameObject;
		});
	}

	static GameObject Particles(string name) {
		return Engine.Prefab(() => Make<ParticleSystem>(name).gameObject);
	}

	static GameObject BattleCamera(CameraMode mode) {
		Camera camera = Make<Camera>(mode + "Camera");
		camera.tag = "MainCamera";
		camera.gameObject.SetActive(mode == CameraMode.Default);
		camera.farClipPlane = 5000;
		camera.orthographic = mode == CameraMode.Overhead || mode == CameraMode.Map;
		Serialized(Inspector(camera.gameObject.AddComponent<Grid>()));
		if (mode == CameraMode.Default) Inspector(camera.gameObject.AddComponent<OrbitCamera>());
		else if (mode == CameraMode.Overhead) Serialized(Inspector(camera.gameObject.AddComponent<OverheadCamera>()));
		else if (mode == CameraMode.Map) Serialized(Inspector(camera.gameObject.AddComponent<MapCamera>()));
		else Serialized(Inspector(camera.gameObject.AddComponent<FixedCamera>()));
		return camera.gameObject;
	}

	// a screen's art and widgets as the editor would have them: a blank placeholder for each texture, material and style
	// left unset, and for each widget or part (a child named after its field, itself given its widgets)
	static T Widgets<T>(T component) where T : Component {
		foreach (FieldInfo f in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
			Widget(component, f, component.transform);
		return Serialized(component);
	}

	static void Widget(object owner, FieldInfo f, Transform parent) {
		Type t = f.FieldType;
		if (f.GetValue(owner) != null || f.IsDefined(typeof(HideInInspector), false)) return;
		object value = Art(t, f.Name) ?? (t == typeof(GameObject) ? Part(f.Name, parent, Vector3.zero)
			: t == typeof(Transform) ? Part(f.Name, parent, Vector3.zero).transform : (object)null);
		if (value == null && t.IsSubclassOf(typeof(Component)) && !t.IsAbstract) {
			Component c = Part(f.Name, parent, Vector3.zero).AddComponent(t);
			value = c is MonoBehaviour ? Widgets(c) : c;
		} else if (value == null && t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly == typeof(ShipInfo).Assembly) {
			value = Activator.CreateInstance(t);
			foreach (FieldInfo g in t.GetFields(BindingFlags.Instance | BindingFlags.Public)) Widget(value, g, parent);
		}
		if (value != null) f.SetValue(owner, value);
	}
}
