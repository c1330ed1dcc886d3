/// <summary>
/// The battle cameras that CameraManager switches between.
/// </summary>
public enum CameraMode
{
	Default,
	Overhead,
	FixedAngle,
	Side,
	Map
}
