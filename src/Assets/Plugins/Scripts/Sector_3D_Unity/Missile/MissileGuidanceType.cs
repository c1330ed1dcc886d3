/// <summary>
/// How a missile type finds its target: no guidance, homing on a target ship, fired straight at it, or not known
/// (no prototype for the missile type).
/// </summary>
public enum MissileGuidanceType
{
    None,
    Target,
    Unguided,
    Undefined
}
