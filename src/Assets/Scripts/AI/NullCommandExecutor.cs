/*
 * Executor for a command that does nothing: it completes on its first Tick, and Cancel has nothing
 * to undo.
 */
using UnityEngine;

public class NullCommandExecutor : IBattleCommandExecutor
{
	public NullCommandExecutor(ShipInfo ship)
	{
		Ship = ship;
	}
	
	#region IBattleCommandExecutor
	public ShipInfo Ship { get; set; }
	public bool Complete { get; set; }
	
	public void Tick()
	{
		Complete = true;
	}

	public void Cancel()
	{
	}
	#endregion
}
