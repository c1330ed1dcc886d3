/// <summary>
/// What a drone is doing (DroneMovementAgent).
/// </summary>
public enum DroneAction
{
	Launch,
	Circle,
	Attack,
	Retreat,
	Dock,
	FinalApproach,
	Drift
}
