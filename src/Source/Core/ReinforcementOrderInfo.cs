/// <summary>
/// A ship ordered as a reinforcement, arriving after a number of rounds.
/// </summary>
public class ReinforcementOrderInfo
{
    /// <summary>
    /// Unset fields give the enum's zero value and counts of 0.
    /// </summary>
    public ShipType ShipType;
    public int TotalOrderType;
    public int RoundsUntilFulfilment;
}
