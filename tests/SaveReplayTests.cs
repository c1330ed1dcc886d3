using System.Linq;
using FullSerializer;
using UnityEngine;
using Xunit;

// Pause, save and resume a campaign battle; the replay of the last round.
public class SaveReplayTests : Game {
	static GlobalData Data { get { return Manager<GlobalData>.Instance; } }
	static InputContext Context { get { return InputManager.Instance.Context; } }
	static void Do(string command) { Commands.Run(command); }
	// the ships (drones too) with their place and health, and the missiles with their place and whether they have blown up
	static string State() {
		// The parts are sorted so the string does not depend on the order FindObjectsOfType
		// returns. Life is kept to one decimal.
		return string.Join("; ", Object.FindObjectsOfType<ShipInfo>().Select(s => s.name + " " + s.transform.position + " " + s.LifePoints.ToString("F1"))
			.Concat(Object.FindObjectsOfType<Missile>().Select(m => m.name + " " + m.transform.position + (m.Detonated ? " detonated" : ""))).OrderBy(s => s));
	}

	[Fact]
	public void ASavedBattleResumesFromTheMainMenuWithItsShipsHealthRoundMissilesAndDronesAndPlaysOn() {
		FleetShipInfo flagship = MissionTests.Campaign("H1M1").PlayerFleet[0];
		flagship.missilesRemaining = 8;   // as the hub stocks them at a campaign's start
		flagship.dronesRemaining = 6;
		BattleManager battle = MissionTests.Battle("H1M1");
		BattleTests.EndTurn(battle);
		// Waits for the player's turn before the UI buttons are pressed.
		RunUntil(() => InputManager.AllowInput && Context == InputContext.ChooseAction, 30);
		Do("button [dronesButton]");   // the flagship's drones, and its missiles at the nearest scout
		Do("button [missileButton]");
		Do("ngui TargetOK");
		BattleTests.EndTurn(battle);   // round 2 brings two more scouts
		Assert.Equal(2, battle.Rounds);
		RunUntil(() => InputManager.AllowInput && Context == InputContext.ChooseAction, 30);
		Assert.Equal(3, Object.FindObjectsOfType<DroneMovementAgent>().Length);
		Assert.Equal(1, Object.FindObjectsOfType<Missile>().Count(m => !m.Detonated));   // one still in flight
		// A snapshot from before the save, compared with the resumed battle.
		string before = State();
		int round = battle.Rounds;

		Do("key Escape");
		Assert.Equal(InputContext.Paused, Context);
		Press("Save Campaign");
		RunUntil(() => Object.FindObjectsOfType<SaveSlotWidget>().Any(), 5);
		Engine.Run(0.5f);
		UICamera.Click(Object.FindObjectsOfType<SaveSlotWidget>().First().gameObject);
		Click("LoadSaveButton");
		Engine.Run(0.5f);
		Assert.Equal(InputContext.ChooseAction, Context);
		// The save records that the campaign was in a battle, which the main menu needs in order
		// to offer Resume.
		Assert.True(Data.LoadCampaign(1).InBattle);

		// Leaves the live battle behind, so everything checked below comes from the save.
		Engine.LoadScene("main_menu");
		RunUntil(() => Shows("button: Resume Campaign"));
		Press("Resume Campaign");
		RunUntil(() => Engine.LoadedScene == "battle", 20);
		battle = BattleManager.Instance;
		RunUntil(() => battle.Phase == BattlePhase.Planning && battle.CanEndPlanning, 20);
		Assert.Equal(round, battle.Rounds);
		// Same ships, drones, health and missiles, with the same round count.
		Assert.Equal(before, State());

		// it plays on: the missiles fly on and blow up, the drones fly on
		Missile[] missiles = Object.FindObjectsOfType<Missile>();
		Vector3[] drones = Object.FindObjectsOfType<DroneMovementAgent>().Select(d => d.transform.position).ToArray();
		BattleTests.EndTurn(battle);
		Assert.Equal(round + 1, battle.Rounds);
		Assert.All(missiles, m => Assert.True(m.Detonated));
		Assert.NotEqual(drones, Object.FindObjectsOfType<DroneMovementAgent>().Select(d => d.transform.position).ToArray());

		// a resumed battle aborted from the pause menu goes back to the main menu
		RunUntil(() => InputManager.AllowInput && Context == InputContext.ChooseAction, 30);
		Do("key Escape");
		Press("Abort Battle");
		Press("Yes");
		RunUntil(() => Engine.LoadedScene == "main_menu", 10);
	}

	[Fact]
	public void ObjectsInactiveOrGoneAtLoadDoNotStopTheConverters() {
		GameObject ship1 = new GameObject("Ship1"), ship2 = new GameObject("Ship2");
		ship1.transform.position = new Vector3(10, 20, 30);
		fsSerializer serializer = new fsSerializer();
		serializer.AddConverter(new GameObjectConverter());
		serializer.AddConverter(new ManagedCollisionInfoConverter());
		fsData shipData, collisionData;
		// Both objects are serialized while active and alive.
		serializer.TrySerialize(typeof(GameObject), ship1, out shipData);
		serializer.TrySerialize(typeof(ManagedCollisionInfo), new ManagedCollisionInfo(ship1, ship2), out collisionData);

		// an object inactive at load is found by its name and gets its saved place and state back
		ship1.SetActive(false);
		ship1.transform.position = Vector3.zero;
		object model = null;
		Assert.True(serializer.TryDeserialize(shipData, typeof(GameObject), ref model).Succeeded);
		Assert.Same(ship1, model);
		Assert.True(ship1.activeSelf);
		Assert.Equal(new Vector3(10, 20, 30), ship1.transform.position);

		// a collision with a ship gone at load is read with that side empty (the resolution then drops it)
		Object.Destroy(ship2);
		Engine.Frame();
		// Cleared so that the ship read above is not passed in as the object to fill.
		model = null;
		Assert.True(serializer.TryDeserialize(collisionData, typeof(ManagedCollisionInfo), ref model).Succeeded);
		ManagedCollisionInfo info = (ManagedCollisionInfo)model;
		Assert.Same(ship1, info.collider1);
		Assert.Null(info.collider2);
	}
}
public class ReplayTests : Game {
	[Fact]
	public void TheReplayPlaysTheRoundAgainWithPauseSpeedAndRestartAndLeavesTheShipsWhereTheyEnded() {
		BattleManager battle = BattleTests.Skirmish(new[] { BattleTests.At(ShipType.Heavy, 100, -250, 90) }, BattleTests.At(ShipType.NautilidWarrior, 300, -250, 270));
		ShipInfo heavy = BattleTests.Ship("Heavy0000");
		Vector3 start = heavy.transform.position;
		BattleTests.EndTurn(battle);
		Vector3 end = heavy.transform.position;

		battle.StartReplay();
		Assert.Equal(InputContext.Replay, InputManager.Instance.Context);
		Engine.Run(0.3f);
		Assert.True(ReplayAgent.Instance.IsBusy);
		// 0.3 seconds in, the ship is more than 5 back from where the round left it.
		Assert.True(heavy.transform.position.x < end.x - 5, "the ship goes back to the round's start");
		Click("pauseButton");
		// Pause stops time entirely.
		Assert.Equal(0, Time.timeScale);
		Click("playButton");
		Click("slowPlayspeedButton");
		// Slow play runs at a quarter speed, shown as 25%.
		Assert.Equal(0.25f, Time.timeScale);
		Assert.Equal("25%", Object.FindObjectOfType<ReplayControlsUI>().playbackSpeedLabel.text);
		Click("restartButton");
		RunUntil(() => !ReplayAgent.Instance.IsBusy, 60);
		// After the full replay the ship is back where the round ended, to 1 decimal, on x and z.
		Assert.Equal(end.x, heavy.transform.position.x, 1);
		Assert.Equal(end.z, heavy.transform.position.z, 1);
		Engine.Frame();   // the replay state enables the continue button in its next frame
		Click("continueButton");
		Assert.Equal(InputContext.ChooseAction, InputManager.Instance.Context);
		// Leaving the replay gives back the player's turn at full speed.
		Assert.Equal(1, Time.timeScale);
	}

	[Fact]
	public void WithNoRecorderALifetimeStillHidesAndDisablesItsObject() {
		RecorderAgent.Instance = null;   // as before any battle
		GameObject flare = new GameObject("Flare");
		MeshRenderer renderer = flare.AddComponent<MeshRenderer>();
		Lifetime lifetime = flare.AddComponent<Lifetime>();
		lifetime.manageRenderer = true;
		lifetime.renderer = renderer;
		Engine.Frame();
		// Hiding and disabling do not depend on a RecorderAgent instance.
		lifetime.Disable(0);
		Assert.False(renderer.enabled);
		Assert.False(flare.activeSelf);
	}
}
