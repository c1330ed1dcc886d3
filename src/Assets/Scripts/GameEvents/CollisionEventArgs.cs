/// <summary>
/// The ships of a collision (GameEvent.OnCollisionDetected / OnCollisionEnded), with the impact damage each took.
/// </summary>
public class CollisionEventArgs
{
	public ShipInfo Ship1 { get; set; }
	public ShipInfo Ship2 { get; set; }
	public float Damage1 { get; set; }
	public float Damage2 { get; set; }
}
