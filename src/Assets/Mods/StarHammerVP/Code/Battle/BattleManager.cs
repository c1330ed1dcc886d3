/*
 * Runs one battle scene: sets it up, steps through each round, applies missile and explosion
 * damage, checks mission objectives and records the result at the end. Update drives a stage
 * machine: Initialize starts the Initialise coroutine, which spawns ships into the shared ships,
 * shipInfo and per-faction lists that nearly every other method reads. A fresh campaign battle
 * then plays an opening shot; other battles go straight to TeamUpdates. After that the stages
 * cycle TeamUpdates, Simulation, Reinforcements and back to TeamUpdates, until winningTeamId is
 * set and NextStage switches to GameOver. During planning, the Create*Command methods queue orders
 * in commands, which SetStageSimulation hands to the BattleSimulation. Ship destruction arrives
 * through PubSub and is only queued, and the kill is processed at the start of the next Update.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using CalriVik.StarHammerVP;
using Extensions;
using CalriVik.SerializableEntities;

/// <summary>
/// Opt-in serialization, so only the members marked fsProperty (objective index, ghost toggle,
/// round count, expiry round and the weapon-arc setting) are written to and read from saved battle
/// data.
/// </summary>
[FullSerializer.fsObject(MemberSerialization = FullSerializer.fsMemberSerialization.OptIn)]
public class BattleManager : EventReceiverBehaviour
{
    /// <summary>
    /// Update does per-frame work only for Initialize, OpeningShot, Simulation and GameOver.
    /// TeamUpdates waits for OnRequestEndTurn, and Reinforcements waits for the
    /// CheckForReinforcements coroutine to call NextStage. EndOfRound is entered by StartReplay and
    /// left by EndReplay, because NextStage has no case for it.
    /// </summary>
    private enum GameStage
	{
		None,
        Initialize,
        OpeningShot,
        TeamUpdates,
        Simulation,
        Reinforcements,
        EndOfRound,
        GameOver
    }

    /// <summary>
    /// Stops the multi-frame Initialise coroutine from being started again on every frame while the
    /// stage is still Initialize.
    /// </summary>
    private enum InitialisationState
    {
        None,    
        Initialising,
        Initialised
    }

    /// <summary>
    /// Sets the size of the faction and playerType arrays. Faction 0 is the player's side, and
    /// KillShip treats faction 1, or faction 2 when faction 1 is empty, as the winner when the
    /// player loses.
    /// </summary>
    public const int MAX_TEAMS = 3;

    /// <summary>
    /// Added to a ship's CollisionExclusionZoneRadius to give the XZ-plane distance at which a
    /// waypoint counts as reached; a ship with radius 10 must come within 25 m.
    /// </summary>
    public float WaypointRange = 15f;

    /// <summary>
    /// Set in Awake and returned as it is by Instance, so it is null until a BattleManager has
    /// woken and points to the most recently woken one.
    /// </summary>
    private static BattleManager _instance;
    public int BattleAreaSize;  // Similar to a map size: how wide in metres the battle area is
    public int BattleAreaHeight;  // how high (y axis) in metres the battle area is

    /// <summary>
    /// Each grid takes its size from SetGridSize, and in skirmish and replay battles each one is
    /// shown once ships are placed.
    /// </summary>
    public Grid[] Grids;

    public FullScreenFade fullscreenFader;

    public BattleSimulation battleSimulation;
    public MissionEvents missionEvents;
    public CameraManager cameraManager;

    public CombatMessage combatMessageUI;
    public OpeningCinematicUI cinematicUI;
    public ObjectiveUI objectiveUI;
    public NewReinforcementsUI newReinforcementsUI;

    public GameObject cameraFadePrefab;

    public PostBattleUI postBattleUI;
    public UIPanel postBattleFailedUI;

    public System.TimeSpan MissionDuration;

    public GameObject weaponsTargetOverlayPrefab;
    public GameObject missileTargetOverlayPrefab;

    /// <summary>
    /// Read once in Awake from the global state, and used to choose the setup path, the objective
    /// handling and the scene loaded when the battle ends.
    /// </summary>
    private GameType gameType;
    private GameStage _stage;
    /// <summary>
    /// -1 means the battle goes on; any other value makes NextStage go to GameOver. It is set to 0
    /// when the objective chain ends, and to 1 or 2 by KillShip when the player loses.
    /// </summary>
    private int winningTeamId;
    private ShipSelector shipSelector;
    /// <summary>
    /// Initialise sets only index 1 to CPU; StartTurn compares index 0 with CPU to decide whether
    /// to restart selection at the first ship.
    /// </summary>
    private PlayerType[] playerType;  // human or cpu?

    /// <summary>
    /// Index into missionObjectives, followed through each objective's onSuccess or onFailure by
    /// NextMissionObjective.
    /// </summary>
    [FullSerializer.fsProperty] private int currentMissionObjectiveIndex = 0;
    /// <summary>
    /// Position of ActiveShip within its faction list. lastActiveShip keeps the same value so that
    /// StartTurn reselects that slot in the next round.
    /// </summary>
    private int activeShipIndex;
    public ShipInfo ActiveShip { get; private set; }
    /// <summary>
    /// These three collections and faction[] must stay in step: AddShip, RemoveShip and KillShip
    /// update all of them, and the spawn methods add to them directly. Only living ships stay here;
    /// destroyed ones move to hulks.
    /// </summary>
    private List<GameObject> ships;      // ref to every ship
    private List<ShipInfo> shipInfo;        // ref to the shipinfo components
    private List<GameObject>[] faction;       // each member is a list of refs to a team's ships
    /// <summary>
    /// Filled in spawn order by LoadNPCShips, and indexed by an objective's targetId in GetNPC,
    /// DefendComplete and EscortComplete.
    /// </summary>
    private List<ShipInfo> npcs;
    private List<GameObject> hulks;
    /// <summary>
    /// Global ghost toggle. The active ship's ghost is still shown when it is off, because
    /// ShowGhosts, ToggleGhosts and SetActiveShip each make an exception for it.
    /// </summary>
    [FullSerializer.fsProperty] private bool showGhosts;
    private int lastActiveShip = 0;
    private InputManager inputManager;
    /// <summary>
    /// Incremented at the start of each Reinforcements stage. Compared with each enemy entry's
    /// roundToSpawn and with objectiveExpireRound.
    /// </summary>
    [FullSerializer.fsProperty] private int rounds = 0;
    /// <summary>
    /// -1 means the current objective never expires. Otherwise it is the round number at which
    /// ObjectiveExpired reports failure.
    /// </summary>
    [FullSerializer.fsProperty] private int objectiveExpireRound;
    private ScenarioData _scenarioData;
    private HubInfo hubData;

    // stage management stuff
    private float openingCinematicsRemaining;
    /// <summary>
    /// Grace period of 2 seconds, set when an objective check produces a winner, before
    /// DoSimulation advances to GameOver. In GameOver, Update keeps counting it down.
    /// </summary>
    private float continueButtonCountdown;

    public static BattleManager Instance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// Coarser phase read by other components. StartNextRound advances only while it is
    /// PostSimulation, and OnShipSelectorShipChanged changes the active ship only during Planning.
    /// </summary>
    public BattlePhase Phase { get; private set; }

    /// <summary>
    /// Saved with the battle. The setter also applies the value to the current ship at once, and
    /// SetActiveShip applies the backing field to each ship as it becomes active.
    /// </summary>
    [FullSerializer.fsProperty]
    public bool ShowWeaponArcs
    {
        get
        {
            return showWeaponArcs;
        }
        set
        {
            showWeaponArcs = value;

            if (ActiveShip != null)
            {
                ActiveShip.ShowWeaponArcs(value);
            }
        }
    }

    /// <summary>
    /// OnRequestEndTurn ignores end-turn requests until every AI overlord has stopped working and
    /// the path intersection agent is idle.
    /// </summary>
    public bool CanEndPlanning
    {
        get
        {
            return AIReady && !PathIntersectionAgent.Instance.IsBusy;
        }
    }

    /// <summary>
    /// One strategy is picked at random for the whole enemy side at the start of each skirmish.
    /// </summary>
    private static AIStrategy[] skirmishStrategies = new AIStrategy[] { AIStrategy.AIStrategyStrike, AIStrategy.AIStrategyLinear, AIStrategy.AIStrategyDefend };    
    /// <summary>
    /// Found once in Start and polled by AIReady. SetAIOverlordStrategy searches the scene again on
    /// its own.
    /// </summary>
    private AIOverlord[] aiOverlords;
    private System.DateTime missionStartTime;

    // Mission objective stuff
    private List<WayPointInfo> wayPointMarkers;
    /// <summary>
    /// Created once by CreateTimedZoneOutline and reset, not recreated, for each later
    /// ProximityZone objective.
    /// </summary>
    private TimedZone timedZoneMarker;

    private TextRepository generalStrings;
    private TextRepository hubStrings;
    private TextRepository objectiveStrings;


    /// <summary>
    /// Saved by ShowMap so that Resume can return to the camera mode that was active before the map
    /// was opened.
    /// </summary>
    private CameraMode previousMode;
    private BattleManager.InitialisationState initialisationState;
    /// <summary>
    /// Running total of StaticData ship values for enemies spawned by SpawnEnemy.
    /// SpawnCampaignEnemy resets it before each wave.
    /// </summary>
    private int enemyFleetValue;
    /// <summary>
    /// Comes from the scenario file in campaign and replay battles, and from the skirmish settings
    /// in skirmish battles.
    /// </summary>
    private MissionObjective[] missionObjectives;

    private bool showWeaponArcs;
    /// <summary>
    /// Snapshot of the active ship's pending weapon mode and target, taken when fire-target
    /// selection starts, so that CancelSelectFireTarget can restore both.
    /// </summary>
    private WeaponMode previousWeaponMode;
    private ShipInfo previousWeaponTarget;
    /// <summary>
    /// Orders queued during the planning stage. SetStageSimulation passes the list to the
    /// simulation, and SetStageTeamUpdates clears it so each planning stage starts empty.
    /// </summary>
    private List<BattleCommandInfo> commands = new List<BattleCommandInfo>();

    public List<WayPointInfo> WayPoints
    {
        get
        {
            return wayPointMarkers;
        }
    }


    public List<GameObject> AllShips
    {
        get
        {
            return ships;
        }
    }

    /// <summary>
    /// Reads missionObjectives at the current index with no range check. The index changes only in
    /// Initialise and NextMissionObjective.
    /// </summary>
    public MissionObjective CurrentObjective
    {
        get
        {
            return missionObjectives[currentMissionObjectiveIndex];
        }
    }

    /// <summary>
    /// An explicit descriptionTextId other than -1 always wins. Otherwise the text is chosen by
    /// objective type. The placeholder string is returned for types without a case, such as
    /// DestroyAllAIImmediate, and when an elimination target is not found.
    /// </summary>
    public string CurrentObjectiveDescription
    {
        get
        {
            string description= "***undefined objective fixme***";

            ShipInfo target = null;

            if (CurrentObjective.descriptionTextId != -1)
            {
                return objectiveStrings.GetString(CurrentObjective.descriptionTextId);
            }

            switch (CurrentObjective.missionType)
            {
                case MissionObjectiveType.LastShipStanding:                    
                case MissionObjectiveType.ProtectShip:
                    description = generalStrings.GetString(146);
                    break;

                case MissionObjectiveType.EscortShip:
                    target = GetNPC(CurrentObjective.targetId);
                    description = generalStrings.GetStringFormatted(147, target.ShipName);
                    break;

                case MissionObjectiveType.TravelTo:
                    description = generalStrings.GetString(148);
                    break;

                case MissionObjectiveType.SingleTargetElimination:
                    // Enemy ships carry negated ids, so the objective's positive targetId is
                    // negated to match. A targetId of 3 matches the living non-player ship whose
                    // ShipId is -3.
                    target = Instance.GetAllNonAllyShips(BattleManager.Instance.PlayerFactionIndex).Where(x => x.ShipId == -CurrentObjective.targetId).FirstOrDefault();

                    if (target != null)
                    {
                        // Unnamed targets fall back to their Description, so the formatted text
                        // never gets an empty name.
                        if (!string.IsNullOrEmpty(target.ShipName))
                        {
                            description = generalStrings.GetStringFormatted(149, target.ShipName);
                        }
                        else
                        {
                            description = generalStrings.GetStringFormatted(149, target.Description);
                        }
                    }
                    break;
                case MissionObjectiveType.DefendPoint:
                    description = generalStrings.GetString(150);
                    break;
                case MissionObjectiveType.ProximityZone:
                    description = generalStrings.GetString(350);
                    break;
            }

            return description;
        }
    }


    /// <summary>
    /// Sets the singleton and allocates every ship collection. Unity runs Awake before any Start,
    /// so ship lists exist before other objects start registering ships.
    /// </summary>
    private void Awake()
    {
        _instance = this;

        Manager<DebugConsole>.Instance.Initialise();
        Manager<DebugConsole>.Instance.Log("BattleManager is starting. Version is " + Manager<GlobalData>.Instance.Version, LogType.Log);
            
        RandomEx.Instance.Generate(2000);

        gameType = Manager<GlobalData>.Instance.State.GameType;
        Phase = BattlePhase.None;

        Debug.Log(gameType);

        // Nearly every stage transition and target-selection call goes through this reference, so
        // a scene without an InputManager only gets a warning here.
        inputManager = FindObjectOfType<InputManager>();

        if (inputManager == null)
        {
            Debug.LogWarning("InputManager not found. Disaster will ensue");
        } 

        // initial values
        playerType = new PlayerType[MAX_TEAMS];
        lastActiveShip = 0;        
        showGhosts = true;                
        faction = new List<GameObject>[MAX_TEAMS];

        for (int i = 0; i < MAX_TEAMS; i++)
            faction[i] = new List<GameObject>();

        ships = new List<GameObject>();
        shipInfo = new List<ShipInfo>();
        hulks = new List<GameObject>();

        rounds = 0;
        // Both post-battle screens stay hidden until SetStageGameOver shows one of them.
        postBattleFailedUI.gameObject.SetActive(false);
        postBattleUI.Visible = false;
    }
    
	// Use this for initialization
	void Start()
	{
        // Subscribes to battle events, gets the text repositories, and only then sets the stage to
        // Initialize, so the next Update starts Initialise.
        ActiveShip = null;

        aiOverlords = FindObjectsOfType<AIOverlord>(); 

	    shipSelector = FindObjectOfType(typeof(ShipSelector)) as ShipSelector;
	    winningTeamId = -1;

        Manager<PubSub>.Instance.Subscribe(GameEvent.OnShipDestroyed, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnShipSelectorShipChanged, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnRequestEndTurn, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnMissileDetonate, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnStartSimulation, this);
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnResumingMission, this);

        // generalStrings is taken as it is. The hub and objective repositories are loaded from
        // their data files and registered when the repository manager has no copy, so later
        // lookups by name find them.
        generalStrings = RepositoryManager<TextRepository>.Instance.GetRepository("generalStrings");
        hubStrings = RepositoryManager<TextRepository>.Instance.GetRepository("HubStrings");            
        if (hubStrings == null)
        {
            // Manager has decided to be bad so we'll load this repo ourselves
            hubStrings = new TextRepository();
            hubStrings.LoadFromFile("data/hubstrings.txt");
            RepositoryManager<TextRepository>.Instance.RegisterRepository("HubStrings", hubStrings);
        }

        objectiveStrings = RepositoryManager<TextRepository>.Instance.GetRepository("ObjectiveStrings");
        if (objectiveStrings == null)
        {
            // Manager has decided to be bad so we'll load this repo ourselves
            objectiveStrings = new TextRepository();
            objectiveStrings.LoadFromFile("data/objectivestrings.txt");
            RepositoryManager<TextRepository>.Instance.RegisterRepository("ObjectiveStrings", objectiveStrings);
        }

        _stage = GameStage.Initialize;  
	}

    /// <summary>
    /// Checks Exists first, so no PubSub access is attempted when its manager is already gone while
    /// the scene shuts down.
    /// </summary>
    private void OnDestroy()
    {        
        if (Manager<PubSub>.Exists)
        {
            Manager<PubSub>.Instance.Unsubscribe(this);
        }
    }
	
	// Update is called once per frame
	void Update()
	{
        // yucky but lets Kill the ship at the begining of the update loop so the 
        // components' update loops don't barf errors in last frame's update loops
        if (shipsToKill.Count > 0)
        {
            // Ships queued by OnShipDestroyed are processed here with restoring set to false,
            // which lets their hulks tilt. The queue is cleared after the loop.
            foreach (ShipInfo shipInfo in shipsToKill)
            {
                KillShip(shipInfo, false);
            }
            shipsToKill.Clear();
        }

	    // TeamUpdates and Reinforcements have no case because they are left by events or
	    // coroutines, not by polling.
	    switch (_stage)
	    {
	        case GameStage.Initialize:
	            // Initialise sets initialisationState to Initialising on its first line, so
	            // although the stage remains Initialize for several frames, the coroutine starts
	            // only once.
	            if (initialisationState == InitialisationState.None)
	            {
	                StartCoroutine(Initialise());
	            }
	            break;
	        case GameStage.OpeningShot:
	            DoOpeningShot();
	            break;
	        case GameStage.Simulation:
	            DoSimulation();
	            break;
	        case GameStage.GameOver:
	            // Only counts down; nothing in this class reads the value during GameOver.
	            if (continueButtonCountdown > 0f)
	            {
	                continueButtonCountdown -= Time.deltaTime;
	            }
	            break;
	    }
	}

    /// <summary>
    /// True when the campaign was saved in the middle of this battle. Such a battle skips the
    /// opening cinematic, the scenario-starting event and the start-time stamp, and aborting it
    /// returns to the main menu instead of the hub.
    /// </summary>
    private bool inBattleRestore;
    /// <summary>
    /// Builds the battle over several frames, yielding at end of frame between steps. Skirmish
    /// loads its location and ships. Campaign loads the scenario, player ships, AI strategy,
    /// round-0 enemies, NPCs, conversations, spray lines and mines. Replay does the same with
    /// player ships taken from replay data. It then enters the first stage, fades in and marks
    /// itself initialised.
    /// </summary>
    private IEnumerator Initialise()
    {
        initialisationState = InitialisationState.Initialising;
        string eventName = string.Empty;
        Debug.Log("Game Type is " + gameType);
        switch (gameType)
        {
            case GameType.Skirmish:
                eventName = "StartBattle:Skirmish";
                LoadSkirmishLocation(Manager<GlobalData>.Instance.SkirmishData.LocationId);
                ConfigureSkirmishShips();
                yield return new WaitForEndOfFrame();
                foreach (Grid grid in Grids)
                {
                    grid.Show = true;
                }
                break;
            case GameType.Campaign:
                string scenarioId = Manager<GlobalData>.Instance.State.CampaignScenarioId;


                Debug.Log("Starting scenario : " + scenarioId);
                eventName = "StartBattle:" + scenarioId;

                // Read before InBattleScenarioId is overwritten below, so it reflects the saved
                // campaign state as it was when the scene loaded.
                inBattleRestore = GlobalData.Instance.ActiveCampaign.InBattle;


                GlobalData.Instance.ActiveCampaign.InBattleScenarioId = scenarioId;
               

                LoadScenarioFile(scenarioId);
                
                // better not be anything that can modify the mission story buffer
                missionObjectives = _scenarioData.missionObjectives;
                
                // Player ships must exist before SpawnCampaignEnemy, because SpawnEnemy spaces new
                // ships against those already in each faction list.
                ConfigurePlayerCampaignShips();
                yield return new WaitForEndOfFrame();
                SetAIOverlordStrategy(_scenarioData.AIStrategy);
                // rounds is still 0 here, so only enemy entries with roundToSpawn 0 appear now.
                // Later waves come from SetStageTeamUpdates.
                SpawnCampaignEnemy();
                yield return new WaitForEndOfFrame();                
                LoadNPCShips();
                yield return new WaitForEndOfFrame();
                missionEvents.Conversations = _scenarioData.conversations;

                // Do this after everything else because it gets turned off when mods are checked, or something
                if (_scenarioData.sprayLines != null && _scenarioData.sprayLines.Length > 0)
                {
                    // AddSprayLines and AddMines make their own null checks as well, so these
                    // guards only skip calls that would do nothing.
                    AddSprayLines();
                }
                if (_scenarioData.mines != null && _scenarioData.mines.Length > 0)
                {
                    AddMines();
                }

                break;

            case GameType.ReplayCampaign:
                foreach (Grid grid in Grids)
                {
                    grid.Show = true;
                }
                string replayScenarioId = Manager<GlobalData>.Instance.MissionReplayData.scenarioId;
                Debug.Log("Starting scenario : " + replayScenarioId);
                eventName = "ReplayBattle:" + replayScenarioId;
                LoadScenarioFile(replayScenarioId);

                // better not be anything that can modify the mission story buffer
                missionObjectives = _scenarioData.missionObjectives;

                ConfigurePlayerReplayCampaignShips();
                yield return new WaitForEndOfFrame();
                SetAIOverlordStrategy(_scenarioData.AIStrategy);
                SpawnCampaignEnemy();
                yield return new WaitForEndOfFrame();
                LoadNPCShips();
                yield return new WaitForEndOfFrame();
                missionEvents.Conversations = _scenarioData.conversations;

                // Do this after everything else because it gets turned off when mods are checked, or something
                if (_scenarioData.sprayLines != null && _scenarioData.sprayLines.Length > 0)
                {
                    AddSprayLines();
                }
                if (_scenarioData.mines != null && _scenarioData.mines.Length > 0)
                {
                    AddMines();
                }
                break;
        }
        yield return new WaitForEndOfFrame();

        // Initialise some variables
        currentMissionObjectiveIndex = 0;
        lastActiveShip = 0;
        // Faction 1 is marked as computer controlled; index 0 is left at its default value.
        playerType[1] = PlayerType.CPU;

        

        if (gameType == GameType.Campaign)
        {            
            // campaign starts with a cinematic
            if (inBattleRestore)
            {

                //read the save data
                bool rv = LoadAgent.Instance.Load(GlobalData.Instance.ActiveCampaign.InBattleSaveData);
                // When the in-battle save cannot be read, the scene returns to the main menu and
                // the coroutine stops. initialisationState stays Initialising, so Update never
                // restarts it.
                if (!rv)
                {
                    Application.LoadLevel("main_menu");
                    yield break;
                }

                // A restored battle skips the cinematic and goes straight to planning, and
                // ConfigureObjective recreates markers for the restored objective index.
                missionEvents.RepopulateDialogue();
                cinematicUI.Hide();
                // Called while _stage is still Initialize, so SetStageTeamUpdates neither spawns
                // the current round's enemies nor regenerates hulls a second time.
                SetStageTeamUpdates();
                InputManager.AllowInput = true;
                // ActiveShip was just chosen by StartTurn inside SetStageTeamUpdates, so the
                // camera can be placed on it here.
                cameraManager.Orbit.SetOffsetAngles(ActiveShip.transform.rotation.eulerAngles.y, 10f);
                cameraManager.Orbit.SnapToTarget(ActiveShip.transform);                
                ConfigureObjective();                
            }
            else
            {
                // A fresh campaign battle waits one second, then starts the opening shot. Its
                // objective is configured only when DoOpeningShot finishes.
                yield return new WaitForSeconds(1f);
                SetStageOpeningCinematics();
            }
        }
        else
        {                        
            // just skip the cinematic'ish bit
            cinematicUI.Hide();
            SetStageTeamUpdates();
            InputManager.AllowInput = true;
            cameraManager.Orbit.SetOffsetAngles(ActiveShip.transform.rotation.eulerAngles.y, 10f);
            cameraManager.Orbit.SnapToTarget(ActiveShip.transform);
            // Skirmish objectives get no ConfigureObjective call, because that method reads
            // _scenarioData, which only campaign and replay battles load.
            if (gameType == GameType.ReplayCampaign)
            {
                ConfigureObjective();
            }
            // Raised at once, so listeners waiting for the end of the cinematic also start in
            // battles that have none.
            Manager<PubSub>.Instance.Publish(GameEvent.OnOpeningCinematicComplete, null);
        }

        CameraFader cf = FindObjectOfType<CameraFader>();
        if (cf != null)
        {
            cf.StartManualFadein();
        }

        // Restored battles keep their original start and do not announce the scenario a second
        // time.
        if (!inBattleRestore)
        {
            Manager<PubSub>.Instance.Publish(GameEvent.OnScenarioStarting, null);
            missionStartTime = System.DateTime.Now;
        }


        initialisationState = InitialisationState.Initialised;

        GA.API.Design.NewEvent(eventName);
    }

    /// <summary>
    /// Creates the markers the objective type needs, shows the objective text and sets the expiry
    /// round. With rounds at 2 and expireRounds at 3, objectiveExpireRound becomes 5 and
    /// ObjectiveExpired fails the objective when rounds reaches 5. A zero or negative expireRounds
    /// gives -1, meaning no limit.
    /// </summary>
    private void ConfigureObjective()
    {     
        Debug.Log(string.Format("Configuring objective {0} : {1} ", currentMissionObjectiveIndex, _scenarioData.missionObjectives[currentMissionObjectiveIndex].missionType));
        switch (_scenarioData.missionObjectives[currentMissionObjectiveIndex].missionType)
        {            
            // TravelTo and EscortShip both build waypoint markers; EscortComplete only ever tests
            // the first one.
            case MissionObjectiveType.TravelTo:
                CreateWaypoints();
                break;
            case MissionObjectiveType.EscortShip:
                CreateWaypoints();
                break;
            case MissionObjectiveType.ProximityZone:
                CreateTimedZoneOutline();
                break;
        }
        objectiveUI.Show(true, CurrentObjectiveDescription, true);
        if (_scenarioData.missionObjectives[currentMissionObjectiveIndex].expireRounds > 0)
        {
            objectiveExpireRound = rounds + _scenarioData.missionObjectives[currentMissionObjectiveIndex].expireRounds;
        }
        else
        {
            objectiveExpireRound = -1;
        }

        Manager<PubSub>.Instance.Publish(GameEvent.OnNewObjective, currentMissionObjectiveIndex);
    }

    /// <summary>
    /// Loads the scenario into _scenarioData, resizes the grids, places props and loads the data
    /// for the campaign's current hub, which the opening shot and post-battle screen read.
    /// </summary>
    private void LoadScenarioFile(string scenarioId)
    {
        Debug.Log("** Loading sceneario : " + scenarioId);

        ScenarioLoader scenarioLoader = new ScenarioLoader();
        _scenarioData = scenarioLoader.Load(scenarioId);

        SetGridSize(_scenarioData.gridSize);

        PropSaveData[] props = scenarioLoader.LoadProps(scenarioId);
        if (props != null)
        {
            CreateProps(props);
        }

        HubLoader hubLoader = new HubLoader();
        // Hub data comes from the active campaign's current hub even for a replay, which
        // SetStageOpeningCinematics and the post-battle screen depend on.
        hubData = hubLoader.Load(Manager<GlobalData>.Instance.ActiveCampaign.CurrentHub);
    }

    /// <summary>
    /// Uses the same scenario loader but keeps only the grid size and props, so _scenarioData stays
    /// null in a skirmish.
    /// </summary>
    private void LoadSkirmishLocation(string scenarioId)
    {
        Debug.Log("** Loading skrimish : " + scenarioId);

        ScenarioLoader scenarioLoader = new ScenarioLoader();
        ScenarioData scenarioData = scenarioLoader.Load(scenarioId);

        SetGridSize(scenarioData.gridSize);

        PropSaveData[] props = scenarioLoader.LoadProps(scenarioId);
        if (props != null)
        {
            CreateProps(props);
        }
    }

    /// <summary>
    /// BattleAreaHeight comes from the grid plane count and spacing, not from the scenario, and
    /// SpawnEnemy clamps spawn heights to it.
    /// </summary>
    private void SetGridSize(int gridSize)
    {
        BattleAreaSize = gridSize;
        BattleAreaHeight = (int)(Grid.GridPlanes * Grid.GridPlaneSpacing);

        foreach (Grid grid in Grids)
        {
            grid.Size = gridSize;
        }
    }

    /// <summary>
    /// KillShip removes each ship from its faction list, so taking element 0 again empties the
    /// list. In faction 1 the loop stops at the first VoluntaryTutor ship, which leaves that ship
    /// and any after it alive. Faction 2 is always emptied.
    /// </summary>
    public void KillAllEnemy()
    {
        Debug.Log("killing all enemy ships...now");
        while (faction[1].Count > 0)
        {
            if (faction[1].Count > 0)
            {
                if (faction[1][0].GetComponent<ShipInfo>().ShipType != ShipType.VoluntaryTutor)
                {
                    KillShip(faction[1][0].GetComponent<ShipInfo>(), false);
                }
                else
                {
                    break;
                }
            }
        }

        while (faction[2].Count > 0)
        {
            KillShip(faction[2][0].GetComponent<ShipInfo>(), false);
        }
    }

    /// <summary>
    /// Also true when the scene has no AI overlords.
    /// </summary>
    public bool AIReady
    {
        get
        {
            foreach (AIOverlord overlord in aiOverlords)
            {
                if (overlord.IsWorking)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Searches only living ships; destroyed ships are in hulks, not shipInfo.
    /// </summary>
    public List<ShipInfo> AllFactionShips(int factionId)
    {
        return shipInfo.Where(x => x.Faction == factionId).ToList();
    }

    public int ShipCountForFaction(int factionId)
    {
        return faction[factionId].Count;
    }

    /// <summary>
    /// Sums the ship lists of every faction other than the given one, counting all living ships on
    /// those sides.
    /// </summary>
    public int ShipCountForNonAllyTeams(int factionId)
    {
        int rv = 0;
        for (int i = 0; i < faction.Length; i++)
        {
            if (i != factionId)
            {
                rv += faction[i].Count;
            }
        }
        return rv;
    }

    /// <summary>
    /// Excludes dead and proxy ships, so the result can be used directly as a list of real targets.
    /// </summary>
    public ShipInfo[] GetAllNonAllyShips(int factionId)
    {
        return shipInfo.Where(x => x.Faction != factionId && x.IsAlive && !x.IsProxy).ToArray();
    }

    /// <summary>
    /// UpdateShipIndexes numbers each faction 0 to Count - 1, so the current count is the index the
    /// next ship would get.
    /// </summary>
    public int GetNextShipIndexForFaction(int factionId)
    {
        return faction[factionId].Count;
    }

    public int Rounds
    {
        get { return rounds; }
    }

    public int ExpireRound
    {
        get { return objectiveExpireRound; }
    }

    /// <summary>
    /// Only creates the fader; the scene change happens in OnFadeComplete when the fade ends.
    /// </summary>
    public void StartPostGameFadeOut()
    {
        CameraFader cf = Instantiate(cameraFadePrefab).GetComponent<CameraFader>();
        cf.OnFadeComplete = OnFadeComplete;
    }

    /// <summary>
    /// Puts the battle in a replay view: it hides planning aids, ghosts and arcs. EndReplay
    /// reverses this and sets TeamUpdates directly, without SetStageTeamUpdates, so no new round,
    /// spawn or command clear happens.
    /// </summary>
    public void StartReplay()
    {
        _stage = GameStage.EndOfRound;
        Phase = BattlePhase.PostSimulation;
        ActiveShip.ShowWeaponArcs(false);
        ActiveShip.DestinationSelector.ShowTurnRange = false;
        ActiveShip.HighlightRing.Show = false;
        HideGhosts(0);
        inputManager.SetState(InputContext.Replay);
    }

    public void EndReplay()
    {
        _stage = GameStage.TeamUpdates;
        Phase = BattlePhase.Planning;
        ShowGhosts(0);
        ActiveShip.ShowWeaponArcs(showWeaponArcs);
        ActiveShip.DestinationSelector.ShowTurnRange = true;
        ActiveShip.HighlightRing.Show = true;
        inputManager.SetState(InputContext.ChooseAction);
    }

    public void Resume()
    {
        cameraManager.ChangeCamera(previousMode);
    }

    public void ShowMap()
    {
        previousMode = cameraManager.ActiveMode;
        cameraManager.ChangeCamera(CameraMode.Map);
    }
    
    /// <summary>
    /// Besides the three lists, registers the ship with the BattleSimulation. The setup spawners
    /// add to the lists directly and do not make that call.
    /// </summary>
    public void AddShip(GameObject ship)
    {
        ships.Add(ship);

        ShipInfo si = ship.GetComponent<ShipInfo>();
        shipInfo.Add(si);

        faction[si.Faction].Add(ship);
        BattleSimulation.Instance.AddShip(si);
    }

    /// <summary>
    /// Unlike KillShip, neither adds the ship to hulks nor renumbers the faction's ShipIndex
    /// values.
    /// </summary>
    public void RemoveShip(GameObject ship)
    {
        ships.Remove(ship);

        ShipInfo si = ship.GetComponent<ShipInfo>();
        shipInfo.Remove(si);

        faction[si.Faction].Remove(ship);
    }
    
    /// <summary>
    /// Only acts while the phase is PostSimulation.
    /// </summary>
    public void StartNextRound()
    {
        if (Phase == BattlePhase.PostSimulation)
        {
            NextStage();
        }
    }

    /// <summary>
    /// Sets aborting, which OnFadeComplete reads to choose the next scene. In a campaign it also
    /// sets up a retry of the same mission as a failure before the fade ends.
    /// </summary>
    public void AbortBattle()
    {
        Debug.Log("Aborting battle!");

        aborting = true;

        StartPostGameFadeOut();
        InputManager.AllowInput = false;

        if (gameType == GameType.Campaign)
        {
            HubStartActionInfo actionInfo = new HubStartActionInfo();            
            actionInfo.Action = HubStartAction.RetryMission;
            actionInfo.LastScenario = Manager<GlobalData>.Instance.State.CampaignScenarioId;
            actionInfo.LastScenarioSuccess = false;
            Manager<GlobalData>.Instance.HubStartAction = actionInfo;

            GA.API.Design.NewEvent(_scenarioData.scenarioID + ":Abort");
        }

        if (BattleMusic.Instance != null)
        {
            BattleMusic.Instance.Stop();
        }
        if (MusicMixer.Instance != null)
        {
            MusicMixer.Instance.Play(gameType == GameType.Campaign ? MusicTrack.HubMusic : MusicTrack.SkirmishMusic, true);
        }        
    }        

    /// <summary>
    /// The index is spawn order in LoadNPCShips, which is how objectives refer to NPCs through
    /// targetId.
    /// </summary>
    public ShipInfo GetNPC(int indx)
    {        
        return npcs[indx];
    }

    /// <summary>
    /// An index outside the faction list makes the List indexer throw ArgumentOutOfRangeException.
    /// It is caught and logged, and ActiveShip is left unchanged. On success, activeShipIndex is
    /// set to the requested position after the inner call has set it from ShipIndex.
    /// </summary>
    private void SetActiveShip(int teamId, int shipIndex, bool focusOnShip)
    {
        try
        {
            SetActiveShip(faction[teamId][shipIndex], focusOnShip);
            activeShipIndex = shipIndex;
        }
        catch (System.ArgumentOutOfRangeException ae)
        {
            Debug.LogError(string.Format("Out of range exception : Team {0} ShipIndex {1} Stack : {2}", teamId, shipIndex, ae.StackTrace));
        }
    }
        
    /// <summary>
    /// First clears the old ship's highlight, turn range, weapon arcs and (when ghosts are off)
    /// ghost. It then makes the new ship active, publishes the change and applies the same visuals
    /// to it. For a proxy ship the highlight goes on its child ships instead, and no turn range is
    /// shown.
    /// </summary>
    public void SetActiveShip(GameObject shipObject, bool focusOnShip)
    {
        if (ActiveShip != null)
        {
            if (ActiveShip.IsProxy)
            {
                foreach (ShipInfo child in ActiveShip.Children)
                {

                    if (child.HighlightRing != null)
                    {
                        child.HighlightRing.Show = false;
                    }
                }
            }
            else
            {
                if (ActiveShip.HighlightRing != null)
                {
                    ActiveShip.HighlightRing.Show = false;
                }
            }

            // With ghosts globally on, the old ship keeps its ghost; only the ghost shown because
            // the ship was active is removed.
            if (!showGhosts)
            {
                ActiveShip.HideGhost();
            }
            ActiveShip.ShowWeaponArcs(false);

            if (ActiveShip.DestinationSelector != null)
            {
                ActiveShip.DestinationSelector.ShowTurnRange = false;
            }
        }

        if (shipObject != null)
        {
            ShipInfo newShip = shipObject.GetComponent<ShipInfo>();

            ActiveShip = newShip;

            if (focusOnShip)
            {
                cameraManager.Target = shipObject.transform;
                cameraManager.Target = shipObject.transform;
            }

            // Published before highlights and arcs are set, so listeners see the new ActiveShip
            // first.
            Manager<PubSub>.Instance.Publish(GameEvent.OnChangeActiveShip, ActiveShip);

            if (ActiveShip.IsProxy)
            {
                foreach (ShipInfo child in ActiveShip.Children)
                {

                    if (child.HighlightRing != null)
                    {
                        child.HighlightRing.ShowHighlight(new Color(0.999f, 0.8632f, 0.5312f, 1f));
                    }
                }
            }
            else
            {
                if (ActiveShip.HighlightRing != null)
                {
                    ActiveShip.HighlightRing.ShowHighlight(new Color(0.999f, 0.8632f, 0.5312f, 1f));
                }
                if (ActiveShip.DestinationSelector != null)
                {
                    ActiveShip.DestinationSelector.ShowTurnRange = true;
                }                
            }

            
            
            // Shown whatever showGhosts says, so the active ship always displays its planned path
            // when it has one.
            if (newShip.MovementAgent != null && newShip.MovementAgent.HasPath)
            {
                newShip.ShowGhost();
            }
            
            newShip.ShowWeaponArcs(showWeaponArcs);
            
            // Stored in lastActiveShip so StartTurn can reselect the same slot next round.
            activeShipIndex = newShip.ShipIndex;
            lastActiveShip = activeShipIndex;
        }
        else
        {
            Debug.LogWarning("Active ship is null");
            
            ActiveShip = null;
            // Listeners get the ShipInfo.NoShip value rather than null when there is no active
            // ship.
            Manager<PubSub>.Instance.Publish(GameEvent.OnChangeActiveShip, ShipInfo.NoShip);
        }
    }

    /// <summary>
    /// Used by EndTurn to drop the current ship and its ghost before the stage moves on.
    /// </summary>
    private void CancelActiveShip()
    {
        ActiveShip.HideGhost();
        ActiveShip = null;
    }

    public int PlayerFactionIndex
    {
        get
        {
            return 0;
        }
    }

    public int PlayerTeamIndex
    {
        get
        {
            return 0;
        }
    }


    // Target selection related functions
    public void StartSelectMissileTarget(MissileGuidanceType guidance, ITargetSelectedCallback launcher, int faction, ShipInfo preferredTarget)
    {
        // Only Target and Unguided guidance start a selection; None logs a warning, and any other
        // guidance value does nothing.
        if (guidance == MissileGuidanceType.None)
        {
            Debug.LogWarning("No guidance system defined");
            return;
        }

        if (guidance == MissileGuidanceType.Target || guidance == MissileGuidanceType.Unguided)
        {
            // Candidates are living ships of other factions, nearest first by 3D distance to the
            // active ship. The nearest is the default unless preferredTarget is among them.
            ShipInfo[] potentialTargets = shipInfo.Where(x => x.Faction != faction && x.IsAlive).OrderBy(x=> Vector3.Distance(x.transform.position, ActiveShip.transform.position)).ToArray();
            
            if (potentialTargets != null && potentialTargets.Length > 0)
            {
                ShipInfo target = potentialTargets[0];
                if (preferredTarget != null && System.Linq.Enumerable.Contains(potentialTargets, preferredTarget))
                {
                    target = preferredTarget;
                }

                // Limited by both the per-round allowance and the magazine: MissilesPerRound 4
                // with 1 launched gives 3, then Missiles 2 lowers it to 2.
                int availableMissiles = ActiveShip.MissilesPerRound - ActiveShip.MissilesLaunched;
                if (availableMissiles > ActiveShip.Missiles)
                {
                    availableMissiles = ActiveShip.Missiles;
                }

                inputManager.SelectTargetShip(target, potentialTargets, launcher, availableMissiles, generalStrings.GetString(285), missileTargetOverlayPrefab);
                cameraManager.Target = target.transform;                
            }
        }
    }

    /// <summary>
    /// Candidates are living ships outside faction 0, sorted by horizontal distance. An already
    /// pending target that is still alive is selected first. The current pending mode and target
    /// are saved so that the selection can be cancelled.
    /// </summary>
    public void StartSelectFireTarget(ITargetSelectedCallback callback)
    {   
        List<GameObject> potentialTargetGO = AllShips.Where(x => x.GetComponent<ShipInfo>().Faction != 0).ToList();
        List<ShipInfo> potentialTargetSI = new List<ShipInfo>();
        foreach (GameObject go in potentialTargetGO)
        {
            ShipInfo si = go.GetComponent<ShipInfo>();
            if (si != null)
            {
                if (si.IsAlive)
                {
                    potentialTargetSI.Add(si);
                }
            }
        }

        if (potentialTargetSI.Count > 0)
        {
            potentialTargetSI.Sort(SortBySmallestDistanceFromActiveShip);

            // The pending target is reused as long as it is alive, whether or not it is in the
            // sorted candidate list.
            ShipInfo target = (ActiveShip.PendingWeaponTarget != null && ActiveShip.PendingWeaponTarget.IsAlive) ? ActiveShip.PendingWeaponTarget : potentialTargetSI[0].GetComponent<ShipInfo>();

            if (target != null)
            {
                inputManager.SelectTargetShip(target, potentialTargetSI.ToArray(), callback, 1, string.Empty, weaponsTargetOverlayPrefab);
                previousWeaponMode = ActiveShip.PendingWeaponMode;
                previousWeaponTarget = ActiveShip.PendingWeaponTarget;
                cameraManager.Target = target.transform;
            }
        }
    }    

    /// <summary>
    /// Puts back the mode and target saved when StartSelectFireTarget began.
    /// </summary>
    public void CancelSelectFireTarget()
    {
        ActiveShip.PendingWeaponTarget = previousWeaponTarget;
        ActiveShip.PendingWeaponMode = previousWeaponMode;
    }
        
    /// <summary>
    /// Targets are supplied by the caller, normally from GetPotentialRamTargets, and the camera
    /// moves to the first one.
    /// </summary>
    public void SelectRamTarget(ShipInfo initialTarget, ShipInfo[] potentialTargets, ITargetSelectedCallback callback)
    {
        inputManager.SelectTargetShip(initialTarget, potentialTargets, callback, 1, null, weaponsTargetOverlayPrefab);
        cameraManager.Target = initialTarget.transform;
    }

    // Command creators
        
    public void CreateRotateCommand(ShipInfo ship, float targetAngle)
    {
        // As in most command creators, a null ship means the active ship.
        BattleCommandInfo commandInfo = new BattleCommandInfo(BattleCommand.ChangeOrientation);
        
        commandInfo.Ship = ship == null ? ActiveShip : ship;
        commandInfo.FloatValue = targetAngle;
        commands.Add(commandInfo);
    }

    /// <summary>
    /// The pending weapon mode is set at once so the UI shows hold fire before the simulation runs
    /// the command.
    /// </summary>
    public void CreateHoldFireCommand(ShipInfo ship)
    {
        BattleCommandInfo commandInfo = new BattleCommandInfo(BattleCommand.HoldFire);

        commandInfo.Ship = ship == null ? ActiveShip : ship;        
        commands.Add(commandInfo);

        commandInfo.Ship.PendingWeaponMode = WeaponMode.HoldFire;
    }

    /// <summary>
    /// Clears any pending target, since automatic fire picks its own targets.
    /// </summary>
    public void CreateAutoFireCommand(ShipInfo ship)
    {
        BattleCommandInfo commandInfo = new BattleCommandInfo(BattleCommand.AutoFire);        
        commandInfo.Ship = ship == null ? ActiveShip : ship;
        commands.Add(commandInfo);        
        commandInfo.Ship.PendingWeaponMode = WeaponMode.AutoFire;
        commandInfo.Ship.PendingWeaponTarget = null;
    }

    /// <summary>
    /// The delay is stored in IntValue, and the firing ship is taken from the weapon, not from
    /// ActiveShip.
    /// </summary>
    public void CreateFireWeaponCommand(WeaponInfo weapon, int delayTicks)
    {
        BattleCommandInfo commandInfo = new BattleCommandInfo(BattleCommand.FireWeapon);
        commandInfo.Ship = weapon.Ship;        
        commandInfo.Weapon = weapon;
        commandInfo.IntValue = delayTicks;
        commands.Add(commandInfo);
    }

    public void CreateTargetEnemyCommand(ShipInfo ship, ShipInfo target)
    {
        BattleCommandInfo commandInfo = new BattleCommandInfo(BattleCommand.TargetEnemy);
        commandInfo.Ship = ship == null ? ActiveShip : ship;
        commandInfo.Target = target;
        commands.Add(commandInfo);        
        commandInfo.Ship.PendingWeaponMode = WeaponMode.TargetedFire;
        commandInfo.Ship.PendingWeaponTarget = target;        
    }

    /// <summary>
    /// No fallback to ActiveShip here; ship must be given. PendingRepairs is cleared at once for
    /// the UI.
    /// </summary>
    public void CreateStopRepairsCommand(ShipInfo ship)
    {
        BattleCommandInfo commandInfo = new BattleCommandInfo(BattleCommand.StopRepairs);
        commandInfo.Ship = ship;
        commands.Add(commandInfo);
        ship.PendingRepairs = false;
    }

    public void CreateAntiMissileCounterMeasuresCommand(ShipInfo ship, Vector3 location)
    {
        BattleCommandInfo commandInfo = new BattleCommandInfo(BattleCommand.FireCountermeasures);
        commandInfo.Ship = ship;
        commandInfo.Destination = location;
        commands.Add(commandInfo);
    }

    /// <summary>
    /// Any earlier energy command for the same ship is removed first, so only the last settings
    /// from a planning stage reach the simulation.
    /// </summary>
    public void CreateAdjustEnergyCommand(AdjustEnergySettings settings)
    {
        BattleCommandInfo commandInfo = new BattleCommandInfo(BattleCommand.AdjustEnergyDistribution);
        commandInfo.Ship = settings.Ship;
        commandInfo.EnergySettings = settings;
        
        int removed = commands.RemoveAll(x=> x.Ship == settings.Ship && x.Command == BattleCommand.AdjustEnergyDistribution);        
        commands.Add(commandInfo);

        // For the UI
        settings.Ship.SetPendingEnergySettings(settings);
    }
    

    /// <summary>
    /// Several missile commands per ship can be queued. Each marks the ship as moved and flags a
    /// pending launch.
    /// </summary>
    public void CreateFireMissileCommand(MissileLaunchSettings settings)
    {
        BattleCommandInfo commandInfo = new BattleCommandInfo(BattleCommand.FireMissiles);
        commandInfo.Ship = settings.Launcher.Ship;
        commandInfo.MissileLaunchSettings = settings;
        commands.Add(commandInfo);

        ShipInfo ship = commandInfo.Ship;
        ship.Moved = true;

        ship.PendingMissileLaunch = true;
    }
        
    public void CreateDropMineCommand(ShipInfo ship)
    {
        BattleCommandInfo commandInfo = new BattleCommandInfo(BattleCommand.LayMine);
        commandInfo.Ship = ship;
        commands.Add(commandInfo);
    }

    public void UpdateLaunchMissileCommandLocation(MissileLauncher missileLauncher, Vector3 newTarget)
    {
        throw new System.NotImplementedException("Location based missiles are not supported");
    }

    public void CreateLaunchDronesCommand(ShipInfo ship)
    {
        BattleCommandInfo commandInfo = new BattleCommandInfo(BattleCommand.LaunchDrones);
        commandInfo.Ship = ship;
        Debug.Log("launch drones command added");

        commands.Add(commandInfo);

        commandInfo.Ship.DroneLaunchQueued = true;
        commandInfo.Ship.Moved = true;
    }

    /// <summary>
    /// Ramming forces hold fire unless the ship is already holding fire, and a ship keeps at most
    /// one ram command, because older ones are removed first.
    /// </summary>
    public void CreateRamCommand(ShipInfo ship, ShipInfo target)
    {
        if (ship.WeaponMode != WeaponMode.HoldFire)
        {
            CreateHoldFireCommand(ship);
        }

        commands.RemoveAll(x => x.Ship == ship && x.Command == BattleCommand.RamEnemy);

        BattleCommandInfo commandInfo = new BattleCommandInfo(BattleCommand.RamEnemy);
        commandInfo.Ship = ship;
        commandInfo.Target = target;
        ship.Moved = true;

        Debug.Log("Create ram command");

        commands.Add(commandInfo);
    }

    /// <summary>
    /// Cancels the active ship's queued missile launches on the battlefield widgets, destroys every
    /// countermeasure marker in the scene, removes all of that ship's commands, resets the ship and
    /// shows message 402 for 3 seconds.
    /// </summary>
    public void CancelActions()
    {
        List<BattleCommandInfo> missileLaunchCommands = commands.Where(x => x.Ship == ActiveShip && x.Command == BattleCommand.FireMissiles).ToList();
        if (missileLaunchCommands != null && missileLaunchCommands.Count > 0)
        {
            foreach (BattleCommandInfo info in missileLaunchCommands)
            {                
                BattlefieldWidgets.Instance.CancelMissileFire(info.MissileLaunchSettings.Launcher, info.MissileLaunchSettings.BattlefieldWidgetId);
            }
        }

        // Markers are not filtered by ship, so every pending countermeasure marker is removed.
        CountermeasureMarker[] markers = FindObjectsOfType<CountermeasureMarker>();
        foreach (CountermeasureMarker marker in markers)
        {
            if (marker != null)
            {
                Destroy(marker.gameObject);
            }
        }

        commands.RemoveAll(x => x.Ship == ActiveShip);

        ActiveShip.CancelActions();

        DoTimedMsg(402, 3f);
    }
    
    /// <summary>
    /// Shows ghosts only for living ships of the faction that have a planned path. With ghosts off,
    /// the active ship's ghost is still shown.
    /// </summary>
    public void ShowGhosts(int faction)
    {
        foreach (ShipInfo shipInfo in this.shipInfo)
        {
            if (shipInfo.Faction == faction && shipInfo.MovementAgent != null && shipInfo.MovementAgent.HasPath && shipInfo.IsAlive)
            {
                if (showGhosts || shipInfo == ActiveShip)
                {
                    shipInfo.ShowGhost();
                }
            }
        }
    }
    
    /// <summary>
    /// Hides ghosts for every ship of the faction, with or without a path.
    /// </summary>
    public void HideGhosts(int faction)
    {
        foreach (ShipInfo shipInfo in this.shipInfo)
        {
            if (shipInfo.Faction == faction)
            {
                shipInfo.HideGhost();
            }
        }
    }

    /// <summary>
    /// Flips the global setting and applies it to the faction's pathed living ships; when hiding,
    /// the active ship keeps its ghost.
    /// </summary>
    public void ToggleGhosts(int faction)
    {
        showGhosts = !showGhosts;
        
        foreach (ShipInfo shipInfo in this.shipInfo)
        {
            if (shipInfo.Faction == faction && shipInfo.MovementAgent != null && shipInfo.MovementAgent.HasPath && shipInfo.IsAlive)
            {
                if (showGhosts)
                {
                    shipInfo.ShowGhost();
                }
                else
                {
                    if(shipInfo != ActiveShip)
                    {
                        shipInfo.HideGhost();
                    }
                }
            }
        }
    }

    /// <summary>
    /// The message id is looked up in generalStrings before the coroutine starts.
    /// </summary>
    public void DoTimedMsg(int messageTextId, float time)
    {
        string message = generalStrings.GetString(messageTextId);
        StartCoroutine(_DoTimedMsg(message, time));
    }

    public void DoTimedError(int errorTextId, float time)
    {
        string message = generalStrings.GetString(errorTextId);
        StartCoroutine(_DoTimedError(message, time));
    }

    /// <summary>
    /// Does nothing if the same error text is already showing. After the wait it clears the text
    /// only if it is still the same one. So error A shown for 3 s and replaced by B at 1 s leaves B
    /// in place at 3 s.
    /// </summary>
    private IEnumerator _DoTimedError(string error, float time)
    {
        if (combatMessageUI.Error != error)
        {
            combatMessageUI.Error = error;
            yield return new WaitForSeconds(time);
            if (combatMessageUI.Error == error) { combatMessageUI.Error = string.Empty; }
        }
    }

    private IEnumerator _DoTimedMsg(string msg, float time)
    {
        if (combatMessageUI.Info != msg)
        {
            combatMessageUI.Info = msg;
            yield return new WaitForSeconds(time);
            if (combatMessageUI.Info == msg) { combatMessageUI.Info = string.Empty; }
        }
    }        

    
    
    /// <summary>
    /// Calculate a list of likely targets for a ramming manouvre
    /// </summary>
    /// <param name="ship"></param>
    /// <returns>array of ship infos ordered by how close to straight in front of the ship they are</returns>
    public ShipInfo[] GetPotentialRamTargets(ShipInfo ship)
    {
        // Uses living ships of other factions, keeps those inside the ship's movement arc and
        // orders them by angle from the ship's forward direction, so a ship 10 degrees off the
        // nose comes before one at 30 degrees.
        List<ShipInfo> potentialTargets = shipInfo.Where(x=> x.Faction != ship.Faction).ToList();
        potentialTargets.RemoveAll(x => !MovementArcUtils.PointInArc(ship, x.transform.position));
        potentialTargets = potentialTargets.OrderBy(x => Vector3.Angle((x.transform.position - ship.transform.position), ship.transform.forward)).ToList();
        return potentialTargets.ToArray();
    }

    /// <summary>
    /// A missile without a launcher still deals damage, but no ship is credited with kills or
    /// damage.
    /// </summary>
    public override void OnMissileDetonate(Missile missile)
    {
        if (missile == null)
        {
          return;
        }
        
        ShipInfo shipLauncher = null;
        if (missile.Launcher != null)
        {
            shipLauncher = missile.Launcher.Ship;
        }
        
        Vector3 detonationPos = missile.DetonationPosition;
        float maxDamage = missile.damage;
        float maxRange = missile.DamageRange;
        
        CalcDetonationDamage(missile, shipLauncher, detonationPos, maxDamage, maxRange);
    }
    
    /// <summary>
    /// Filled by OnShipDestroyed and emptied at the start of the next Update. Until then, destroyed
    /// ships stay in the live lists, and objective checks count them that way.
    /// </summary>
    List<ShipInfo> shipsToKill = new List<ShipInfo>();
    /// <summary>
    /// Hides the ghost at once and queues the ship for KillShip. If the ship's explosion has
    /// detonation damage, that damage is applied a frame later. In a campaign, each player-side NPC
    /// that is lost adds to the lost-escort count.
    /// </summary>
    public override void OnShipDestroyed(ShipDestroyedEventArgs e)
    {
        ShipInfo shipInfo = e.Victim;
        Debug.Log("OnShipDestroyed event received");

        shipInfo.HideGhost();

        shipsToKill.Add(shipInfo);

        // Detonate.
        Explosions explosions = shipInfo.GetComponent<Explosions>();
        if (explosions != null && explosions.detonationDamage > 0)
        {
            // Coroutine, because at the time we receieve the message, objects may already be disabled (they aren't, but I can't be sure of future changes
            // so this is safer.. a little..)

            StartCoroutine(_DoDetonationDamage(shipInfo, explosions));
        }

        if (gameType == GameType.Campaign && e.Victim.Faction == 0 && e.Victim.IsNPC)
        {
            Manager<GlobalData>.Instance.ActiveCampaign.LostEscorts++;
        }
    }

    /// <summary>
    /// Waits until the end of the frame, then deals the explosion's damage with a range of three
    /// exclusion radii (radius 20 gives 60 m). It passes no missile and no launcher, so there is no
    /// kill credit and no flagship modifier.
    /// </summary>
    IEnumerator _DoDetonationDamage(ShipInfo si, Explosions ex)
    {
        yield return new WaitForEndOfFrame();
        CalcDetonationDamage(null, null, ex.transform.position, ex.detonationDamage, si.CollisionExclusionZoneRadius * 3f);
    }

    /// <summary>
    /// During planning, a selected ship becomes active unless a target is being chosen. In any
    /// other phase the camera only follows the ship.
    /// </summary>
    public override void OnShipSelectorShipChanged(ShipInfo ship)
    {
        if (Phase == BattlePhase.Planning)
        {
            if (!inputManager.IsSelectingTarget && ship != null)
            {
                SetActiveShip(ship.gameObject, true);
            }
        }
        else
        {
            cameraManager.Target = ship.transform;
        }
    }

    /// <summary>
    /// Hides every ring and turn range, then calls NextStage, which takes TeamUpdates to
    /// Simulation.
    /// </summary>
    public override void OnRequestEndTurn()
    {
        if (CanEndPlanning)
        {
            AudioManager.Instance.Play(AudioEffectType.BattleCommand);

            foreach (ShipInfo info in shipInfo)
            {
                if (info.HighlightRing != null)
                    info.HighlightRing.Show = false;
                if (info.DestinationSelector != null)
                    info.DestinationSelector.ShowTurnRange = false;
            }
            
            NextStage();
        }
    }

    public override void OnStartSimulation()
    {
        inputManager.ShowCommandButtons = false;
        inputManager.ShowSelectedShipInfo = false;
    }

    /// <summary>
    /// Dead ships in a restored save are processed at once. KillShip removes them from shipInfo, so
    /// the index steps back to avoid skipping the next ship. restoring is true, so the hulk does
    /// not tilt.
    /// </summary>
    public override void OnResumingMission()
    {        
        for (int i = 0; i < shipInfo.Count; i++)
        {            
            if (!shipInfo[i].IsAlive)
            {                
                shipInfo[i].ApplyDeadMaterial();
                KillShip(shipInfo[i], true);
                i--;
            }            
        }    
    }

    /// <summary>
    /// Goes through every living ship with a MeshCollider, friendly ones included, measuring from
    /// the closest point of its bounds to the blast centre. Damage falls off linearly, so a ship 25
    /// m away from a 100 m, 50-damage blast takes 37.5 before modifiers. Ships without a
    /// MeshCollider are skipped.
    /// </summary>
    private void CalcDetonationDamage(Missile missile, ShipInfo shipLauncher, Vector3 damageCentre, float maxDamage, float maxRange)
    {
        foreach (ShipInfo otherShipInfo in shipInfo)
        {
            MeshCollider shipCollider = otherShipInfo.GetComponentInChildren<MeshCollider>();
            if (shipCollider != null)
            {
                Vector3 shipPosition = shipCollider.ClosestPointOnBounds(damageCentre);
                
                float distance = Vector3.Distance(damageCentre, shipPosition);
                // Clamp01 keeps ships beyond maxRange at a modifier of 0, and such ships are
                // skipped by the damage check below.
                float modifier = 1f - Mathf.Clamp01(distance / maxRange);
                float damage = modifier * maxDamage;
                
                if (damage > 0f && otherShipInfo.IsAlive)
                {
                    damage = DifficultyAgent.Instance.AdjustMissileDamage(shipLauncher, otherShipInfo, damage);
                    
                    // The flagship modifier applies only to damage from a launcher outside the
                    // player faction.
                    if (otherShipInfo.IsFlagShip && shipLauncher != null && shipLauncher.Faction != 0)
                    {
                        damage = SkillsAgent.Instance.ApplyFlagshipMissileAndMinesDamageModifier(damage);
                    }

                    // The ship's own modifier turns the adjusted damage into what it actually
                    // loses. The launcher's tally below records the amount before this step. Any
                    // destruction event raised here only queues the ship, so shipInfo is not
                    // changed during this foreach.
                    float finalDamageInflicted = otherShipInfo.ApplyDamageModifier(damage, shipPosition, false);
                    otherShipInfo.Damage(finalDamageInflicted, damage, shipPosition, missile);
                    
                    if (shipLauncher != null && shipLauncher.IsAlive)
                    {
                        if (!otherShipInfo.IsAlive)
                        {
                            shipLauncher.AddKill(otherShipInfo);
                        }
                        
                        shipLauncher.MissileDamageInflicted += damage;
                    }
                }
            }
        }
    }

    private IEnumerator CameraShake(float duration)
    {
        // later on
        yield return new WaitForSeconds(0.25f);
    }

    /// <summary>
    /// Player ships get ShipId and ShipIndex from 1 upward and random names. Enemies then spawn
    /// with negative ids, each faction is renumbered and the skirmish objectives are taken over.
    /// </summary>
    private void ConfigureSkirmishShips()
    {
        NameGenerator nameGenerator = FindObjectOfType<NameGenerator>();

        int shipIndex = 1;

        foreach (ShipStartingPosition n in Manager<GlobalData>.Instance.SkirmishData.PlayerShips)
        {
            GameObject ship = ShipFactory.Instance.CreateShip(n.enemyTypeId, n.position, n.eulerStartingRotation, false);

            faction[0].Add(ship);

            ShipInfo si = ship.GetComponent<ShipInfo>();

            si.ShipId = shipIndex;
            si.ShipName = nameGenerator.GetShipName(n.enemyTypeId, UnityEngine.Random.Range(50, 200), 2);
            si.CaptainsName = nameGenerator.GetCaptainName(n.enemyTypeId, UnityEngine.Random.Range(50, 190));
            si.ShipIndex = shipIndex;
            si.DevelopmentLevel = 1;
            si.Faction = 0;
            si.IsNPC = false;

            shipIndex++;

            ships.Add(ship);
            shipInfo.Add(si);
        }

        int stratIndex = RandomEx.Range(0, skirmishStrategies.Length);
        SetAIOverlordStrategy(skirmishStrategies[stratIndex]);

        // Reused as the enemy id counter and passed by ref, so ids keep going down across all
        // entries: -1, -2, -3 and so on.
        shipIndex = -1;
        foreach (ShipStartingPosition n in Manager<GlobalData>.Instance.SkirmishData.EnemyShips)
        {
            SpawnEnemy(n, ref shipIndex, false);
        }

        UpdateShipIndexes(faction[0]);
        UpdateShipIndexes(faction[1]);

        missionObjectives = Manager<GlobalData>.Instance.SkirmishData.MissionObjectives;
    }    

    /// <summary>
    /// Applies one strategy to every AI overlord currently in the scene.
    /// </summary>
    private void SetAIOverlordStrategy(AIStrategy st)
    {
        Manager<DebugConsole>.Instance.Log("Setting AI strategy : " + st.ToString());
        AIOverlord[] overlords = FindObjectsOfType<AIOverlord>();

        foreach (AIOverlord overlord in overlords)
        {
            overlord.Strategy = st;
        }
    }

    /// <summary>
    /// Places each strike-group ship whose shipId is in the fleet. Each strike-group start position
    /// is moved by (-25, 0, +25), rotated about Y by the fleet's starting angle and then offset to
    /// the snapped fleet position. The first ship placed gets index 0 and so becomes the flagship.
    /// </summary>
    private void ConfigurePlayerCampaignShips()
    {
        List<FleetShipInfo> fleet = Manager<GlobalData>.Instance.ActiveCampaign.PlayerFleet;
        List<StrikeGroupInfo> strikeGroup = Manager<GlobalData>.Instance.ActiveCampaign.StrikeGroup;

        int shipIndex = 1;

        if (strikeGroup.Count == 0)
        {
            Debug.LogError(" **** ERROR **** There are no ships in the strike group !!!! ***** ");
        }

        // Positions are always relative to a flagship at 0,0,0
        _scenarioData.playerFleetStartingPosition = Grid.Snap(_scenarioData.playerFleetStartingPosition);
        // Strike-group entries with no matching fleet ship are skipped and do not use up an index.
        for (int i = 0; i < strikeGroup.Count; i++)
        {
            var fleetShip = fleet.Where(x => x.shipId == strikeGroup[i].shipId).FirstOrDefault();
            if (fleetShip != null)
            {
                // A slot at (0,0,0) with a 90 degree fleet angle becomes (-25,0,25), is then
                // rotated by 90 degrees and is finally moved by the fleet position.
                Vector3 startingPos = strikeGroup[i].startPosition;
                startingPos.x -= 25f;
                startingPos.z += 25f;
                startingPos = startingPos.RotateY(Mathf.Deg2Rad * _scenarioData.playerFleetStartingAngle);
                startingPos += _scenarioData.playerFleetStartingPosition;
                CreatePlayerShip(shipIndex - 1, fleetShip, startingPos);
                shipIndex++;
            }
        }

        UpdateShipIndexes(faction[0]);
    }

    /// <summary>
    /// Replay ships come from replay data with ids from 0, random names and the scenario's fleet
    /// heading. They are added directly rather than through CreatePlayerShip, so no flagship or
    /// fleet state is copied.
    /// </summary>
    private void ConfigurePlayerReplayCampaignShips()
    {
        NameGenerator nameGenerator = FindObjectOfType<NameGenerator>();
        ShipStartingPosition[] playerShips = Manager<GlobalData>.Instance.MissionReplayData.PlayerShips;
            
        int index = 0;

        foreach (ShipStartingPosition si in playerShips)
        {            
            Vector3 shipPos = si.position;
            Vector3 shipRot = new Vector3(0, _scenarioData.playerFleetStartingAngle, 0);
            GameObject ship = ShipFactory.Instance.CreateShip(si.enemyTypeId, shipPos, shipRot, false);
            ShipInfo shipInfo = ship.GetComponent<ShipInfo>();

            shipInfo.ShipId = index;
            shipInfo.ShipName = nameGenerator.GetShipName(si.enemyTypeId, UnityEngine.Random.Range(100, 200), index + 1);
            shipInfo.CaptainsName = nameGenerator.GetCaptainName(si.enemyTypeId, UnityEngine.Random.Range(120, 140));
            shipInfo.DevelopmentLevel = 1;

            faction[0].Add(ship);
            this.ships.Add(ship);
            this.shipInfo.Add(shipInfo);

            index++;
        }

        UpdateShipIndexes(faction[0]);
    }

    /// <summary>
    /// Builds a player ship from its saved fleet record: name, captain level, remaining missiles,
    /// countermeasures and drones, and the autofire settings of each weapon mount. Index 0 marks
    /// the flagship, whose loss ends a campaign battle in KillShip.
    /// </summary>
    private ShipInfo CreatePlayerShip(int shipIndex, FleetShipInfo fleetShip, Vector3 pos)
    {
        NameGenerator nameGenerator = FindObjectOfType<NameGenerator>();

        GameObject ship = ShipFactory.Instance.CreateShip(fleetShip.shipType, pos, new Vector3(0, _scenarioData.playerFleetStartingAngle, 0), false);
        faction[0].Add(ship);

        ShipInfo si = ship.GetComponent<ShipInfo>();

        si.ShipId = fleetShip.shipId;
        si.ShipName = nameGenerator.GetShipName(fleetShip.shipType, fleetShip.shipNicknameId, fleetShip.shipNameNumber);
        si.CaptainsName = nameGenerator.GetCaptainName(fleetShip.shipType, fleetShip.shipCaptainTextId);
        si.DevelopmentLevel = fleetShip.captainLevel;
        si.Missiles = fleetShip.missilesRemaining;
        si.CountermeasureCharges = fleetShip.countermeauresRemaining;
        si.DronesCount = fleetShip.dronesRemaining;
        si.ShipIndex = shipIndex;
        si.Faction = 0;

        // Retrieve autofire settings saved from ones last deployment and apply to the player fleet weapons
        if (fleetShip.autofireHeuristic != null)
        {
            // Saved settings are matched to mounts by mount Id equal to the array position.
            // Positions with no mount of that Id are ignored.
            WeaponMountPoint[] mountPoints = ship.GetComponentsInChildren<WeaponMountPoint>();
            for (int i = 0; i < fleetShip.autofireHeuristic.Length; i++)
            {
                WeaponMountPoint mountPoint = mountPoints.Where(x=> x.Id == i).FirstOrDefault();
                if (mountPoint != null)
                {
                    mountPoint.AutofireHeuristic = fleetShip.autofireHeuristic[i];
                }
            }
        }

        if (shipIndex == 0)
        {
            si.IsFlagShip = true;
        }
        si.IsNPC = false;
        ships.Add(ship);
        shipInfo.Add(si);
        return si;
    }

    /// <summary>
    /// Pushes each ship backwards by the distance it will cover in the 5-second opening shot. At
    /// MaxVelocity 2 and 10 ticks per second that is 100 m, and DoOpeningShot then moves it forward
    /// at the same rate.
    /// </summary>
    private void MoveShipsForCinematics(List<GameObject> ships)
    {
        openingCinematicsRemaining = 5.0f;

        foreach (GameObject go in ships)
        {
            ShipInfo si = go.GetComponent<ShipInfo>();
            float maxv = si.Propulsion.MaxVelocity;

            float maxDistance = maxv * BattleSimulation.SimulationTicksPerSecond * openingCinematicsRemaining;

            go.transform.position += -go.transform.forward * maxDistance;
        }
    }

    /// <summary>
    /// Runs only for campaign and replay battles with a loaded scenario. It spawns the enemy
    /// entries whose roundToSpawn equals the current round. Any exception is logged, the debug
    /// console is opened and the stage is set to None, which stops all stage work in Update.
    /// </summary>
    private void SpawnCampaignEnemy()
    {
        if (_scenarioData == null || (gameType != GameType.Campaign && gameType != GameType.ReplayCampaign))
        {            
            return;
        }

        try
        {
            int id = -1;
            enemyFleetValue = 0;
            if (_scenarioData.enemyStartingPosition != null)
            {
                foreach (ShipStartingPosition n in _scenarioData.enemyStartingPosition)
                {
                    if (rounds == n.roundToSpawn)
                    {
                        // Ids for one entry start at the negated enemyId, and SpawnEnemy counts
                        // down from there for each extra copy.
                        id = -n.enemyId;
                        SpawnEnemy(n, ref id, true);
                    }
                }
            }

            UpdateShipIndexes(faction[1]);
            UpdateShipIndexes(faction[2]);
        }
        catch (System.Exception e)
        {
            Manager<DebugConsole>.Instance.Log(e);
            Manager<DebugConsole>.Instance.Show();
            _stage = GameStage.None;
        }
    }

    /// <summary>
    /// Places maxToSpawn copies of one entry. Each copy tries the entry's position plus a random
    /// unit direction times randomPositionRange; the first copy tries the exact position. The
    /// search range widens whenever the spot is too near a ship of the team that ShipFactory gives
    /// for the type, and grows by one spacing after each placed ship.
    /// </summary>
    private void SpawnEnemy(ShipStartingPosition n, ref int id, bool isCampaign)
    {
        float spacing = ShipFactory.Instance.GetShipSpacing(n.enemyTypeId);
        int teamId = ShipFactory.Instance.GetTeam(n.enemyTypeId);
        float randomPositionRange = 0.0f;
        int maxToSpawn = n.maxToSpawn;
        int shipValue = StaticData.Instance.GetShipValue(n.enemyTypeId);

        Vector3 pos = Vector3.zero;
        Vector3 delta = Vector3.zero;

        // The loop ends when tooClose is true, which here means no ship of that team lies within
        // spacing.
        for (int count = 0; count < maxToSpawn; count++)
        {
            int escapeCount = 0;
            bool tooClose;
            do
            {
                tooClose = true;
                pos = n.position;
                delta = UnityEngine.Random.onUnitSphere;
                pos = pos + (delta * (randomPositionRange));

                // Height is clamped to 0 to BattleAreaHeight and rounded to the nearest 10 m, so
                // 37 becomes 40.
                float yNow = Mathf.Clamp(pos.y , 0, BattleAreaHeight);
                yNow = Mathf.Round(yNow / 10f);
                pos.y = yNow * 10f;

                for (int i = 0; i < faction[teamId].Count; i++)
                {
                    float dist = Vector3.Distance(pos, faction[teamId][i].transform.position);

                    // A rejected spot widens the range to at least one spacing and then by 10% per
                    // retry: with spacing 30, range 0 becomes 30, and range 30 becomes 33.
                    if (dist < spacing)
                    {
                        tooClose = false;
                        randomPositionRange = Mathf.Max(spacing, randomPositionRange * 1.1f);
                    }
                }
                
                // Post-increment means the check first passes on the 102nd attempt, which is
                // accepted even if it is crowded.
                if (escapeCount++ > 100)
                {
                    tooClose = true;
                }
            } while (tooClose == false);

            GameObject enemy = ShipFactory.Instance.CreateShip(n.enemyTypeId, pos, n.eulerStartingRotation, true);

            ShipInfo si = enemy.GetComponent<ShipInfo>();
            si.ShipId = id;
            si.DestinationHeight = pos.y;

            if (isCampaign)
            {
                // Only campaign spawns pass the entry's childSpawnType to ships that have a birth
                // canal.
                HiveMotherBirthCanal birthCanal = enemy.GetComponentInChildren<HiveMotherBirthCanal>();
                if (birthCanal != null)
                {
                    birthCanal.childType = n.childSpawnType;
                }
            }

            faction[si.Faction].Add(enemy);
            id--;
            randomPositionRange += spacing;

            enemyFleetValue += shipValue;
            ships.Add(enemy);
            shipInfo.Add(si);
        }
    }

    /// <summary>
    /// Campaign only. Every outstanding order counts down one round, and ready orders are delivered
    /// while living player warships stay under the hub's command points. Later arrivals line up
    /// from a start point beside the fleet, and a summary is shown. The coroutine always ends with
    /// NextStage, in every game type.
    /// </summary>
    private IEnumerator CheckForReinforcements()
    {
        if (gameType == GameType.Campaign)
        {
            CampaignData cd = Manager<GlobalData>.Instance.ActiveCampaign;

            List<FleetShipInfo> reinforcements = new List<FleetShipInfo>();

            // Every order is decremented before any is checked, so an order made with
            // RoundsUntilFulfilment 1 arrives in the next Reinforcements stage.
            if (cd.ReinforcementsOrdered.Count > 0)
            {
                foreach (var v in cd.ReinforcementsOrdered)
                {
                    v.RoundsUntilFulfilment--;
                }

                // Command points are indexed by hub number minus one, so hub 1 uses the first
                // entry.
                int commandPoints = StaticData.Instance.CommandPointsByHub[cd.CurrentHub - 1];
                Vector3 offsetDir = Vector3.zero;
                Vector3 startPos = _scenarioData.playerFleetStartingPosition;
                startPos.y = 20f;

                // To try and keep path intersection getting stacked up with too many calcs, we'll offset new reinforcements on the axis 
                // that is further away from the origin
                if (Mathf.Abs(startPos.x) < Mathf.Abs(startPos.z))
                {
                    // With fleet start (100, y, -300), |x| < |z| gives (0, 20, -300), and each
                    // later arrival steps along the back direction.
                    startPos.x = 0;
                    offsetDir = Vector3.back;
                }
                else
                {
                    startPos.z = 0;
                    offsetDir = Vector3.left;
                }

                for (int i = 0; i < cd.ReinforcementsOrdered.Count; i++)
                {
                    if (cd.ReinforcementsOrdered[i].RoundsUntilFulfilment <= 0)
                    {
                        // Counts only real player warships, not NPCs, proxies or children. Ships
                        // created earlier in this loop are already in shipInfo, so the cap holds
                        // within a single round.
                        int shipCount = shipInfo.Where(x => x.Faction == 0 && !x.IsNPC && !x.IsProxy && !x.IsChild && x.IsAlive).Count();
                        Debug.Log("Ships counted : " + shipCount);
                        if (shipCount < commandPoints)
                        {
                            FleetShipInfo newShip = FleetUtils.AddNewShip(cd, cd.ReinforcementsOrdered[i].ShipType, false);
                            reinforcements.Add(newShip);
                            // Removing the delivered order shifts the list, so i steps back to
                            // test the order that moved into this slot.
                            cd.ReinforcementsOrdered.RemoveAt(i);
                            i--;
                            // The new ship takes the next free index after the highest player-side
                            // ShipIndex: indexes 0 to 3 give 4.
                            int index = shipInfo.Where(x => x.Faction == 0).Max(x => x.ShipIndex) + 1;
                            Debug.Log("Create new ship, Pos =" + startPos);
                            var si = CreatePlayerShip(index, newShip, startPos);
                            // Each arrival moves the next start point by 2.5 of its own exclusion
                            // radii along the chosen axis.
                            startPos = startPos + (offsetDir * (si.CollisionExclusionZoneRadius * 2.5f));
                            SupplyMunitions(si);
                        }

                    }
                }

                if (reinforcements.Count > 0)
                {
                    // Arrivals are shown sorted by ship type, highest first, and two frames pass
                    // before the stage moves on.
                    reinforcements = reinforcements.OrderByDescending(x => x.shipType).ToList();
                    newReinforcementsUI.Configure(reinforcements);
                    yield return new WaitForEndOfFrame();
                    yield return new WaitForEndOfFrame();
                }
            }
        }

        // Called in every game type, so a skirmish also passes straight from Reinforcements back
        // to TeamUpdates.
        NextStage();
    }

    /// <summary>
    /// npcs is reset even when the scenario has no NPCs, so objective lookups find an empty list
    /// rather than an old one.
    /// </summary>
    private void LoadNPCShips()
    {
        npcs = new List<ShipInfo>();

        if (_scenarioData.npcShipStartingPosition == null || _scenarioData.npcShipStartingPosition.Length == 0)
        {
            return;
        }

        // NPC ids start at 10000 and count up in spawn order.
        int shipId = 10000;        
        NameGenerator nameGenerator = FindObjectOfType<NameGenerator>();
        

        foreach (NPCStartingPosition np in _scenarioData.npcShipStartingPosition)
        {
            GameObject npcShip = ShipFactory.Instance.CreateNPCShip(np.npcType, np.position, np.eulerStartingRotation);
            ShipInfo si = npcShip.GetComponent<ShipInfo>();
            si.Faction = 0;
            si.ShipId = shipId;


            int shipNamesId = 0;
            int captNamesId = 0;

            // A hull value of 0 keeps the ship's default state. Otherwise life points and shields
            // are set from the entry. A ship that then has less than full health also has its
            // repair system's health reduced by its whole maximum, and its shields stop
            // regenerating.
            if (np.hull != 0)
            {
                si.SetLifePoints( np.hull);
                if (si.HealthPC != 1f && si.RepairSystem != null)
                {
                    si.RepairSystem.Health.ReduceHealth(si.RepairSystem.Health.MaxHealth);

                    if (si.Shields != null)
                    {
                        si.Shields.canRegenerate = false;
                    }
                }

                if (si.Shields != null)
                {
                    si.Shields.SetShieldCurrentLevel(np.shields);
                }
            }

            // A name id of -1 from the factory means a generated name, which uses up the
            // campaign's next nickname number.
            ShipFactory.Instance.GetNPCNames(np.npcType, ref shipNamesId, ref captNamesId);
            if (shipNamesId != -1)
            {
                si.ShipName = generalStrings.GetString(shipNamesId);
            }
            else
            {
                si.ShipName = nameGenerator.GetShipName(si.ShipType, Manager<GlobalData>.Instance.ActiveCampaign.NextNicknameNumber++, UnityEngine.Random.Range(1, 10));
            }

            if (captNamesId != -1)
            {
                si.CaptainsName = generalStrings.GetString(captNamesId);
            }
            else
            {
                si.CaptainsName = nameGenerator.GetCaptainName(si.ShipType, Manager<GlobalData>.Instance.ActiveCampaign.NextNicknameNumber++);
            }

            si.DevelopmentLevel = 1;



            si.Faction = 0;
            si.IsNPC = true;
            npcs.Add(si);

            // Goes through AddShip, so NPCs are also registered with the BattleSimulation, unlike
            // ships from the other spawners.
            AddShip(npcShip);

            shipId++;
        }

        UpdateShipIndexes(faction[0]);
    }

    /// <summary>
    /// Each spray line passes its two end points to the mist controller.
    /// </summary>
    private void AddSprayLines()
    {
        if (_scenarioData.sprayLines == null)
        {
            return;
        }

        foreach (SprayLine line in _scenarioData.sprayLines)
        {
            MistController.Instance.AddSprayLine(line.EndPoint1, line.EndPoint2);
        }        
    }

    private void AddMines()
    {
        if (_scenarioData.mines == null)
        {
            return;
        }
        foreach(Vector3 point in _scenarioData.mines)
        {
            ShipFactory.Instance.CreateMine(point);
        }
    }

    /// <summary>
    /// Creates one prop per frame.
    /// </summary>
    IEnumerator _CreateProps(PropSaveData[] props)
    {

        if (props != null && props.Length > 0)
        {
            foreach (PropSaveData p in props)
            {
                PropsFactory.Instance.CreateProp(p.name, p.position, p.rotation, p.localScale);
                yield return new WaitForEndOfFrame();
            }

        }
    }
    
    /// <summary>
    /// Creates every prop in the same frame, which the scenario and skirmish loaders rely on before
    /// ships are placed.
    /// </summary>
    private void CreateProps(PropSaveData[] props)
    {
        if (props != null && props.Length > 0)
        {
            foreach (PropSaveData p in props)
            {
                PropsFactory.Instance.CreateProp(p.name, p.position, p.rotation, p.localScale);
            }
        }
    }
    
    /// <summary>
    /// Fills a skirmish area with random asteroids. Each is placed at a random spot that must clear
    /// every earlier asteroid and every ship, by the sum of their half-size magnitudes or exclusion
    /// radii. After 100 failed tries the last spot is used anyway.
    /// </summary>
    private void AddSkirmishAsteroids()
    {
        float gridSize = Manager<GlobalData>.Instance.SkirmishData.GridSize;

        // One asteroid per 10,000 square metres: a 500 m grid gives 25.
        int count = (int)((gridSize * gridSize) / 10000);

        Debug.Log("props to make: " + count);

        PropSaveData[] props = new PropSaveData[count];
        for (int i = 0; i < count; i++)
        {
            PropSaveData info = new PropSaveData();

            float scale = UnityEngine.Random.Range(1.0f, 5.0f);
            info.localScale = new Vector3(scale, scale, scale);

            // Unity's integer Random.Range excludes its upper bound, so names run from Asteroid01
            // to Asteroid11.
            info.name = "Asteroid" + string.Format("{0:00}", UnityEngine.Random.Range(1, 12));

            info.rotation = Quaternion.identity;

            bool ok;
            Vector3 pos = Vector3.zero;


            int escape = 0;
            do
            {
                ok = true;
                // x runs 0 to gridSize and z runs 0 to -gridSize, matching the grid's layout on
                // the negative z side; height stays below the top two grid planes.
                pos = new Vector3(UnityEngine.Random.Range(0f, gridSize), UnityEngine.Random.Range(-50f, (Grid.GridPlanes - 2f) * Grid.GridPlaneSpacing), -UnityEngine.Random.Range(0f, gridSize));
                Vector3 prop1Size = PropsFactory.Instance.PropDimensions(info.name);
                prop1Size = prop1Size / 2f;
                prop1Size = prop1Size * info.localScale.x;

                for (int j = 0; j < i; j++)
                {
                    float distance = Vector3.Distance(pos, props[j].position);
                    Vector3 prop2Size = PropsFactory.Instance.PropDimensions(props[j].name);
                    prop2Size = prop2Size / 2f;
                    prop2Size = prop2Size * props[j].localScale.x;

                    // Compares centre distance with the sum of both half-size vectors' magnitudes,
                    // each scaled by its asteroid's scale.
                    if (distance < prop1Size.magnitude + prop2Size.magnitude)
                    {
                        Debug.Log("asteroid too close!! " + pos + " => " + props[j].position);
                        ok = false;
                    }
                }

                if (ok)
                {
                    foreach (ShipInfo si in shipInfo)
                    {
                        float distance = Vector3.Distance(pos,  si.transform.position);
                        if (distance < prop1Size.magnitude + si.CollisionExclusionZoneRadius)
                        {
                            Debug.Log("ship too close!! " + pos + " => " + si.transform.position);
                            ok = false;
                        }
                    }
                }

                // The loop ends after 100 tries with the last spot kept, whether or not it
                // overlaps.
                if (++escape == 100)
                {
                    break;
                }

            } while (ok != true);
            info.position = pos;

            props[i] = info;
        }

        CreateProps(props);
    }

    /// <summary>
    /// Moves the ship from the live lists to hulks, tilts the hulk unless restoring, stops engine
    /// effects, renumbers its faction and checks for player defeat. Exceptions are logged and not
    /// rethrown, so one failed kill does not stop the Update that called it.
    /// </summary>
    private void KillShip(ShipInfo deadShip, bool restoring)
	{
        Debug.Log("dealing with a dead " + deadShip.Description);

        try
        {
            GameObject go = deadShip.gameObject;
            ships.Remove(go);
            shipInfo.Remove(deadShip);
            faction[deadShip.Faction].Remove(go);
            hulks.Add(go);

            // Restored saves skip the tilt, since their hulks were saved already tilted.
            if (!restoring && deadShip.TiltWhenKilled)
            {
                StartCoroutine(TiltHulk(deadShip.gameObject));
            }

            TurnOffEngines(deadShip.gameObject);
            TurnOffNautilidFlares(deadShip.gameObject);


            UpdateShipIndexes(faction[deadShip.Faction]);

            // Campaign battles are lost when the flagship dies. Skirmish and replay battles are
            // lost only when no living player warship is left.
            if (deadShip.Faction == 0)
            {
                if (gameType == GameType.Campaign)
                {
                    // losing the player flagship ends the battle
                    if (deadShip.IsFlagShip)
                    {
                        // The enemy side still holding ships wins: if faction 1 is empty and
                        // faction 2 has ships, the winner is 2.
                        winningTeamId = faction[1].Count > 0 ? 1 : 2;
                    }
                }
                else if (gameType == GameType.Skirmish || gameType == GameType.ReplayCampaign)
                {
                    // If it's a skirmish or a replayed mission and you're the last ship oh dear how sad never mind
                    if (CountPlayerShips() == 0)
                    {
                        winningTeamId = faction[1].Count > 0 ? 1 : 2;
                    }
                }
            }
        }
        catch (System.Exception e)
        {
            Manager<DebugConsole>.Instance.Log(e);
            Debug.LogError("An exception occurred killing ship " + deadShip.Description);
            Debug.LogException(e);
        }
	}

    /// <summary>
    /// Counts living player-faction ships that are neither proxies nor children; NPC escorts are
    /// included.
    /// </summary>
    private int CountPlayerShips()
    {
        int rv = 0;

        foreach (ShipInfo si in shipInfo)
        {
            if (si.Faction == 0 && si.IsAlive && !si.IsProxy && !si.IsChild)
            {
                rv++;
            }
        }

        return rv;
    }
	
	/// <summary>
	/// Makes ShipIndex equal each ship's position in the list. After B is removed from [A, B, C], C
	/// becomes index 1.
	/// </summary>
	private void UpdateShipIndexes(List<GameObject> faction)
	{		
		for (int i = 0; i < faction.Count; i++)
		{
			faction[i].GetComponent<ShipInfo>().ShipIndex = i;
		}
	}
	
	/// <summary>
	/// After half a second, turns the hulk 20 times at 0.1 s steps in world space, a total of 10,
	/// 10 and 40 degrees about x, y and z.
	/// </summary>
	private IEnumerator TiltHulk(GameObject go)
	{
        Debug.Log("tilting hulk");
		GameObject hulk = go;

		yield return new WaitForSeconds(0.5f);
		
		for (int i = 0; i < 20; i++)
		{
			Vector3 rot = new Vector3(0.5f, 0.5f, 2f);
			hulk.transform.Rotate(rot, Space.World);
			yield return new WaitForSeconds(0.1f);
		}
	}

    /// <summary>
    /// Deactivates every trail under the ship and stops its engine flare controller when it has
    /// one.
    /// </summary>
    private void TurnOffEngines(GameObject go)
    {
        Trail[] trails = go.GetComponentsInChildren<Trail>();        
        foreach (Trail trail in trails)
        {
            trail.gameObject.SetActive(false);
        }

        EngineFlareController enginesController = go.GetComponent<EngineFlareController>();
        if (enginesController != null)
        {
            enginesController.Stop();
        }
    }

    /// <summary>
    /// Stops the ship's tentacle animation when the ship has that component.
    /// </summary>
    private void StopTentacleAnimation(GameObject go)
    {
        TentacleAnimation tentacleAnimation = go.GetComponent<TentacleAnimation>();
        if (tentacleAnimation != null)
        {
            tentacleAnimation.StopAnimation();
        }
    }

    private void TurnOffNautilidFlares(GameObject go)
    {
        NautilidFlareController nautilidController = go.GetComponentInChildren<NautilidFlareController>();
        if (nautilidController != null)
        {
            nautilidController.Stop();
        }
    }

    #region IComparer<ShipInfo> Comparer delegates
    /// <summary>
    /// Compares distances from the active ship in the horizontal plane only. Negating z does not
    /// change those distances, and height is ignored.
    /// </summary>
    private static int SortBySmallestDistanceFromActiveShip(ShipInfo s1, ShipInfo s2)
    {
        Vector2 s1pos = new Vector2(s1.transform.position.x, -s1.transform.position.z);
        Vector2 s2pos = new Vector2(s2.transform.position.x, -s2.transform.position.z);

        Vector2 activeShipPos = new Vector2(Instance.ActiveShip.transform.position.x, -Instance.ActiveShip.transform.position.z);

        float s1Distance = Vector2.Distance(activeShipPos, s1pos);
        float s2Distance = Vector2.Distance(activeShipPos, s2pos);

        if (s1Distance < s2Distance)
        {
            return -1;
        }

        if (s1Distance > s2Distance)
        {
            return 1;
        }

        return 0;
    }



    #endregion

    /// <summary>
    /// Each frame moves player ships forward at full speed. Half a second before the end it starts
    /// the fade. When the time is up it sets the objective, reissues moves and calls NextStage. The
    /// camera is placed after NextStage, because the active ship it needs is chosen by StartTurn
    /// during that call.
    /// </summary>
    private void DoOpeningShot()
	{
	    cameraManager.Orbit.AllowUpdates = false;
        for (int i = 0; i < faction[0].Count; i++)
		{            
            Transform ship = faction[0][i].transform;
            ShipInfo info = faction[0][i].GetComponent<ShipInfo>();            
            // The same per-second speed MoveShipsForCinematics used to push ships back, so they
            // finish near their scenario positions.
            ship.position += ship.forward * (info.Propulsion.MaxVelocity * BattleSimulation.SimulationTicksPerSecond) * Time.deltaTime;
		}

        openingCinematicsRemaining -= Time.deltaTime;

        // The Fading check makes FadeOut start only once.
        if (openingCinematicsRemaining < 0.5f && !cinematicUI.Fading)
        {
            cinematicUI.FadeOut();
        }

		if (openingCinematicsRemaining <= 0)
		{
            ConfigureObjective();
			CreateInitialMoveCommands();
			NextStage();
            inputManager.ShowSelectedShipInfo = true;
            InputManager.AllowInput = true;
            cameraManager.Orbit.AllowUpdates = true;
            cameraManager.Orbit.UseCinematicEffect = false;

            // A zero camera position in the scenario means none was given, so a view behind the
            // active ship is computed instead.
            if (_scenarioData.cameraStartPosition != Vector3.zero)
            {
                cameraManager.Orbit.Initialise(_scenarioData.cameraStartPosition, Quaternion.Euler(_scenarioData.cameraStartRotation), null);
            }
            else
            {
                // With zoomMax 200 and exclusion radius 10, the camera starts 100 m behind the
                // ship and 60 m above it, looking at it.
                Vector3 pos = ActiveShip.transform.position;
                pos += ActiveShip.transform.forward * -(cameraManager.Orbit.zoomMax / 2);
                pos.y += ActiveShip.CollisionExclusionZoneRadius * 6;
                cameraManager.Orbit.Initialise(pos, Quaternion.LookRotation(ActiveShip.transform.position - pos), ActiveShip.transform);
            }
            Manager<PubSub>.Instance.Publish(GameEvent.OnOpeningCinematicComplete, null);
		}
	}
	
	/// <summary>
	/// Returns while any weapon on a living ship still has projectiles active, and calls NextStage
	/// only once all have resolved.
	/// </summary>
	private void DoFinaliseProjectiles()
	{
		foreach (ShipInfo info in shipInfo)
		{             
            foreach (WeaponInfo wpn in info.Weapons)
            {
                if (wpn.ProjectilesActive > 0)
                {
                    return;
                }
            }
		}	
	
		NextStage();
	}
	
	/// <summary>
	/// While there is no winner, objectives are checked each frame, and a new winner starts a
	/// 2-second countdown. Once a winner exists, the countdown reaching zero or the timeslice
	/// finishing calls NextStage, which then always goes to GameOver.
	/// </summary>
	private void DoSimulation()
	{		
		// check victory condition		
		if (winningTeamId == -1)
        {
            if (CheckMissionObjectiveComplete())
            {
                continueButtonCountdown = 2f;
            } 
		}
		else
		{
            continueButtonCountdown -= Time.deltaTime;

            if (continueButtonCountdown <= 0f)
            {
                NextStage();
            }
		}
		
		// Without a winner, this takes Simulation to Reinforcements.
		if (battleSimulation.TimesliceComplete)
		{			
			NextStage();
		}
	}

	/// <summary>
	/// Player ships with navigation offline drop their path and ghost. Every other player ship with
	/// a MoveCommand child runs that command again.
	/// </summary>
	private void CreateInitialMoveCommands()
	{
        for (int i = 0; i < faction[0].Count; i++)
        {
			ShipInfo currentshipInfo = faction[0][i].GetComponent<ShipInfo>();
            if (currentshipInfo.IsNavigationOffline)
            {
                currentshipInfo.HideGhost();
                currentshipInfo.MovementAgent.HasPath = false;
            }
            else
            {
                MoveCommand move = faction[0][i].GetComponentInChildren<MoveCommand>();
                if (move != null)
                {
                    move.DoCommand();
                }
            }
		}
	}

    /// <summary>
    /// Living ships with a healing rate gain that many life points per round while below maximum.
    /// </summary>
    private void Regenerate()
    {
        foreach (ShipInfo shipInfo in this.shipInfo)
        {
            if (shipInfo.HealingLifePointsPerRound > 0 && shipInfo.LifePoints < shipInfo.MaxLifePoints)
            {
                shipInfo.IncreaseLifePoints(shipInfo.HealingLifePointsPerRound);
            }
        }
    }

	/// <summary>
	/// Clears Moved for player ships that have a path object, then chooses the active ship. A CPU
	/// player always starts at index 0; a human player returns to the last ship, falling back to 0
	/// when that index is gone (last 4 with 3 ships left gives 0).
	/// </summary>
	private void StartTurn()
	{		
		Debug.Log("StartTurn");
		for (int i = 0; i < faction[0].Count; i++)
		{
			ShipInfo sinfo = faction[0][i].GetComponent<ShipInfo>();
			
			// Ships without a MovementAgent path keep their Moved flag from the previous round.
			if (sinfo.MovementAgent != null && sinfo.MovementAgent.Path != null)
			{				
				sinfo.Moved = false;
            }
		}

        if (playerType[0] == PlayerType.CPU)
        {
            activeShipIndex = 0;
        }
        else
        {
            activeShipIndex = lastActiveShip;
        }

        if (activeShipIndex >= faction[0].Count)
        {
            activeShipIndex = 0;
        }
        
		SetActiveShip(0, activeShipIndex, false);
	}

    /// <summary>
    /// Drops the active ship, then advances unless the battle is already over.
    /// </summary>
    private void EndTurn()
    {
        CancelActiveShip();
        if (_stage == GameStage.GameOver)
        {
            return;
        }
        NextStage();
    }

	/// <summary>
	/// A set winner overrides everything and leads to GameOver. Otherwise OpeningShot and
	/// Reinforcements lead to TeamUpdates, TeamUpdates leads to Simulation and Simulation leads to
	/// Reinforcements. Other stages are left as they are.
	/// </summary>
	private void NextStage()
	{
        if (winningTeamId != -1)
        {
            SetStageGameOver();
            return;
        }

        switch (_stage)
        {
            case GameStage.OpeningShot:
                SetStageTeamUpdates();
                break;
            case GameStage.TeamUpdates:
                SetStageSimulation();
                break;
            case GameStage.Simulation:
                SetStageReinforcements();
                break;
            case GameStage.Reinforcements:
                SetStageTeamUpdates();
                break;
        }
	}

    /// <summary>
    /// Sets the stage, pushes the player fleet back for the fly-in and aims the orbit camera at the
    /// ship nearest the fleet's average position. When the hub lists this scenario, it shows the
    /// scenario name and hides the command UI; otherwise it only logs to the debug console.
    /// </summary>
    private void SetStageOpeningCinematics()
    {
        _stage = GameStage.OpeningShot;

        MoveShipsForCinematics(faction[0]);

        // Get average location of all player ships
        Vector3 avg = Vector3.zero;
        foreach (GameObject go in faction[0])
        {
            avg = avg + go.transform.position;            
        }
        // Average of all player ship positions, used only to choose the camera target.
        avg = avg / faction[0].Count;
        
        // Find the one closest to the average and set that as target
        GameObject target = faction[0].OrderBy(x => Vector3.Distance(avg, x.transform.position)).First();


        // Pick a view and go
        cameraManager.Orbit.SetOffsetAngles((faction[0][0].transform.eulerAngles.y + 170f) % 360f, 3f);        
        // The offset angle set just before is 170 degrees from the first player ship's heading,
        // wrapped into 0 to 360, so a heading of 270 gives 80.
        cameraManager.Orbit.SnapToTarget(target.transform);
        cameraManager.Orbit.distance = 150f;
        cameraManager.Orbit.UseCinematicEffect = hubData.useCinematicTreatment;

        // Matched by scenario id in the current hub's list; the result supplies the title text id.
        HubScenarioInfo scenarioData = hubData.scenarios.Where(x => x.scenarioId == _scenarioData.scenarioID).FirstOrDefault();
        if (scenarioData != null)
        {
            cinematicUI.Text = hubStrings.GetString(scenarioData.nameId);
            inputManager.ShowCommandButtons = false;
            inputManager.ShowSelectedShipInfo = false;
            inputManager.ShowShipSelector = false;            
        }
        else
        {
            Manager<DebugConsole>.Instance.Log(string.Format("BattleManager::SetOpeningStage - unable to retreive hub scenarion data. scenarioId = {0}. Hub = {1}",
                _scenarioData.scenarioID, Manager<GlobalData>.Instance.ActiveCampaign.CurrentHub));
        }
    }
	
	/// <summary>
	/// Order matters: phase, initial moves and path test come first. Then come this round's enemy
	/// wave and regeneration, both skipped while still initialising, then the stage change,
	/// active-ship choice, selector, ghosts, an empty command list and the input context.
	/// OnStartTeamUpdates is published last with the round number.
	/// </summary>
	private void SetStageTeamUpdates()
	{
        Phase = BattlePhase.Planning;
		// Moves are reissued before the path intersection test, so the test sees each ship's
		// current path.
		CreateInitialMoveCommands();
        PathIntersectionAgent.Instance.Test(0);
        if (rounds != 0 && _stage != GameStage.Initialize)   // a restored battle has its round's enemies already
        {
            SpawnCampaignEnemy();
        }
        if (_stage != GameStage.Initialize) Regenerate();   // nor regenerates twice
		_stage = GameStage.TeamUpdates;
        StartTurn();
		shipSelector.Show();
        ShowGhosts(0);
        
		// Cleared here rather than after the simulation, so orders stay available through the
		// Simulation and Reinforcements stages.
		commands.Clear();

        // Battle manager can change this in response to ship selections
        if (inputManager.Context != InputContext.ExtendedDialogue)
        {
            // An extended dialogue keeps control of input; otherwise planning input starts.
            inputManager.SetState(InputContext.ChooseAction);
        }

        Manager<PubSub>.Instance.Publish(GameEvent.OnStartTeamUpdates, rounds);
	}    

	/// <summary>
	/// Switches to simulation and hands the queued commands to the battle simulation, whose
	/// TimesliceComplete then ends the stage through DoSimulation.
	/// </summary>
	private void SetStageSimulation()
	{
		_stage = GameStage.Simulation;
        Phase = BattlePhase.Simulation;
        inputManager.SetState(InputContext.Simulation);

        battleSimulation.StartSimulationTimeslice(commands);
	}

    /// <summary>
    /// The round count rises before the objective check, so round limits apply at once: with expiry
    /// 5, rounds moving from 4 to 5 fails the objective here. A winner found here makes the
    /// reinforcement coroutine's NextStage go to GameOver.
    /// </summary>
    private void SetStageReinforcements()
    {
        _stage = GameStage.Reinforcements;
        // new round
        rounds++;
        CheckMissionObjectiveComplete();
        StartCoroutine(CheckForReinforcements());
    }

	/// <summary>
	/// Same stage and input state as StartReplay, without hiding the active ship's planning aids.
	/// </summary>
	private void SetStageEndOfRound()
	{
		_stage = GameStage.EndOfRound;
        Phase = BattlePhase.PostSimulation;
        inputManager.SetState(InputContext.Replay);
	}

    /// <summary>
    /// Enters GameOver once. It sets the music, publishes the result and, for a campaign, records
    /// the outcome for the hub. A campaign win also updates the fleet roster, munitions, kills and
    /// autofire settings, scores the battle, awards XP, clears the in-battle save and autosaves. A
    /// skirmish win marks the achievement. Finally it records the duration and shows the matching
    /// post-battle screen.
    /// </summary>
    private void SetStageGameOver()
    {
        Debug.Log("Enter stage game over. stage is " + _stage);

        // if we're already there, leave
        if (_stage == GameStage.GameOver)
        {
            return;
        }

        _stage = GameStage.GameOver;
        Phase = BattlePhase.GameOver;

        if (objectiveUI.Visible)
        {
            objectiveUI.Hide();
        }

        // Only a win by faction 0 counts for the player.
        bool playerWon = winningTeamId == 0;

        if (BattleMusic.Instance != null)
        {
            BattleMusic.Instance.Stop();
        }

        if(MusicMixer.Instance != null)
        {
            if (playerWon)
            {
                MusicMixer.Instance.Play(MusicTrack.Victory, true);
            }
            else
            {
                MusicMixer.Instance.Play(MusicTrack.Defeat, true);
            }
        }

        // Published before campaign data is changed, so listeners see the battle result before the
        // autosave.
        ScenarioEndedEventArgs e = new ScenarioEndedEventArgs();
        e.GameType = gameType;
        e.Winner = winningTeamId;

        Manager<PubSub>.Instance.Publish(GameEvent.OnScenarioEnded, e);

        // PROCESS SCORES
        if (gameType == GameType.Campaign)
        {
            // Winner 0 logs a win and any positive winner logs a loss.
            if (winningTeamId == 0)
            {
                GA.API.Design.NewEvent(_scenarioData.scenarioID + ":Win");
            }
            else if (winningTeamId > 0)
            {
                GA.API.Design.NewEvent(_scenarioData.scenarioID + ":Lose");
            }

            HubStartActionInfo actionInfo = new HubStartActionInfo();
            actionInfo.Action = playerWon ? HubStartAction.ProceedFromWin : HubStartAction.ProceedFromDefeat;
            actionInfo.LastScenario = _scenarioData.scenarioID;
            actionInfo.LastScenarioSuccess = playerWon;
            actionInfo.Warscale = 0.0f;

            Manager<GlobalData>.Instance.HubStartAction = actionInfo;

            // Losses are removed from the persistent fleet first, then the remaining records are
            // updated from the living ships.
            if (playerWon)
            {
                RemoveDeadShipsFromRoster();
                UpdateFleetShipMunitions();
                UpdateFleetShipKills();
                UpdateFleetShipAutofireHeuristics();
                float warscaleDiff = CalculateWarscale();
                actionInfo.Warscale = warscaleDiff;                

                // Events for GA
                GA.API.Design.NewEvent(warscaleDiff < 0 ? "Warscale:Defensive" : "Warscale:Offensive", warscaleDiff);

                // The hub tier picks the warscale modifier that scales both XP awards.
                float warscaleMod = StaticData.Instance.WarscaleModifier[Manager<GlobalData>.Instance.ActiveCampaign.HubTier];

                int healthyCrewXP = SkillsAgent.Instance.CalculateCrewXP(warscaleDiff, warscaleMod);
                int fleetXP = SkillsAgent.Instance.CalculateFleetXP(warscaleDiff, warscaleMod);                
                CampaignData data = Manager<GlobalData>.Instance.ActiveCampaign;
                SkillsAgent.Instance.AddCrewXP(data, healthyCrewXP);
                SkillsAgent.Instance.AddFleetXP(data, healthyCrewXP, fleetXP);
                postBattleUI.CrewXP = healthyCrewXP;
                postBattleUI.FleetXP = fleetXP;
                postBattleUI.Warscale = warscaleDiff;

                // The in-battle flags are cleared before the autosave, so the saved campaign no
                // longer resumes this battle.
                data.InBattle = false;
                data.InBattleScenarioId = string.Empty;
                data.InBattleSaveData = null;
                Manager<GlobalData>.Instance.AutoSaveCampaign();
                Manager<GlobalData>.Instance.AddCompletedScenario(_scenarioData.scenarioID);
            }
        }
        else
        {
            // The winner id is sent with the skirmish result, and only a player win marks the
            // achievement.
            GA.API.Design.NewEvent("GameOver:Skirmish", winningTeamId);
            if (winningTeamId == 0)
            {
                AchievementAgent agent = FindObjectOfType<AchievementAgent>();
                if (agent != null)
                {
                    agent.MarkSkirmishWin();
                }
            }
        }

        // Measured from the start time taken in Initialise.
        MissionDuration = System.DateTime.Now - missionStartTime;
        postBattleUI.Succeeded = playerWon;
        if (playerWon)
        {
            postBattleUI.scenarioData = _scenarioData;
            postBattleUI.hubData = hubData;
        }
        else
        {
            postBattleFailedUI.gameObject.SetActive(true);
            postBattleFailedUI.enabled = true;
        }

        inputManager.SetState(InputContext.PostBattle);
    }

    /// <summary>
    /// Result of one objective test. InProgress changes nothing, and the other two values move to
    /// the objective's onSuccess or onFailure index.
    /// </summary>
    private enum MissionObjectiveStatus
    {
        InProgress,
        Succeeded,
        Failed
    }

    /// <summary>
    /// Returns true as soon as a winner exists. Otherwise it tests the current objective by type;
    /// types without a case stay InProgress. A success or failure moves to the next objective,
    /// which may end the battle, and the return value reports whether a winner now exists.
    /// </summary>
    private bool CheckMissionObjectiveComplete()
    {
        MissionObjectiveStatus status = MissionObjectiveStatus.InProgress;
        if (winningTeamId != -1)
        {
            return true;
        }

        // LastShipStanding, ProtectShip and DestroyAllAIImmediate all succeed once no enemy ship
        // remains.
        switch (missionObjectives[currentMissionObjectiveIndex].missionType)
        {
            case MissionObjectiveType.LastShipStanding:                
            case MissionObjectiveType.ProtectShip:
            case MissionObjectiveType.DestroyAllAIImmediate:
                status = AllEnemyDestroyed();
                break;
            case MissionObjectiveType.TravelTo:
                status = AllWaypointsReached();
                break;
            case MissionObjectiveType.DefendPoint:
                status = DefendComplete();
                break;
            case MissionObjectiveType.EscortShip:
                status = EscortComplete();
                break;
            case MissionObjectiveType.SingleTargetElimination:
                status = SingleTargetDestroyed();                
                break;
            case MissionObjectiveType.ProximityZone:
                status = TimedZoneComplete();
                break;
        }

        if (status == MissionObjectiveStatus.Succeeded)
        {
            // This will swap currentmissionobjectiveindex to whatever should happen next
            // Which may be nothing, when the player has won on this round.
            NextMissionObjective(true);
        }
        else if (status == MissionObjectiveStatus.Failed)
        {
            NextMissionObjective(false);
        }

        return winningTeamId != -1;

    }

    /// <summary>
    /// Follows onSuccess or onFailure; a failure is also published and stored in the campaign. -1
    /// means no further objective and makes the player the winner, even after a failure. Any other
    /// index becomes current and is set up at once.
    /// </summary>
    private void NextMissionObjective(bool succeeded)
    {
        int next = -1;

        if (succeeded)
        {
            next = missionObjectives[currentMissionObjectiveIndex].onSuccess;
        }
        else
        {
            Manager<PubSub>.Instance.Publish(GameEvent.OnFailedObjective, currentMissionObjectiveIndex);
            Manager<GlobalData>.Instance.ActiveCampaign.StoreFailedObjective(_scenarioData.scenarioID, currentMissionObjectiveIndex); 
            next = missionObjectives[currentMissionObjectiveIndex].onFailure;
        }

        // With objectives [0: onSuccess 1, 1: onSuccess -1], finishing objective 1 ends the battle
        // with the player as winner.
        if (next == -1)
        {
            // Finished, with no more objectives so the player has won
            winningTeamId = 0;
        }
        else
        {
            currentMissionObjectiveIndex = next;
            ConfigureObjective();            
        }

        
    }
                    
    /// <summary>
    /// Fails on expiry, and fails when the defended NPC (npcs[targetId]) is dead. Succeeds only
    /// when no non-player ship is left and the NPC is alive.
    /// </summary>
    private MissionObjectiveStatus DefendComplete()
    {
        if (ObjectiveExpired() == MissionObjectiveStatus.Failed)
        {            
            return MissionObjectiveStatus.Failed;
        }

        int enemyCount = 0;
        foreach (ShipInfo so in shipInfo)
        {
            if (so.Faction != 0)
            {
                enemyCount++;
            }
        }

        // Ships destroyed but not yet processed by Update still count as enemies, so success can
        // come a frame after the last kill.
        int npcIndex = _scenarioData.missionObjectives[currentMissionObjectiveIndex].targetId;
        bool npcAlive = npcs[npcIndex].IsAlive;

        if (enemyCount == 0 && npcAlive)
        {
            return MissionObjectiveStatus.Succeeded;
        }
        else if (!npcAlive)
        {            
            return MissionObjectiveStatus.Failed;
        }

        return MissionObjectiveStatus.InProgress;
    }

    /// <summary>
    /// Fails on expiry. Otherwise succeeds once no ship outside faction 0 is left in the live list.
    /// </summary>
    private MissionObjectiveStatus AllEnemyDestroyed()
    {
        if (ObjectiveExpired() == MissionObjectiveStatus.Failed)
        {
            return MissionObjectiveStatus.Failed;
        }

        int enemyCount = 0;
        
        foreach (ShipInfo shipInfo in this.shipInfo)
        {
            if (shipInfo.Faction != 0)
            {
                enemyCount++;
            }
        }
        
        if (enemyCount == 0)
        {            
            return MissionObjectiveStatus.Succeeded;
        }

        return MissionObjectiveStatus.InProgress;        
    }
        
    /// <summary>
    /// Fails on expiry or if the escorted NPC dies, hiding the marker either way. Succeeds once the
    /// NPC comes within range of the first waypoint on the XZ plane, and visited stays true after
    /// that.
    /// </summary>
    private MissionObjectiveStatus EscortComplete()
    {
        if (ObjectiveExpired() == MissionObjectiveStatus.Failed)
        {
            wayPointMarkers[0].waypointMarker.SetActive(false);
            return MissionObjectiveStatus.Failed;
        }

        int npcIndex = _scenarioData.missionObjectives[currentMissionObjectiveIndex].targetId;
        if(!npcs[npcIndex].IsAlive)
        {
            wayPointMarkers[0].waypointMarker.SetActive(false);
            return MissionObjectiveStatus.Failed;
        }

        Vector3 shipLoc = npcs[npcIndex].transform.position;
        Vector3 wayPoint = wayPointMarkers[0].waypointMarker.transform.position;

        // Height is ignored: only x and z distance matters.
        float distance = Vector2.Distance(new Vector2(shipLoc.x, shipLoc.z), new Vector2(wayPoint.x, wayPoint.z));

        if (distance < (WaypointRange + npcs[npcIndex].CollisionExclusionZoneRadius))
        {
            wayPointMarkers[0].waypointMarker.SetActive(false);
            wayPointMarkers[0].visited = true;
        }

        return wayPointMarkers[0].visited ? MissionObjectiveStatus.Succeeded : MissionObjectiveStatus.InProgress;
    }

    /// <summary>
    /// Fails on expiry and hides every marker. Otherwise any player-faction ship, or only the
    /// flagship when flagshipOnly is set, marks each waypoint it is in range of. Waypoints may be
    /// reached in any order and on different rounds.
    /// </summary>
    private MissionObjectiveStatus AllWaypointsReached()
    {
        if (ObjectiveExpired() == MissionObjectiveStatus.Failed)
        {
            foreach (WayPointInfo wp in wayPointMarkers)
            {
                wp.waypointMarker.SetActive(false);
            }            
            return MissionObjectiveStatus.Failed;           
        }

        // test player team only
        foreach (WayPointInfo point in wayPointMarkers)
        {
            foreach (ShipInfo shipInfo in this.shipInfo)
            {
                if (shipInfo.Faction == 0)
                {
                    float distance = Vector2.Distance(new Vector2(shipInfo.transform.position.x, shipInfo.transform.position.z), new Vector2(point.waypointMarker.transform.position.x, point.waypointMarker.transform.position.z));
                    if (distance < (WaypointRange + shipInfo.CollisionExclusionZoneRadius))
                    {
                        // passed waypoint
                        if (!CurrentObjective.flagshipOnly || shipInfo.IsFlagShip)
                        {
                            point.visited = true;
                            point.waypointMarker.SetActive((false));
                        }
                    }
                }
            }
        }

        // Succeeds when every marker is visited. An empty waypoint list succeeds at once.
        int visitedCount = wayPointMarkers.Count(x => x.visited);
        if (visitedCount == wayPointMarkers.Count)
        {
            return MissionObjectiveStatus.Succeeded;
        }

        return MissionObjectiveStatus.InProgress;
    }

    /// <summary>
    /// Fails on expiry. Succeeds once a hulk carries the negated target id; a ship destroyed this
    /// frame only becomes a hulk at the next Update.
    /// </summary>
    private MissionObjectiveStatus SingleTargetDestroyed()
    {
        if (ObjectiveExpired() == MissionObjectiveStatus.Failed)
        {
            return MissionObjectiveStatus.Failed;
        }

        foreach (GameObject go in hulks)
        {
            ShipInfo info = go.GetComponent<ShipInfo>();
            if (info.ShipId == (-_scenarioData.missionObjectives[currentMissionObjectiveIndex].targetId))
            {
                return MissionObjectiveStatus.Succeeded;
            }
        }

        return MissionObjectiveStatus.InProgress;
    }

    /// <summary>
    /// Equality, not at-or-after: with an expiry of 5, failure is reported only while rounds is 5.
    /// Values of 0 or less never expire.
    /// </summary>
    private MissionObjectiveStatus ObjectiveExpired()
    {
        if (objectiveExpireRound > 0 && rounds == objectiveExpireRound)
        {
            return MissionObjectiveStatus.Failed;
        }
        return MissionObjectiveStatus.InProgress;
    }

    /// <summary>
    /// The zone marker tracks rounds and presence itself. Succeeds when its rounds have run out
    /// while the flagship is inside, and fails if the flagship leaves after having been in.
    /// </summary>
    private MissionObjectiveStatus TimedZoneComplete()
    {        
        if (timedZoneMarker.RoundsRemaining <= 0 && timedZoneMarker.InZone)
        {
            timedZoneMarker.gameObject.SetActive(false);
            return MissionObjectiveStatus.Succeeded;
        }

        if (!timedZoneMarker.InZone && timedZoneMarker.HasBeenWithinZone)
        {
            timedZoneMarker.gameObject.SetActive(false);
            return MissionObjectiveStatus.Failed;
        }

        return MissionObjectiveStatus.InProgress;
    }

    /// <summary>
    /// Builds a new marker list from the current objective's waypoints.
    /// </summary>
    private void CreateWaypoints()
    {
        wayPointMarkers = new List<WayPointInfo>();

        foreach (Vector3 w in _scenarioData.missionObjectives[currentMissionObjectiveIndex].waypoints)
        {
            GameObject wayPointMarker = ShipFactory.Instance.CreateWaypointMarker(w);

            WayPointInfo info = new WayPointInfo();
            info.waypointMarker = wayPointMarker;            
            wayPointMarkers.Add(info);
        }
    }

    /// <summary>
    /// The marker is placed at the objective's first waypoint when it is first created. Each call
    /// resets its round count, radius and entry flag, and ties it to the first player ship in
    /// faction order.
    /// </summary>
    private void CreateTimedZoneOutline()
    {
        // Later ProximityZone objectives reuse the existing marker.
        if (timedZoneMarker == null)
        {
            GameObject marker = ShipFactory.Instance.CreateTimedZoneMarker(CurrentObjective.waypoints[0]);
            timedZoneMarker = marker.GetComponent<TimedZone>();
        }
        timedZoneMarker.RoundsRemaining = CurrentObjective.expireRounds;
        timedZoneMarker.HasBeenWithinZone = false;
        timedZoneMarker.Radius = CurrentObjective.zoneSize;
        timedZoneMarker.Flagship = faction[0][0].transform;
        timedZoneMarker.gameObject.SetActive(true);
    }

    /// <summary>
    /// Adds up energy distribution and weapon and missile damage for every non-NPC player ship,
    /// living or destroyed. The energy totals are then averaged over those ships, and the averages,
    /// damage totals and counts of lost ships and lost escorts are passed to WarscaleUtils.
    /// </summary>
    private float CalculateWarscale()
    {
        int count = 0;
        EnergyLevels average = new EnergyLevels();
        
        float weaponDamageInflicted = 0f;
        float missileDamageInflicted = 0f;
                        
        foreach (ShipInfo ship in AllFactionShips(PlayerFactionIndex))
        {
            // Note: not taking into account player's allies lost yet.
            if (!ship.IsNPC)
            {
                EnergyLevels avg = ship.AverageEnergyDistribution;
                average.Propulsion += avg.Propulsion;
                average.Shields += avg.Shields;
                average.Weapons += avg.Weapons;
                weaponDamageInflicted += ship.WeaponDamageInflicted;
                missileDamageInflicted += ship.MissileDamageInflicted;
                
                count++;
            }
        }
        
        foreach (GameObject hulk in hulks)
        {
            ShipInfo ship = hulk.GetComponent<ShipInfo>();
            if (ship != null && ship.Faction == PlayerFactionIndex && !ship.IsNPC)
            {
                EnergyLevels avg = ship.AverageEnergyDistribution;
                average.Propulsion += avg.Propulsion;
                average.Shields += avg.Shields;
                average.Weapons += avg.Weapons;
                weaponDamageInflicted += ship.WeaponDamageInflicted;
                missileDamageInflicted += ship.MissileDamageInflicted;
                
                count++;
            }
        }
        
        Manager<DebugConsole>.Instance.Log("Team energy : " + average);
        Manager<DebugConsole>.Instance.Log("Calculate WS weapon damage was " + weaponDamageInflicted + " and missile damage was " + missileDamageInflicted);
        
        // count covers living and destroyed non-NPC player ships together.
        average.Propulsion = average.Propulsion / count;
        average.Weapons = average.Weapons / count;
        average.Shields = average.Shields / count;
        
        // Lost player warships and lost escorts are counted separately from the player-faction
        // hulks.
        int shipsLostCount = hulks.Count(x => x.GetComponent<ShipInfo>().Faction == PlayerFactionIndex && !x.GetComponent<ShipInfo>().IsNPC);
        int NPCShipsLostCount = hulks.Count(x => x.GetComponent<ShipInfo>().Faction == PlayerFactionIndex && x.GetComponent<ShipInfo>().IsNPC);
        Manager<DebugConsole>.Instance.Log("Ships Lost = " + shipsLostCount + "  Allies Lost = " + NPCShipsLostCount);
        
        float warscaleDifference = WarscaleUtils.CalculateWarscale(average, weaponDamageInflicted, missileDamageInflicted, shipsLostCount, NPCShipsLostCount);
        Manager<DebugConsole>.Instance.Log("Calculated warscale : " + warscaleDifference);

        return warscaleDifference;
    }

    /// <summary>
    /// Removes each destroyed player warship from the campaign's fleet and strike group by ShipId.
    /// </summary>
    private void RemoveDeadShipsFromRoster()
    {

        foreach (GameObject go in hulks)
        {
            ShipInfo si = go.GetComponent<ShipInfo>();
            if (si.Faction == PlayerFactionIndex && !si.IsNPC)
            {
                var f = Manager<GlobalData>.Instance.ActiveCampaign.PlayerFleet.Where(x => x.shipId == si.ShipId).FirstOrDefault();
                if (f != null)
                {
                    Manager<GlobalData>.Instance.ActiveCampaign.PlayerFleet.Remove(f);
                }
                var sg = Manager<GlobalData>.Instance.ActiveCampaign.StrikeGroup.Where(x => x.shipId == si.ShipId).FirstOrDefault();
                if (sg != null)
                {
                    Manager<GlobalData>.Instance.ActiveCampaign.StrikeGroup.Remove(sg);
                }
            }
        }

    }

    /// <summary>
    /// Copies the remaining missiles, countermeasures and drones of each living ship back to its
    /// fleet record; destroyed ships are not in shipInfo.
    /// </summary>
    private void UpdateFleetShipMunitions()
    {
        CampaignData data = Manager<GlobalData>.Instance.ActiveCampaign;

        foreach (FleetShipInfo fs in data.PlayerFleet)
        {
            ShipInfo si = this.shipInfo.Where(x => x.Faction == 0 && x.ShipId == fs.shipId).FirstOrDefault();
            if (si != null)
            {
                fs.missilesRemaining = si.Missiles;
                fs.countermeauresRemaining = si.CountermeasureCharges;
                fs.dronesRemaining = si.DronesCount;
            }
        }
    }

    /// <summary>
    /// A new arrival gets full munitions. Every ship of the same faction and type, the new one
    /// included, then gains 20% of its maximum missiles and countermeasures, capped at the maximum.
    /// </summary>
    private void SupplyMunitions(ShipInfo newShip)
    {
        newShip.DronesCount = newShip.DronesPerSquadron * newShip.MaxSquadrons;
        newShip.CountermeasureCharges = newShip.MaxCountermeasureCharges;
        newShip.Missiles = newShip.MaxMissiles;

        var sameType = shipInfo.Where(x => x.Faction == newShip.Faction && x.ShipType == newShip.ShipType);
        foreach (var ship in sameType)
        {
            // With MaxMissiles 12 the gain is round(2.4) = 2, so a ship with 11 reaches 13 and is
            // capped back to 12.
            ship.Missiles = ship.Missiles + Mathf.RoundToInt((float)ship.MaxMissiles * 0.2f);
            ship.Missiles = Mathf.Min(ship.MaxMissiles, ship.Missiles);
            ship.CountermeasureCharges = ship.CountermeasureCharges + Mathf.RoundToInt((float)ship.MaxCountermeasureCharges * 0.2f);
            ship.CountermeasureCharges = Mathf.Min(ship.MaxCountermeasureCharges, ship.CountermeasureCharges);
        }
    }

    /// <summary>
    /// Adds this battle's kills to each living ship's total in its fleet record.
    /// </summary>
    private void UpdateFleetShipKills()
    {
        CampaignData data = Manager<GlobalData>.Instance.ActiveCampaign;

        foreach (FleetShipInfo fs in data.PlayerFleet)
        {
            ShipInfo si = this.shipInfo.Where(x => x.Faction == 0 && x.ShipId == fs.shipId).FirstOrDefault();
            if (si != null)
            {
                fs.kills += si.KillsCount;
            }
        }
    }

    /// <summary>
    /// Saves each living ship's autofire settings by mount Id, the same layout CreatePlayerShip
    /// reads. Exceptions are reported to the debug console and do not interrupt the game-over
    /// sequence.
    /// </summary>
    private void UpdateFleetShipAutofireHeuristics()
    {

        try
        {
            CampaignData data = Manager<GlobalData>.Instance.ActiveCampaign;

            foreach (FleetShipInfo fs in data.PlayerFleet)
            {
                ShipInfo si = this.shipInfo.Where(x => x.Faction == 0 && x.ShipId == fs.shipId).FirstOrDefault();

                if (si != null)
                {
                    var mountPoints = si.gameObject.GetComponentsInChildren<WeaponMountPoint>();
                    if (mountPoints != null && mountPoints.Length > 0)
                    {
                        // Sized to the highest mount Id plus one, so ids 0, 1 and 3 give four
                        // entries and entry 2 stays null.
                        int max = mountPoints.Max(x => x.Id);
                        WeaponAutofireHeuristic[] h = new WeaponAutofireHeuristic[max + 1];
                        foreach (WeaponMountPoint mp in mountPoints)
                        {
                            h[mp.Id] = mp.AutofireHeuristic;
                        }

                        fs.autofireHeuristic = h;
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            DebugConsole.SubmitException("Exception updating fleet autofire settings", ex);
        }

    }

    /// <summary>
    /// Set only by AbortBattle, and decides whether a restored campaign battle returns to the main
    /// menu.
    /// </summary>
    bool aborting = false;
    /// <summary>
    /// Removes every PubSub subscription, then loads the next scene. A campaign goes to the hub,
    /// except an aborted restored battle, which goes to the main menu. Other battle types always go
    /// to the main menu.
    /// </summary>
    void OnFadeComplete()
    {
        if (Manager<PubSub>.Exists)
        {
            Manager<PubSub>.Instance.UnSubscribeAll();
        }

        if (gameType == GameType.Campaign)
        {
            if (aborting && inBattleRestore)
            {
                Application.LoadLevel("main_menu");
            }
            else
            {
                Application.LoadLevel("hub");
            }
        }
        else
        {
            Application.LoadLevel("main_menu");
        }
    }

    /// <summary>
    /// Proceeding from the post-battle screen starts the same fade-out that ends in OnFadeComplete.
    /// </summary>
    public void OnClickProceed()
    {
        StartPostGameFadeOut();
    }
}
