/// <summary>
/// Which enemy a weapon picks when its ship is on autofire and several are in its arc and range. Set per weapon
/// mount in the weapon info popup and kept with the campaign fleet (FleetShipInfo.autofireHeuristic).
/// </summary>
public enum WeaponAutofireHeuristic
{
    NearestTarget,
    WeakestTarget,
    StrongestTarget
}
