// Missiles, countermeasures, drones, mines, repairbots, mist and special weapons, each through a real battle round.
using System.Linq;
using UnityEngine;
using Xunit;
using static BattleTests;

public class OrdnanceTests : Game {
	/// <summary>
	/// Returns the first MissileLauncher in the ship's hierarchy; the tests arm it or pass it as
	/// the launcher of a missile order.
	/// </summary>
	static MissileLauncher Bay(ShipInfo ship) { return ship.GetComponentInChildren<MissileLauncher>(); }
	/// <summary>
	/// Finds a ship's UI command component so a test can call DoCommand on it directly, in place of
	/// pressing its button.
	/// </summary>
	static T Command<T>(ShipInfo ship) where T : Component, IUICommand { return ship.GetComponentInChildren<T>(); }
	/// <summary>
	/// Returns one active object of the type, or null while there is none, which lets the RunUntil
	/// loops below poll for a missile, mine or squadron to appear.
	/// </summary>
	static T Find<T>() where T : Object { return Object.FindObjectOfType<T>(); }

	[Fact]
	public void AGuidedMissileFliesToItsTargetDetonatesAndDamages() {
		BattleManager battle = Skirmish(new[] { At(ShipType.Medium, 100, -250, 0) }, At(ShipType.NautilidWarrior, 220, -250, 270));
		ShipInfo medium = Ship("Medium0000"), warrior = Ship("NautilidWarrior0001");
		// With the medium's guns on hold, the damage checked on the warrior can come only from the
		// missile.
		battle.CreateHoldFireCommand(medium);
		battle.CreateFireMissileCommand(new MissileLaunchSettings { Launcher = Bay(medium), TargetShip = warrior });
		// The end-turn event starts the round, and RunUntil then steps frames until the launched
		// missile exists.
		Manager<PubSub>.Instance.Publish(GameEvent.OnRequestEndTurn, null);
		RunUntil(() => Find<Missile>() != null);
		Missile missile = Find<Missile>();
		Assert.Equal(warrior, missile.Target);
		RunUntil(() => missile.Detonated, 30);
		// launched heading north, it turned east onto the warrior and blew up at its hull
		Assert.True(Vector3.Distance(missile.DetonationPosition, warrior.transform.position) < 15);
		Assert.True(warrior.LifePoints < warrior.MaxLifePoints);
		// The launch takes one missile from the medium's stock, which counts down from
		// MaxMissiles.
		Assert.Equal(medium.MaxMissiles - 1, medium.Missiles);
	}

	[Fact]
	public void CountermeasuresLaunchedAcrossItsPathDetonateAnIncomingTorpedo() {
		BattleManager battle = Skirmish(new[] { At(ShipType.Heavy, 150, -250, 90) }, At(ShipType.RemnantCruiser, 300, -250, 270));
		ShipInfo heavy = Ship("Heavy0000");
		battle.CreateHoldFireCommand(heavy);
		// The countermeasures go to x 200, between the heavy at x 150 and the cruiser at x 300 on
		// the same z, so a torpedo from the cruiser has to cross them.
		battle.CreateAntiMissileCounterMeasuresCommand(heavy, new Vector3(200, 20, -250));
		Manager<PubSub>.Instance.Publish(GameEvent.OnRequestEndTurn, null);
		RunUntil(() => Find<Missile>() != null);
		Missile torpedo = Find<Missile>();
		// The charge is spent at launch, before the torpedo meets the countermeasures.
		Assert.Equal(heavy.MaxCountermeasureCharges - 1, heavy.CountermeasureCharges);
		RunUntil(() => torpedo.Detonated, 30);
		Assert.True(Vector3.Distance(torpedo.DetonationPosition, new Vector3(200, 20, -250)) <= 25);
	}

	[Fact]
	public void DeployedCountermeasuresDeflectEnemyFireThroughTheirRange() {
		BattleManager battle = Skirmish(new[] { At(ShipType.Heavy, 150, -250, 90) }, At(ShipType.NautilidScout, 450, -450, 0));
		ShipInfo heavy = Ship("Heavy0000");
		battle.CreateHoldFireCommand(heavy);
		battle.CreateAntiMissileCounterMeasuresCommand(heavy, new Vector3(200, 30, -300));
		EndTurn(battle);
		Assert.Equal(new Vector3(200, 30, -300), Find<Countermeasures>().transform.position);
		// The ray starts at x 400 and runs towards -x along z -300 at height 30, so it passes
		// through the countermeasures placed at (200, 30, -300).
		Ray through = new Ray(new Vector3(400, 30, -300), Vector3.left);
		// Nautilid fire through the field is deflected by a factor of 2, the heavy's own faction
		// keeps 1, and a ray 100 away at z -200 misses the field and keeps 1.
		Assert.Equal(2, CountermeasureAgent.Instance.GetDeflectionFactor(through, ShipInfo.SHIPFACTION_NAUTILID));
		Assert.Equal(1, CountermeasureAgent.Instance.GetDeflectionFactor(through, heavy.Faction));
		Assert.Equal(1, CountermeasureAgent.Instance.GetDeflectionFactor(new Ray(new Vector3(400, 30, -200), Vector3.left), ShipInfo.SHIPFACTION_NAUTILID));
	}

	[Fact]
	public void AHiveMotherLaysAMineAsternThatDetonatesOnTheNearestEnemy() {
		BattleManager battle = Skirmish(new[] { At(ShipType.Light, 150, -330, 90) }, At(ShipType.NautilidHiveMother, 200, -300, 0));
		ShipInfo light = Ship("Light0000"), mother = Ship("NautilidHiveMother0001");
		Manager<PubSub>.Instance.Publish(GameEvent.OnRequestEndTurn, null);
		RunUntil(() => Find<NautilidMine>() != null);
		NautilidMine mine = Find<NautilidMine>();
		// The dot product with the mother's backward direction measures only how far astern the
		// mine lies, so a sideways offset does not change the check, and ±2 is the allowed slack.
		Vector3 astern = mine.transform.position - mother.transform.position;
		// laid at the mother's exclusion radius astern (28), it drifts towards the nearest non-Nautilid ship, the light cruiser,
		// and blows up on it (the cruiser's damage taken in that frame)
		Assert.InRange(Vector3.Dot(astern, -mother.transform.forward), mother.CollisionExclusionZoneRadius - 2, mother.CollisionExclusionZoneRadius + 2);
		// The true argument finds the detonator even while its object is inactive.
		Detonator detonator = mine.GetComponentInChildren<Detonator>(true);
		float before = light.LifePoints;
		// Until the blast, each poll stores the cruiser's life, and a new round is started
		// whenever planning can end so the mine keeps drifting; on the frame the detonator reports
		// exploded the callback returns before storing, so before holds the previous poll's value
		// and the assertion sees only the blast's damage.
		RunUntil(() => {
			if (detonator.exploded) return true;
			before = light.LifePoints;
			if (battle.Phase == BattlePhase.Planning && battle.CanEndPlanning) Manager<PubSub>.Instance.Publish(GameEvent.OnRequestEndTurn, null);
			return false;
		}, 60);
		Assert.True(light.LifePoints < before);
	}

	[Fact]
	public void AMineBlastFallsOffWithDistance() {
		Skirmish(new[] { At(ShipType.Heavy, 100, -250, 90) }, At(ShipType.NautilidScout, 450, -450, 0));
		ShipInfo scout = Ship("NautilidScout0001");
		// 15 off the scout's starboard side (armour 1.0, no shields), half of the 30 range: half of the 80 damage
		NautilidMine mine = ShipFactory.Instance.CreateMine(new Vector3(450 + 2.5f + 15, 20, -450)).GetComponent<NautilidMine>();
		// One frame lets the newly created mine start up before Explode is called on it directly.
		Engine.Frame();
		mine.Explode();
		Assert.Equal(scout.MaxLifePoints - 40, scout.LifePoints, 2);
		// The heavy at x 100 is far beyond the 30 blast range and stays at full life.
		Assert.Equal(Ship("Heavy0000").MaxLifePoints, Ship("Heavy0000").LifePoints);
	}

	[Fact]
	public void AMissileBlastFallsOffWithDistanceAndIsTakenByTheArmour() {
		Skirmish(new[] { At(ShipType.Heavy, 100, -250, 90) }, At(ShipType.NautilidWarrior, 400, -400, 0));
		ShipInfo warrior = Ship("NautilidWarrior0001");
		// 15 astern of the warrior (rear armour 1.2), half of the torpedo's 30 range: half of its 60 damage, times 1.2
		Missile torpedo = ShipFactory.Instance.CreateMissile(MissileType.Torpedo, new Vector3(400, 20, -400 - 9 - 15), Quaternion.identity).GetComponent<Missile>();
		Engine.Frame();
		torpedo.Detonate(false);
		Assert.Equal(warrior.MaxLifePoints - 36, warrior.LifePoints, 2);
	}

	[Fact]
	public void DronesLaunchAttackTheirTargetAndAreRecalledToDock() {
		BattleManager battle = Skirmish(new[] { At(ShipType.Victory, 100, -250, 90) }, At(ShipType.NautilidWarrior, 250, -250, 270));
		ShipInfo victory = Ship("Victory0000"), warrior = Ship("NautilidWarrior0001");
		battle.CreateHoldFireCommand(victory);
		// DoCommand returns true once the launch order is accepted.
		Assert.True(Command<LaunchDronesCommand>(victory).DoCommand());
		EndTurn(battle);
		DroneSquadron squadron = Find<DroneSquadron>();
		ShipInfo[] drones = Object.FindObjectsOfType<DroneMovementAgent>().Select(d => d.GetComponent<ShipInfo>()).ToArray();
		Assert.Equal(victory.DronesPerSquadron, drones.Length);
		// After the round each drone is more than 15 away from the carrier, so none stayed docked.
		Assert.All(drones, d => Assert.True(Vector3.Distance(d.transform.position, victory.transform.position) > 15));

		// The squadron carries its own ShipInfo and is given the target as one unit, while the
		// carrier holds fire so that all damage comes from the drones.
		battle.CreateTargetEnemyCommand(squadron.GetComponent<ShipInfo>(), warrior);
		battle.CreateHoldFireCommand(victory);
		EndTurn(battle);
		Assert.True(drones.Sum(d => d.WeaponDamageInflicted) > 0);
		Assert.True(warrior.LifePoints < warrior.MaxLifePoints);

		Assert.True(Command<RecallDronesCommand>(squadron.GetComponent<ShipInfo>()).DoCommand());
		// Up to three rounds are played for the drones to get home, stopping early once every
		// drone is inactive, which is how a docked drone shows.
		for (int i = 0; i < 3 && drones.Any(d => d.gameObject.activeInHierarchy); i++) { battle.CreateHoldFireCommand(victory); EndTurn(battle); }
		Assert.All(drones, d => Assert.False(d.gameObject.activeInHierarchy));
	}

	[Fact]
	public void AnUnguidedTorpedoIsFiredStraightAtTheChosenShip() {
		BattleManager battle = Skirmish(new[] { At(ShipType.Medium, 100, -250, 0) }, At(ShipType.NautilidWarrior, 200, -250, 270));
		ShipInfo medium = Ship("Medium0000"), warrior = Ship("NautilidWarrior0001");
		Bay(medium).ArmedMissileType = MissileType.Torpedo;
		battle.CreateHoldFireCommand(medium);
		// The fire order opens target selection, and TargetOK confirms it against the only enemy;
		// MissilesLaunched counts on that confirmation, before the round plays.
		Assert.True(Command<FireMissileCommand>(medium).DoCommand());
		Click("TargetOK");
		Assert.Equal(1, medium.MissilesLaunched);
		Manager<PubSub>.Instance.Publish(GameEvent.OnRequestEndTurn, null);
		RunUntil(() => Find<Missile>() != null);
		Missile torpedo = Find<Missile>();
		Assert.Equal(MissileGuidanceType.Unguided, torpedo.GuidanceType);
		Engine.Frame();
		// One frame after launch the torpedo already points within 5 degrees of the warrior, so it
		// was aimed straight at it and does not steer.
		Assert.True(Vector3.Angle(torpedo.transform.forward, warrior.transform.position - torpedo.transform.position) < 5);
		RunUntil(() => torpedo.Detonated, 30);
		Assert.True(warrior.LifePoints < warrior.MaxLifePoints);
	}

	[Fact]
	public void MistAcrossAShipDebuffsItsShields() {
		BattleManager battle = Skirmish(new[] { At(ShipType.Heavy, 100, -250, 90) }, At(ShipType.NautilidScout, 450, -450, 0));
		ShipInfo heavy = Ship("Heavy0000");
		battle.CreateHoldFireCommand(heavy);
		// The spray runs from x 50 to x 300 along z -250 at height 20, so it crosses the heavy at
		// x 100.
		MistController.Instance.AddSprayLine(new Vector3(50, 20, -250), new Vector3(300, 20, -250));
		EndTurn(battle);
		Assert.Equal(1, MistController.Instance.MistIntersections(heavy.Shields));
		// One mist intersection with the shields gives a debuff of 25.
		Assert.Equal(25, heavy.Shields.Debuff);
	}

	[Fact]
	public void TheDisruptorDrainsTheEnergyOfShipsInRangeByDistance() {
		BattleManager battle = Skirmish(new[] { At(ShipType.Heavy, 100, -250, 90) }, At(ShipType.BioNautilidBoss, 160, -250, 270));
		ShipInfo heavy = Ship("Heavy0000");
		battle.CreateHoldFireCommand(heavy);
		EndTurn(battle);
		// The boss stands 60 from the heavy, and the heavy's energy is cut only in part: above 0.6
		// and below 1.
		Assert.True(heavy.EnergyDebuffLevel < 1 && heavy.EnergyDebuffLevel > 0.6f);
	}

	[Fact]
	public void AHiveMotherGivesBirthToScouts() {
		BattleManager battle = Skirmish(new[] { At(ShipType.Heavy, 100, -450, 90) }, At(ShipType.NautilidHiveMother, 300, -250, 270));
		int ships = battle.AllShips.Count;
		battle.CreateHoldFireCommand(Ship("Heavy0000"));
		EndTurn(battle);
		Assert.True(battle.AllShips.Count > ships);
		Assert.Contains(battle.AllShips, s => s.GetComponent<ShipInfo>().ShipType == ShipType.NautilidScout);
	}

	[Fact]
	public void RepairbotsMendADamagedWeaponFiveTimesFasterThanALightlyDamagedHull() {
		BattleManager battle = Skirmish(new[] { At(ShipType.Victory, 100, -250, 90) }, At(ShipType.NautilidScout, 450, -450, 0));
		ShipInfo victory = Ship("Victory0000");
		Health weapon = victory.Weapons[0].Health;
		// The weapon starts at half health and the hull 10 below full, so both of them need
		// repair.
		weapon.CurrentHealth = weapon.MaxHealth / 2;
		victory.SetLifePoints(victory.MaxLifePoints - 10);
		battle.CreateHoldFireCommand(victory);
		Assert.True(Command<RepairCommand>(victory).DoCommand());
		// The first round brings out the repairbot, and the second lets it work.
		EndTurn(battle);
		Assert.NotNull(Find<Repairbot>());
		EndTurn(battle);
		// each repair a bot makes: 0.05 x 10 on the first damaged weapon, and on the hull 0.8% of its damage but at least 0.1
		float hull = victory.LifePoints - (victory.MaxLifePoints - 10);
		Assert.True(hull > 0);
		// Per repair, the weapon gains 0.05 × 10 = 0.5; on the hull, 0.8% of 10 damage is 0.08,
		// under the 0.1 floor, so it gains 0.1, giving 0.5 / 0.1 = 5 while the hull's damage stays
		// at or below 12.5.
		Assert.Equal(5 * hull, weapon.CurrentHealth - weapon.MaxHealth / 2, 2);
	}

	[Fact]
	public void SprayedMistFlowsOutToItsRangeAndNoFurther() {
		BattleManager battle = Skirmish(new[] { At(ShipType.Heavy, 100, -250, 90) }, At(ShipType.NautilidScout, 450, -450, 0));
		ShipInfo heavy = Ship("Heavy0000");
		// The category is set on the prefab before cloning, so the mist projectile created next
		// carries it.
		ShipFactory.Instance.MistPrefab.GetComponent<ProjectileController>().Category = WeaponCategory.Mist;
		ProjectileController mist = ShipFactory.Instance.CreateMistProjectile(new Vector3(120, 20, -250), Quaternion.identity).GetComponent<ProjectileController>();
		// The projectile is launched along +z with a range of 60.
		mist.Launch(heavy, Vector3.forward, 60);
		battle.CreateHoldFireCommand(heavy);
		EndTurn(battle);
		// at 20 a second it would fly 150 in the round
		Assert.Equal(60, Vector3.Distance(new Vector3(120, 20, -250), mist.transform.position), 0);
	}
}
