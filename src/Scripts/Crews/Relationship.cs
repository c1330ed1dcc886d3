/// <summary>
/// How a crew member gets on with another.
/// </summary>
public class Relationship
{
    public string characterId;
    public RelationshipStatus relationshipStatus = RelationshipStatus.Stranger;
}

/// <summary>
/// From best to worst; the value is the colour index of the relationship matrix.
/// </summary>
public enum RelationshipStatus
{
    PerfectMatch,
    Friend,
    Acquaintance,
    Stranger,
    Frosty,
    Disaster
}
