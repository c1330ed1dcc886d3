/*
 * Lets the player cycle through and confirm a target ship for a command. Init stores the
 * candidates and the initial target, optionally spawns an overlay that follows the target, and
 * shows the widget. Clicking an enemy candidate first moves the camera and overlay to it, and a
 * second click on the same ship confirms it. The widget's buttons call OnClickNext, OnClickPrev,
 * OnClickOK and OnClickCancel. EndChooseTarget reports to Callback, hides the widget, refocuses
 * the camera on the active ship, destroys the overlay and, unless given None, switches state.
 */
using System;
using System.Linq;
using GA;
using UnityEngine;

public class InputStateChooseTarget : InputState
{
    public SelectTargetWidget widget;

    private BattleManager battleManager;
    private ShipInfo targetShip;

    // called to end selection
    public ITargetSelectedCallback Callback { get; set; }

    /// <summary>
    /// When null, the membership filter in ProcessCommand is skipped.
    /// </summary>
    private ShipInfo[] potentialTargets;

    private AnimatedOverlay animatedOverlay;

    protected override void Awake()
    {
        base.Awake();
        battleManager = BattleManager.Instance;
        widget.Hide();
    }

    public override void EnterState()
    {
        inputManager.ShowShipSelector = false;
        inputManager.ShowCommandButtons = false;
        inputManager.ShowSelectedShipInfo = false;
    }

    public override void ProcessCommand(InputCommandData command)
    {
        switch (command.Command)
        {
            case InputCommand.LeftStartDrag:
                if (command.Ghost != null)
                {
                    // we are starting a move
                    EndChooseTarget(false,InputContext.None);
                    InputStateShipDestination state = (InputStateShipDestination)inputManager.SetState(InputContext.SelectShipDestination);
                    state.Ghost = command.Ghost;
                }
                break;
            case InputCommand.LeftClick:
                ShipInfo ship = command.Ship;
                if (ship == null)
                    return;
                
                // ignore choices not in the list
                if (potentialTargets != null && !potentialTargets.Contains(ship))
                    return;

                // A friendly click cancels targeting, returns to ChooseAction and makes that ship
                // active.
                if (ship.Faction != battleManager.PlayerTeamIndex)
                {
                    // Two clicks on the same enemy confirm it: the first only makes it the current
                    // target. A dead ship is never made the target by a click.
                    if (targetShip != ship)
                    {
                        // next target
                        if (ship.IsAlive)
                        {
                            ChangeTarget(ship);
                        }
                    }
                    else
                    {
                        // already targetted, select it.
                        EndChooseTarget(true, InputContext.ChooseAction);
                    }
                }
                else
                {
                    EndChooseTarget(false, InputContext.ChooseAction);
                    battleManager.SetActiveShip(ship.gameObject, true);
                }
                break;
        }
    }

    public void Init(ShipInfo[] potentialTargets, ShipInfo initialTarget , int maxQty, string qtyNotation , GameObject targetOverlayPrefab)
    {
        this.potentialTargets = potentialTargets;
        targetShip = initialTarget;
        if (targetOverlayPrefab != null)
        {
            var overlay = Instantiate(targetOverlayPrefab) as GameObject;
            animatedOverlay = overlay.GetComponent<AnimatedOverlay>();
            animatedOverlay.target = targetShip.transform;
        }
        // The last argument is true only when there is more than one candidate.
        widget.Show(maxQty,qtyNotation,potentialTargets.Length >1);
    }

    public void OnClickNext()
    {
        AdvanceTarget(1);
    }


    public void OnClickPrev()
    {
        AdvanceTarget(-1);
    }

    public void OnClickOK()
    {
        EndChooseTarget(true, InputContext.ChooseAction);
    }

    public void OnClickCancel()
    {
        EndChooseTarget(false, InputContext.ChooseAction);
    }

    private void ChangeTarget(ShipInfo newTarget)
    {
        CameraManager.Instance.Target = newTarget.transform;
        targetShip = newTarget;
        if (animatedOverlay != null)
        {
            animatedOverlay.target = targetShip.transform;
        }
    }

    private void AdvanceTarget(int dir)
    {
        // Wraps around the list. With 4 candidates, index 0 and dir -1 gives -1 + 4 = 3, and index
        // 3 and dir 1 gives 4 % 4 = 0. If the current target is not in the list, nothing changes.
        var index = Array.IndexOf(potentialTargets,targetShip);
        if (index != -1)
        {
            index += dir;
            if (index < 0)
                index += potentialTargets.Length;
            else
                index %= potentialTargets.Length;
            ChangeTarget(potentialTargets[index]);
        }
    }

    private void EndChooseTarget(bool confirm, InputContext nextState)
    {
        if (confirm)
        {
            if (Callback != null)
            {
                // The widget's chosen quantity is passed along with the target. With no Callback
                // set, confirming plays no sound.
                Callback.TargetSelected(targetShip, widget.Quantity);
                AudioManager.Instance.Play(AudioEffectType.SelectTarget);
            }
        }
        else
        {
            Callback.TargetSelectionCancelled();
            // Cancelling also turns off the target's highlight ring.
            targetShip.HighlightRing.Show = false;
            AudioManager.Instance.Play(AudioEffectType.CancelSelectTarget);
        }

        widget.Hide();
        CameraManager.Instance.Target = battleManager.ActiveShip.transform;

        if (animatedOverlay != null)
            Destroy(animatedOverlay.gameObject);
        animatedOverlay = null;

        if (nextState != InputContext.None)
        {
            inputManager.SetState(nextState);
            // Skips the next command so the click that ended targeting is not handled again by the
            // next state.
            inputManager.IgnoreNextCommand = true;
        }
    }
}
