/// <summary>
/// The two sides of the warscale: offensive (positive) and defensive (negative).
/// </summary>
public enum WarscaleType {
    /// <summary>
    /// Offensive is 0, so an unset WarscaleType field reads as offensive.
    /// </summary>
    Offensive,
    Defensive
}
