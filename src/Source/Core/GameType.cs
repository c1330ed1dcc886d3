/// <summary>
/// What kind of game is being played.
/// </summary>
public enum GameType
{
    Unknown,
    Campaign,
    Skirmish,
    ReplayCampaign
}
