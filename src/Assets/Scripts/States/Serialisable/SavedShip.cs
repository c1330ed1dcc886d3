/// <summary>
/// Plain data holder pairing a ship type with its life points.
/// </summary>
public class SavedShip
{
    public ShipType ShipType { get; set; }

    public int LifePoints { get; set; }
}
