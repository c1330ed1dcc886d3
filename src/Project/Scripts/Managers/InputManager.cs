/*
 * A singleton Unity behaviour that turns mouse and keyboard input into commands for a swappable
 * input-state behaviour and draws the battle's immediate-mode command interface. Each Update,
 * CalculateCommand fills the shared inputCommand from the mouse buttons and a raycast, then hands
 * it to the current state's ProcessCommand. SetState swaps states by exiting the old behaviour and
 * entering the one mapped to the new context in States. OnGUI lets the current state draw its own
 * UI, then draws the command buttons, the energy and shield panels inside a 1920x1080 reference
 * space scaled to the screen, then tooltips. The static AllowInput flag gates the buttons and
 * clicks and broadcasts every change through PubSub.
 */
using UnityEngine;
using System.Linq;
using GA;

public class InputManager : EventReceiverBehaviour 
{
    /// <summary>
    /// Reference resolution passed to GUIEx.BeginScaling; Button also uses it to resolve negative
    /// positions from the right or bottom edge, so x = -100 becomes 1820.
    /// </summary>
    public const int REFERENCE_SCREEN_WIDTH = 1920;
    public const int REFERENCE_SCREEN_HEIGHT = 1080;

    /// <summary>
    /// Assigned in Awake, so it is only valid once Awake has run; if several instances exist, the
    /// last one to wake replaces the others.
    /// </summary>
    public static InputManager Instance;

    /// <summary>
    /// Row order for DrawShields: entry i is the segment index drawn on row i, and the same index
    /// picks its label string. The loop runs Shields.SHIELD_SECTIONS times, so the array needs at
    /// least that many entries.
    /// </summary>
    public static int[] ShieldSegmentDrawOrder = { 2, 3, 4, 5, 0, 1 };

    /// <summary>
    /// Static, so it is shared by every caller. The setter publishes OnInputAllowedChanged on every
    /// assignment, even when the value is unchanged, and publishes nothing when no PubSub manager
    /// exists.
    /// </summary>
    public static bool AllowInput 
    {
        get { return allowInput; }    
        set
        {
            allowInput = value;
            if (Manager<PubSub>.Exists)
                Manager<PubSub>.Instance.Publish(GameEvent.OnInputAllowedChanged, value);
        }
    }
    // Input Interaction States
    
    #region member vars
    
    // 所有状态
    [System.Serializable]
    public class InputStateInfo {
        /// <summary>
        /// Lookup key for SetState. Because that lookup uses Single, each context must appear
        /// exactly once in States, or the switch throws.
        /// </summary>
        public InputContext State;
        public InputState Behaviour;
    }
    // INSPECTOR members
    public InputStateInfo[] States;

    public SelectedShipPanel    activeShipDisplay;
    public ShipSelector         shipSelector;
    public AdjustEnergyUI       adjustEnergyUI;
    public MissionDialogueUI    dialogueUI;
    public WeaponInfoPopupUI    weaponInfoUI;
    public ShipDisplayUI        shipDisplayUI;
    
    // SKIN
    public GUIStyle buttonStyle;
    public GUISkin skin;

    public GameObject confirmDialogPrefab;

    /// <summary>
    /// Button reads each entry's position, normal size and Style. Awake calls Init on all of them;
    /// the missile, countermeasures, menu and replay buttons get buttonStyle.
    /// </summary>
    public InputManagerButton endTurnButton;
    public InputManagerButton missileButton;
    public InputManagerButton countermeasuresButton;
    public InputManagerButton ramButton;
    public InputManagerButton moveButton;
    public InputManagerButton stopButton;
    public InputManagerButton repairButton;
    public InputManagerButton cancelRepairsButton;
    public InputManagerButton cancelButton;
    public InputManagerButton dronesButton;
    public InputManagerButton recallDronesButton;
    public InputManagerButton holdFireButton;
    public InputManagerButton autofireButton;
    public InputManagerButton targetFireButton;
    public InputManagerButton holdFireExpandedButton;
    public InputManagerButton autoFireExpandedButton;
    public InputManagerButton targetFireExpandedButton;
    public InputManagerButton ghostsButton;
    public InputManagerButton weaponArcButton;

    public InputManagerButton upButton;
    public InputManagerButton downButton;
    
    public InputManagerButton orbitCameraButton;
    public InputManagerButton mapCameraButton;
    public InputManagerButton overheadCameraButton;
    public InputManagerButton sideCameraButton;
    public InputManagerButton fixedCameraButton;
    public InputManagerButton menuButton;
    public InputManagerButton replayButton;

    public GUIStyle tooltipStyle;

    public GUIStyle adjustEnergyButtonStyle;
    public GUIStyle energyDebuffStyle;
    public Texture2D powerCrosshair;
    public Vector2 weaponLabelOffset;
    public Vector2 shieldLabelOffset;
    public Vector2 engineLabelOffset;
    public GUIStyle energyLabelStyle;
    public GUIStyle biasEnergyLabelStyle;
    /// <summary>
    /// Area, as an offset from the power button's top-left corner, onto which the ship's 0–1
    /// PowerUV is mapped to place the crosshair.
    /// </summary>
    public Rect uvRegion = new Rect(285, 913, 93, 93);

    public Texture2D white;
    public GUIStyle shieldButtonStyle;
    /// <summary>
    /// DrawShields blends from the healthy colour to the dead colour by the fraction of shield
    /// missing, and passes the empty colour for the unfilled part of each bar.
    /// </summary>
    public Color shieldHealthyColor = Color.green;
    public Color shieldEmptyColor = Color.yellow;
    public Color shieldDeadColor = Color.red;

    /// <summary>
    /// ShowBattleTooltips only raycasts for battlefield tooltips while the current context is in
    /// this list.
    /// </summary>
    public InputContext[] battleTooltipAllowedStates = { InputContext.ChooseAction, InputContext.ChooseTarget };
    public Rect nagivationOfflineMessageRect = new Rect(20, 855, 200, 25);

    /// <summary>
    /// Built in Awake as a copy of energyDebuffStyle with black text offset by one pixel. It is
    /// drawn first, under the normal style, to give debuff text a drop shadow.
    /// </summary>
    private GUIStyle energyDebuffShadow = null;
    #endregion

    #region private members
    /// <summary>
    /// Captured at the start of each processed Update. GetObjectAt casts its ray from this field,
    /// not from its own position argument.
    /// </summary>
    private Vector3 mousePos;
    /// <summary>
    /// Horizontal plane with an upward normal. DetermineCursorPoint moves it to the current grid
    /// height before each cast.
    /// </summary>
    private Plane plane;
    /// <summary>
    /// Reused every frame: CalculateCommand resets and refills it, then Update passes it to the
    /// current state.
    /// </summary>
    private InputCommandData inputCommand;    
    private InputState currentState;
    /// <summary>
    /// When set, the next Update clears it and returns at once. That frame skips mouse command
    /// processing and the camera shortcut keys. It is set after a left or right mouse release,
    /// after the weapon-arc toggle and after the fire-mode choices.
    /// </summary>
    private bool ignoreNextCommand = false;
    private bool showSelectedShipInfo = false;
    /// <summary>
    /// Context that was active before the latest SetState call.
    /// </summary>
    private InputContext lastContext;
    private InputContext context;

    private BattleManager battleManager;

    private ITargetSelectedCallback _selectTargetCallback;
    private I3DLocationSelectedCallback _3DLocationSelectedCallback;
    private Cursor3D _3DCursor;

    private TextRepository generalStrings = null;

    private static bool allowInput;

    /// <summary>
    /// Found lazily by ShowObjectiveUI and then reused, so the scene search stops once a TimedZone
    /// exists.
    /// </summary>
    private TimedZone timedZoneMarker;
    #endregion

    #region Properties
    public bool IgnoreNextCommand
    {
        set { ignoreNextCommand = value; }
    }

    /// <summary>
    /// Order matters. The old state is exited and disabled first, then the previous context is
    /// recorded, and only then is the new behaviour looked up and entered.
    /// </summary>
    public InputState SetState(InputContext context)
    {
        // exit current state
        if (currentState != null) {
            // ExitState runs while the old behaviour is still enabled, before its enabled flag is
            // cleared.
            currentState.ExitState();
            currentState.enabled = false;
        }

        // remember the previous state
        lastContext = this.context;

        // switch to new state
        this.context = context;
        // Single throws when the context has no entry or has several. By then the old state has
        // already been exited and context already points at the new value.
        InputManager.InputStateInfo info = States.Single(x => x.State == context);

        // set new state
        currentState = info.Behaviour;
        
        // enter new state
        currentState.EnterState();

        // Returned so callers can cast it to the concrete state type and configure it, as
        // SelectTargetShip and SelectTargetLocation do.
        return currentState;
    }

    public bool IsSelectingTarget {
        get { return context == InputContext.ChooseTarget; }
    }

    public InputContext Context {
        get { return context; }
    }
    /// <summary>
    /// After SetState is called with the context that is already current, this equals Context.
    /// </summary>
    public InputContext LastContext {
        get { return lastContext; }
    }

    /// <summary>
    /// Write-only; forwards straight to the dialogue UI.
    /// </summary>
    public bool ShowCommsLogButton
    {
        set { dialogueUI.ShowCommsButton = value; }
    }

    /// <summary>
    /// Gates both the command buttons and objective label drawn in OnGUI and the camera shortcut
    /// keys handled in Update.
    /// </summary>
    public bool ShowCommandButtons
    {
        get;
        set;
    }

    public bool ShowShipSelector
    {
        set { if (value) shipSelector.Show(); else shipSelector.Hide(); }
    }

    /// <summary>
    /// Sets the panel's visibility and also the private flag OnGUI checks before drawing the power
    /// and shield panels.
    /// </summary>
    public bool ShowSelectedShipInfo
    {
        set 
        { 
            activeShipDisplay.Visible = value;
            showSelectedShipInfo = value;
        }
    }

    /// <summary>
    /// Inverted: hiding the dialogue UI pauses it.
    /// </summary>
    public bool ShowDialogueUI
    {
        set { dialogueUI.Pause = !value; }
    }
    #endregion
    #region Public Functions
    /// <summary>
    /// Only opens from ChooseAction or from WeaponInfo itself. In the WeaponInfo case SetState
    /// exits and re-enters that state, and the popup is shown again for the new mount point.
    /// </summary>
    public void ShowWeaponPopup(WeaponMountPoint mountPoint)
    {
        if (mountPoint == null || !AllowInput) 
            return;

        if (context == InputContext.ChooseAction || context == InputContext.WeaponInfo)
        {
            SetState(InputContext.WeaponInfo);
            weaponInfoUI.Show(mountPoint);
        }
    }

    public void DrawCameraOptionButtons() 
    {
        // Only the map button depends on the simulation check. GUI.enabled is forced back to true
        // afterwards, so the other camera buttons ignore whatever the caller had disabled; Button
        // still ANDs in AllowInput.
        GUI.enabled = context != InputContext.Simulation; // don't allow changing camera during sim
        if (Button(mapCameraButton, null))
        {
            ShowMap();
        }
        GUI.enabled = true;

        if (Button(orbitCameraButton, null)) CameraManager.Instance.ChangeCamera(CameraMode.Default);
        if (Button(overheadCameraButton, null)) CameraManager.Instance.ChangeCamera(CameraMode.Overhead);
        if (Button(fixedCameraButton, null)) CameraManager.Instance.ChangeCamera(CameraMode.FixedAngle);
        if (Button(sideCameraButton, null)) CameraManager.Instance.ChangeCamera(CameraMode.Side);
    }

    /// <summary>
    /// Switches to the Map state before telling the battle manager. It also sets Grid.Y, which
    /// DetermineCursorPoint uses as the height of its cursor plane.
    /// </summary>
    public void ShowMap()
    {
        SetState(InputContext.Map);
        battleManager.ShowMap();
        Grid.Y = 20f;
    }

    /// <summary>
    /// The cast relies on States mapping ChooseTarget to an InputStateChooseTarget behaviour. The
    /// callback is assigned before Init.
    /// </summary>
    public void SelectTargetShip(ShipInfo initialTarget, ShipInfo[] potentialTargets, ITargetSelectedCallback callback, int maxQty, string notation, GameObject targetOverlayPrefab)
    {
        InputStateChooseTarget state = (InputStateChooseTarget)SetState(InputContext.ChooseTarget);
        state.Callback = callback;
        state.Init(potentialTargets, initialTarget, maxQty, notation, targetOverlayPrefab);
    }

    /// <summary>
    /// Returns the cursor that the Choose3DLocation state exposes after Init, so the caller can
    /// track the picked location.
    /// </summary>
    public Cursor3D SelectTargetLocation(Vector3 startPos, I3DLocationSelectedCallback callback, float targetSize)
    {
        InputStateChoose3DLocation state = (InputStateChoose3DLocation)SetState(InputContext.Choose3DLocation);
        state.Callback = callback;
        state.Init(startPos, targetSize);
        return state.Cursor;
    }

    public bool Button(InputManagerButton button, string text)
    {
        return Button(button, text, false);
    }
    /// <summary>
    /// Builds the GUIContent with an optional tooltip and resolves negative positions against the
    /// reference resolution. It draws a GUI button and plays the command sound on a click. If
    /// asked, it overlays an offline label on the same rectangle.
    /// </summary>
    public bool Button(InputManagerButton button, string text, bool showOfflineLabel)
    {
        // Combined with &=, so a caller that already disabled the GUI stays disabled. With
        // AllowInput false, every button drawn through here is disabled, and GUI.enabled keeps
        // that value after return until the caller resets it.
        GUI.enabled &= AllowInput;
        GUIContent content = null;

        // A tooltip id of 0 means no tooltip. Otherwise the looked-up text becomes the button's
        // tooltip, which Unity exposes through GUI.tooltip while the button is hovered, and OnGUI
        // then draws it with ShowTooltip.
        if (button.ToolTipTextId == 0) {
            content = new GUIContent(text == null ? System.String.Empty : text);
        }
        else {
            content = new GUIContent(text == null ? System.String.Empty : text, generalStrings.GetString(button.ToolTipTextId));
        }
        
        float posX = button.position.x;
        float posY = button.position.y;

        // Negative coordinates count back from the right or bottom edge of the reference screen.
        // For example, y = -60 becomes 1020.
        if (posX < 0) 
            posX = REFERENCE_SCREEN_WIDTH + posX;
        if (posY < 0) 
            posY = REFERENCE_SCREEN_HEIGHT + posY;

        // The button's size comes from its normal width and height, not from the style.
        Rect rc = new Rect(posX, posY, button.normal.width, button.normal.height);
        bool ret = GUI.Button(rc, content, button.Style);
        // The sound only plays on the frame the click registers.
        if (ret) {
            AudioManager.Instance.Play(AudioEffectType.BattleCommand);
        }
        
        // user feedback
        if (showOfflineLabel)
        {
            // Forced on so the offline label draws at full strength even over a disabled button.
            // As a side effect, GUI.enabled is true when this method returns.
            GUI.enabled = true;
            GUI.Label(rc, generalStrings.GetString(172), skin.GetStyle("OfflineLabel"));
        }
        
        return ret;
    }
    #endregion
    #region Event Handlers
    /// <summary>
    /// Must run before any Button call, because Button reads generalStrings and relies on the
    /// buttons having been initialised.
    /// </summary>
    void Awake()
    {
        Instance = this;
        generalStrings = RepositoryManager<TextRepository>.Instance.GetRepository("GeneralStrings");

        // Starts with no command so the first state sees a neutral input.
        inputCommand.Command = InputCommand.None;
        missileButton.Init(buttonStyle);
        countermeasuresButton.Init(buttonStyle);
        
        ramButton.Init();
        moveButton.Init();
        stopButton.Init();
        repairButton.Init();
        cancelRepairsButton.Init();
        cancelButton.Init();
        dronesButton.Init();
        recallDronesButton.Init();
        endTurnButton.Init();
        autofireButton.Init();
        holdFireButton.Init();
        targetFireButton.Init();
        autoFireExpandedButton.Init();
        holdFireExpandedButton.Init();
        targetFireExpandedButton.Init();
        ghostsButton.Init();
        upButton.Init();
        downButton.Init();
        weaponArcButton.Init();
        overheadCameraButton.Init();
        orbitCameraButton.Init();
        mapCameraButton.Init();
        fixedCameraButton.Init();
        sideCameraButton.Init();
        menuButton.Init(buttonStyle);
        replayButton.Init(buttonStyle);

        // Copies the debuff style, so later edits to the shadow do not alter energyDebuffStyle.
        energyDebuffShadow = new GUIStyle(energyDebuffStyle);
        energyDebuffShadow.normal.textColor = Color.black;
        energyDebuffShadow.contentOffset = new Vector2(1, 1);

        // Normal points straight up and the plane passes through the origin; DetermineCursorPoint
        // later replaces the distance.
        plane = new Plane(new Vector3(0,1,0), 0);
    }

    void Start()
    {
        // OnGUI draws nothing until this is set, because it returns while battleManager is null.
        battleManager = BattleManager.Instance;

        weaponInfoUI.Hide();

        // Subscribing here means OnShipSelectorShipChanged receives ship selector changes;
        // OnDestroy undoes it.
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnShipSelectorShipChanged, this);

        // Goes through the property setter, so OnInputAllowedChanged(false) is published at
        // startup.
        AllowInput = false;

        SetState(InputContext.ChooseAction);

        // Starts with the ship selector, the selected-ship info, the comms button and the command
        // buttons all hidden; other code must switch them on.
        bool noAcess = false;
        ShowShipSelector = noAcess;
        ShowSelectedShipInfo = noAcess;
        ShowCommsLogButton = noAcess;
        ShowCommandButtons = noAcess;
    }

    /// <summary>
    /// Guarded with Exists so that no PubSub manager is requested when none exists.
    /// </summary>
    void OnDestroy()
    {
        if (Manager<PubSub>.Exists)
            Manager<PubSub>.Instance.Unsubscribe(this);
    }

    /// <summary>
    /// The camera only follows the newly selected ship while a target is being chosen; in other
    /// contexts the event is ignored.
    /// </summary>
    public override void OnShipSelectorShipChanged(ShipInfo ship) 
    {
        if (context == InputContext.ChooseTarget)
            CameraManager.Instance.Target = ship.transform;
    }

    void Update()
    {
        // A flagged frame is consumed here, skipping both mouse command processing and the camera
        // keys.
        if (ignoreNextCommand)
        {
            ignoreNextCommand = false;
            return;
        }

        // Stored for GetObjectAt, which CalculateCommand calls on the next line.
        mousePos = Input.mousePosition;

        // Process any commands from the mouse input
        CalculateCommand();
        // CalculateCommand runs even without a current state, so inputCommand and
        // ignoreNextCommand are still updated.
        if (currentState != null) 
        {
            currentState.ProcessCommand(inputCommand);
        }

        // keyboard shortcuts to change camera
        if (ShowCommandButtons || context == InputContext.Simulation || context == InputContext.Map)
        {
            // Camera shortcut keys are live while the command buttons are shown, during the
            // simulation, or on the map. The key is checked on release.
            foreach (CameraManager.CameraConfig cfg in CameraManager.Instance.config)
            {
                if (Input.GetKeyUp(cfg.shortcutKey))
                {
                    // Mirrors the map button, which is disabled during the simulation.
                    if (cfg.mode == CameraMode.Map)
                    {
                        if (context != InputContext.Simulation) // as the map button, not during the simulation
                            ShowMap();
                    }
                    else
                    {
                        // Other camera modes always apply. Outside the simulation they also return
                        // input to ChooseAction, which leaves the Map state if it was active.
                        CameraManager.Instance.ChangeCamera(cfg.mode);
                        if (context != InputContext.Simulation)
                            SetState(InputContext.ChooseAction);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Draws in this order: the current state's UI, then the scaled block of command buttons,
    /// objective, energy and shields, then battlefield tooltips, and finally any GUI tooltip on
    /// top.
    /// </summary>
    void OnGUI()
    {
        if (battleManager == null)
            return;

        GUI.skin = skin;
        // A negative depth puts this GUI in front of OnGUI content with a higher depth value.
        GUI.depth = -2;

        if (currentState != null) {
            // Drawn before BeginScaling, so the state's UI lies outside the reference-resolution
            // scaling block.
            currentState.PresentUI();
        }

        GUIEx.BeginScaling(REFERENCE_SCREEN_WIDTH, REFERENCE_SCREEN_HEIGHT);
        // An exception while drawing the buttons or the objective is logged and reported as a
        // critical GA error event. Drawing then goes on, so the power and shield panels still
        // appear and EndScaling still runs.
        try
        {
            if (ShowCommandButtons)
            {
                DrawCommandButtons();
                ShowObjectiveUI();
            }
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
            GA.API.Error.NewEvent(GA_Error.SeverityType.critical, e.Message + e.StackTrace);
        }
        
        // power usage debuff bars
        if (showSelectedShipInfo)
            ShowPowerButton(battleManager.ActiveShip);

        // The power and shield panels are drawn inside the scaling block and use
        // reference-resolution coordinates.
        if (showSelectedShipInfo)
            DrawShields(battleManager.ActiveShip);

        GUIEx.EndScaling();

        // Battlefield tooltips are skipped whenever the mouse cursor is hidden.
        if (Cursor.visible)
            ShowBattleTooltips();

        // Reset so the tooltip label is not drawn greyed out by a disabled state left over from a
        // button.
        GUI.enabled = true; // reset
        if (!string.IsNullOrEmpty(GUI.tooltip))
            ShowTooltip();
    }

    /// <summary>
    /// Only a StayAlive objective draws anything here: the rounds remaining on the scene's
    /// TimedZone, placed at fixed reference coordinates.
    /// </summary>
    private void ShowObjectiveUI()
    {
        MissionObjective obj = battleManager.CurrentObjective;

        if (obj.missionType == MissionObjectiveType.StayAlive)
        {
            // The scene is searched again each frame until a TimedZone is found.
            if (timedZoneMarker == null)
                timedZoneMarker = FindObjectOfType<TimedZone>();

            if (timedZoneMarker != null)
            {
                int roundsRemaining = timedZoneMarker.RoundsRemaining;
                GUI.Label(new Rect(1620, 880, 300, 30), generalStrings.GetStringFormatted(349, roundsRemaining));
            }
        }
    }
    #endregion
    #region Private Functions
    void ShowBattleTooltips()
    {
        // Both the camera check and the AllowInput check run before the UI hover test.
        if (Camera.main == null)
            return;

        if (!AllowInput)
            return;

        // Unlike GetObjectAt, this mask covers missiles as well as pickable objects.
        int mask = LayerMask.GetMask("Pickable", "Missile");
        
        // Hovering the UI root object itself counts as hovering empty space, so only real UI
        // widgets block the tooltips.
        bool hitUI = UICamera.hoveredObject != null && UICamera.hoveredObject.name != "UI Root";

        if (hitUI) {
            return;
        }

        if (battleTooltipAllowedStates.Contains(context))
        {
            Vector3 mousePos = Input.mousePosition;
            // RaycastAll returns hits in no guaranteed order, so which tooltip wins depends on
            // that order.
            RaycastHit[] hits = Physics.RaycastAll(Camera.main.ScreenPointToRay(mousePos), 100000, mask);
            // Converts to GUI coordinates, where y grows downward, and moves the tooltip anchor 20
            // pixels right and down from the cursor.
            mousePos.y = Screen.height - mousePos.y + 20;
            mousePos.x += 20;
            // The first hit with a BattlefieldTooltip is displayed and the loop stops.
            // Countermeasures hit before it show their range; those after it are not reached.
            foreach (RaycastHit hit in hits)
            {
                BattlefieldTooltip bt = hit.transform.root.GetComponent<BattlefieldTooltip>();
                if (bt != null)
                {
                    bt.Display(mousePos);
                    break;
                }
                else
                {
                    Countermeasures c = hit.transform.root.GetComponent<Countermeasures>();
                    if (c != null) 
                    {
                        c.ShowRange();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each button's enabled state is worked out just before it is drawn. Offline labels blink
    /// through the shared blink flag.
    /// </summary>
    private void DrawCommandButtons()
    {
        // if we are in the middle of firemode selection, don't allow certain buttons to be accessed..
        // to prevent nasty crashes
        bool inFireMode = context == InputContext.SetFireMode;
        // no fire order buttons when there are no enemies found
        bool canFire = battleManager.ShipCountForNonAllyTeams(Faction.Player) > 0;
        // Menu button gating; the replay button below replaces this value with its own condition.
        GUI.enabled = AllowInput && !inFireMode;

        // Active ship
        ShipInfo ship = battleManager.ActiveShip;
        // Toggles about once a second. For example, Time.time 2.4 rounds to 2, which is even, so
        // the label shows; 2.6 rounds to 3, which is odd, so it hides.
        bool blink = Mathf.RoundToInt(Time.time) % 2 == 0;
        bool showOfflineLabel = false;

        // menu button    
        if (Button(menuButton, generalStrings.GetString(25)))
        {
            // go to paused state
            SetState(InputContext.Paused);
        }

        
        // Replay needs at least one finished round and planning that can be ended.
        GUI.enabled = (battleManager.Rounds > 0 && battleManager.CanEndPlanning);
        if (Button(replayButton, null))
        {
            battleManager.StartReplay();
        }
        GUI.enabled = true;

        // Drawn between the replay button and the ship buttons; it leaves GUI.enabled true.
        DrawCameraOptionButtons();

        if (ship != null) 
        {
            // Only the button that matches the pending weapon mode is drawn. Any of them opens the
            // SetFireMode state; a mode outside these three draws no button.
            GUI.enabled = !inFireMode && !ship.IsRepairing && canFire;
            // fire mode button
            switch (ship.PendingWeaponMode)
            {
            case WeaponMode.AutoFire:
                if (Button(autofireButton, null))
                    SetState(InputContext.SetFireMode);
                break;
            case WeaponMode.HoldFire:
                if (Button(holdFireButton, null))
                    SetState(InputContext.SetFireMode);
                break;
            case WeaponMode.TargetedFire:
                if (Button(targetFireButton, null))
                    SetState(InputContext.SetFireMode);
                break;
            }
            
            // The offline label only blinks once the repair system has been destroyed.
            showOfflineLabel = ship.RepairSystem != null && !ship.RepairSystem.Health.IsAlive && blink;

            // different button for repair button if we're currently repairing
            GUI.enabled = ship != null && ship.MissilesLaunched == 0 && ship.CanDoRepairs && !inFireMode;
            // The same slot shows the cancel-repairs button while repairing. Either button runs
            // the ship's RepairCommand.
            InputManagerButton repairManagerButton = ship.IsRepairing ? cancelRepairsButton : repairButton;
            if (this.Button(repairManagerButton, null, showOfflineLabel))
            {
                RepairCommand command = ship.GetComponentInChildren<RepairCommand>();
                if (command != null)
                    command.DoCommand();
            }

            // The offline label starts at missile bay damage of 1 or more.
            showOfflineLabel = (ship.MissileBayDamage >= 1) && blink;
            GUI.enabled = (ship != null) && !ship.IsRepairing && ship.CanFireMissile && !inFireMode && canFire;
            // Shows the remaining missile count, or a dash at zero.
            if (Button(missileButton, ship.Missiles != 0 ? ship.Missiles.ToString() : "-", showOfflineLabel))
            {
                FireMissileCommand command = ship.GetComponentInChildren<FireMissileCommand>();
                if (command != null)
                    command.DoCommand();
            }
           
            showOfflineLabel = ship.DroneLaunchBayDamage >= 1 && blink;
            // The button disables once drone bay damage reaches 0.5, but the offline label only
            // appears at 1. Launching also needs fewer active squadrons than the maximum.
            GUI.enabled = ship != null && ship.CanLaunchDrones && !inFireMode && !ship.IsRepairing && 
                ship.DroneLaunchBayDamage < 0.5f && ship.ActiveSquadrons.Count < ship.MaxSquadrons;
            if (Button(dronesButton, null, showOfflineLabel))
            {
                LaunchDronesCommand command = ship.GetComponentInChildren<LaunchDronesCommand>();
                if (command != null)
                    command.DoCommand();
            }

            // Countermeasures are the only ship action here not blocked by repairing or by a lack
            // of enemies.
            showOfflineLabel = ship.CountermeasuresDamage >= 1 && blink;
            GUI.enabled = ship != null && ship.CanFireCountermeasures && !inFireMode;
            if (Button(countermeasuresButton, ship.CountermeasureCharges != 0 ? ship.CountermeasureCharges.ToString() : "-", showOfflineLabel))
            {
                AntiMissileCountermeasuresCommand command = ship.GetComponentInChildren<AntiMissileCountermeasuresCommand>();
                if (command != null)
                    command.DoCommand();
            }

            showOfflineLabel = ship.EngineDamage >= 1 && blink;
            // Ramming needs no missiles launched this turn, no repairs, a non-proxy ship, engines
            // below full damage, navigation online and at least one enemy ship.
            GUI.enabled = !inFireMode && ship.MissilesLaunched == 0 && !ship.IsRepairing && !ship.IsProxy && 
                ship.EngineDamage < 1f && !ship.IsNavigationOffline && canFire;
            if (Button(ramButton, null, showOfflineLabel))
            {
                RamCommand command = ship.GetComponentInChildren<RamCommand>();
                if (command != null)
                    command.DoCommand();
                else
                    Debug.LogWarning(ship.name + " does not have a ram command!");
            }

            GUI.enabled = true;
            // Blinks the navigation-offline warning in its configured rectangle.
            if (ship.IsNavigationOffline && blink)
                GUI.Label(nagivationOfflineMessageRect, generalStrings.GetString(217), skin.GetStyle("NavigationOfflineLabel"));

            
            GUI.enabled = true;
            // Ghosts are always toggleable, apart from the AllowInput gate inside Button.
            if (Button(ghostsButton, null))
            {
                battleManager.ToggleGhosts(Faction.Player);
            }

            // Sets ignoreNextCommand so the next Update skips command processing after the toggle.
            if (ship != null && Button(weaponArcButton, null))
            {
                // Toggle
                BattleManager.Instance.ShowWeaponArcs = !BattleManager.Instance.ShowWeaponArcs;
                ignoreNextCommand = true;
            }

            // Cancel is only blocked while a fire mode is being chosen.
            GUI.enabled = !inFireMode; // don't allow when choosing fire mode
            if (Button(cancelButton, null))
            {
                battleManager.CancelActions();
            }
        }
        // Drawn even with no active ship. While planning cannot end, the button is disabled and
        // shows explanatory text instead of its image. A click publishes OnRequestEndTurn for
        // other listeners.
        GUI.enabled = battleManager.CanEndPlanning && !inFireMode;
        if (Button(endTurnButton, battleManager.CanEndPlanning ? null : generalStrings.GetString(237)))
        {
            Manager<PubSub>.Instance.Publish(GameEvent.OnRequestEndTurn, null);
        }
        
        GUI.enabled = true;
    }

    /// <summary>
    /// Public, so a state can draw the expanded choices. Hold fire and auto fire run their command
    /// and return to ChooseAction. Targeted fire runs SelectTargetCommand and leaves any state
    /// change to that command. All three set ignoreNextCommand.
    /// </summary>
    public void DrawFireModeButtons(ShipInfo activeShip)
    {
        if (Button(holdFireExpandedButton, null))
        {
            HoldFireCommand hCommand = activeShip.GetComponentInChildren<HoldFireCommand>();
            if (hCommand != null)
                hCommand.DoCommand();
            SetState(InputContext.ChooseAction);
            ignoreNextCommand = true;
        }
        if (Button(autoFireExpandedButton, null))
        {
            AutoFireCommand afCommand = activeShip.GetComponentInChildren<AutoFireCommand>();
            if (afCommand != null)
                afCommand.DoCommand();

            SetState(InputContext.ChooseAction);
            ignoreNextCommand = true;
        }
        // This command is triggered explicitly
        if (Button(targetFireExpandedButton, null))
        {
            SelectTargetCommand command = activeShip.GetComponentInChildren<SelectTargetCommand>();
            if (command != null)
                command.DoCommand();
            ignoreNextCommand = true;
        }
    }

    /// <summary>
    /// Sizes the label from the tooltip text plus padding and places it near the cursor in screen
    /// pixels, then pulls it back inside a 5-pixel margin. For example, on a 1920-wide screen with
    /// the mouse at x 1900 and width 100: x 1890, xMax 1990, shifted by 75 to x 1815.
    /// </summary>
    public void ShowTooltip()
    {
        Rect tooltipRc = new Rect();

        GUI.skin = skin;
        Vector2 size = tooltipStyle.CalcSize(new GUIContent(GUI.tooltip));
        size.x += 10;
        size.y += 4;

        Vector2 mPos = Input.mousePosition;
        tooltipRc.x = mPos.x - 10;
        tooltipRc.y = Screen.height - mPos.y + 20;
        tooltipRc.width = size.x;
        tooltipRc.height = size.y;

        if (tooltipRc.xMax > Screen.width - 5)
        {
            tooltipRc.x -= tooltipRc.xMax - Screen.width + 5;
        }

        if (tooltipRc.yMax > Screen.height - 5)
        {
            tooltipRc.y -= tooltipRc.yMax - Screen.height + 5;
        }

        GUI.Label(tooltipRc, GUI.tooltip, tooltipStyle);
    }

    /// <summary>
    /// Only ships outside the player's faction open the ship info display; for the player's own
    /// ships nothing happens.
    /// </summary>
    public void DisplayShipInfo(ShipInfo ship)
    {
        if (ship.Faction != battleManager.PlayerFactionIndex)
        {
            SetState(InputContext.ShipInfo);
            shipDisplayUI.Show(ship);
        }
    }
    
    /// <summary>
    /// Priority: a left press, then a left release, then a right release, otherwise no command.
    /// Only the releases set ignoreNextCommand. Clicks are dropped while input is disallowed or a
    /// UI widget is hovered, but the hover raycast still runs.
    /// </summary>
    private void CalculateCommand()
    {
        // Flips y into GUI space so Position matches GUI coordinates, with the origin at the
        // top-left.
        Vector2 screenPos = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
        
        bool hitUI = !AllowInput;
        hitUI |= UICamera.hoveredObject != null && UICamera.hoveredObject.name != "UI Root";

        // Reset runs first because GetObjectAt only writes the ship, ghost and marker fields when
        // its ray hits something.
        inputCommand.Reset();

        if (Input.GetMouseButtonDown(0) && !hitUI)
        {
            inputCommand.Command = InputCommand.LeftStartDrag;
            inputCommand.Position = screenPos;
            inputCommand.PositionDelta = Vector2.zero;

            // Fills the picked ship, ghost and area marker by reference straight into
            // inputCommand's fields.
            GetObjectAt(screenPos, ref inputCommand.Ship, ref inputCommand.Ghost, ref inputCommand.AreaOfEffectMarker);
        }
        else if (Input.GetMouseButtonUp(0) && !hitUI)
        {
            inputCommand.Command = InputCommand.LeftClick;
            inputCommand.Position = screenPos;
            inputCommand.PositionDelta = Vector2.zero;

            GetObjectAt(screenPos, ref inputCommand.Ship, ref inputCommand.Ghost, ref inputCommand.AreaOfEffectMarker);
            ignoreNextCommand = true;
        }
        else if (Input.GetMouseButtonUp(1) && !hitUI)
        {
            inputCommand.Command = InputCommand.RightClick;
            inputCommand.Position = screenPos;
            inputCommand.PositionDelta = Vector2.zero;

            GetObjectAt(screenPos, ref inputCommand.Ship, ref inputCommand.Ghost, ref inputCommand.AreaOfEffectMarker);
            ignoreNextCommand = true;
        }
        else
        {
            inputCommand.Command = InputCommand.None;
            inputCommand.Position = Vector2.zero;
            inputCommand.PositionDelta = Vector2.zero;

            GetObjectAt(screenPos, ref inputCommand.Ship, ref inputCommand.Ghost, ref inputCommand.AreaOfEffectMarker);
        }
    }

    /// <summary>
    /// Casts one ray against the Pickable layer and reads the components from the hit collider's
    /// root object. When there is no camera or no hit, the ref arguments are left unchanged.
    /// </summary>
    private void GetObjectAt(Vector2 pos, ref ShipInfo shipInfo, ref ShipGhost shipGhost, ref AreaOfEffectMarker areaOfEffect)
    {
        if (Camera.main == null)
            return;

        Ray ray = Camera.main.ScreenPointToRay(mousePos);
        RaycastHit hit;
        // Builds a single-layer bitmask from the layer index.
        int mask = 1 << LayerMask.NameToLayer("Pickable");
        if (Physics.Raycast(ray, out hit, float.PositiveInfinity, mask))
        {
            GameObject go = hit.collider.gameObject;

            shipInfo = go.transform.root.GetComponent<ShipInfo>();

            // Child ships are not reported as the picked ship, but the ghost and marker lookups
            // still use the same root object.
            if (shipInfo != null && shipInfo.IsChild) 
            {
                shipInfo = null;
            }

            shipGhost = go.transform.root.GetComponent<ShipGhost>();
            areaOfEffect = go.transform.root.GetComponent<AreaOfEffectMarker>();
        }
    }

    /// <summary>
    /// Unity planes satisfy normal·p + distance = 0, so with an up normal a distance of -Grid.Y
    /// puts the plane at y = Grid.Y. For example, after ShowMap, y = 20. The hit point is snapped
    /// to the grid, and Vector3.zero is returned when the ray misses.
    /// </summary>
    private Vector3 DetermineCursorPoint()
    {
        Vector3 point = Vector3.zero;

        plane.distance = -Grid.Y;
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        float raycastDist = 0.0f;
        if (plane.Raycast(ray, out raycastDist))
        {
            point = Grid.Snap(ray.GetPoint(raycastDist));
        }

        return point;
    }
    
    /// <summary>
    /// Pop up for power distribution.
    /// </summary>
    private void ShowPowerButton(ShipInfo activeShip)
    {
        // Ships that do not use energy distribution get no power panel at all.
        if (activeShip == null || !activeShip.UseEnergyDistribution)
        {
            return;
        }

        Rect powerRect = new Rect(260, 890, 128, 128);
        // Interactive only in ChooseAction; the tooltip below is likewise only given while
        // enabled.
        GUI.enabled = AllowInput && context == InputContext.ChooseAction;
        GUIContent content = new GUIContent(generalStrings.GetString(32, "ENERGY"), GUI.enabled ? generalStrings.GetString(295) : string.Empty);        
        bool btnPressed = GUI.Button(powerRect, content, adjustEnergyButtonStyle);
        if (btnPressed)
        {
            AdjustEnergyCommand command = activeShip.GetComponentInChildren<AdjustEnergyCommand>();
            if(command != null)
                command.DoCommand();
        }

        TraitBias bias = TraitBias.None;
        // The crew bias only applies in campaign games with an active campaign; otherwise no label
        // is highlighted.
        if (Manager<GlobalData>.Instance.ActiveCampaign != null && Manager<GlobalData>.Instance.State.GameType == GameType.Campaign)
        {
            bias = Manager<GlobalData>.Instance.ActiveCampaign.FlagshipCrewBias;
        }

        // labels
        DrawEnergyLabel(powerRect, weaponLabelOffset, activeShip.PendingAttackPower, bias == TraitBias.Offensive);
        // Offensive bias highlights the weapon label, defensive the shield label, and neutral the
        // engine label.
        DrawEnergyLabel(powerRect, shieldLabelOffset, activeShip.PendingDefencePower, bias == TraitBias.Defensive);
        DrawEnergyLabel(powerRect, engineLabelOffset, activeShip.PendingPropulsionPower, bias == TraitBias.Neutral);

        // crosshair
        Vector2 uv = activeShip.PowerUV;
        // null value check
        if (uv == Vector2.zero)
            uv = new Vector2(0.5f, 0.7f);

        // Maps PowerUV into uvRegion, then centres the crosshair texture on that point. For
        // example, a region at (10,10) sized 100 with uv (0.5,0.7) gives (60,80) from the button
        // corner. A zero UV is treated as unset and replaced above.
        float crosshairX = uv.x * uvRegion.width + uvRegion.x;
        float crosshairY = uv.y * uvRegion.height + uvRegion.y;

        GUI.DrawTexture(new Rect(
            powerRect.x + crosshairX - powerCrosshair.width / 2, 
            powerRect.y + crosshairY - powerCrosshair.height / 2, 
            powerCrosshair.width, 
            powerCrosshair.height), powerCrosshair, ScaleMode.StretchToFill, true);
        
        // debuff label
        if (activeShip.EnergyDebuffLevel != 1.0f && Mathf.RoundToInt(Time.time) % 2 == 0)
        {
            // Shown as a whole percentage; for example, a level of 0.75 shows 75, and it blinks
            // with the same one-second rhythm.
            string debuffText = generalStrings.GetStringFormatted(212, Mathf.RoundToInt(activeShip.EnergyDebuffLevel * 100));
            // The shadow goes first so the coloured text lands on top of it.
            GUI.Label(powerRect, debuffText, energyDebuffShadow);
            GUI.Label(powerRect, debuffText, energyDebuffStyle);
        }

        // energy preset buttons
        GUI.Label(new Rect(430, 865, 120, 25), generalStrings.GetString(335), skin.GetStyle("EnergyPresetHeaderLabel"));
        // Each preset issues an energy split through the battle manager and moves PowerUV, so the
        // crosshair matches the preset; the first splits power equally in thirds.
        if (GUI.Button(new Rect(430, 895, 120, 25), generalStrings.GetString(336), skin.GetStyle("EnergyPresetButton")))
        {
            battleManager.CreateAdjustEnergyCommand(new AdjustEnergySettings(activeShip, 0.33333334f, 0.33333334f, 0.33333334f));
            activeShip.PowerUV = new Vector2(0.5f, 0.676f);
        }
        if (GUI.Button(new Rect(430, 925, 120, 25), generalStrings.GetString(337), skin.GetStyle("EnergyPresetButton")))
        {
            battleManager.CreateAdjustEnergyCommand(new AdjustEnergySettings(activeShip, 0.8f, 0.1f, 0.1f));
            activeShip.PowerUV = new Vector2(0.5f, 0.275f);
        }
        if (GUI.Button(new Rect(430, 955, 120, 25), generalStrings.GetString(338), skin.GetStyle("EnergyPresetButton")))
        {
            battleManager.CreateAdjustEnergyCommand(new AdjustEnergySettings(activeShip, 0.1f, 0.8f, 0.1f));
            activeShip.PowerUV = new Vector2(0.211f, 0.868f);
        }
        if (GUI.Button(new Rect(430, 985, 120, 25), generalStrings.GetString(339), skin.GetStyle("EnergyPresetButton")))
        {
            battleManager.CreateAdjustEnergyCommand(new AdjustEnergySettings(activeShip, 0.1f, 0.1f, 0.8f));
            activeShip.PowerUV = new Vector2(0.788f, 0.868f);
        }
    }

    private void DrawEnergyLabel(Rect rc, Vector2 offs, float val, bool bias)
    {
        // Rounds to a whole percent; for example, 0.335 shows 34%.
        string text = string.Format("{0}%", Mathf.RoundToInt(val * 100f));
        GUI.Label(new Rect(rc.x + offs.x, rc.y + offs.y, 50, 25), text, bias ? biasEnergyLabelStyle : energyLabelStyle);
    }
    /// <summary>
    /// Draws a shields button that opens shield distribution, then one row per segment with a
    /// label, a coloured bar and current/max values, and finally a blinking debuff warning.
    /// </summary>
    private void DrawShields(ShipInfo ship)
    {
        if (ship == null || ship.Shields == null)
            return;

        // Like the power button, the shields button only works in ChooseAction.
        GUI.enabled = AllowInput && context == InputContext.ChooseAction;
        Rect rc = new Rect();
        int yPos = 900;

        // shields button
        GUIContent content = new GUIContent(generalStrings.GetString(21, "SHIELDS"), GUI.enabled ? generalStrings.GetString(295) : string.Empty);
        bool shieldsAccess = GUI.Button(new Rect(20, 895, 200, 120), content, skin.GetStyle("ShieldsButton"));
        if (shieldsAccess)
        {
            SetState(InputContext.AdjustShieldDistribution);
        }
        
        // Rows start at y 900 and step 15 down the screen, in ShieldSegmentDrawOrder order.
        for (int i = 0; i < Shields.SHIELD_SECTIONS; ++i)
        {
            int segment = ShieldSegmentDrawOrder[i];
            GUI.color = Color.white;
            rc.Set(30, yPos, 50, 20);
            // The label string id is offset by the segment index, so consecutive segments need
            // consecutive text entries.
            GUI.Label(rc, generalStrings.GetString(26 + segment), skin.GetStyle("ShieldsSegmentLabel"));

            float val = ship.Shields.GetShieldLevelPC(segment);
            // The blend weight is the missing fraction. For example, a level of 0.25 gives a
            // weight of 0.75, mostly the dead colour.
            Color col = Color.Lerp(shieldHealthyColor, shieldDeadColor, 1.0f - val);
            GUIEx.DrawColoredBarCapped(90, yPos + 8, 75, 6, val, 3, col, shieldEmptyColor);

            GUI.color = Color.white;
            rc.Set(175, yPos, 40, 20);
            GUI.Label(rc, string.Format("{0}/{1}", Mathf.RoundToInt(ship.Shields.AllShieldLevels[segment]), Mathf.RoundToInt(ship.Shields.AllMaxShieldLevels[segment])),
                skin.GetStyle("ShieldsValuesLabel"));
            yPos += 15;
        }

        yPos += 10;
        GUI.color = Color.white;
        rc.Set(20, yPos, 150, 25);
        // While any shield debuff is active, the warning blinks over the whole shields button
        // rectangle.
        if (ship.Shields.Debuff > 0f && Mathf.RoundToInt(Time.time) % 2 == 0)
        {
            rc.Set(20, 895, 200, 120);
            GUI.Label(rc, generalStrings.GetString(343), energyDebuffShadow);
            GUI.Label(rc, generalStrings.GetString(343), energyDebuffStyle);
        }

        // Reset so GUI drawn after the panel is not left disabled.
        GUI.enabled = true;
    }
    #endregion

    /// <summary>
    /// Shorthand for a button with no text and no offline label.
    /// </summary>
    public bool Button(InputManagerButton button)
    {
        return Button(button, null);
    }
}
