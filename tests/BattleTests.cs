using System.Linq;
using UnityEngine;
using Xunit;

public class BattleTests : Game {
	// a skirmish as StartUp and the set-up screen leave it (config, strings, GlobalData.SkirmishData), then the battle
	// until its first planning phase
	internal static BattleManager Skirmish(ShipStartingPosition[] player, params ShipStartingPosition[] enemy) {
		Random.InitState(8);
		GlobalData global = Manager<GlobalData>.Instance;
		global.LoadConfig();
		LoadGeneralStrings();
		global.State.GameType = GameType.Skirmish;
		global.SkirmishData = new SkirmishData { LocationId = "skirmish_open", GridSize = 500, PlayerShips = player, EnemyShips = enemy,
			MissionObjectives = new[] { new MissionObjective { missionType = MissionObjectiveType.DestroyAllAIImmediate } } };
		Engine.LoadScene("battle");
		RunUntil(() => BattleManager.Instance.Phase == BattlePhase.Planning && BattleManager.Instance.CanEndPlanning);
		return BattleManager.Instance;
	}

	internal static ShipStartingPosition At(ShipType type, float x, float z, float heading) {
		return new ShipStartingPosition { enemyTypeId = type, position = new Vector3(x, 20, z), eulerStartingRotation = new Vector3(0, heading, 0) };
	}

	internal static ShipInfo Ship(string name) { return GameObject.Find(name).GetComponent<ShipInfo>(); }

	// the end-turn button's request, then the round runs until the next planning phase or the end of the battle
	internal static void EndTurn(BattleManager battle) {
		int round = battle.Rounds;
		Manager<PubSub>.Instance.Publish(GameEvent.OnRequestEndTurn, null);
		RunUntil(() => battle.Phase == BattlePhase.GameOver || battle.Rounds > round && battle.Phase == BattlePhase.Planning && battle.CanEndPlanning, 30);
	}

	[Fact]
	public void ARoundFromTheSkirmishSetUpMovesTheShipsAndDamagesTheTarget() {
		BattleManager battle = Skirmish(new[] { At(ShipType.Heavy, 100, -250, 90), At(ShipType.Light, 100, -200, 90) }, At(ShipType.NautilidWarrior, 260, -250, 270));
		ShipInfo heavy = Ship("Heavy0000"), light = Ship("Light0001"), warrior = Ship("NautilidWarrior0002");
		Assert.Equal(new Vector3(100, 20, -250), heavy.transform.position);
		Assert.Equal(new Vector3(260, 20, -250), warrior.transform.position);
		Assert.Equal(heavy, battle.ActiveShip);
		Assert.Equal(new[] { 0, 0, 1 }, battle.AllShips.Select(s => s.GetComponent<ShipInfo>().Faction));

		battle.CreateTargetEnemyCommand(heavy, warrior);
		battle.CreateHoldFireCommand(light);
		EndTurn(battle);

		Assert.Equal(1, battle.Rounds);
		Assert.Equal(WeaponMode.TargetedFire, heavy.WeaponMode);
		Assert.Equal(WeaponMode.HoldFire, light.WeaponMode);
		Assert.True(heavy.transform.position.x > 115 && light.transform.position.x > 130);
		Assert.True(warrior.LifePoints < warrior.MaxLifePoints && heavy.WeaponDamageInflicted > 0);
		Assert.Equal(0, light.WeaponDamageInflicted);
	}

	[Fact]
	public void TheLastEnemyDestroyedIsLeftAHulkAndThePlayerWins() {
		BattleManager battle = Skirmish(new[] { At(ShipType.Heavy, 100, -250, 90) }, At(ShipType.NautilidScout, 220, -250, 270));
		ShipInfo scout = Ship("NautilidScout0001");
		scout.SetLifePoints(1);
		EndTurn(battle);

		Assert.Equal(BattlePhase.GameOver, battle.Phase);
		Assert.False(scout.IsAlive);
		Assert.True(scout.gameObject.activeInHierarchy);
		Assert.DoesNotContain(scout.gameObject, battle.AllShips);
		Assert.Equal(1, Ship("Heavy0000").KillsCount);
		Assert.True(battle.postBattleUI.Succeeded);
		Assert.False(battle.postBattleFailedUI.gameObject.activeSelf);
	}

	[Fact]
	public void LosingTheLastShipIsADefeat() {
		BattleManager battle = Skirmish(new[] { At(ShipType.Light, 100, -250, 90) }, At(ShipType.RemnantCruiser, 180, -250, 270));
		ShipInfo light = Ship("Light0000");
		light.SetLifePoints(1);
		light.Shields.SetZero();
		battle.CreateHoldFireCommand(light);
		EndTurn(battle);

		Assert.Equal(BattlePhase.GameOver, battle.Phase);
		Assert.False(light.IsAlive);
		Assert.False(battle.postBattleUI.Succeeded);
		Assert.True(battle.postBattleFailedUI.gameObject.activeSelf);
	}

	[Fact]
	public void DamagePassesShieldsAndArmourByQuadrant() {
		Skirmish(new[] { At(ShipType.Heavy, 100, -250, 90) }, At(ShipType.NautilidScout, 450, -450, 0));
		ShipInfo heavy = Ship("Heavy0000");
		Vector3 fore = heavy.transform.position + heavy.transform.forward * 14, aft = heavy.transform.position - heavy.transform.forward * 14;

		// a third of the energy is on the shields: a hit drains its side by two thirds of the damage
		Assert.Equal(0, heavy.ApplyDamageModifier(60, fore, false));
		Assert.Equal(60, heavy.Shields.AllShieldLevels[(int)Quadrant.Fore], 3);
		// past the shield, the side's armour scales what is left: front 0.6, rear 1.0 (aft shield 40)
		Assert.Equal((90 - 60) * 0.6f, heavy.ApplyDamageModifier(135, fore, false), 3);
		Assert.Equal(60 - 40, heavy.ApplyDamageModifier(90, aft, false), 3);
		Assert.Equal(0, heavy.Shields.AllShieldLevels[(int)Quadrant.Aft]);
		Assert.Equal(60, heavy.Shields.AllShieldLevels[(int)Quadrant.Port]);
		Assert.Equal(90, heavy.ApplyDamageModifier(90, aft, false), 3);
	}

	[Fact]
	public void EnergyGoesWhereTheOrderPutsIt() {
		BattleManager battle = Skirmish(new[] { At(ShipType.Heavy, 100, -250, 90) }, At(ShipType.NautilidScout, 450, -450, 0));
		ShipInfo heavy = Ship("Heavy0000");
		PropulsionInfo engines = heavy.GetComponent<PropulsionInfo>();
		battle.CreateAdjustEnergyCommand(new AdjustEnergySettings(heavy, 0.1f, 0.8f, 0.1f));
		Assert.Equal(engines.MinVelocity + (engines.MaxVelocity - engines.MinVelocity) * 0.1f, heavy.MaxVelocity, 4);
		EndTurn(battle);

		Assert.Equal(0.1f, heavy.AttackPower, 4);
		Assert.Equal(0.8f, heavy.DefencePower, 4);
		Assert.Equal(0.1f, heavy.PropulsionPower, 4);
		Vector3 port = heavy.transform.position - heavy.transform.right * 6;
		heavy.ApplyDamageModifier(50, port, false);
		Assert.Equal(60 - 50 * 0.2f, heavy.Shields.AllShieldLevels[(int)Quadrant.Port], 3);
	}

	[Fact]
	public void AShipFollowsItsPlannedPathUpToItsNewHeight() {
		BattleManager battle = Skirmish(new[] { At(ShipType.Light, 100, -250, 90) }, At(ShipType.NautilidScout, 450, -450, 0));
		ShipInfo light = Ship("Light0000");
		Assert.True(light.DestinationSelector.SetDestination(new Vector3(150, 20, -230)));
		light.DestinationSelector.ChangePlane(1);
		Vector3 end = light.MovementAgent.Path.EndPoint;
		Assert.Equal(30, end.y, 1);
		RunUntil(() => battle.CanEndPlanning);
		EndTurn(battle);

		Assert.Equal(end.x, light.transform.position.x);
		Assert.Equal(end.z, light.transform.position.z);
		Assert.Equal(30, light.transform.position.y);
		Assert.True(light.transform.eulerAngles.y < 90 && light.transform.position.z > -240);
	}
}
