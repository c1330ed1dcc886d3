/*
 * Drops one mine behind the ship, at its CollisionExclusionZoneRadius back along its forward axis,
 * on the first Tick and completes at once.
 */
using UnityEngine;

public class LayMineExecutor : IBattleCommandExecutor
{
	public LayMineExecutor(ShipInfo ship)
	{
		Ship = ship;
	}

	#region IBattleCommandExecutor
	public bool Complete { get; set; }
	public ShipInfo Ship { get; set; }
	
	public void Tick()
	{
		if (Complete) return;

		var pos = Ship.transform.position + -Ship.transform.forward * Ship.CollisionExclusionZoneRadius;
		ShipFactory.Instance.CreateMine(pos);
		
		Complete = true;
	}

	public void Cancel()
	{
		
	}
	#endregion
}
