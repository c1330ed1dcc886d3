/*
 * Carries a missile launcher, its target ship and a battlefield widget id as one object.
 */
using UnityEngine;

public class MissileLaunchSettings {
	public MissileLauncher Launcher;
	public ShipInfo TargetShip;
	public int BattlefieldWidgetId;

}
