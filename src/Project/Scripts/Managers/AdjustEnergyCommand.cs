/*
 * Opens the energy panel only when the planning ship uses energy distribution and the input
 * manager is choosing an action with an AdjustEnergy state registered. It then switches state,
 * opens the panel for the ship and starts a coroutine. The coroutine polls the panel's Result
 * every frame, and only an OK result turns the panel's Settings into a queued command.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

/// <summary>
/// Opens the energy distribution panel (AdjustEnergyUI, in the AdjustEnergy input state) for the ship; when the
/// player accepts the new distribution, it is queued as an AdjustEnergyDistribution command.
/// </summary>
public class AdjustEnergyCommand : MonoBehaviour, IUICommand
{
    public KeyCode shortcut = KeyCode.E;

    public KeyCode Shortcut
    {
        get { return shortcut; }
    }

    public bool DoCommand()
    {
        ShipInfo ship = UICommand.PlanningShip(this);
        BattleManager battleManager = BattleManager.Instance;
        InputManager inputManager = InputManager.Instance;
        if (ship == null || !ship.UseEnergyDistribution)
        {
            return false;
        }
        if (inputManager == null || AdjustEnergyUI.Instance == null || inputManager.Context != InputContext.ChooseAction)
        {
            return false;
        }
        // The state is looked up before switching, so a missing AdjustEnergy state only logs a
        // warning and leaves the context at ChooseAction with the panel closed.
        if (inputManager.States == null || !inputManager.States.Any(x => x.State == InputContext.AdjustEnergy))
        {
            Debug.LogWarning("AdjustEnergyCommand: no input state for InputContext.AdjustEnergy");
            return false;
        }

        inputManager.SetState(InputContext.AdjustEnergy);
        AdjustEnergyUI.Instance.AdjustEnergy(ship);
        StartCoroutine(_WaitForResult());
        return true;
    }

    private IEnumerator _WaitForResult()
    {
        // The panel instance is read once when the coroutine starts. The loop waits until its
        // Result leaves None, and a null instance ends the coroutine at once.
        AdjustEnergyUI ui = AdjustEnergyUI.Instance;
        while (ui != null && ui.Result == DialogResult.None)
        {
            yield return new WaitForEndOfFrame();
        }

        // Any result other than OK ends the coroutine with nothing queued.
        if (ui != null && ui.Result == DialogResult.OK && BattleManager.Instance != null)
        {
            BattleManager.Instance.CreateAdjustEnergyCommand(ui.Settings);
        }
    }
}
