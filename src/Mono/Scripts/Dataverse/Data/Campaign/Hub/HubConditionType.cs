/// <summary>
/// A condition of the campaign that a hub object depends on.
/// </summary>
public enum HubConditionType
{
    /// <summary>
    /// TierEqualOrGreater is value 0, the default of an unset field.
    /// </summary>
    TierEqualOrGreater,
    WarscaleBelow,
    WarscaleAbove
}

/// <summary>
/// What happens to the objects when the conditions hold.
/// </summary>
public enum HubConditionEffect
{
    SetActive
}
