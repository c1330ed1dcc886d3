/// <summary>
/// The skirmish chosen on the set-up screen, handed to the battle through GlobalData: the location (a scenario
/// id), the grid size, where both fleets start and the mission objectives.
/// </summary>
public class SkirmishData
{
	public string LocationId { get; set; }
	public int GridSize { get; set; }
	public ShipStartingPosition[] PlayerShips { get; set; }
	public ShipStartingPosition[] EnemyShips { get; set; }
	public MissionObjective[] MissionObjectives { get; set; }
}
