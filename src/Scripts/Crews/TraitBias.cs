/// <summary>
/// The leaning of a crew member at a level, and of the flagship's crew as a whole.
/// </summary>
public enum TraitBias
{
    None,
    Neutral,
    Defensive,
    Offensive
}
