/// <summary>
/// The tracks that MusicMixer plays. The hub and skirmish music are the default track.
/// </summary>
public enum MusicTrack
{
    None,
    Default,
    Theme,
    Victory,
    Defeat,
    HubMusic = Default,
    SkirmishMusic = Default
}
