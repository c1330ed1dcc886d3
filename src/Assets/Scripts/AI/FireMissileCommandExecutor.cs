/*
 * Launches one missile from a given launcher at a target ship and then completes. LaunchMissile
 * runs on the first Tick, Complete is set on the tenth, and later Ticks do nothing.
 */
using UnityEngine;

public class FireMissileCommandExecutor : IBattleCommandExecutor
{
	private MissileLauncher missileLauncher;
	private ShipInfo targetShip;
	private int widgetId;
	
	private int postLaunchTicks;
	
	public FireMissileCommandExecutor(MissileLaunchSettings settings)
	{
		missileLauncher = settings.Launcher;
		targetShip = settings.TargetShip;
		widgetId = settings.BattlefieldWidgetId;
		
		Ship = missileLauncher.Ship;
	}

	#region IBattleCommandExecutor
	public bool Complete { get; set; }
	public ShipInfo Ship { get; set; }
	
	public void Tick()
	{
		if (Complete) return;
		
		if (postLaunchTicks == 0)
		{
			LaunchMissile();
		}
		
		postLaunchTicks++;
		
		if (postLaunchTicks == 10)
		{
			Complete = true;	
		}
	}

	public void Cancel()
	{
		
	}
	#endregion
	
	private void LaunchMissile()
	{
		// If no missiles are left or the factory returns null, nothing is launched and the count
		// stays the same, but the executor still completes after ten ticks.
		if (Ship.Missiles > 0)
		{
			GameObject newMissileGO =
				ShipFactory.Instance.CreateMissile(missileLauncher.ArmedMissileType,
					missileLauncher.transform.position, missileLauncher.transform.rotation);
			
			if (newMissileGO != null)
			{
				Missile newMissile = newMissileGO.GetComponent<Missile>();

				// Unguided missiles go through LaunchUnguided; every other guidance type goes
				// through Initialise.
				if (newMissile.GuidanceType == MissileGuidanceType.Unguided)
				{
					newMissile.LaunchUnguided(missileLauncher, targetShip, widgetId);
				}
				else
				{
					newMissile.Initialise(missileLauncher, targetShip, widgetId);
				}
				
				Manager<PubSub>.Instance.Publish(GameEvent.OnMissileLaunched, newMissile);
				
				Ship.Missiles--;
				GA.API.Design.NewEvent("LaunchMissile:" + missileLauncher.ArmedMissileType.ToString());
				RecorderAgent.Instance.RecordMissileLaunch(newMissileGO);
			}
		}
	}
}
