/// <summary>
/// Ids of general strings (the "generalStrings" text repository).
/// </summary>
public static class GeneralString
{
    public const int CHAR_LEVEL = 41;
    public const int CREW_DEFENSIVE_BONUS = 42;
    public const int CREW_OFFENSIVE_BONUS = 43;
    public const int CREW_NEUTRAL_BONUS = 44;
}

/// <summary>
/// Ids of the general strings of dialog buttons.
/// </summary>
public enum GeneralStrings
{
    YesButton = 38,
    NoButton = 39,
    OKButton = 40
}
