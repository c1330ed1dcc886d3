/// <summary>
/// Missile types. ShipFactory keeps one prototype per type and each MissileLauncher is armed with one; the code
/// names no type, the values come from the prototype and launcher data.
/// </summary>
public enum MissileType {
}
