/// <summary>
/// Told the outcome of a target ship selection (InputManager.SelectTargetShip / InputStateChooseTarget).
/// </summary>
public interface ITargetSelectedCallback
{
    /// <summary>
    /// The player confirmed target; quantity is the amount chosen on the selection widget (missiles to fire).
    /// </summary>
    void TargetSelected(ShipInfo target, int quantity);

    void TargetSelectionCancelled();
}
