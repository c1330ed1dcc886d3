/// <summary>
/// A completed campaign mission replayed in the mission simulator, handed to the battle through GlobalData:
/// the scenario id and the strike group that the player placed.
/// </summary>
public class MissionReplayData
{
	public string scenarioId;
	public ShipStartingPosition[] PlayerShips { get; set; }
}
