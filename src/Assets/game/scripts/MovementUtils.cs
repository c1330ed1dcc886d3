/// <summary>
/// Movement helper held by AntiCollisionAgent.
/// </summary>
public class MovementUtils
{
}
