/// <summary>
/// Non-player ships of the player's side (escorts) that scenarios place; ShipFactory keeps one prototype per type.
/// The code names no type, the values come from the prototype and scenario data.
/// </summary>
public enum NPCShipType {
}
