/// <summary>
/// Something that BattleSimulation ticks during a simulation timeslice: the executor of a ship's battle command,
/// a weapon, a ship, or an auxiliary system.
/// </summary>
public interface IBattleCommandExecutor
{
	/// <summary>
	/// The ship that the executor acts for.
	/// </summary>
	ShipInfo Ship { get; set; }

	/// <summary>
	/// Set once the executor has nothing more to do.
	/// </summary>
	bool Complete { get; set; }

	/// <summary>
	/// One simulation tick (BattleSimulation.SimulationTicksPerSecond a second).
	/// </summary>
	void Tick();

	/// <summary>
	/// Stop: the timeslice ended or the command was interrupted.
	/// </summary>
	void Cancel();
}
