/// <summary>
/// The weapon fitted to a weapon mount point; ShipFactory makes the weapon prefab of each type.
/// </summary>
public enum WeaponType
{
    Laser,
    DualPulseLaser,
    DualPhasor,
    TriPhasor,
    TriPhasorBlueGreen,
    TriPhasorOrangeAmber
}
