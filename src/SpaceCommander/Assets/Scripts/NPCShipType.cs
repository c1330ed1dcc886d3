/// <summary>
/// Non-player ships of the player's side (escorts) that scenarios place; ShipFactory keeps one prototype per type.
/// The code names no type: the members are the prototypes' (data/ships.json) and scenarios' types.
/// </summary>
public enum NPCShipType
{
    /// <summary>
    /// This is the only member, so it is also the value of any unset NPCShipType field.
    /// </summary>
    Transport
}
