/*
 * Runs whole battles from the skirmish set-up and checks what a round does to positions, damage,
 * energy and the outcome; AITests reuses its helpers through a static import. Skirmish seeds the
 * random numbers, fills GlobalData as the set-up screen would, loads the battle scene and steps
 * the engine until orders can be given. The tests then give orders through BattleManager's
 * Create…Command methods or a ship's DestinationSelector, and EndTurn plays the round. Ships are
 * found by name: the type and a four-digit index running over the player's ships, then the
 * enemy's, so Heavy0000, Light0001, NautilidWarrior0002.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class BattleTests : Game {
	// a skirmish as StartUp and the set-up screen leave it (config, strings, GlobalData.SkirmishData), then the battle
	// until its first planning phase
	internal static BattleManager Skirmish(ShipStartingPosition[] player, params ShipStartingPosition[] enemy) {
		// A fixed seed makes every run draw the same random numbers, which the assertions on exact
		// targets, paths and outcomes depend on.
		Random.InitState(8);
		GlobalData global = Manager<GlobalData>.Instance;
		global.LoadConfig();
		LoadGeneralStrings();
		global.State.GameType = GameType.Skirmish;
		// DestroyAllAIImmediate is the only objective, so the battle ends in GameOver as soon as
		// the last AI ship is destroyed, as TheLastEnemyDestroyed… expects.
		global.SkirmishData = new SkirmishData { LocationId = "skirmish_open", GridSize = 500, PlayerShips = player, EnemyShips = enemy,
			MissionObjectives = new[] { new MissionObjective { missionType = MissionObjectiveType.DestroyAllAIImmediate } } };
		Engine.LoadScene("battle");
		// Phase alone is not enough: the tests give orders and end the turn at once, so they also
		// wait until CanEndPlanning.
		RunUntil(() => BattleManager.Instance.Phase == BattlePhase.Planning && BattleManager.Instance.CanEndPlanning);
		return BattleManager.Instance;
	}

	internal static ShipStartingPosition At(ShipType type, float x, float z, float heading) {
		// Every ship starts on the plane y = 20; the heading is the yaw in degrees, so 90 points a
		// ship along +x and 270 along -x, which faces the two sides as these tests place them.
		return new ShipStartingPosition { enemyTypeId = type, position = new Vector3(x, 20, z), eulerStartingRotation = new Vector3(0, heading, 0) };
	}

	internal static ShipInfo Ship(string name) { return GameObject.Find(name).GetComponent<ShipInfo>(); }

	// the end-turn button's request, then the round runs until the next planning phase or the end of the battle
	internal static void EndTurn(BattleManager battle) {
		// The round is read before the request; at that point the phase is still Planning, so
		// without the higher round count the wait below would end at once.
		int round = battle.Rounds;
		Manager<PubSub>.Instance.Publish(GameEvent.OnRequestEndTurn, null);
		// && binds tighter than ||, so GameOver ends the wait on its own, even in the middle of a
		// round.
		RunUntil(() => battle.Phase == BattlePhase.GameOver || battle.Rounds > round && battle.Phase == BattlePhase.Planning && battle.CanEndPlanning, 30);
	}

	[Fact]
	public void ARoundFromTheSkirmishSetUpMovesTheShipsAndDamagesTheTarget() {
		BattleManager battle = Skirmish(new[] { At(ShipType.Heavy, 100, -250, 90), At(ShipType.Light, 100, -200, 90) }, At(ShipType.NautilidWarrior, 260, -250, 270));
		ShipInfo heavy = Ship("Heavy0000"), light = Ship("Light0001"), warrior = Ship("NautilidWarrior0002");
		Assert.Equal(new Vector3(100, 20, -250), heavy.transform.position);
		Assert.Equal(new Vector3(260, 20, -250), warrior.transform.position);
		Assert.Equal(heavy, battle.ActiveShip);
		// AllShips lists the ships in the order they were created, player's first: faction 0 for
		// the player, 1 for the enemy.
		Assert.Equal(new[] { 0, 0, 1 }, battle.AllShips.Select(s => s.GetComponent<ShipInfo>().Faction));

		battle.CreateTargetEnemyCommand(heavy, warrior);
		battle.CreateHoldFireCommand(light);
		EndTurn(battle);

		Assert.Equal(1, battle.Rounds);
		Assert.Equal(WeaponMode.TargetedFire, heavy.WeaponMode);
		Assert.Equal(WeaponMode.HoldFire, light.WeaponMode);
		// Both ships start at x = 100, so each has moved forward along +x during the round.
		Assert.True(heavy.transform.position.x > 115 && light.transform.position.x > 130);
		Assert.True(warrior.LifePoints < warrior.MaxLifePoints && heavy.WeaponDamageInflicted > 0);
		Assert.Equal(0, light.WeaponDamageInflicted);
	}

	[Fact]
	public void TheLastEnemyDestroyedIsLeftAHulkAndThePlayerWins() {
		// The scout is left 1 life point, so the Heavy's first hit destroys it within the round.
		BattleManager battle = Skirmish(new[] { At(ShipType.Heavy, 100, -250, 90) }, At(ShipType.NautilidScout, 220, -250, 270));
		ShipInfo scout = Ship("NautilidScout0001");
		scout.SetLifePoints(1);
		EndTurn(battle);

		Assert.Equal(BattlePhase.GameOver, battle.Phase);
		Assert.False(scout.IsAlive);
		// The destroyed ship stays in the scene as a hulk, but is no longer one of the battle's
		// ships.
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
		// With no shields and 1 life point any hit destroys the Light; holding its fire leaves the
		// cruiser unharmed, so the result depends on the cruiser alone.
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
		// The scout is placed far off and facing away, so it takes no part in these hits.
		Skirmish(new[] { At(ShipType.Heavy, 100, -250, 90) }, At(ShipType.NautilidScout, 450, -450, 0));
		ShipInfo heavy = Ship("Heavy0000");
		// Points 14 along the ship's forward axis, ahead and behind its centre, strike the fore
		// and aft quadrants.
		Vector3 fore = heavy.transform.position + heavy.transform.forward * 14, aft = heavy.transform.position - heavy.transform.forward * 14;

		// a third of the energy is on the shields: a hit drains its side by two thirds of the damage
		Assert.Equal(0, heavy.ApplyDamageModifier(60, fore, false));
		// The fore shield is left at 60, the level the next hit meets.
		Assert.Equal(60, heavy.Shields.AllShieldLevels[(int)Quadrant.Fore], 3);
		// past the shield, the side's armour scales what is left: front 0.6, rear 1.0 (aft shield 40)
		Assert.Equal((90 - 60) * 0.6f, heavy.ApplyDamageModifier(135, fore, false), 3);
		// 90 drains 60 from an aft shield of 40; the 20 left times 1.0 comes through, and the
		// shield is emptied.
		Assert.Equal(60 - 40, heavy.ApplyDamageModifier(90, aft, false), 3);
		Assert.Equal(0, heavy.Shields.AllShieldLevels[(int)Quadrant.Aft]);
		Assert.Equal(60, heavy.Shields.AllShieldLevels[(int)Quadrant.Port]);
		// With the aft shield empty the whole 90 comes through.
		Assert.Equal(90, heavy.ApplyDamageModifier(90, aft, false), 3);
	}

	[Fact]
	public void EnergyGoesWhereTheOrderPutsIt() {
		BattleManager battle = Skirmish(new[] { At(ShipType.Heavy, 100, -250, 90) }, At(ShipType.NautilidScout, 450, -450, 0));
		ShipInfo heavy = Ship("Heavy0000");
		PropulsionInfo engines = heavy.GetComponent<PropulsionInfo>();
		// The three shares are attack, defence and propulsion, in that order, as the asserts after
		// the turn show.
		battle.CreateAdjustEnergyCommand(new AdjustEnergySettings(heavy, 0.1f, 0.8f, 0.1f));
		// The top speed changes as soon as the order is given, before the turn: the minimum plus a
		// tenth of the span, 0.1 being the propulsion share.
		Assert.Equal(engines.MinVelocity + (engines.MaxVelocity - engines.MinVelocity) * 0.1f, heavy.MaxVelocity, 4);
		EndTurn(battle);

		Assert.Equal(0.1f, heavy.AttackPower, 4);
		Assert.Equal(0.8f, heavy.DefencePower, 4);
		Assert.Equal(0.1f, heavy.PropulsionPower, 4);
		Vector3 port = heavy.transform.position - heavy.transform.right * 6;
		heavy.ApplyDamageModifier(50, port, false);
		// With 0.8 on defence a hit drains 0.2 of its damage from the shield, so 50 takes 10 off
		// the port shield's 60; at the default third it was two thirds.
		Assert.Equal(60 - 50 * 0.2f, heavy.Shields.AllShieldLevels[(int)Quadrant.Port], 3);
	}

	[Fact]
	public void AShipFollowsItsPlannedPathUpToItsNewHeight() {
		BattleManager battle = Skirmish(new[] { At(ShipType.Light, 100, -250, 90) }, At(ShipType.NautilidScout, 450, -450, 0));
		ShipInfo light = Ship("Light0000");
		Assert.True(light.DestinationSelector.SetDestination(new Vector3(150, 20, -230)));
		// One plane up puts the end of the path 10 higher, at 30.
		light.DestinationSelector.ChangePlane(1);
		Vector3 end = light.MovementAgent.Path.EndPoint;
		Assert.Equal(30, end.y, 1);
		RunUntil(() => battle.CanEndPlanning);
		EndTurn(battle);

		Assert.Equal(end.x, light.transform.position.x);
		Assert.Equal(end.z, light.transform.position.z);
		Assert.Equal(30, light.transform.position.y);
		// A yaw below 90 and a z past -240 show the ship turned towards +z on its way, as the path
		// to the destination requires.
		Assert.True(light.transform.eulerAngles.y < 90 && light.transform.position.z > -240);
	}

	[Fact]
	public void LosingTheLastShipOfAReplayedMissionIsADefeat() {
		// the mission simulator of a campaign in progress replays H1M1 with a single Light, left to the scouts
		MissionTests.Campaign();
		// The seed is set after the campaign is built, just before the scene loads, so the replay
		// draws the same numbers each run.
		Random.InitState(8);
		Manager<GlobalData>.Instance.State.GameType = GameType.ReplayCampaign;
		Manager<GlobalData>.Instance.MissionReplayData = new MissionReplayData { scenarioId = "H1M1", PlayerShips = new[] { At(ShipType.Light, 40, -280, 45) } };
		Engine.LoadScene("battle");
		RunUntil(() => BattleManager.Instance.Phase == BattlePhase.Planning && BattleManager.Instance.CanEndPlanning, 20);
		BattleManager battle = BattleManager.Instance;
		ShipInfo light = Ship("Light0000");
		light.SetLifePoints(1);
		light.Shields.SetZero();
		// The loop stops once the Light is destroyed; that can happen before the phase reaches
		// GameOver, so that is waited for on its own below.
		for (int round = 0; round < 6 && light.IsAlive; round++) EndTurn(battle);

		Assert.False(light.IsAlive);
		RunUntil(() => battle.Phase == BattlePhase.GameOver);
		Assert.True(battle.postBattleFailedUI.gameObject.activeSelf);
	}

	[Fact]
	public void OrdersAfterAFireWeaponOrderStillStart() {
		BattleManager battle = Skirmish(new[] { At(ShipType.Heavy, 100, -250, 90) }, At(ShipType.NautilidWarrior, 220, -250, 270));
		ShipInfo heavy = Ship("Heavy0000");
		battle.CreateFireWeaponCommand(heavy.Weapons[0], 0);
		// The hold-fire order is queued behind the fire-weapon order, and the assert checks that
		// it still ran.
		battle.CreateHoldFireCommand(heavy);
		EndTurn(battle);
		Assert.Equal(WeaponMode.HoldFire, heavy.WeaponMode);
	}

	[Fact]
	public void AShipStunnedWhileTurningOnItsPathKeepsItsHeading() {
		BattleManager battle = Skirmish(new[] { At(ShipType.Light, 100, -250, 90) }, At(ShipType.NautilidScout, 450, -450, 0));
		ShipInfo light = Ship("Light0000");
		Assert.True(light.DestinationSelector.SetDestination(new Vector3(150, 20, -200)));
		RunUntil(() => battle.CanEndPlanning);
		Manager<PubSub>.Instance.Publish(GameEvent.OnRequestEndTurn, null);
		// Ten ticks into the round the Light is on its way along its path to the destination.
		RunUntil(() => BattleSimulation.Instance.Ticks == 10);
		light.IsStunned = true;
		// A fifth of a second lets the stun take hold before the heading is read.
		Engine.Run(0.2f);
		float heading = light.transform.eulerAngles.y;
		for (int i = 0; i < 25; i++) {
			Engine.Frame();
			Assert.Equal(heading, light.transform.eulerAngles.y, 1);
		}
	}

	[Fact]
	public void AShipWithoutEnginesStartsAndStandsStill() {
		Skirmish(new[] { At(ShipType.Heavy, 100, -250, 90) }, At(ShipType.NautilidScout, 450, -450, 0));
		// Without a PropulsionInfo on the prefab, any Medium made from it has no engines.
		// Object.Destroy takes effect at the end of the frame, hence the frame before CreateShip.
		Object.Destroy(ShipFactory.Instance.prototype.First(p => p.shipType == ShipType.Medium).prefab.GetComponent<PropulsionInfo>());
		Engine.Frame();
		ShipInfo medium = ShipFactory.Instance.CreateShip(ShipType.Medium, new Vector3(100, 20, -150), new Vector3(0, 90, 0)).GetComponent<ShipInfo>();
		Engine.Frame();
		// Even without engines, the ship still gets its collision zone.
		Assert.NotNull(medium.CollisionZoneRoot);
		Assert.Equal(0, medium.MaxVelocity);
		Assert.Equal(0, medium.Velocity);
	}

	[Fact]
	public void RammedShipsArePushedApartTheLighterOneFurther() {
		BattleManager battle = Skirmish(new[] { At(ShipType.Light, 100, -250, 90), At(ShipType.Victory, 170, -250, 90) }, At(ShipType.NautilidScout, 450, -450, 0));
		ShipInfo light = Ship("Light0000"), victory = Ship("Victory0001");
		battle.CreateRamCommand(light, victory);
		Manager<PubSub>.Instance.Publish(GameEvent.OnRequestEndTurn, null);
		RunUntil(() => CollisionResolutionAgent.Instance.HasCollided(light.gameObject));
		// Positions are taken at the moment of impact, so only the push that follows is measured.
		Vector3 lightAt = light.transform.position, victoryAt = victory.transform.position;
		RunUntil(() => battle.Phase == BattlePhase.Planning && battle.CanEndPlanning, 30);
		// a mass of 1 against 8: the Light takes eight ninths of the push
		Assert.Equal(8, Vector3.Distance(lightAt, light.transform.position) / Vector3.Distance(victoryAt, victory.transform.position), 1);
	}

	[Fact]
	public void AnEffectStillShowingAtTheRoundsEndPlaysOutInTheNextAndIsCleanedUp() {
		BattleManager battle = Skirmish(new[] { At(ShipType.Heavy, 100, -250, 90) }, At(ShipType.NautilidScout, 450, -450, 0));
		ParticleSystem smoke = new GameObject("Smoke").AddComponent<ParticleSystem>();
		// it emits for 70 ticks of the round's 75, and its particles live 5 s on
		ParticleManager.Instance.Add(smoke, 70, true);
		battle.CreateHoldFireCommand(Ship("Heavy0000"));
		EndTurn(battle);
		// After the first round the smoke still has live particles carried into the next.
		Assert.True(smoke.particleCount > 0);
		EndTurn(battle);
		EndTurn(battle);
		// The battle must still be running, or the later rounds would not have played.
		Assert.NotEqual(BattlePhase.GameOver, battle.Phase);
		// Compared with ==, since a destroyed Unity object equals null only through that operator;
		// Assert.Null would still see the C# reference.
		Assert.True(smoke == null);
	}
}
