using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;
using static BattleTests;

// Battle planning by keys and mouse, through the host's commands on the real battle scene.
public class InputTests : Game {
	readonly BattleManager battle;
	readonly ShipInfo medium, light, heavy, warrior, scout;

	// a skirmish: the Medium escort (active), a Light and a Heavy escort facing east, a Nautilid warrior and scout facing them
	public InputTests() {
		// A fixed seed makes the battle repeat, with the same hits and the same round in which
		// both enemies are destroyed.
		Random.InitState(8);
		GlobalData global = Manager<GlobalData>.Instance;
		global.LoadConfig();
		global.TutorialStatus.Completed.Add("rounds");   // a player who has read the first hints
		LoadGeneralStrings();
		global.State.GameType = GameType.Skirmish;
		global.SkirmishData = new SkirmishData { LocationId = "skirmish_open", GridSize = 500,
			MissionObjectives = new[] { new MissionObjective { missionType = MissionObjectiveType.DestroyAllAIImmediate } },
			PlayerShips = new[] { At(ShipType.Medium, 100, -250, 90), At(ShipType.Light, 100, -200, 90), At(ShipType.Heavy, 60, -300, 90) },
			EnemyShips = new[] { At(ShipType.NautilidWarrior, 220, -240, 270), At(ShipType.NautilidScout, 230, -190, 270) } };
		Engine.LoadScene("battle");
		battle = BattleManager.Instance;
		RunUntil(() => battle.Phase == BattlePhase.Planning && battle.CanEndPlanning && InputManager.AllowInput);
		// Names are the ship type followed by the spawn index, with players spawned before
		// enemies.
		medium = Ship("Medium0000"); light = Ship("Light0001"); heavy = Ship("Heavy0002");
		warrior = Ship("NautilidWarrior0003"); scout = Ship("NautilidScout0004");
	}

	static InputContext Context { get { return InputManager.Instance.Context; } }

	// a host command, as typed
	static void Do(string command) { Commands.Run(command); }

	// where a point of the battlefield is on the screen, once the camera has settled
	static string OnScreen(Vector3 p) {
		Engine.Run(1);
		Vector3 v = Camera.main.WorldToScreenPoint(p);
		// Whole pixels in the invariant culture, so the command text never carries a culture's own
		// signs.
		return string.Format(CultureInfo.InvariantCulture, "{0:0} {1:0}", v.x, v.y);
	}
	static void ClickOn(Vector3 p) { Do("click " + OnScreen(p)); }
	static void ClickOn(ShipInfo ship) { ClickOn(ship.transform.position); }

	[Fact]
	public void EachShipIsSelectedInTurnAndGivenItsCourse() {
		Do("key RightBracket");
		Assert.Equal(light, battle.ActiveShip);
		Do("key RightBracket");
		Assert.Equal(heavy, battle.ActiveShip);
		// RightBracket steps to the next ship; the number keys choose a ship by its place.
		Do("key Alpha1");
		Assert.Equal(medium, battle.ActiveShip);
		ClickOn(light);
		Assert.Equal(light, battle.ActiveShip);
		ClickOn(heavy);
		Assert.Equal(heavy, battle.ActiveShip);

		// the ghost at the end of the planned path is dragged to the new destination, off to starboard: the ship turns on its way
		ShipPath path = heavy.MovementAgent.Path;
		// The Heavy starts at (60, -300) heading east (90). Its new end near (85, -325) brings it
		// round to a heading between 100 and 180.
		Do("drag " + OnScreen(path.EndPoint) + " " + OnScreen(heavy.transform.position + new Vector3(25, 0, -25)));
		Assert.Equal(InputContext.ChooseAction, Context);
		Assert.True(heavy.Moved);
		Assert.InRange(path.EndPoint.z, -330, -305);
		Assert.InRange(path.EndOrientation().eulerAngles.y, 100, 180);
		// Each key moves the end one plane of 10: from 20 up to 30, then down to 10.
		Do("key PageUp");
		Assert.Equal(30, path.EndPoint.y, 1);
		Do("key PageDown");
		Do("key PageDown");
		Assert.Equal(10, path.EndPoint.y, 1);
		// The ghost follows the path's end on the next frame.
		Engine.Frame();
		Assert.Equal(path.EndPoint, heavy.Ghost.transform.position);
		Assert.True(heavy.Ghost.activeInHierarchy);
	}

	[Fact]
	public void AnEnemyIsTargetedAndTheFireModeChanged() {
		// T opens target choice with the camera on the warrior.
		Do("key T");
		Assert.Equal(InputContext.ChooseTarget, Context);
		Assert.Equal(warrior.transform, CameraManager.Instance.Target);
		ClickOn(scout);
		Assert.Equal(scout.transform, CameraManager.Instance.Target);
		// empty space and a friendly ship are no targets: the choice goes on
		ClickOn(new Vector3(160, 20, -300));
		ClickOn(light);
		Assert.Equal(InputContext.ChooseTarget, Context);
		Assert.Equal(medium, battle.ActiveShip);
		ClickOn(scout);
		Assert.Equal(InputContext.ChooseAction, Context);
		// Choosing an enemy sets targeted fire on it for the coming round.
		Assert.Equal(WeaponMode.TargetedFire, medium.PendingWeaponMode);
		Assert.Equal(scout, medium.PendingWeaponTarget);

		Do("button [targetFireButton]");
		Assert.Equal(InputContext.SetFireMode, Context);
		Do("button [holdFireExpandedButton]");
		Assert.Equal(InputContext.ChooseAction, Context);
		Assert.Equal(WeaponMode.HoldFire, medium.PendingWeaponMode);
		Do("key A");
		Assert.Equal(WeaponMode.AutoFire, medium.PendingWeaponMode);
	}

	[Fact]
	public void EnergyIsSetOnTheTriangleAndShieldsMovedBySlider() {
		// the energy panel (512 x 480) is centred 100 above the middle of the screen; the engines' corner is at (450, 394) in it
		Do("key E");
		Assert.Equal(InputContext.AdjustEnergy, Context);
		// On the 1280 x 720 screen the panel spans x 384 to 896 and its top is at y 700. So 384 +
		// 450 = 834 and 700 - 394 = 306.
		Do("click 834 306");
		Do("key Return");
		Assert.Equal(InputContext.ChooseAction, Context);
		// All the energy goes to propulsion.
		Assert.Equal(1, medium.PendingPropulsionPower, 2);
		Assert.Equal(0, medium.PendingAttackPower, 2);

		// with the front shield down to half, dragging its slider (the third) to the right end takes strength from the other sides
		medium.Shields.AllShieldLevels[(int)Quadrant.Fore] = 20;
		Do("button SHIELDS");
		Assert.Equal(InputContext.AdjustShieldDistribution, Context);
		Assert.Contains("slider: 20 (0 to 40) from 533,387 to 700,387", GUI.LastFrame);
		// This is one pixel short of the track's right end, near the maximum of 40.
		Do("click 699 387");
		Do("button Done");
		Assert.Equal(InputContext.ChooseAction, Context);
		float[] shields = medium.Shields.AllShieldLevels;
		Assert.True(shields[(int)Quadrant.Fore] > 39 && shields[(int)Quadrant.Aft] < 40);
		Assert.Equal(220, shields.Sum(), 1);
	}

	[Fact]
	public void TheMapCamerasAndShipAndWeaponInfoAreOpenedByKeysAndMouse() {
		Do("key F5");
		Assert.Equal(InputContext.Map, Context);
		Assert.Equal(CameraMode.Map, CameraManager.Instance.ActiveMode);
		Do("button [overheadCameraButton]");
		Assert.Equal(InputContext.ChooseAction, Context);
		Assert.Equal(CameraMode.Overhead, CameraManager.Instance.ActiveMode);
		Do("key F4");
		Assert.Equal(CameraMode.Side, CameraManager.Instance.ActiveMode);
		Do("key F1");
		Assert.Equal(CameraMode.Default, CameraManager.Instance.ActiveMode);
		float yaw = CameraManager.Instance.Orbit.transform.eulerAngles.y;
		Do("drag 640 200 740 200 1");
		Assert.Equal(yaw - 50, CameraManager.Instance.Orbit.transform.eulerAngles.y, 1);

		// an enemy clicked once becomes the camera's target, clicked again shows its details
		ClickOn(warrior);
		Assert.Equal(warrior.transform, CameraManager.Instance.Target);
		ClickOn(warrior);
		Assert.Equal(InputContext.ShipInfo, Context);
		Engine.Run(1);
		// The warrior is still undamaged.
		Assert.Equal("150/150", GameObject.Find("hullLabel").GetComponent<UILabel>().text);
		Do("ngui CloseShipDisplay");
		Engine.Run(1);
		Assert.Equal(InputContext.ChooseAction, Context);

		Do("ngui Weapon2");
		Assert.Equal(InputContext.WeaponInfo, Context);
		Assert.Equal("LASER", GameObject.Find("titleLabel").GetComponent<UILabel>().text);
		Do("key Escape");
		Assert.Equal(InputContext.ChooseAction, Context);
		Assert.Null(GameObject.Find("WeaponInfo"));
	}

	[Fact]
	public void EndingTheTurnCarriesOutTheOrders() {
		Do("button Max weapons");
		ShipPath path = medium.MovementAgent.Path;
		// The new end is thirty east and twenty north of the Medium escort. It is read after
		// PageUp so that it holds the raised height.
		Do("drag " + OnScreen(path.EndPoint) + " " + OnScreen(medium.transform.position + new Vector3(30, 0, 20)));
		Do("key PageUp");
		Vector3 end = path.EndPoint;
		Do("key T");
		ClickOn(warrior);
		// The Light and Heavy escorts are told to hold fire, so all damage dealt comes from the
		// Medium.
		Do("key RightBracket");
		Do("key H");
		Do("key RightBracket");
		Do("key H");
		RunUntil(() => battle.CanEndPlanning);
		Do("key Return");
		Assert.Equal(InputContext.Simulation, Context);
		// Round 1 has been carried out once planning can end again; the 30 s limit allows for the
		// simulation.
		RunUntil(() => battle.Rounds == 1 && battle.Phase == BattlePhase.Planning && battle.CanEndPlanning, 30);

		Assert.True(Vector3.Distance(end, medium.transform.position) < 0.01f);
		// Heading north-east, the ship has turned left of east (90).
		Assert.True(medium.transform.eulerAngles.y < 90);
		Assert.Equal(WeaponMode.TargetedFire, medium.WeaponMode);
		// Max weapons gives an attack power of 0.8 for the round.
		Assert.Equal(0.8f, medium.AttackPower, 3);
		Assert.True(warrior.LifePoints < warrior.MaxLifePoints && medium.WeaponDamageInflicted > 0);
		Assert.Equal(WeaponMode.HoldFire, light.WeaponMode);
		Assert.Equal(0, light.WeaponDamageInflicted + heavy.WeaponDamageInflicted);
		Assert.Equal(InputContext.ChooseAction, Context);
	}

	// transitions of the input states

	[Fact]
	public void EachPlanningScreenCancelsBackToChoosingActions() {
		Do("key Escape");
		Assert.Equal(InputContext.Paused, Context);
		Assert.False(InputManager.AllowInput);
		Do("button Continue");
		Engine.Frame();
		Assert.Equal(InputContext.ChooseAction, Context);
		Assert.True(InputManager.AllowInput);

		Do("key T");
		Do("ngui TargetCancel");
		Assert.Equal(InputContext.ChooseAction, Context);
		// Cancelling keeps AutoFire, the mode the ship already had.
		Assert.Equal(WeaponMode.AutoFire, medium.PendingWeaponMode);

		Do("key E");
		Do("click 834 306");
		Do("key Escape");
		Assert.Equal(InputContext.ChooseAction, Context);
		// Escape drops the click, so propulsion stays at the even third.
		Assert.Equal(1 / 3f, medium.PendingPropulsionPower, 3);

		Do("button SHIELDS");
		Do("button Cancel");
		Assert.Equal(InputContext.ChooseAction, Context);

		Do("button [autofireButton]");
		Assert.Equal(InputContext.SetFireMode, Context);
		Do("button [autoFireExpandedButton]");
		Assert.Equal(InputContext.ChooseAction, Context);

		Do("key F5");
		Do("button [orbitCameraButton]");
		Assert.Equal(InputContext.ChooseAction, Context);
		Assert.Equal(CameraMode.Default, CameraManager.Instance.ActiveMode);
	}

	[Fact]
	public void MissilesAndCountermeasuresAreAimedOnTheirOwnScreens() {
		// Alpha3 selects the Heavy escort, which carries two missiles; one fewer means a single
		// launch.
		Do("key Alpha3");
		Do("key M");
		Assert.Equal(InputContext.ChooseTarget, Context);
		Assert.Equal("2/2 Missiles", GameObject.Find("quantityLabel").GetComponent<UILabel>().text);
		Do("ngui FewerMissiles");
		Do("ngui TargetOK");
		Assert.Equal(InputContext.ChooseAction, Context);
		Assert.Equal(1, heavy.MissilesLaunched);

		// the 3D cursor starts ahead of the ship; dragged 20 to the north, it marks where the countermeasures go
		Do("key C");
		Assert.Equal(InputContext.Choose3DLocation, Context);
		Vector3 start = Object.FindObjectOfType<Cursor3D>().transform.position;
		Do("drag " + OnScreen(start) + " " + OnScreen(start + new Vector3(0, 0, 20)));
		Do("button OK");
		// A frame lets the cursor go before the checks.
		Engine.Frame();
		Assert.Equal(InputContext.ChooseAction, Context);
		Assert.Null(Object.FindObjectOfType<Cursor3D>());
		Assert.Equal(start + new Vector3(0, 0, 20), Object.FindObjectOfType<CountermeasureMarker>().transform.position);
	}

	[Fact]
	public void ACountermeasuresPointRaisedOutOfRangeCannotBeChosen() {
		// 98.5 from the Heavy escort on its plane, within the range of 100; two planes up it is 100.5 away
		Do("key Alpha3");
		Do("key C");
		// The Heavy sits on plane 20. From (60, -300) to (150, -260) is sqrt(90² + 40²) = 98.5; 20
		// higher it is sqrt(9700 + 400) = 100.5.
		Do("drag " + OnScreen(Object.FindObjectOfType<Cursor3D>().transform.position) + " " + OnScreen(new Vector3(150, 20, -260)));
		Assert.Contains("button: OK", GUI.LastFrame);
		Do("button [upButton]");
		Do("button [upButton]");
		Assert.Equal(new Vector3(150, 40, -260), Object.FindObjectOfType<Cursor3D>().transform.position);
		Assert.Contains("button: OK (disabled)", GUI.LastFrame);
	}

	// the ship selector's bar along the bottom (1280 x 720 here): three buttons 160 wide from x 400, the arrows at the ends
	[Fact]
	public void TheShipSelectorFindsItsButtonsWhereItDrawsThem() {
		ShipSelector selector = InputManager.Instance.shipSelector;
		// 400 + 3 x 160 = 880, so x 640 is on the middle button and x 300 is in the gap before the
		// first. A y of 680 is above the bar.
		Assert.True(selector.ButtonAtPoint(new Vector2(640, 710)));
		Assert.True(selector.ButtonAtPoint(new Vector2(10, 710)));
		Assert.False(selector.ButtonAtPoint(new Vector2(300, 710)));
		Assert.False(selector.ButtonAtPoint(new Vector2(640, 680)));
	}

	[Fact]
	public void TheCommsLogAndTheSimulationHoldPlanningInputBack() {
		Do("ngui OpenLog");
		Assert.Equal(InputContext.ExtendedDialogue, Context);
		Assert.False(InputManager.AllowInput);
		Do("ngui CloseLog");
		Assert.Equal(InputContext.ChooseAction, Context);
		Assert.True(InputManager.AllowInput);

		Do("key Return");
		Assert.Equal(InputContext.Simulation, Context);
		Do("key T");
		Do("key F5");   // the map, whose button is off in the simulation
		Assert.Equal(InputContext.Simulation, Context);
		// Space pauses the simulation through the time scale, and pressing it again resumes it.
		Do("key Space");
		Assert.Equal(0, Time.timeScale);
		Do("key Space");
		Assert.Equal(1, Time.timeScale);
		// this round destroys both enemies: the battle is won
		RunUntil(() => Context == InputContext.PostBattle, 30);
		Assert.True(battle.postBattleUI.Succeeded);
	}
}
