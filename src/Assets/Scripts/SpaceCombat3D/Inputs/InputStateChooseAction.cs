using System;
using GA;
using UnityEngine;

/// <summary>
/// state in which the player chooses which action to perform in a combat round
/// </summary>
public class InputStateChooseAction : InputState {
    /// <summary>
    /// Rebuilt on each active ship change; null while there is no active ship.
    /// </summary>
    private IUICommand[] activeShipCommands;
    private BattleManager battleManager;

    protected override void Awake() {
        base.Awake();

        // Subscribed for the whole lifetime, not just while this state is current, so shortcuts
        // always match the active ship.
        Manager<PubSub>.Instance.Subscribe(GameEvent.OnChangeActiveShip, this);
        battleManager = BattleManager.Instance;
    }

    void OnDestroy() {
        // Checked first so teardown does not go through Instance once the PubSub manager is gone.
        if (Manager<PubSub>.Exists) {
            Manager<PubSub>.Instance.Unsubscribe(this);
        }
    }

    public override void OnChangeActiveShip(ShipInfo si) {
        activeShipCommands = null;
        if (si != null) {
            activeShipCommands = si.GetComponentsInChildren<IUICommand>();
        }
    }

    public override void EnterState() {
        inputManager.ShowCommandButtons = true;
        inputManager.ShowShipSelector = true;
        inputManager.ShowSelectedShipInfo = true;
        inputManager.ShowDialogueUI = true;
        inputManager.ShowCommsLogButton = true;
    }

    public override void ProcessCommand(InputCommandData command) {
        // Active Ship Commands
        if (activeShipCommands != null) {
            foreach (var shipCommand  in activeShipCommands) {
                // KeyCode.None means the command has no shortcut; the first command that reports
                // it handled the key stops the loop.
                if (shipCommand.Shortcut != KeyCode.None && Input.GetKeyUp(shipCommand.Shortcut)) {
                    if (shipCommand.DoCommand()) {
                        break;
                    }
                }
            }
        }

        // global commands
        if (Input.GetKeyUp(KeyCode.Return)) {
            // Returns at once so nothing else runs in the frame the turn end is requested.
            Manager<PubSub>.Instance.Publish(GameEvent.OnRequestEndTurn, null);
            return;
        }
        if (Input.GetKeyUp(KeyCode.F) && battleManager.ActiveShip != null) {
            // focus
            CameraManager.Instance.Target = battleManager.ActiveShip.transform;
        }
        // Returns after switching so no later key or click reaches this state once paused.
        if (Input.GetKeyUp(KeyCode.Escape)) {
            AudioManager.Instance.Play(AudioEffectType.BattleCommand);
            // show the pause menu
            inputManager.SetState(InputContext.Paused);
            return;
        }
        if (Input.GetKeyUp(KeyCode.LeftBracket)) {
            // switch to the ship on your left
            inputManager.shipSelector.PreviousShip();
        }
        if (Input.GetKeyUp(KeyCode.RightBracket)) {
            // switch to the ship on your right
            inputManager.shipSelector.NextShip();
        }
        if (Input.GetKeyUp(KeyCode.V)) {
            // Toggle whether we can see weapon cones
            battleManager.ShowWeaponArcs = !battleManager.ShowWeaponArcs;
        }
        if (Input.GetKeyUp(KeyCode.P)) {
            // Toggle Ghost 
            battleManager.ToggleGhosts(0);
        }


        // Plane changes need working navigation and the matching CanMove flag; if both keys are
        // released together, up wins.
        if (battleManager.ActiveShip != null) {
            if (!battleManager.ActiveShip.IsNavigationOffline) {
                if (battleManager.ActiveShip.CanMoveUp && Input.GetKeyUp(KeyCode.PageUp)) {
                    // up a plane
                    battleManager.ActiveShip.DestinationSelector.ChangePlane(1);
                }
                else if (battleManager.ActiveShip.CanMoveDown && Input.GetKeyUp(KeyCode.PageDown)) {
                    // down a plane
                    battleManager.ActiveShip.DestinationSelector.ChangePlane(-1);
                }
            }
        }

        // ignore any clicks inside the command button region
        var cmdRect = new Rect(
            Screen.width - 320,
            Screen.height - 100,
            320,
            100);
            // At 1920x1080 the rect spans x 1600..1920 and y 980..1080; the keyboard handling
            // above has already run.
            if (cmdRect.Contains(command.Position))
                return;

        // check what mouse was clicked over
        ShipInfo ship = null;
        switch (command.Command) {
            case InputCommand.LeftStartDrag:
                // start dragging the ship
                if (command.Ghost != null) {
                    StartShipMoveMode(command.Ghost);
                }

                // start dragging an area of effect marker
                if (command.AreaOfEffectMarker != null) {
                    StartMoveAreaOfEffectMarker(command.AreaOfEffectMarker);
                }
                break;

            case InputCommand.LeftClick:

                ship = command.Ship;
                if (ship != null) {
                    // Only a different, living ship on the player's team becomes active; clicking
                    // the active ship or any other ship moves on to the camera branches.
                    if (ship != battleManager.ActiveShip && ship.Faction == battleManager.PlayerTeamIndex) {
                        // we can change active ship to friendlies
                        if (ship.IsAlive) {
                            battleManager.SetActiveShip(ship.gameObject, false);
                        }
                    }
                    else if (ship.transform == CameraManager.Instance.Target) {
                        // if this is our current target, toggle displaying ship info
                        inputManager.DisplayShipInfo(ship);
                    }
                    else {
                        // change our focal target
                        CameraManager.Instance.Target = ship.transform;
                    }
                }
                else {
                    // see if we clicked a ghost
                    var ghost = command.Ghost;
                    if (ghost != null && ghost.Ship.Faction == battleManager.PlayerFactionIndex) {
                        StartShipMoveMode(ghost);
                    }
                }
                break;
        }
    }

    public override void PresentUI() {
        var activeShip = battleManager.ActiveShip;
        if (activeShip == null)
            return;

        // Proxy ships get no plane buttons.
        if (activeShip.IsProxy)
            return;
        // don't show the up/down controls when the ship is not able to change planes.

        bool hasPath = activeShip.MovementAgent.HasPath;

        // next: draw the up/down buttons over the ship.
        GUIEx.BeginScaling(1920, 1080);
        bool haveDestination = false;
        if (activeShip.Ghost != null)
            haveDestination = true;

        // Plane buttons work only when the ship has a ghost destination, a path, and room in that
        // direction.
        GUI.enabled = activeShip.CanMoveUp && hasPath && haveDestination ;
        if (inputManager.Button(inputManager.upButton,"")) {
            activeShip.DestinationSelector.ChangePlane(1);
        }

        GUI.enabled = activeShip.CanMoveDown && hasPath && haveDestination ;
        if (inputManager.Button(inputManager.downButton,"")) {
            activeShip.DestinationSelector.ChangePlane(-1);
        }

        GUIEx.EndScaling();
    }

    private void StartShipMoveMode(ShipGhost ghost) {
        if (ghost == null)
            return;

        // if the player wants to move a friendly ship, or he has already selected a ship, fire up ship destination selection mode for that
        // ship
        if (battleManager.ActiveShip != ghost.Ship) {
            // The ghost's ship is made active first so the destination state works on the ship
            // being dragged.
            battleManager.SetActiveShip(ghost.Ship.gameObject, false);
        }

        // SetState returns the state for the context; the cast relies on SelectShipDestination
        // mapping to InputStateShipDestination.
        var inputStateShipDestination = (InputStateShipDestination)inputManager.SetState(InputContext.SelectShipDestination);
        inputStateShipDestination.Ghost = ghost;
    }

    private void StartMoveAreaOfEffectMarker(AreaOfEffectMarker marker) {
        // Move runs after SetState because EnterState clears the marker.
        var inputStateChoose3DLocation = (InputStateChoose3DLocation)inputManager.SetState(InputContext.Choose3DLocation);
        inputStateChoose3DLocation.Move(marker);
    }
}
