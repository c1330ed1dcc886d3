/*
 * While this state is active, releasing PageUp or PageDown moves the active ship's destination
 * selector one plane up or down. EnterState caches the ship and its selector, so it must run
 * before ProcessCommand.
 */
using UnityEngine;

public class InputStateShipHeight : InputState {

	public float speed;
   
    private ShipInfo ship;
    private ShipDestinationSelector destSelector;

    public override void EnterState() {
        ship = BattleManager.Instance.ActiveShip;
        destSelector = ship.DestinationSelector;
    }

	public override void ProcessCommand(InputCommandData command)
    {
        if(Input.GetKeyUp(KeyCode.PageUp)) {
            destSelector.ChangePlane(1);
        } else if(Input.GetKeyUp(KeyCode.PageDown)) {
            destSelector.ChangePlane(-1);
        }
	}	
}
