// The campaign hub: HubUI's global map of the tier's hubs and a hub's missions, with the screens it opens (hub and
// mission descriptions, hub events, arriving reinforcements, the crew screen, the comms log, options, saving to a slot)
// and what they look up. Tables live in data/inspector; every hub camera looks at the map from (0, 0, -100).
using System;
using System.Linq;
using UnityEngine;

public static partial class Scenes {
	// what the hub and the fleet loadout both look up
	static void CampaignServices() {
		// Shared by HubScene and FleetLoadoutScene, each of which calls it once while building its
		// scene.
		StaticDataObject();
		ShipFactoryObject();
		Inspector(Make<HubReinforcements>("HubReinforcements"));
		Make<SkillsAgent>("SkillsAgent");
		Make<NameGenerator>("NameGenerator");
		Make<HintAgent>("HintAgent");
	}

	static void HubScene() {
		MainCamera().transform.position = new Vector3(0, 0, -100);
		Audio();
		CampaignServices();
		Make<AchievementAgent>("AchievementAgent");
		GlobalMapLines lines = Make<GlobalMapLines>("GlobalMapLines");
		lines.defenceZoneMaterial = Material("DefenceZone");
		lines.deploymentRadiusMaterial = Material("DeploymentRadius");
		lines.settlementLineMaterial = Material("SettlementLine");
		TutorialObject();
		MissionDialogueUI comms = Comms();   // before HubUI: it registers the character strings that HubUI reads

		GraphicsOptionsUI graphics = GraphicsOptions();
		MainMenuOptionsHandler options = Make<MainMenuOptionsHandler>("OptionsHandler");
		options.optionsPrefab = OptionsPrefab();
		options.graphicsOptionsUI = graphics;
		// HubUI is added to the HubController's own object, and Inspector is applied to the HubUI
		// that AddComponent returns.
		HubUI hub = Inspector(Make<HubController>("HubController").gameObject.AddComponent<HubUI>());
		hub.skin = new GUISkin();
		hub.optionsHandler = options;
		hub.graphicsOptionsUI = graphics;
		hub.hubMissionIconTextures = new[] { Placeholder("hubMission", 32, 32) };
		hub.hubEventTextures = new[] { Placeholder("hubEvent", 32, 32) };
		hub.hubChapterTextures = new[] { Placeholder("hubChapter", 48, 48) };
		hub.seperatorTexture = Placeholder("separator", 512, 2);
		hub.completedMissionLineMaterial = Material("CompletedMissionLine");
		hub.availableMissionLineMaterial = Material("AvailableMissionLine");
		hub.cameraFader = FaderPrefab("LoadingFade");
		hub.missionDialogueUI = comms;
		hub.saveGameUI = SaveGame();
		hub.crewSkillsUI = CrewScreen(comms);
		// Adds SkipMission and HubDeveloperHelper, the helper given this hub, only when the
		// DEVELOPER_TOOLS environment variable is non-empty.
		HubDeveloperTools(hub);

		// Hidden gives the screen its own UIPanel and deactivates it; the next line reads back
		// that same panel, which GetComponent still finds on an inactive object.
		HubDescriptionUI hubInfo = Hidden(Make<HubDescriptionUI>("HubDescription"));
		hubInfo.panel = hubInfo.GetComponent<UIPanel>();
		hubInfo.hubNameLabel = Make<UILabel>("HubName", hubInfo.transform);
		hubInfo.hubDescriptionLabel = Make<UILabel>("HubText", hubInfo.transform);
		Button("AcceptHubButton", hubInfo.transform, hub, "OnAcceptHub");
		Button("HubBackButton", hubInfo.transform, hub, "OnCloseHubDescription");
		hub.hubDescriptionUI = hubInfo;
		HubMissionDescriptionUI mission = Hidden(Make<HubMissionDescriptionUI>("MissionDescription"));
		mission.panel = mission.GetComponent<UIPanel>();
		mission.missionNameLabel = Make<UILabel>("MissionName", mission.transform);
		mission.missionDescriptionLabel = Make<UILabel>("MissionText", mission.transform);
		Button("AcceptMissionButton", mission.transform, hub, "OnAcceptMission");
		mission.backButton = Button("MissionBackButton", mission.transform, hub, "OnCloseMissionDescription").gameObject;
		hub.missionDescriptionUI = mission;
		HubEventUI hubEvent = Hidden(Make<HubEventUI>("HubEvent"));
		hubEvent.panel = hubEvent.GetComponent<UIPanel>();
		hubEvent.headingLabel = Make<UILabel>("EventHeading", hubEvent.transform);
		hubEvent.contentLabel = Make<UILabel>("EventText", hubEvent.transform);
		// The OK button carries two handlers, so one click reaches both the event window's
		// OnClickOk and the hub's OnCloseEventWindow.
		Button("EventOkButton", hubEvent.transform, hubEvent, "OnClickOk").onClick.Add(Call(hub, "OnCloseEventWindow"));
		hub.hubEventUI = hubEvent;
		CrewMemberUnlockUI unlock = Hidden(Make<CrewMemberUnlockUI>("CrewUnlock"));
		unlock.portrait = Make<UITexture>("UnlockedPortrait", unlock.transform);
		unlock.nameLabel = Make<UILabel>("UnlockedName", unlock.transform);
		hub.crewMemberUnlockUI = unlock;

		// reinforcements that arrive, and the request panel (its weapon list) that nothing opens from the hub
		NewReinforcementsUI arrivals = Make<NewReinforcementsUI>("NewReinforcements");
		// The arrivals screen gets a child panel rather than a panel on its own object, unlike the
		// screens passed through Hidden, and it is left active.
		Make<UIPanel>("NewReinforcementsPanel", arrivals.transform);
		arrivals.grid = Make<UIGrid>("ReinforcementGrid", Make<UIScrollView>("ReinforcementList", arrivals.transform).transform);
		// The row template comes from Engine.Prefab given a builder lambda that makes one
		// ReinforcementWidget and passes it through Widgets.
		arrivals.newShipObject = Engine.Prefab(() => Widgets(Make<ReinforcementWidget>("NewShip")).gameObject);
		Button("DismissButton", arrivals.transform, arrivals, "OnDismiss");
		hub.newReinforcementsUI = arrivals;
		RequestReinforcementUI request = Make<RequestReinforcementUI>("RequestReinforcements");
		Make<UIPanel>("RequestPanel", request.transform);

		// scenery shown by tier and warscale
		Dressing("FrontierBeacons", When(HubConditionType.TierEqualOrGreater, 2));
		Dressing("DefenceLine", When(HubConditionType.WarscaleBelow, 0));
		Dressing("StrikeFleet", When(HubConditionType.TierEqualOrGreater, 2), When(HubConditionType.WarscaleAbove, 0));
	}

	// the tables of data/inspector/StaticData.json, with placeholder portraits and ship icons
	public static StaticData StaticDataObject() {
		// Inspector and Serialized run before the loops below, which read characterPrototype and
		// ShipData and attach textures to each entry.
		StaticData data = Serialized(Inspector(Make<StaticData>("StaticData")));
		foreach (CharacterPrototype c in data.characterPrototype)
			c.portrait = new CharacterPortraits { portraitSpriteName = c.characterId, portrait = Placeholder(c.characterId, 128, 128), crewSelectIcon = Placeholder(c.characterId + "Icon", 64, 64) };
		// Ship icons are named after the ship type plus "Icon", at 64x64.
		foreach (ShipStaticInfo s in data.ShipData) s.shipIconTexture = Placeholder(s.shipType + "Icon", 64, 64);
		data.noPortrait = Placeholder("noPortrait", 128, 128);
		return data;
	}

	// a screen on its own panel, hidden until shown
	static T Hidden<T>(T screen) where T : Component {
		// The panel is added while the object is still active; SetActive(false) then keeps the
		// whole screen hidden until something activates it.
		screen.gameObject.AddComponent<UIPanel>();
		screen.gameObject.SetActive(false);
		return screen;
	}

	static HubCondition When(HubConditionType type, float value) {
		return new HubCondition { ConditionType = type, ConditionValue = value };
	}

	// a blinking beacon shown while every condition holds
	static void Dressing(string name, params HubCondition[] conditions) {
		// Builds the hierarchy name, then name plus "Beacon" holding the BlinkingLight, then a
		// "Lamp" MeshRenderer; the HubConditions object holds the conditions and one SetActive
		// effect aimed at the beacon object, not at itself.
		HubConditions dressing = Make<HubConditions>(name);
		BlinkingLight beacon = Make<BlinkingLight>(name + "Beacon", dressing.transform);
		Make<MeshRenderer>("Lamp", beacon.transform);
		dressing.conditions = conditions;
		dressing.effects = new[] { new HubEffect { Effect = HubConditionEffect.SetActive, Objects = new[] { beacon.gameObject } } };
	}

	// the comms panel (a line at a time, with its portrait) and the log of every line delivered
	static MissionDialogueUI Comms() {
		MissionDialogueUI comms = Make<MissionDialogueUI>("MissionDialogue");
		// The open button is a child of commsLogButtons and the close button a child of
		// extendedDialogue, so each is shown or hidden with its parent object.
		comms.commsLogButtons = Part("CommsLogButtons", comms.transform, Vector3.zero);
		Button("OpenLogButton", comms.commsLogButtons.transform, comms, "OnOpenLog");
		comms.extendedDialogue = Part("CommsLog", comms.transform, Vector3.zero);
		Button("CloseLogButton", comms.extendedDialogue.transform, comms, "OnCloseLog");
		// Widgets is applied to the scroll view here and to the whole comms object at the end,
		// once every child exists.
		comms.scrollview = Widgets(Make<UIScrollView>("CommsLogList", comms.extendedDialogue.transform));
		comms.dialogueTable = Make<UITable>("CommsLogTable", comms.scrollview.transform);
		// Left and right lines come from the same builder and differ only in their root names.
		comms.lineLeftObject = CommsLine("LineLeft");
		comms.lineRightObject = CommsLine("LineRight");
		comms.endTransmissionObject = Engine.Prefab(() => Make<UIWidget>("EndTransmission").gameObject);
		comms.dialoguePanel = Make<UIPanel>("DialoguePanel", comms.transform);
		Button("DialogueButton", comms.dialoguePanel.transform, comms, "OnClickDialogue");
		Button("NextLineButton", comms.dialoguePanel.transform, comms, "OnAdvanceDialogue");
		return Widgets(comms);
	}

	static GameObject CommsLine(string name) {
		// The builder makes one UIWidget with a LineText label and a LinePortrait texture beneath
		// it.
		return Engine.Prefab(() => {
			UIWidget line = Make<UIWidget>(name);
			Make<UILabel>("LineText", line.transform);
			Make<UITexture>("LinePortrait", line.transform);
			return line.gameObject;
		});
	}

	// the crew screen: the flagship's seats and their relationships, the crew to place (dragged onto a seat), the
	// selected member's traits by level, the crew's bias bonus and the trait bonuses
	static CrewSkillsUI CrewScreen(MissionDialogueUI comms) {
		CrewSkillsUI crew = Make<CrewSkillsUI>("CrewSkills");
		Transform t = crew.transform;
		crew.panel = crew.gameObject.AddComponent<UIPanel>();
		crew.dialogueUI = comms;
		crew.shipnameLabel = Make<UILabel>("ShipName", t);
		crew.availableCharactersGrid = Make<UIGrid>("AvailableCrew", t);
		crew.availableCrewPrefab = Engine.Prefab(() => {
			AvailableCrewWidget member = Make<AvailableCrewWidget>("CrewMember");
			// Each crew entry gets its drag component, kept in dragDropComponent, before Widgets
			// runs on it.
			member.dragDropComponent = member.gameObject.AddComponent<AvailableCrewDragDrop>();
			return Widgets(member).gameObject;
		});
		crew.skillBonusGrid = Make<UIGrid>("SkillBonuses", t);
		// Four bonus labels, SkillBonus0 to SkillBonus3, are created under the grid.
		for (int i = 0; i < 4; i++) Make<UILabel>("SkillBonus" + i, crew.skillBonusGrid.transform);
		crew.crewBonusWidget = Widgets(Make<CrewBonusWidget>("CrewBonus", t));
		crew.traitLabelDescriptionMapping = Enum.GetValues(typeof(TraitAffectType)).Cast<TraitAffectType>()
			.Select(a => new CrewSkillsUI.TraitAffectDescriptionMapping { traitAffect = a, descriptionId = 200 + (int)a }).ToArray();
		Button("CrewCloseButton", t, crew, "OnClickClose");

		// seats Crew0-3 (radio toggles that select the member) and a link from each seat to each later one
		RelationshipMatrixWidget matrix = crew.relationshipMatrixWidget = Make<RelationshipMatrixWidget>("Relationships", t);
		matrix.emptySlotTexture = Placeholder("emptySeat", 64, 64);
		matrix.relationshipColor = new[] { Color.green, Color.cyan, Color.white, Color.gray, Color.yellow, Color.red };
		matrix.slotToggle = new UIToggle[4];
		matrix.seatTexture = new UITexture[4];
		matrix.relationshipLinks = new RelationshipMatrixWidget.RelationshipLinks[4];
		for (int i = 0; i < 4; i++) {
			UIToggle seat = matrix.slotToggle[i] = Make<UIToggle>("Crew" + i, matrix.transform);
			seat.group = 1;
			// seat is declared inside the loop body, so each handler captures its own toggle
			// rather than the last one.
			seat.onChange.Add(new EventDelegate(() => crew.OnChangeActiveSlot(seat)));
			matrix.seatTexture[i] = seat.gameObject.AddComponent<UITexture>();
			// Enumerable.Range(i + 1, 3 - i) lists the later seats: 1, 2 and 3 for seat 0 and none
			// for seat 3, giving 3 + 2 + 1 = 6 links in all.
			int[] later = Enumerable.Range(i + 1, 3 - i).ToArray();
			// ToArray runs the Select at once, inside this iteration, so the shared loop variable
			// i still holds this seat's index when each link and tooltip is made; run after the
			// loop, i would read 4.
			matrix.relationshipLinks[i] = new RelationshipMatrixWidget.RelationshipLinks { toIndex = later, link = later.Select(j => {
				UISprite link = Make<UISprite>("Link" + i + j, matrix.transform);
				RelationshipTooltip tooltip = link.gameObject.AddComponent<RelationshipTooltip>();
				tooltip.fromIdx = i;
				tooltip.toIdx = j;
				return link;
			}).ToArray() };
		}

		// the selected member, hidden until a seat is chosen: a row of defensive/offensive toggles for each level
		SelectedCrewWidget selected = crew.selectedCrewWidget = Make<SelectedCrewWidget>("SelectedCrew", t);
		// Range(1, 4) gives levels 1 to 4, and each row's names carry its level, as Defensive1 or
		// DefOff3.
		selected.skillRows = Enumerable.Range(1, 4).Select(level => {
			CrewSkillRowWidget row = Make<CrewSkillRowWidget>("SkillRow" + level, selected.transform);
			row.Level = level;
			row.defensiveToggle = Make<UIToggle>("Defensive" + level, row.transform);
			row.defensiveToggle.onChange.Add(Call(row, "OnDefenseChanged"));
			row.offensiveToggle = Make<UIToggle>("Offensive" + level, row.transform);
			row.offensiveToggle.onChange.Add(Call(row, "OnOffensiveChanged"));
			row.descriptionLabel = Make<UILabel>("Trait" + level, row.transform);
			// The four connector sprites come out in the order of the string, so lines[0] to
			// lines[3] are DefDef, DefOff, OffDef and OffOff.
			UISprite[] lines = "DefDef DefOff OffDef OffOff".Split(' ').Select(n => Make<UISprite>(n + level, row.transform)).ToArray();
			row.defDefTexture = lines[0];
			row.defOffTexture = lines[1];
			row.offDefTexture = lines[2];
			row.offOffTexture = lines[3];
			return row;
		}).ToArray();
		// Links the rows into a chain: row 0 has no prev and row 3 no next.
		for (int i = 0; i < 4; i++) {
			selected.skillRows[i].prev = i > 0 ? selected.skillRows[i - 1] : null;
			selected.skillRows[i].next = i < 3 ? selected.skillRows[i + 1] : null;
		}
		// Widgets runs while the widget is still active, and only then is it hidden.
		Widgets(selected).gameObject.SetActive(false);
		return crew;
	}
}
