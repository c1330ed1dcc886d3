using UnityEngine;

/// <summary>
/// A collision between two ships that CollisionResolutionAgent is resolving: the two ships, whether the impact
/// damage has been dealt, the push that separates them each tick, and the round at which resolution ends.
/// </summary>
public class ManagedCollisionInfo
{
	public GameObject collider1;
	public GameObject collider2;
	public ShipInfo shipInfo1;
	public ShipInfo shipInfo2;
	public int Id1;
	public int Id2;
	public bool damageCalculated;
	/// <summary>
	/// BattleManager round after which the collision is no longer managed.
	/// </summary>
	public int collisionRoundToEnd;
	/// <summary>
	/// Displacement per tick that pushes the first ship away from the second (the second gets the opposite, scaled by
	/// the first ship's mass over its own).
	/// </summary>
	public Vector3 bounce;
	public bool stopManagement;

	/// <summary>
	/// Used by ManagedCollisionInfoConverter, which fills the fields itself.
	/// </summary>
	public ManagedCollisionInfo()
	{
	}

	public ManagedCollisionInfo(GameObject collider1, GameObject collider2)
	{
		this.collider1 = collider1;
		this.collider2 = collider2;
		shipInfo1 = collider1.GetComponent<ShipInfo>();
		shipInfo2 = collider2.GetComponent<ShipInfo>();
		// Instance ids are cached for Involves and IsPair. They differ between sessions, so the
		// converter sets them again after a load.
		Id1 = collider1.GetInstanceID();
		Id2 = collider2.GetInstanceID();
	}

	public bool Involves(GameObject go)
	{
		int id = go.GetInstanceID();
		return id == Id1 || id == Id2;
	}

	/// <summary>
	/// The order of the two objects does not matter.
	/// </summary>
	public bool IsPair(GameObject a, GameObject b)
	{
		int idA = a.GetInstanceID();
		int idB = b.GetInstanceID();
		return (idA == Id1 && idB == Id2) || (idA == Id2 && idB == Id1);
	}
}
