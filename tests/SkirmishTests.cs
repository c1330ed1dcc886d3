/*
 * Drives the skirmish setup scene through clicked buttons and simulated mouse presses and drags,
 * then checks what the scene hands to the battle in the global data. Each test opens the scene
 * with Open, after the constructor has loaded the game's config. Place and Drag work by screen
 * points projected from battlefield positions at height 20, and Text and Offered read the NGUI
 * widgets' state. Five paths are covered: a points-limited fleet setup, raising a chosen enemy,
 * quick battle, the mission simulator, and the simulator closed when no mission is done.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class SkirmishTests : Game {
	public SkirmishTests() {
		// xUnit makes a new instance for every test, so the config is loaded before each one.
		Manager<GlobalData>.Instance.LoadConfig();
	}

	static SkirmishUI Open() {
		Engine.LoadScene("config_skirmish");
		// Waits until the menu's skirmish button exists and no location widget is showing.
		RunUntil(() => GameObject.Find("skirmishButton") != null && GameObject.Find("selectLocationWidget") == null);
		return UnityEngine.Object.FindObjectOfType<SkirmishUI>();
	}

	static Vector3 OnScreen(float x, float z) { return Camera.main.WorldToScreenPoint(new Vector3(x, 20, z)); }

	// picks a ship class, then clicks the battlefield where the ship goes
	static void Place(ShipType type, float x, float z) {
		Click("Ship_" + type);
		Input.MoveMouse(OnScreen(x, z));
		// The press and the release fall on separate frames, so the UI sees a full click at the
		// pointed place.
		Input.SetMouseButton(0, true);
		Engine.Frame();
		Input.SetMouseButton(0, false);
		Engine.Frame();
	}

	// drags a placed ship (off the battlefield, it leaves the fleet)
	static void Drag(float x, float z, float toX, float toZ) {
		Input.MoveMouse(OnScreen(x, z));
		Input.SetMouseButton(0, true);
		Engine.Frame();
		Input.MoveMouse(OnScreen(toX, toZ));
		Engine.Frame();
		Input.SetMouseButton(0, false);
		Engine.Frame();
	}

	static string Text(string label) { return GameObject.Find(label).GetComponent<UILabel>().text; }

	// a class that costs the points left or more is greyed and its collider off: NGUI sends it no clicks
	static bool Offered(ShipType type) { return GameObject.Find("Ship_" + type).GetComponent<BoxCollider>().enabled; }

	[Fact]
	public void ASkirmishIsSetUpWithinThePointsAndGoesToBattle() {
		Open();
		Click("skirmishButton");
		Click("Location_skirmish_asteroids");
		Click("FleetSize1");
		// Fleet size 1 gives the player 120 points, and the enemy side that follows offers 180.
		Assert.Equal("120", Text("fleetPointsLabel"));
		Click("proceedButton");
		Assert.Equal("180 / 180", Text("pointsLabel"));
		Place(ShipType.NautilidWarrior, 400, -400);
		Place(ShipType.NautilidScout, 420, -300);
		Place(ShipType.NautilidHiveMother, 300, -420);
		// 180 - 40 = 140 spent on the warrior, the scout and the hive mother; with 40 left, the
		// hive mother is no longer offered.
		Assert.Equal("40 / 180", Text("pointsLabel"));
		Assert.False(Offered(ShipType.NautilidHiveMother));
		Drag(400, -400, 600, -400);
		// Dragging the warrior off the field returns its 30 points: 40 + 30 = 70.
		Assert.Equal("70 / 180", Text("pointsLabel"));

		Click("proceedButton");
		Assert.Equal("120 / 120", Text("pointsLabel"));
		Place(ShipType.Heavy, 100, -450);
		Place(ShipType.Heavy, 100, -350);
		Place(ShipType.Medium, 180, -400);
		// Two heavies and a medium cost 100 of the 120, leaving 20: too few for a heavy, but
		// enough for a light.
		Assert.Equal("20 / 120", Text("pointsLabel"));
		Assert.False(Offered(ShipType.Heavy));
		Assert.True(Offered(ShipType.Light));
		Place(ShipType.Light, 20, -400);
		Click("proceedButton");

		RunUntil(() => Engine.LoadedScene == "battle");
		SkirmishData data = Manager<GlobalData>.Instance.SkirmishData;
		Assert.Equal("skirmish_asteroids", data.LocationId);
		Assert.Equal(new[] { ShipType.Heavy, ShipType.Heavy, ShipType.Medium, ShipType.Light }, data.PlayerShips.Select(s => s.enemyTypeId));
		// The removed warrior is not in the enemy list; the scout is recorded with a minimum spawn
		// of 3 and the hive mother with 1.
		Assert.Equal(new[] { (ShipType.NautilidScout, 3), (ShipType.NautilidHiveMother, 1) }, data.EnemyShips.Select(s => (s.enemyTypeId, s.minToSpawn)));
	}

	[Fact]
	public void AnEnemyChosenWhileTheStrikeGroupIsPlacedIsRaisedInItsOwnRecord() {
		Open();
		Click("skirmishButton");
		Click("Location_skirmish_asteroids");
		Click("FleetSize1");
		Click("proceedButton");
		Place(ShipType.NautilidWarrior, 400, -400);
		Click("proceedButton");
		Place(ShipType.Heavy, 100, -400);
		// A drag that ends where it began selects the warrior without moving it.
		Drag(400, -400, 400, -400);   // chooses the warrior
		Click("raiseButton");
		Click("proceedButton");

		RunUntil(() => Engine.LoadedScene == "battle");
		SkirmishData data = Manager<GlobalData>.Instance.SkirmishData;
		Assert.Equal(20, data.PlayerShips.Single().position.y, 2);
		// The raised enemy is saved at height 30, and the player ship stays at 20.
		Assert.Equal(30, data.EnemyShips.Single().position.y, 2);
	}

	[Fact]
	public void QuickBattlePicksASetUpByItself() {
		HashSet<string> locations = new HashSet<string>();
		// Tries seeds 1 to 8 and stops once both locations have come up; the final check fails if
		// that never happens.
		for (int seed = 1; seed <= 8 && locations.Count < 2; seed++) {
			UnityEngine.Random.InitState(seed);
			Open();
			Click("quickBattleButton");
			RunUntil(() => Engine.LoadedScene == "battle");
			SkirmishData data = Manager<GlobalData>.Instance.SkirmishData;
			Assert.NotEmpty(data.PlayerShips);
			Assert.NotEmpty(data.EnemyShips);
			locations.Add(data.LocationId);
		}
		Assert.Equal(new[] { "skirmish_asteroids", "skirmish_open" }, locations.OrderBy(l => l));
	}

	[Fact]
	public void TheMissionSimulatorReplaysACompletedMission() {
		// Marking H1M1 completed makes the simulator list it.
		Manager<GlobalData>.Instance.AddCompletedScenario("H1M1");
		Open();
		Click("missionSimulatorButton");
		Click("Mission_H1M1");
		Assert.NotEmpty(Text("missionNameLabel"));
		Click("proceedButton");
		int commandPoints = StaticData.Instance.CommandPointsByHub[0];
		Assert.Equal(commandPoints.ToString(), Text("commandPointsLabel"));
		Place(ShipType.Heavy, 80, -320);
		// Placing the heavy takes one command point from the hub's allowance.
		Assert.Equal((commandPoints - 1).ToString(), Text("commandPointsLabel"));
		Click("proceedButton");

		RunUntil(() => Engine.LoadedScene == "battle");
		MissionReplayData replay = Manager<GlobalData>.Instance.MissionReplayData;
		Assert.Equal("H1M1", replay.scenarioId);
		Assert.Equal(ShipType.Heavy, replay.PlayerShips.Single().enemyTypeId);
	}

	[Fact]
	public void WithNoCompletedMissionTheSimulatorIsClosedAndBackReturnsToTheMenu() {
		Open();
		// With no completed scenario, the simulator button is disabled.
		Assert.False(GameObject.Find("missionSimulatorButton").GetComponent<UIButton>().isEnabled);
		Click("backButton");
		RunUntil(() => Engine.LoadedScene == "main_menu");
	}
}
