/// <summary>
/// The view of the campaign hub to show.
/// </summary>
public enum HubScope
{
    None,
    GlobalMap,
    MissionSelect,
    CrewLoadout
}
