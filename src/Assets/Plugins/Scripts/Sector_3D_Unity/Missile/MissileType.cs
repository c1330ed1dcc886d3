/// <summary>
/// Missile types. ShipFactory keeps one prototype per type and each MissileLauncher is armed with one; the code
/// names no type: the members are the prototypes' and launchers' types (data/ships.json).
/// </summary>
public enum MissileType
{
    Seeker,
    Torpedo
}
