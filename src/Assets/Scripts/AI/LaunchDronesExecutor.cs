/*
 * Launches a mothership's drone squadron one drone at a time. The constructor asks DroneManager
 * which squadron to launch and completes at once if there is none or it has no unlaunched drones.
 * Otherwise it reuses or creates the squadron object, sets its faction, index and mothership, and
 * adds it to the battle. Each Tick then launches one drone from the squadron's launch point, with
 * ten idle ticks between launches. When none are left, it publishes OnShipCreated for the squadron
 * and adds it to the mothership's active squadrons.
 */
using UnityEngine;

public class LaunchDronesExecutor : IBattleCommandExecutor
{
	private int squadronId;
	private int remainingToLaunch;
	private int nextLaunch;
	private DroneManager droneManager;
	private GameObject droneSquadron;
	private int droneSequenceId;
	private DroneSquadron squadron;
	private Transform launchPoint;
	
	public LaunchDronesExecutor(ShipInfo mothership)
	{
		Ship = mothership;
		droneManager = mothership.GetComponent<DroneManager>();
		squadronId = droneManager.DetermineSquadronToLaunch();
		if (squadronId == -1)
		{
			Debug.Log("No squadron to launch!");
			Complete = true;
			return;
		}

		remainingToLaunch = droneManager.UnlaunchedDronesInSquadron(squadronId);
		if (remainingToLaunch == 0)
		{
			Debug.Log("Warning: There are no squadrons available to launch");
			Complete = true;
			return;
		}

		// Squadrons share launch points round-robin; e.g. squadron 5 on a mothership with 2 points
		// uses point 1.
		launchPoint = mothership.DroneLaunchPoint[squadronId % mothership.DroneLaunchPoint.Length];
		
		droneSquadron = droneManager.GetSquadron(squadronId);
		if (droneSquadron == null)
		{
			droneSquadron =
				ShipFactory.Instance.CreateShip(ShipType.DroneSquadron, Vector3.zero, Vector3.zero);
			droneSquadron.name = string.Format("DroneSquadron_{0}_{1}", mothership.name, squadronId);
			droneManager.SetSquadronObject(squadronId, droneSquadron);
		}
		else
		{
			droneSquadron.SetActive(true);
		}
		
		squadron = droneSquadron.GetComponent<DroneSquadron>();
		squadron.DroneManager = droneManager;
		squadron.SquadronId = squadronId;
		squadron.BeginLaunch();
		
		ShipInfo info = droneSquadron.GetComponent<ShipInfo>();
		info.Faction = Ship.Faction;
		info.ShipIndex = BattleManager.Instance.GetNextShipIndexForFaction(Ship.Faction);
		info.Mothership = mothership;
		
		BattleManager.Instance.AddShip(droneSquadron);
	}
	
	#region IBattleCommandExecutor
	public ShipInfo Ship { get; set; }
	public bool Complete { get; set; }
	
	public void Tick()
	{
		if (Complete) return;
		if (droneSquadron == null)
		{
			Complete = true;
			return;
		}

		// Countdown set after each launch, giving ten idle ticks before the next drone.
		if (nextLaunch > 0)
		{
			nextLaunch--;
			return;
		}
		
		ShipInfo info = droneSquadron.GetComponent<ShipInfo>();
		ShipInfo droneInfo = null;
		GameObject droneObj = null;
		
		bool droneCreated = false;
		// Walks the squadron's drone list from droneSequenceId. A living drone is moved to the
		// launch point and reactivated, a dead one is skipped, and past the end of the list a new
		// drone is built and added.
		while (!droneCreated)
		{
			if (droneSequenceId >= squadron.Drones.Count)
			{
				droneObj = ShipFactory.Instance.CreateShip(ShipType.Drone, launchPoint.position,
					launchPoint.rotation.eulerAngles);
				droneObj.name = string.Format("Drone_{0}_{1}_{2}", Ship.name, squadronId, droneSequenceId);
				squadron.Drones.Add(droneObj);
				droneInfo = droneObj.GetComponent<ShipInfo>();
				info.AddChild(droneInfo);

				if (droneManager.Mothership.IsFlagShip)
				{
					droneInfo.MaxTurnRate = SkillsAgent.Instance.ApplyFlagshipMissilesAndDroneTurningCircleModifier(droneInfo.MaxTurnRate);
				}
				
				droneCreated = true;
				continue;
			}

			droneObj = squadron.Drones[droneSequenceId];
			droneInfo = droneObj.GetComponent<ShipInfo>();
			if (droneInfo.IsAlive)
			{
				droneObj.transform.position = launchPoint.position;
				droneObj.transform.rotation = launchPoint.rotation;
				droneObj.gameObject.SetActive(true);
				droneCreated = true;
			}
			else
			{
				droneSequenceId++;
			}

		}

		droneInfo.Mothership = droneManager.Mothership;

		var move = droneObj.GetComponent<DroneMovementAgent>();
		move.Squadron = squadron;
		// The list index becomes DroneNo, which picks the drone's height layer while it circles.
		move.DroneNo = droneSequenceId;

		droneInfo.PropulsionPower = 0.5f;	// Used to set initial forward velocity

		droneManager.Launch(squadronId, droneObj);
		droneSequenceId++;

		// Finishing depends on DroneManager's count, not on the list, so the squadron is published
		// only once every unlaunched drone has gone.
		if (droneManager.UnlaunchedDronesInSquadron(squadronId) > 0)
		{
			nextLaunch = 10;
		}
		else
		{
			Complete = true;
			Manager<PubSub>.Instance.Publish(GameEvent.OnShipCreated, droneSquadron);
			droneManager.Mothership.ActiveSquadrons.Add(info);
		}
	}
	
	public void Cancel()
	{
	}
	#endregion
}
