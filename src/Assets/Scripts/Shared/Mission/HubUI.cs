/*
 * Drives the campaign hub screen, where the player picks a hub on a global map and then a mission
 * or event inside it. Start reads the pending hub start action from global data and decides the
 * hub scope. It then loads hub data, advances warscale, character unlocks and reinforcements, and
 * may close out the tier. Update turns mouse clicks near projected icon positions into selections,
 * and OnGUI draws those icons and the header and buttons for the current scope. Several choices
 * are sent back through public callbacks such as OnAcceptMission and OnAcceptHub. The camera zoom
 * coroutine holds the scope at None until it settles on MissionSelect.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using Newtonsoft.Json;
using System.Linq;

public class HubUI : MonoBehaviour, IMainMenuOptionValidateInvokeCallback {

    /// <summary>
    /// Animation speed for the hub, mission and event icon loops, in frames per second; Update
    /// advances the three fractional frame indices by it.
    /// </summary>
    public float IconFrameRatePerSecond = 10f;
    public GUISkin skin;
    public MainMenuOptionsHandler optionsHandler;
    public GraphicsOptionsUI graphicsOptionsUI;
    public Texture2D[] hubMissionIconTextures;
    public Texture2D[] hubEventTextures;
    public Texture2D[] hubChapterTextures;
    public Texture2D seperatorTexture;
    public CrewSkillsUI crewSkillsUI;
    public HubTiers[] hubTiers;
    public HubEventUI hubEventUI;
    public NewReinforcementsUI newReinforcementsUI;
    public HubDescriptionUI hubDescriptionUI;
    public HubMissionDescriptionUI missionDescriptionUI;
    public MissionDialogueUI missionDialogueUI;
    public CrewMemberUnlockUI crewMemberUnlockUI;
    public SaveGameUI saveGameUI;
    public GameObject cameraFader;
    /// <summary>
    /// Radius in screen pixels around a projected icon centre within which the mouse counts as over
    /// that icon.
    /// </summary>
    public float HubClickRange = 20f;
    /// <summary>
    /// Rounds taken off every ordered reinforcement when a mission completes without ending the
    /// tier.
    /// </summary>
    public int missionReinforcementRounds = 20;
    public Material completedMissionLineMaterial;
    public Material availableMissionLineMaterial;
    
    /// <summary>
    /// Fractional frame counters kept in the range 0 up to the matching texture array length; the
    /// drawing code truncates them to an int to pick a frame.
    /// </summary>
    private float hubEventTextureIndex;
    private float hubMissionTextureIndex;
    private float hubChapterTextureIndex;
    private HubScenarioManagement hubMan;
    private HubInfo activeHub = null;
    /// <summary>
    /// Index into availableHubs of the hub last clicked on the global map, or -1 before any click;
    /// OnAcceptHub reads it.
    /// </summary>
    private int selectedHubIdx = -1;
    /// <summary>
    /// While non-null, a mission or event window is open; Update accepts no further mission clicks
    /// and OnGUI hides the mission icons.
    /// </summary>
    private HubScenarioInfo selectedScenario = null;
    private TextRepository generalStrings;
    private TextRepository missionStrings;
    private TextRepository characterStrings;
    private List<HubInfo> availableHubs;
    /// <summary>
    /// hubPosition and hubAccessable are parallel to availableHubs, so index h in each describes
    /// the same hub; OpenHubs and PopulateHubs rebuild all three together.
    /// </summary>
    private List<Vector3> hubPosition;
    private List<bool> hubAccessable;
    private List<HubScenarioInfo> availableHubScenarios;
    /// <summary>
    /// New ships waiting to be shown in the reinforcements panel, filled by StartHub and
    /// UpdateReinforcements.
    /// </summary>
    private List<FleetShipInfo> reinforcements;    
    private int activeHubNo;
    private bool isNewCampaign;
    private HubReinforcements hubReinforcements;
    private GlobalData globalData;

    /// <summary>
    /// Rebuilt every frame by Update and drawn by OnGUI, so the tooltip disappears as soon as the
    /// mouse leaves a hub.
    /// </summary>
    private string tooltipText;
    private Vector2 tooltipPos;

    /// <summary>
    /// Builds the empty lists and text repositories before Start runs, and hides the sub-panels so
    /// none appear before the hub state is decided.
    /// </summary>
    void Awake() {
        hubMan = new HubScenarioManagement();
        globalData = Manager<GlobalData>.Instance;

        availableHubs = new List<HubInfo>();
        hubPosition = new List<Vector3>();
        hubAccessable = new List<bool>();
        availableHubScenarios = new List<HubScenarioInfo>();
        generalStrings = RepositoryManager<TextRepository>.Instance.GetRepository("generalStrings");

        // The hub string repository is loaded from disk only the first time and then registered,
        // so later loads of this scene reuse it.
        missionStrings = RepositoryManager<TextRepository>.Instance.GetRepository("HubStrings");
        if (missionStrings == null) {
            missionStrings = new TextRepository();
            missionStrings.LoadFromFile("data/hubstrings.txt");
            RepositoryManager<TextRepository>.Instance.RegisterRepository("HubStrings", missionStrings);
        }
        characterStrings = RepositoryManager<TextRepository>.Instance.GetRepository("CharacterStrings");
        hubEventUI.Visible = false;
        newReinforcementsUI.Visible = false;
        crewSkillsUI.Visible = false;
        saveGameUI.Visible = false;
    }

    /// <summary>
    /// Runs as a coroutine so it can wait briefly before publishing OnStartHub. The hub start
    /// action left in global data by the previous scene picks one of four paths.
    /// </summary>
    IEnumerator Start() {
        bool newTier = false;
        
        isNewCampaign = false;
        reinforcements = new List<FleetShipInfo>();

        // load in one we're actually using
        var cd = globalData.LoadCampaign(0);
        if (cd == null) {
            Application.LoadLevel("main_menu");
            yield break;
        }
        
        var startInfo = Manager<GlobalData>.Instance.HubStartAction;
        hubReinforcements = HubReinforcements.Instance;
                        
        if (startInfo != null) {
            Debug.Log("Hub Start Action is " + startInfo.Action);

            // A resumed game with no scenarios left in the available list goes to the global map;
            // otherwise it reopens mission selection.
            if (startInfo.Action == HubStartAction.ResumeCampaign) {
                // This is a resumption of a saved game....we were either in a mission select or on the hub globe
                // The scenario list could still be incomplete, so do a test on that.
                // If we need to open new hubs, then we'll be told that via the hub start action
                var count = hubMan.CountScenarios(globalData.ActiveCampaign.AvailableScenarios);
                if (count == 0) {
                    // go to worldmap
                    globalData.State.CurrentHubScope = HubScope.GlobalMap;
                } else {
                    // Reload to the mission screen
                    globalData.State.CurrentHubScope = HubScope.MissionSelect;
                }
            }

            if (startInfo.Action == HubStartAction.RetryMission) {
                globalData.State.CurrentHubScope = HubScope.MissionSelect;
            }

            // A retry before any scenario has been completed counts as the opening mission, so
            // accepting it loads the battle directly and the crew and save buttons stay hidden.
            if (startInfo.Action == HubStartAction.RetryMission && globalData.ActiveCampaign.CompletedScenarios.Count == 0) {
                isNewCampaign = true;
            }
            
            // The active hub has to be loaded before the switch below, which builds scenario lists
            // from activeHub. A fresh campaign skips both loads because StartNewCampaign loads hub
            // 1 itself.
            if (globalData.State.CurrentHubScope == HubScope.MissionSelect) {
                ReloadHub();
            } else if (startInfo.Action != HubStartAction.StartCampaign) {
                // we're in global view and will need all the hubs IF we're NOT loading from the start
                PopulateHubs();
            }

            switch (startInfo.Action) {
                case HubStartAction.StartCampaign:                    
                    isNewCampaign = true;
                    StartNewCampaign();
                    newTier = true;
                    break;

                case HubStartAction.ResumeCampaign:                                        
                    // The saved available list may be empty for this hub. If missions were
                    // completed this tier, that means the tier is finished; otherwise the hub's
                    // initial list is rebuilt.
                    if (globalData.State.CurrentHubScope == HubScope.MissionSelect) {                        
                        // make sure we actually do. IF this was a new tier, we'll show all the hubs this tier accessible
                        availableHubScenarios = hubMan.MakeMissionList(activeHub, Manager<GlobalData>.Instance.ActiveCampaign.AvailableScenarios);
                        if (hubMan.CountScenarios(availableHubScenarios) == 0) {
                            // now we've got nothing
                            if (Manager<GlobalData>.Instance.ActiveCampaign.HubMissionCompleted > 0) {
                                // we had missions this tier, so start a new tier
                                newTier = true;
                                StartNewTier();
                            } else {
                                availableHubScenarios = hubMan.MakeInitialScenarioList(activeHub);
                            }
                        }
                    }
                    break;

                case HubStartAction.UpdateAvailableMissions:
                    // Order matters here: the completed count, warscale, unlocks and resupply are
                    // all applied before the available list is recomputed, and that list decides
                    // whether the tier ends.
                    var lastScenario = Manager<GlobalData>.Instance.HubStartAction.LastScenario;

                    Manager<GlobalData>.Instance.ActiveCampaign.HubMissionCompleted++;
                    selectedHubIdx = 0;

                    float ws = UpdateWarscale(startInfo.Warscale);

                    // do character unlocks
                    UnlockCharacters(lastScenario);

                    if (ws < 0f) {
                        DoPartialResupply(Manager<GlobalData>.Instance.ActiveCampaign.PlayerFleet, ws);
                    }

                    availableHubScenarios = hubMan.UpdateAvailableScenarios(Manager<GlobalData>.Instance.ActiveCampaign, activeHub, lastScenario);
                    var scenarios = hubMan.CountScenarios(availableHubScenarios);
                    if (scenarios == 0) {                        
                        StartNewTier();
                        newTier = true;

                        // Finishing a tier subtracts 1000 rounds, which delivers every ordered
                        // reinforcement with 1000 or fewer rounds left. An ordinary mission
                        // subtracts only missionReinforcementRounds.
                        UpdateReinforcements(1000);
                    } else {
                        UpdateReinforcements(missionReinforcementRounds);
                    }                    
                    break;

                case HubStartAction.RetryMission:
                    newTier = false;
                    globalData.State.CurrentHubScope = HubScope.MissionSelect;
                    availableHubScenarios = hubMan.MakeMissionList(activeHub, Manager<GlobalData>.Instance.ActiveCampaign.AvailableScenarios);
                    // Reselects the retried scenario so the zoom below reopens its description,
                    // passing selectedScenario != null as showMission.
                    selectedScenario = availableHubScenarios.Where(x => x.scenarioId == startInfo.LastScenario).FirstOrDefault();
                    break;
            }

            // The zoom is skipped on a new tier because StartNewTier has already switched to the
            // global map, and _Zoom would force MissionSelect. A fresh campaign also skips it
            // because StartNewCampaign starts its own zoom.
            if (!newTier && activeHub != null) {
                // update the camera to the hub position
                StartCoroutine(_Zoom(activeHub, activeHub.hubCameraPosition, activeHub.hubCameraOrientation, 0f, 1f, selectedScenario != null));
            }

            // Clearing the start action stops it from being handled again the next time the scene
            // loads, and the autosave stores the state just computed.
            Manager<GlobalData>.Instance.HubStartAction = null;
            Manager<GlobalData>.Instance.AutoSaveCampaign();

            yield return new WaitForSeconds(0.1f);
            Manager<PubSub>.Instance.Publish(GameEvent.OnStartHub, null);
        } else {
            Debug.LogError("ERROR: There is no hub start action!");
        }

        // Registers this object as the gate that RequestStartOptions answers for the options menu.
        optionsHandler.StartOptionsCheck = this;

        // new comms panel
        missionDialogueUI.Populate(globalData.ActiveCampaign.Dialogue);
        missionDialogueUI.ShowCommsButton = true;
    }

    /// <summary>
    /// Handles hover and click hit-testing for the current scope, then advances the icon animation
    /// frames. Both the projected point and Input.mousePosition use a bottom-left screen origin, so
    /// their distances compare directly once z is zeroed.
    /// </summary>
    private void Update() {
        const float SwingFactor = 1f;        

        var scope = Manager<GlobalData>.Instance.State.CurrentHubScope;
        tooltipText = string.Empty;

        switch(scope) {
            case HubScope.GlobalMap:                
                for (int h = 0; h < hubPosition.Count; h++) {
                    Vector3 hcenter = Camera.main.WorldToScreenPoint(hubPosition[h]);
                    hcenter.z = 0;
                    float dist = Vector3.Distance(hcenter, Input.mousePosition);
                    if (dist <= (HubClickRange * SwingFactor)) {
                        // A click opens the hub description only for an accessible hub, and only
                        // when no description is already open. Any other hover inside the range
                        // sets the tooltip instead, and the last hub in range wins.
                        if (Input.GetMouseButtonUp(0) && hubAccessable[h] && !hubDescriptionUI.Visible) {
                            selectedHubIdx = h;

                            // show desc
                            hubDescriptionUI.Show(availableHubs[selectedHubIdx]);
                            AudioManager.Instance.Play(AudioEffectType.MenuSelectOption);
                        } else {
                            tooltipText = CreateTooltipText(availableHubs[h]);
                            tooltipPos = Input.mousePosition;
                            // GUI coordinates have a top-left origin, so the mouse y is flipped
                            // for the tooltip.
                            tooltipPos.y = Screen.height - tooltipPos.y;
                        }
                    }
                }
                break;
            case HubScope.MissionSelect:

                for (int h = 0; h < availableHubScenarios.Count; h++) {
                    Vector3 hcenter = Camera.main.WorldToScreenPoint(availableHubScenarios[h].globalMapLocation);
                    hcenter.z = 0;
                    float dist = Vector3.Distance(hcenter, Input.mousePosition);
                    // Once one scenario is chosen, selectedScenario is no longer null, so at most
                    // one scenario is taken per click, the first in list order that is within
                    // range.
                    if (Input.GetMouseButtonUp(0) && dist <= (HubClickRange * SwingFactor) && selectedScenario == null) {
                        selectedScenario = availableHubScenarios[h];
                        AudioManager.Instance.Play(AudioEffectType.MenuSelectOption);
                        Debug.Log("Click on " + selectedScenario.scenarioId);

                        if (hubMan.IsEvent(availableHubScenarios[h])) {
                            ShowHubEvent(availableHubScenarios[h]);

                        } else {
                                // let them choose what ship to take or accept
                            missionDescriptionUI.Show(selectedScenario, false);
                        }
                    }
                }
                break;
        }

        
        // With the default 10 frames per second at 60 fps, each index grows by about 0.167 per
        // frame, so each texture stays up for about six frames. The modulo wraps it back to the
        // first frame.
        hubEventTextureIndex += Time.deltaTime * IconFrameRatePerSecond;
        hubEventTextureIndex %= hubEventTextures.Length;
        hubMissionTextureIndex += Time.deltaTime * IconFrameRatePerSecond;
        hubMissionTextureIndex %= hubMissionIconTextures.Length;
        hubChapterTextureIndex += Time.deltaTime * IconFrameRatePerSecond;
        hubChapterTextureIndex %= hubChapterTextures.Length;
    }

    /// <summary>
    /// Draws lines linking this hub's completed scenarios in completion order, then from the last
    /// completed one to each available non-event scenario. It does nothing while any overlay panel
    /// or selection is open.
    /// </summary>
    void ShowCompletedMissionLinks() {
        if (optionsHandler.Visible || graphicsOptionsUI.Visible || crewSkillsUI.Visible || saveGameUI.Visible) {
            return;
        }

        if (selectedScenario != null || missionDialogueUI.IsExtendedDialogueOpen || newReinforcementsUI.Visible) {
            return;
        }

        if (globalData.ActiveCampaign == null) {
            return;
        }

        var complete = globalData.ActiveCampaign.CompletedScenariosThisHub;
        if (complete == null || complete.Count == 0) {
            return;
        }

        var available = globalData.ActiveCampaign.AvailableScenarios;
        if (available == null) {
            return; // none available so no point drawing availble lines
        }

        if (complete.Count >= 2) {
            // draw the links from scenario to scenario (for > 1)
            HubScenarioInfo scenario;
            scenario = activeHub.scenarios.Where(x => x.scenarioId == complete[0]).FirstOrDefault();
            if (scenario == null) {
                return;
            }

            Vector3 pt1 = scenario.globalMapLocation;

            // A completed id missing from the hub is skipped, and pt1 stays at the last point
            // found, so the chain joins up across the gap.
            for (int i = 1;  i < complete.Count; i++) {

                Vector3 pt2 = Vector3.zero;
                scenario = activeHub.scenarios.Where(x => x.scenarioId == complete[i]).FirstOrDefault();
                if (scenario != null) {
                    pt2 = scenario.globalMapLocation;
                    CameraEx.DrawLine(Camera.main, completedMissionLineMaterial, pt1, pt2);
                    pt1 = pt2;
                }
            }
        }

        // Finally, add a link from the last completed to the first non-completed
        if (complete.Count > 0) {
            HubScenarioInfo scenario;
            // complete.Count is at least 1 here, so the last index is valid.
            scenario = activeHub.scenarios.Where(x => x.scenarioId == complete[complete.Count - 1]).FirstOrDefault();
            if (scenario == null) {
                return;
            }

            Vector3 pt1 = scenario.globalMapLocation;
            Vector3 pt2 = Vector3.zero;
            for (int i = 0; i < available.Count; i++) {
                if (!hubMan.IsEvent(available[i])) {
                    scenario = activeHub.scenarios.Where(x => x.scenarioId == available[i]).FirstOrDefault();
                    if (scenario != null) {
                        pt2 = scenario.globalMapLocation;
                        CameraEx.DrawLine(Camera.main, availableMissionLineMaterial, pt1, pt2);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Draws the scope header and the icons, then the buttons shown in every scope except the
    /// global map. Nothing is drawn while the options, graphics, crew or save panels are open.
    /// </summary>
    void OnGUI() {
        GUI.skin = skin;

        if (optionsHandler.Visible || graphicsOptionsUI.Visible || crewSkillsUI.Visible || saveGameUI.Visible) {
            return;
        }

        var scope = Manager<GlobalData>.Instance.State.CurrentHubScope;
        switch (scope) {
            case HubScope.GlobalMap:
                DrawHeader(generalStrings.GetString(332));
                if (!missionDialogueUI.IsExtendedDialogueOpen && !hubDescriptionUI.Visible) {
                    for (int i = 0; i < availableHubs.Count; i++) {
                        // Hub icons are drawn only while no description or extended dialogue
                        // covers the map; inaccessible hubs are tinted gray.
                        ShowHubIcon(hubPosition[i], hubAccessable[i]);
                    }

                    GUI.color = Color.white;

                    if (!string.IsNullOrEmpty(tooltipText)) {
                        var style = skin.GetStyle("Tooltip");
                        var size = style.CalcSize(new GUIContent(tooltipText));
                        // The label is placed so that its bottom edge sits at the cursor.
                        GUI.Label(new Rect(tooltipPos.x, tooltipPos.y - size.y, size.x, size.y), tooltipText, style);
                    }
                }
                break;
            case HubScope.MissionSelect:
                DrawHeader(generalStrings.GetString(333));
                if (selectedScenario == null && !crewSkillsUI.Visible && !missionDialogueUI.IsExtendedDialogueOpen && !newReinforcementsUI.Visible) {
                    for (int i = 0; i < availableHubScenarios.Count; i++) {
                        ShowMissionIcon(availableHubScenarios[i]);
                    }
                }
                break;
        }

        if (Manager<GlobalData>.Instance.State.CurrentHubScope != HubScope.GlobalMap) {            
            // The button rectangles below are laid out against the 1920 by 1080 size passed here.
            GUIEx.BeginScaling(1920, 1080);

            // The crew and save buttons are hidden on the opening mission and while any mission,
            // event, crew or dialogue panel is up. The return-to-menu button stays available.
            bool enable = !isNewCampaign && !crewSkillsUI.Visible && !missionDescriptionUI.Visible && !hubEventUI.Visible && !missionDialogueUI.IsExtendedDialogueOpen;
            if (enable) {
                if (GUI.Button(new Rect(10f, 1030f, 120, 40), generalStrings.GetString(7))) {
                    AudioManager.Instance.Play(AudioEffectType.MenuSelectOption);
                    crewSkillsUI.Visible = true;
                    missionDialogueUI.ShowCommsButton = false;
                    // CrewLoadout is handled by neither scope switch, so map clicks and icons stop
                    // until that scope changes.
                    Manager<GlobalData>.Instance.State.CurrentHubScope = HubScope.CrewLoadout;
                }

                if (GUI.Button(new Rect(1770, 70, 140, 40), generalStrings.GetString(317).ToUpper())) {
                    AudioManager.Instance.Play(AudioEffectType.MenuSelectOption);
                    saveGameUI.Save();
                }
            }

            if (GUI.Button(new Rect(1770, 10, 140, 40), generalStrings.GetString(132))) {
                AudioManager.Instance.Play(AudioEffectType.MenuCancelOption);
                ReturnToMenu();
            }

            GUIEx.EndScaling();
        }
    }

    /// <summary>
    /// Clearing the selection re-enables mission clicks and icons.
    /// </summary>
    public void OnCloseEventWindow() {
        selectedScenario = null;
        AudioManager.Instance.Play(AudioEffectType.MenuCancelOption);
    }

    public void OnCloseMissionDescription() {
        missionDescriptionUI.Hide();
        selectedScenario = null;

        AudioManager.Instance.Play(AudioEffectType.MenuCancelOption);
    }

    /// <summary>
    /// Stores the chosen scenario and its map location in the global state and autosaves before the
    /// scene changes. The 0.7 second delay in _LoadNextScene gives the select sound time to play.
    /// </summary>
    public void OnAcceptMission() {        
        Manager<GlobalData>.Instance.State.CampaignScenarioId = selectedScenario.scenarioId;
        Manager<GlobalData>.Instance.State.WorldSpaceLocation = selectedScenario.globalMapLocation;
        Manager<GlobalData>.Instance.AutoSaveCampaign();

        Debug.Log("ScenarioId is : " + selectedScenario.scenarioId);
        globalData.State.GameType = GameType.Campaign;
        AudioManager.Instance.Play(AudioEffectType.MenuSelectOption);
        StartCoroutine(_LoadNextScene());

        missionDescriptionUI.Hide();
    }

	/// <summary>
	/// The opening mission goes straight to battle through a camera fade; every other mission goes
	/// to fleet loadout first.
	/// </summary>
	IEnumerator _LoadNextScene () {
		yield return new WaitForSeconds(0.7f);

        if (isNewCampaign) {
            LoadBattleScene();
        } else {
            Application.LoadLevel("fleet_loadout");
        }        
    }

    /// <summary>
    /// Relies on selectedHubIdx having been set by the hub click in Update that opened the
    /// description.
    /// </summary>
    public void OnAcceptHub() {
        hubDescriptionUI.Hide();
        activeHub = availableHubs[selectedHubIdx];
        StartHub();

        AudioManager.Instance.Play(AudioEffectType.MenuSelectOption);
    }

    public void OnCloseHubDescription() {
        hubDescriptionUI.Hide();
        AudioManager.Instance.Play(AudioEffectType.MenuCancelOption);
    }

    /// <summary>
    /// Callback for the options handler: the options menu may open only when no event, mission
    /// description or crew panel is visible.
    /// </summary>
    public bool RequestStartOptions() {
        return !hubEventUI.Visible && !missionDescriptionUI.Visible && !crewSkillsUI.Visible;
    }

    /// <summary>
    /// Loads only the campaign's current hub. A stored hub number of 0 is treated as hub 1 and
    /// written back to the campaign.
    /// </summary>
    public void ReloadHub() {
        Debug.Log("** Reload hub");
        activeHubNo = Manager<GlobalData>.Instance.ActiveCampaign.CurrentHub;

        if (activeHubNo == 0) {
            Manager<GlobalData>.Instance.ActiveCampaign.CurrentHub = activeHubNo = 1;
        }

        var hubInfo = LoadHub(activeHubNo);
        if (hubInfo != null) {
            activeHub = hubInfo;
            availableHubs.Add(hubInfo);
            hubPosition.Add(DetermineHubLocation(hubInfo));
        }
    }

    /// <summary>
    /// Jumps straight into a hub by number and sets the campaign tier from whichever entry of
    /// hubTiers lists it. int.Parse throws on non-numeric text.
    /// </summary>
    public void TEST_StartHub(string hubNo) {
        if (string.IsNullOrEmpty(hubNo)) {
            return;
        }

        var no = int.Parse(hubNo);
        isNewCampaign = false;

        Manager<GlobalData>.Instance.ActiveCampaign.CurrentHub = no;
        activeHub = LoadHub(no);

        var tier = hubTiers.Where(x => x.Hubs.Contains(no)).FirstOrDefault();
        if (tier != null) {
            Manager<GlobalData>.Instance.ActiveCampaign.HubTier = tier.Tier;
        }

        StartHub();
    }

    /// <summary>
    /// Builds a fleet for the scenario's tier and goes straight to fleet loadout. The flagship
    /// becomes the tier's unlocked type, then lower ship types are filled in from the top down
    /// within the tier's reinforcement points.
    /// </summary>
    public void TEST_StartMission(string id) {
        globalData.ActiveCampaign.CurrentHub = hubMan.GetHubFromScenarioId(id);
        var hub = LoadHub(globalData.ActiveCampaign.CurrentHub);
        var scenario = hub.scenarios.Where(x => x.scenarioId == id).First();

        Manager<GlobalData>.Instance.State.WorldSpaceLocation = scenario.globalMapLocation;
        Manager<GlobalData>.Instance.State.GameType = GameType.Campaign;

        var tier = hubTiers.Where(x => x.Hubs.Contains(hub.HubNo)).FirstOrDefault();
        if (tier != null) {
            Manager<GlobalData>.Instance.ActiveCampaign.HubTier = tier.Tier;
        }

        ShipType flagShipType = hubReinforcements.flagshipUnlock[globalData.ActiveCampaign.HubTier - 1];        
        globalData.ActiveCampaign.PlayerFleet[0].shipType = flagShipType;   // set our capital ship type to the max for this mission

        globalData.ActiveCampaign.StrikeGroup.Clear();
        int currentValue = hubReinforcements.CalculateFleetValue(globalData.ActiveCampaign.PlayerFleet);

        var maxFleetValue = hubReinforcements.reinforcementPoints[globalData.ActiveCampaign.HubTier - 1];
        // This relies on ship type enum values being ordered, with lower numbers for lower types.
        // Example: max 1000, current 400, cost 150 gives min(600, 500) = 500 and floor(3.33) = 3
        // ships, making 850; a type costing 50 then gets min(150, 500) = 150, so 3 ships bring the
        // total to 1000.
        for (var type = (int)flagShipType - 1; type >= 1; type--) {
            var cost = StaticData.Instance.ShipData.Where(x => (int)x.shipType == type).First().value;
            
            var valueLeft = Mathf.Min((maxFleetValue - currentValue), ((float)(maxFleetValue / 2)));
            int numToAdd = Mathf.FloorToInt(valueLeft/cost);

            for (int i = 0; i < numToAdd; i++) {
                FleetUtils.AddNewShip(globalData.ActiveCampaign, (ShipType)type);
                currentValue += (int)cost;
            }            
        }

        ReplenishMunitions(globalData.ActiveCampaign.PlayerFleet);
        MissionSelected(id);
    }

    /// <summary>
    /// Centres the label horizontally at 5% of the screen height, with a 2-pixel separator 5 pixels
    /// above it and another 10 pixels below its bottom.
    /// </summary>
    private void DrawHeader(string text) {
        var style = skin.GetStyle("Header");
        var content = new GUIContent(text);
        var size = style.CalcSize(content);
        GUI.Label(new Rect((Screen.width - size.x) / 2, Screen.height * 0.05f, size.x, size.y), text, skin.GetStyle("Header"));
        GUI.DrawTexture(new Rect((Screen.width - size.x)/2, Screen.height * 0.05f - 5, size.x, 2), seperatorTexture);
        GUI.DrawTexture(new Rect((Screen.width - size.x) / 2, Screen.height * 0.05f + size.y + 10, size.x, 2), seperatorTexture);
    }
    
    /// <summary>
    /// Stops the music, stores the scenario id and autosaves before loading fleet loadout, so that
    /// scene can read the chosen scenario.
    /// </summary>
    private void MissionSelected(string scenarioId) {
        MusicMixer music = GameObject.FindObjectOfType(typeof(MusicMixer)) as MusicMixer;

        if (music != null) {
            music.Play(MusicTrack.None);
        }

        Manager<GlobalData>.Instance.State.CampaignScenarioId = scenarioId;
        Debug.Log("OnMissionSelect : " + Manager<GlobalData>.Instance.State.CampaignScenarioId);
        Manager<GlobalData>.Instance.AutoSaveCampaign();
        Application.LoadLevel("fleet_loadout");
    }

    /// <summary>
    /// Fills the event window from the mission strings. selectedScenario stays set until
    /// OnCloseEventWindow clears it.
    /// </summary>
    private void ShowHubEvent(HubScenarioInfo scenario) {
        hubEventUI.Visible = true;

        HubEventUI evt = hubEventUI.GetComponent<HubEventUI>();
        evt.Heading = missionStrings.GetString(scenario.nameId);
        evt.Content = missionStrings.GetString(scenario.descriptionId);        
        evt.ScenarioId = scenario.scenarioId;
    }

    /// <summary>
    /// Closes the current hub, which requires activeHub to be set. The tier is raised and the fleet
    /// rearmed; reaching MaxTier ends the campaign, and otherwise the next tier's hubs open on the
    /// global map with the per-hub counters reset.
    /// </summary>
    private void StartNewTier() {
        Debug.Log("There are no more scenarios...moving to the next hub");
        // Done with this hub. Go back to the global map and open up the next hub     
        var campaign = Manager<GlobalData>.Instance.ActiveCampaign;

        campaign.CompletedHubs.Add(activeHub.HubNo);
        Manager<PubSub>.Instance.Publish(GameEvent.OnCompleteHub, activeHub.HubNo);
                
        campaign.HubTier++;     // increment the tier        

        ReplenishMunitions(campaign.PlayerFleet);
        if (campaign.HubTier == StaticData.Instance.MaxTier) {
            AchievementAgent agent = FindObjectOfType<AchievementAgent>();
            if (agent != null) {
                agent.MarkCampaignComplete(campaign);
            }
            Manager<GlobalData>.Instance.AutoSaveCampaign();
            Application.LoadLevel("endgame");  // that was the end of the campaign
        } else {
            campaign.HubMissionCompleted = 0;
            campaign.CompletedScenariosThisHub.Clear();
            // open the next write of hubs and switch to global map
            OpenHubs(campaign.HubTier);                
            Manager<GlobalData>.Instance.State.CurrentHubScope = HubScope.GlobalMap;
        }
    }

    /// <summary>
    /// Refills missiles, countermeasures and drones to the prototype's maximum for every listed
    /// ship. A prototype must exist for every ship type present, since First throws otherwise.
    /// Drones equal DronesPerSquadron times MaxSquadrons, so 4 per squadron with 3 squadrons gives
    /// 12.
    /// </summary>
    private void ReplenishMunitions(List<FleetShipInfo> ships) {
        // replace all ship's missiles and countermeasures
        // replenish ALL ships (even if one or two survived) - badass damn it
        foreach (var fs in ships) {
            var shipPrototype = ShipFactory.Instance.prototype.Where(x => x.shipType == fs.shipType).First();
            var shipInfo = shipPrototype.prefab.GetComponent<ShipInfo>();

            fs.missilesRemaining = shipInfo.MaxMissiles;
            fs.countermeauresRemaining = shipInfo.MaxCountermeasureCharges;
            fs.dronesRemaining = shipInfo.DronesPerSquadron * shipInfo.MaxSquadrons;
        }
    }    

    /// <summary>
    /// Reads and deserializes the hub file named by number; hub 3 reads data/hub3.shvphub. Any read
    /// or parse failure is logged and yields null. HubNo is set from the argument, not from the
    /// file.
    /// </summary>
    private HubInfo LoadHub(int hubNo) {
        HubInfo hubInfo = null;
        try {
            string fn = string.Format("data/hub{0}.shvphub", hubNo);
            Debug.Log("Loading : " + fn);
            string json = File.ReadAllText(fn);
            hubInfo = JsonConvert.DeserializeObject<HubInfo>(json);
            hubInfo.HubNo = hubNo;            
        } catch (System.Exception exc) {
            Debug.LogException(exc);
            Manager<DebugConsole>.Instance.Log("Unable to load hub " + hubNo);
            Manager<DebugConsole>.Instance.Log(exc);

            return null;
        }

        return hubInfo;
    }

    /// <summary>
    /// Rebuilds the hub lists and the campaign's saved hub numbers for one tier, marking each hub's
    /// accessibility against the current warscale. A hub that fails to load is left out of all of
    /// them, so the parallel lists stay aligned.
    /// </summary>
    private void OpenHubs(int tier) {
        Debug.Log("Opening hubs...tier " + tier);
        availableHubs.Clear();
        Manager<GlobalData>.Instance.ActiveCampaign.AvailableHubs.Clear();

        // The tier being opened is expected to have an entry in hubTiers.
        var tiers = hubTiers.Where(x => x.Tier == tier).FirstOrDefault();
        availableHubScenarios.Clear();
        hubPosition.Clear();
        hubAccessable.Clear();
        float currentWarscale = Manager<GlobalData>.Instance.ActiveCampaign.Warscale;

        foreach (var hubNo in tiers.Hubs) {
            Debug.Log("Checking hub " + hubNo);
            var hubInfo = LoadHub(hubNo);        
            if (hubInfo != null) {
                var isAccessible = hubMan.IsHubAccessible(hubInfo, currentWarscale);
                Debug.Log("Hub added  - " + hubNo);
                hubPosition.Add(DetermineHubLocation(hubInfo));
                availableHubs.Add(hubInfo);
                hubAccessable.Add(isAccessible);
                Manager<GlobalData>.Instance.ActiveCampaign.AvailableHubs.Add(hubInfo.HubNo);
            }
        }
    }

    /// <summary>
    /// Rebuilds the display lists from the hub numbers saved in the campaign, so a resumed game
    /// shows the same hubs on the global map.
    /// </summary>
    private void PopulateHubs() {
        // this is used to get hubs to display after a campaign resume
        availableHubs.Clear();
        hubPosition.Clear();
        hubAccessable.Clear();
        float currentWarscale = Manager<GlobalData>.Instance.ActiveCampaign.Warscale;

        var hubList = Manager<GlobalData>.Instance.ActiveCampaign.AvailableHubs;
        if (hubList != null) {
            foreach (var hubNo in hubList) {
                var hubInfo = LoadHub(hubNo);
                availableHubs.Add(hubInfo);
                hubPosition.Add(DetermineHubLocation(hubInfo));
                hubAccessable.Add(hubMan.IsHubAccessible(hubInfo, currentWarscale));
            }
        }
    }

    /// <summary>
    /// Enters the hub chosen on the map: the mission count is reset, the initial scenarios are
    /// built and saved to global data, any capital ship upgrade is queued for the reinforcements
    /// panel, and the camera zooms in without opening a mission.
    /// </summary>
    private void StartHub() {
        Manager<GlobalData>.Instance.ActiveCampaign.HubMissionCompleted = 0;
        availableHubScenarios = hubMan.MakeInitialScenarioList(activeHub);
        hubMan.SaveHubToGlobalData(activeHub, availableHubScenarios);
        
        var reinforcements = hubReinforcements.CheckCapitalShip(Manager<GlobalData>.Instance.ActiveCampaign);
        if (reinforcements.Count > 0) {            
            // The local list shadows the field, and this.reinforcements is the running list shown
            // in the panel. The whole list is passed to Configure, but only the new ships are
            // rearmed.
            this.reinforcements.AddRange(reinforcements);
            newReinforcementsUI.Configure(this.reinforcements);
            ReplenishMunitions(reinforcements);
        }

        selectedScenario = null;
        StartCoroutine(_Zoom(activeHub, activeHub.hubCameraPosition, activeHub.hubCameraOrientation, 0f, 1f, false));
    }

    private void ReturnToMenu() {
        Manager<GlobalData>.Instance.AutoSaveCampaign();
		Application.LoadLevel("main_menu");
        // Disabling this component stops Update and OnGUI from running while the menu scene loads.
        enabled = false;
    }

    /// <summary>
    /// Draws a drop shadow in black, then the tinted icon one pixel up and to the left, centred on
    /// the hub's projected point with y flipped for GUI coordinates.
    /// </summary>
    private void ShowHubIcon(Vector3 hubPos, bool isActive) {
        var pt = Camera.main.WorldToScreenPoint(hubPos);
        pt.z = 0;

        Texture2D texture = hubChapterTextures[(int)hubChapterTextureIndex];
        pt.y = Screen.height - pt.y;
        var rc = new Rect(pt.x - texture.width / 2, pt.y - texture.height / 2, texture.width, texture.height);

        // shadow
        GUI.color = Color.black;
        GUI.DrawTexture(rc, texture);

        rc.x -= 1;
        rc.y -= 1;
        GUI.color = isActive ? Color.white : Color.gray;
        GUI.DrawTexture(rc, texture);
    }

    /// <summary>
    /// Same shadow drawing at half alpha, always using the first mission icon frame.
    /// </summary>
    private void ShowCompletedMissionIcon(string scenarioId) {
        var scenario = activeHub.scenarios.Where(x => x.scenarioId == scenarioId).FirstOrDefault();
        if (scenario != null) {
            var pt = Camera.main.WorldToScreenPoint(scenario.globalMapLocation);
            Texture2D texture = hubMissionIconTextures[0];
            pt.y = Screen.height - pt.y;
            var rc = new Rect(pt.x - texture.width / 2, pt.y - texture.height / 2, texture.width, texture.height);

            // shadow
            GUI.color = new Color(0, 0, 0, 0.5f);
            GUI.DrawTexture(rc, texture);

            rc.x -= 1;
            rc.y -= 1;
            GUI.color = new Color(1f, 1f, 1f, 0.5f);
            GUI.DrawTexture(rc, texture);
            GUI.color = Color.white;
        }
    }

    /// <summary>
    /// Events and missions use separate animated texture sets.
    /// </summary>
    private void ShowMissionIcon(HubScenarioInfo mission) {
        var pt = Camera.main.WorldToScreenPoint(mission.globalMapLocation);

        bool isEvent = hubMan.IsEvent(mission);        
        Texture2D texture = isEvent ? hubEventTextures[(int)hubEventTextureIndex] : hubMissionIconTextures[(int)hubMissionTextureIndex];
        pt.y = Screen.height - pt.y;
        var rc = new Rect(pt.x - texture.width / 2, pt.y - texture.height / 2, texture.width, texture.height);

        // shadow
        GUI.color = Color.black ;
        GUI.DrawTexture(rc, texture);

        rc.x -= 1;
        rc.y -= 1;
        GUI.color = Color.white;
        GUI.DrawTexture(rc, texture);
    }
    
    /// <summary>
    /// Moves the camera from its current pose to the hub pose. The scope is None while it runs, so
    /// Update and OnGUI draw no icons and accept no clicks.
    /// </summary>
    IEnumerator _Zoom(HubInfo hub, Vector3 hubPosition, Vector3 hubOrientation, float delay, float speed, bool showMission) {
        Manager<GlobalData>.Instance.State.CurrentHubScope = HubScope.None;

        Vector3 startPos = Camera.main.transform.position;
        Vector3 endPos = hubPosition;
        Quaternion startRot = Camera.main.transform.rotation;
        Quaternion endRot = Quaternion.Euler(hubOrientation);

        if (delay > 0f) {
            yield return new WaitForSeconds(delay);
        }

        float time = 0f;
        // Time grows by 0.01 × speed after each wait of at least 0.01 s. Speed 1 takes about 101
        // steps and speed 0.5 about 201; frame length can stretch each wait.
        while (time <= 1) {
            // Vector3.Slerp treats the points as directions from the origin, interpolating angle
            // and length, so the camera swings in an arc rather than a straight line.
            Camera.main.transform.position = Vector3.Slerp(startPos, endPos, time);
            Camera.main.transform.rotation = Quaternion.Slerp(startRot, endRot, time);
            yield return new WaitForSeconds(.01f);
            time += (0.01f * speed);
        }

        // Snaps to the exact end pose, since the loop stops with time just under or at 1.
        Camera.main.transform.position = endPos;
        Camera.main.transform.rotation = endRot;
        Manager<GlobalData>.Instance.State.CurrentHubScope = HubScope.MissionSelect;

        // Opens the mission description only after arrival, passing isNewCampaign through to it.
        if (showMission) {
            missionDescriptionUI.Show(selectedScenario, isNewCampaign);
        }
    }

    /// <summary>
    /// Sets the same end state as _Zoom instantly, with no animation.
    /// </summary>
    private void LookAtHub(Vector3 hubPosition, Vector3 hubOrientation) {
        Quaternion q = Quaternion.Euler(hubOrientation);
        Camera.main.transform.position = hubPosition;
        Camera.main.transform.rotation = q;
        Manager<GlobalData>.Instance.State.CurrentHubScope = HubScope.MissionSelect;
    }

    /// <summary>
    /// Places a hub at the mean of its scenario locations; for example (0,0,0), (10,0,0) and
    /// (20,6,0) give (10,2,0).
    /// </summary>
    private Vector3 DetermineHubLocation(HubInfo hubInfo) {
        Vector3 loc = Vector3.zero;

        foreach (var scenario in hubInfo.scenarios) {
            loc += scenario.globalMapLocation;
        }

        return loc / hubInfo.scenarios.Length;
    }

    /// <summary>
    /// Counts down every ordered reinforcement and delivers those reaching zero or below. Delivered
    /// ships are shown in the panel, sorted by ship type from highest to lowest, and rearmed.
    /// </summary>
    void UpdateReinforcements(int roundsToSubtract) {
        for (int i = 0; i < globalData.ActiveCampaign.ReinforcementsOrdered.Count; i++) {
            var info = globalData.ActiveCampaign.ReinforcementsOrdered[i];
            info.RoundsUntilFulfilment -= roundsToSubtract;

            if (info.RoundsUntilFulfilment <= 0) {
                var ship = FleetUtils.AddNewShip(globalData.ActiveCampaign, info.ShipType);
                reinforcements.Add(ship);

                // Stepping i back after RemoveAt makes the next loop pass check the entry that
                // moved into this slot.
                globalData.ActiveCampaign.ReinforcementsOrdered.RemoveAt(i);
                i--;
            }
        }

        if (reinforcements.Count > 0) {
            reinforcements = reinforcements.OrderByDescending(x => x.shipType).ToList();

            newReinforcementsUI.Configure(reinforcements);
            ReplenishMunitions(reinforcements);

            foreach(var newShip in reinforcements) {
                // Each new ship gives every fleet ship of its type a 20% top-up; two new ships of
                // one type apply it twice.
                DoSameTypeResupply(newShip.shipType, globalData.ActiveCampaign.PlayerFleet);
            }            
        }
    }

    /// <summary>
    /// Adds the character unlocked by the completed scenario if the campaign doesn't already have
    /// it. The save, the unlock panel and the OnUnlockCrewMember event happen only for a new
    /// character.
    /// </summary>
    private void UnlockCharacters(string lastScenarioId) {
        if (activeHub != null) {
            var scenario = activeHub.scenarios.Where(x => x.scenarioId == lastScenarioId).FirstOrDefault();
            if (scenario != null) {
                var campaign = Manager<GlobalData>.Instance.ActiveCampaign;

                // Emptiness is tested on the trimmed id, while the stored id is lowercased and not
                // trimmed.
                if (!string.IsNullOrEmpty(scenario.characterUnlocked.Trim())) {
                    var unlocked = scenario.characterUnlocked.ToLower();
                    if (campaign.CharacterList.Count(x => x.characterId == unlocked) == 0) {
                        // add
                        var character = new CharacterInstance(unlocked);
                        campaign.CharacterList.Add(character);

                        Manager<GlobalData>.Instance.AutoSaveCampaign();

                        var proto = StaticData.Instance.GetCharacterPrototype(unlocked);
                        if (proto != null) {
                            crewMemberUnlockUI.Show(proto.portrait.crewSelectIcon, characterStrings.GetString(proto.nameTextId), 30f);
                        }

                        Manager<PubSub>.Instance.Publish(GameEvent.OnUnlockCrewMember, unlocked);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts a campaign at hub 1 with its first scenario selected and H1M1 made available. The
    /// zoom waits 1.5 s, runs at half speed and then opens that mission.
    /// </summary>
    private void StartNewCampaign() {
        activeHub = LoadHub(1);
        hubMan.MakeInitialScenarioList(activeHub);
        selectedScenario = activeHub.scenarios[0];

        // add the very first impossible mission    
        globalData.ActiveCampaign.AvailableScenarios.Add("H1M1");

        isNewCampaign = true;
        ReplenishMunitions(globalData.ActiveCampaign.PlayerFleet);
        StartCoroutine(_Zoom(activeHub, activeHub.hubCameraPosition, activeHub.hubCameraOrientation, 1.5f, 0.5f, true));
    }

    /// <summary>
    /// Adds the change and clamps the result to the range -max to +max for the current tier.
    /// Example with max 50: 40 + 30 gives 50, and -10 - 50 gives -50. The tier indexes the limit
    /// table directly.
    /// </summary>
    private float UpdateWarscale(float wsAmount) {
        // set the new warscale amount and clamp given a maximum limit per warscale type
        float newScale = Manager<GlobalData>.Instance.ActiveCampaign.Warscale + wsAmount;
        var maxWs = StaticData.Instance.WarscaleLimitByTier[globalData.ActiveCampaign.HubTier];

        if (newScale < 0) {
            newScale = Mathf.Clamp(newScale, -maxWs, 0f);
        } else {
            newScale = Mathf.Clamp(newScale, 0f, maxWs);
        }

        Manager<GlobalData>.Instance.ActiveCampaign.Warscale = newScale;        
        return newScale;
    }

    /// <summary>
    /// Only negative warscale resupplies. The percentage is 0.48 × |warscale|, so -25 refills 12%
    /// of each ship's maximums.
    /// </summary>
    private void DoPartialResupply(List<FleetShipInfo> fleet, float warscale) {
        if (warscale >= 0) {
            return;
        }

        Debug.Log("Partial re-supply for warscale " + warscale);
        var resupply = Mathf.Abs(warscale) * 0.48f;
        foreach (var fleetShip in fleet) {
            PartialResupply(fleetShip, resupply);
        }
    }

    private void DoSameTypeResupply(ShipType shipType, List<FleetShipInfo> fleet) {
        foreach (var fs in fleet) {
            if (fs.shipType == shipType) {
                PartialResupply(fs, 20f);
            }
        }    
    }

    /// <summary>
    /// Adds pc percent of each maximum, rounded down and capped at the maximum. With 12 max
    /// missiles, 5 left and pc 20: floor(2.4) = 2 gives 7. Types with no prototype or ShipInfo are
    /// left unchanged.
    /// </summary>
    private void PartialResupply(FleetShipInfo fleetShip, float pc) {
        Debug.LogFormat("Partial resupply of {0} {2} by {1} ", fleetShip.shipType, pc, fleetShip.shipNameNumber);
        var proto = ShipFactory.Instance.prototype.Where(x => x.shipType == fleetShip.shipType).FirstOrDefault();
        if (proto != null) {
            var shipInfo = proto.prefab.GetComponent<ShipInfo>();
            if (shipInfo != null) {
                if (shipInfo.MaxMissiles > 0) {
                    Debug.Log("Adding missiles. Was " + fleetShip.missilesRemaining);
                    int newLevel = Mathf.FloorToInt((shipInfo.MaxMissiles * (pc / 100f)));
                    fleetShip.missilesRemaining = Mathf.Clamp(fleetShip.missilesRemaining + newLevel, 0, shipInfo.MaxMissiles);
                    Debug.Log("Now " + fleetShip.missilesRemaining);
                }

                if (shipInfo.MaxCountermeasureCharges > 0) {
                    Debug.Log("Adding countermeasures. Was " + fleetShip.countermeauresRemaining);
                    int newLevel = Mathf.FloorToInt((shipInfo.MaxCountermeasureCharges * (pc / 100f)));
                    fleetShip.countermeauresRemaining = Mathf.Clamp(fleetShip.countermeauresRemaining + newLevel, 0, shipInfo.MaxCountermeasureCharges);
                    Debug.Log("Now " + fleetShip.countermeauresRemaining);
                }
            }
        }
    }
    
    /// <summary>
    /// Editor view: blue spheres mark the hub map positions and green cubes mark the available
    /// scenarios.
    /// </summary>
    private void OnDrawGizmos() {
        Gizmos.color = Color.blue;
        if (hubPosition != null) {
            foreach (var pos in hubPosition) {
                Gizmos.DrawSphere(pos, 1f);
            }
        }

        Gizmos.color = Color.green;
        if (availableHubScenarios != null && availableHubScenarios.Count > 0) {
            foreach (var scene in availableHubScenarios) {
                Gizmos.DrawCube(scene.globalMapLocation, Vector3.one);
            }
        }
   }

    /// <summary>
    /// The battle scene loads only when the fader reports its fade complete. The hint for the
    /// current tier is attached when a HintAgent exists.
    /// </summary>
    private void LoadBattleScene() {
        GameObject fadeObj = Instantiate(cameraFader);
        CameraFader fader = fadeObj.GetComponent<CameraFader>();
        fader.ManualFadein = true;

        HintAgent hintAgent = FindObjectOfType<HintAgent>();
        if (hintAgent != null) {
            fader.Hint = hintAgent.GetHint(globalData.ActiveCampaign.HubTier);
        }

        fader.OnFadeComplete += LoadBattle;
    }

    private void LoadBattle() {
        Application.LoadLevel("battle");
    }

    /// <summary>
    /// Builds the hover text: the uppercased hub name, a blank line, a heading string and an
    /// indented access line. Destruction and Taking hubs show their resource name with the absolute
    /// warscale needed, so -30 shows 30; other types show a single fixed string.
    /// </summary>
    private string CreateTooltipText(HubInfo hubInfo) {
        var sb = new StringBuilder(100);        
        sb.AppendLine(missionStrings.GetString(hubInfo.hubNameId).ToUpper());
        sb.AppendLine();
        sb.AppendLine(generalStrings.GetString(348));

        int resourceId = 0;
        if (hubInfo.WarscaleTypeToAccess == HubInfo.WarscaleType.Destruction) {
            resourceId = 206;
        } else if (hubInfo.WarscaleTypeToAccess == HubInfo.WarscaleType.Taking) {
            resourceId = 205;
        }

        if (resourceId != 0) {
            sb.AppendLine(string.Format("    {0} / {1}", generalStrings.GetString(resourceId), Mathf.Abs(hubInfo.warScaleToAccess)));
        } else {
            sb.Append("    ");
            sb.AppendLine(generalStrings.GetString(73));
        }

        return sb.ToString();
    }
}
