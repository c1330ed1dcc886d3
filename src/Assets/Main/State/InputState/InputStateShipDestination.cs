/*
 * Input state for picking where the active ship moves. Entering starts location selection on the
 * ship's destination selector and hides the command buttons and ship selector. Releasing the left
 * mouse button ends the selection, marks the ship as moved and returns input to ChooseAction.
 */
using UnityEngine;

public class InputStateShipDestination : InputState {

    BattleManager battleManager;

    protected override void Awake() {
        base.Awake();
        battleManager = BattleManager.Instance;
    }

    public ShipGhost Ghost { get; set; }

    public override void EnterState() {
        battleManager.ActiveShip.DestinationSelector.BeginSelectLocation();
        inputManager.ShowCommandButtons = false;
        inputManager.ShowShipSelector = false;
        inputManager.ShowSelectedShipInfo = true;
    }
    
    public override void ProcessCommand(InputCommandData command)
    {
        bool changeState = false;
        ShipDestinationSelector destSelector = battleManager.ActiveShip.DestinationSelector;

        // Only a left-button release finishes the selection; on every other frame the selector
        // stays active.
        if (Input.GetMouseButtonUp(0)) {
            destSelector.EndSelectLocation();
            battleManager.ActiveShip.Moved = true;
            changeState = true;
        }

        if (changeState) {
            inputManager.SetState(InputContext.ChooseAction);
            PathIntersectionAgent.Instance.Test(0);
        }

	}	
}
