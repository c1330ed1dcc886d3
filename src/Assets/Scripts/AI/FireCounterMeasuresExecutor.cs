/*
 * Fires one countermeasure from a ship toward a target point and then completes. The first Tick
 * launches from the nearest living launcher, and Complete is set on the eleventh Tick, ten ticks
 * after the launch.
 */
using System;
using UnityEngine;

public class FireCounterMeasuresExecutor : IBattleCommandExecutor
{
	private Vector3 Target { get; set; }
	private int postLaunchTicks;
		
	public FireCounterMeasuresExecutor(ShipInfo ship, Vector3 target)
	{
		Target = target;
		Ship = ship;
		postLaunchTicks = 0;
	}
		
	#region IBattleCommandExecutor
	public ShipInfo Ship { get; set; }
	public bool Complete { get; set; }
	
	public void Tick()
	{
		if (postLaunchTicks == 0)
		{
			Launch();
		}
		else if (postLaunchTicks == 10)
		{
			Complete = true;	
		}

		postLaunchTicks++;
	}

	public void Launch()
	{
		var launchers = Ship.CountermeasersLaunchers;
		CountermeasuresInfo launcher = null;
		float dist = Single.MaxValue;
		
		// The living launcher nearest the target wins; if none is alive, nothing is fired and no
		// charge is spent.
		foreach (var l in launchers)
		{
			float dst = Vector3.Distance(l.transform.position, Target);
			if (dst < dist && l.Health.IsAlive)
			{
				dist = dst;
				launcher = l;
			}
		}

		if (launcher != null)
		{
			Vector3 pos = launcher.transform.position;
			// The rotation looks from the target toward the launcher, so the countermeasure starts
			// out facing away from the target.
			GameObject go = ShipFactory.Instance.CreateCountermeasures(pos, Quaternion.LookRotation(pos - Target));
			Countermeasures cm = go.GetComponent<Countermeasures>();
			cm.Target = Target;
			cm.Ship = Ship;
			cm.Faction = Ship.Faction;
			Ship.CountermeasureCharges--;
			
			Manager<PubSub>.Instance.Publish(GameEvent.OnCountermeasureLaunched, cm);
		}
	}

	public void Cancel()
	{
	}
	#endregion
}
