using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;
using static BattleTests;

// The AI turn: as each planning phase starts, every AI overlord has its ships' brains choose their orders from the
// battle; the player's end of turn has the simulation carry them out.
public class AITests : Game {
	static AIOverlord Overlord(int faction) { return GameObject.Find("AIOverlord" + faction).GetComponent<AIOverlord>(); }

	// the overlord thinks again, as at the start of a turn, and its brains choose new orders
	static void Think(AIOverlord overlord) {
		overlord.ComputeMoves();
		// ComputeMoves works over several frames, so reading the brains' orders before IsWorking
		// clears would show the previous turn's choices.
		RunUntil(() => !overlord.IsWorking);
	}

	// the rules that the brains share, asked of a brain of its own
	class Probe : AIBrain {
		public Quadrant Weakest(ShipInfo target) { return FindWeakestQuadrant(target); }
		/// <summary>
		/// SetTarget comes first because IsFlankable judges the sides against the target set on
		/// this brain.
		/// </summary>
		public bool Flankable(ShipInfo target, Quadrant from, Quadrant to) {
			SetTarget(target);
			return IsFlankable(from, to);
		}
	}

	[Fact]
	public void AfterTheTurnEachAIShipHasCarriedOutTheOrdersItsBrainChose() {
		// the Heavy is the closest to the cruiser but off its bow, the Light dead ahead
		BattleManager battle = Skirmish(new[] { At(ShipType.Heavy, 150, -130, 90), At(ShipType.Light, 80, -250, 90) },
			At(ShipType.RemnantCruiser, 300, -250, 270), At(ShipType.RemnantFrigate, 420, -150, 270));
		ShipInfo cruiser = Ship("RemnantCruiser0002");
		ShipInfo[] ai = { cruiser, Ship("RemnantFrigate0003") };
		// The cruiser passes over the nearer Heavy for the Light dead ahead.
		Assert.Equal("Light0001", cruiser.Brain.AssignedTarget.name);
		Assert.All(ai, s => Assert.Contains(s.Brain.AssignedTarget.name, new[] { "Heavy0000", "Light0001" }));
		Assert.All(ai, s => Assert.True(s.MovementAgent.HasPath));
		// Path ends and ranges are taken during planning, because carrying out the turn moves
		// every ship.
		Vector3[] ends = ai.Select(s => s.MovementAgent.Path.EndPoint).ToArray();
		float[] ranges = ai.Select(s => Vector3.Distance(s.transform.position, s.Brain.AssignedTarget.transform.position)).ToArray();

		Manager<PubSub>.Instance.Publish(GameEvent.OnRequestEndTurn, null);
		// The first target-seeking missile to appear shows whom the cruiser fired at.
		RunUntil(() => Object.FindObjectOfType<MissileMoverTargetSeeking>() != null);
		Assert.Equal("Light0001", Object.FindObjectOfType<MissileMoverTargetSeeking>().TargetShip.name);
		RunUntil(() => battle.Rounds == 1 && battle.Phase == BattlePhase.Planning, 30);
		// Each AI ship ends the round exactly on the end point its brain planned.
		Assert.Equal(ends, ai.Select(s => s.transform.position));
		// Each AI ship has closed on its target: its range is now shorter than the one taken
		// before the turn.
		Assert.All(ai, s => Assert.True(Vector3.Distance(s.transform.position, s.Brain.AssignedTarget.transform.position) < ranges[System.Array.IndexOf(ai, s)]));
	}

	[Theory]
	[InlineData(ShipType.NautilidWarrior, ShipType.NautilidScout)]
	[InlineData(ShipType.RemnantCruiser, ShipType.RemnantFrigate)]
	public void AnAIFleetBeatsAPlayerWhoGivesNoOrders(ShipType heavy, ShipType light) {
		BattleManager battle = Skirmish(new[] { At(ShipType.Light, 100, -250, 90) }, At(heavy, 300, -250, 270), At(light, 300, -190, 270), At(light, 300, -310, 270));
		// The player gives no orders, and five rounds bound the wait. EndTurn also returns on
		// GameOver, so the loop stops once the battle is decided.
		for (int round = 0; round < 5 && battle.Phase != BattlePhase.GameOver; round++) EndTurn(battle);
		Assert.Equal(BattlePhase.GameOver, battle.Phase);
		// A battle over without success is the player's defeat.
		Assert.False(battle.postBattleUI.Succeeded);
	}

	[Fact]
	public void TheStrategyChoosesTheTarget() {
		// two Lights side by side ahead of the warrior, the second badly hit, a third off by itself
		Skirmish(new[] { At(ShipType.Light, 250, -250, 90), At(ShipType.Light, 250, -225, 90), At(ShipType.Light, 300, -350, 90) },
			At(ShipType.NautilidWarrior, 400, -250, 270));
		// At 30 life points Light0001 is the weakest, which is the Alien strategy's choice.
		Ship("Light0001").SetLifePoints(30);
		AIOverlord overlord = Overlord(1);
		ShipInfo warrior = Ship("NautilidWarrior0003");
		// the campaign factions' strategies: Remnant the Light off by itself, Alien the weakest, Pirate the nearest ahead
		overlord.Strategy = AIStrategy.Remnant;
		// Each Think reassigns the target from scratch, so every assertion reflects only the
		// strategy set just before it.
		Think(overlord);
		Assert.Equal("Light0002", warrior.Brain.AssignedTarget.name);
		overlord.Strategy = AIStrategy.Alien;
		Think(overlord);
		Assert.Equal("Light0001", warrior.Brain.AssignedTarget.name);
		overlord.Strategy = AIStrategy.Pirate;
		Think(overlord);
		Assert.Equal("Light0000", warrior.Brain.AssignedTarget.name);
	}

	[Fact]
	public void TheWeakestSideHasTheLowestShieldsThenTheFewestGuns() {
		Skirmish(new[] { At(ShipType.Heavy, 100, -250, 90) }, At(ShipType.RemnantFrigate, 400, -250, 270));
		ShipInfo heavy = Ship("Heavy0000");
		// The probe is a separate brain added to the frigate, so the frigate's own brain and its
		// target are left untouched.
		Probe probe = Ship("RemnantFrigate0001").gameObject.AddComponent<Probe>();
		Assert.Equal(Quadrant.Aft, probe.Weakest(heavy));
		// A point 6 to the left of the hull lies on the port side. 30 damage drains 20 of port's
		// 60 shield, leaving 40 to tie the aft's 40; the tie then goes to the side with fewer
		// guns.
		heavy.ApplyDamageModifier(30, heavy.transform.position - heavy.transform.right * 6, false);
		Assert.Equal(Quadrant.Port, probe.Weakest(heavy));
	}

	[Fact]
	public void AFlankGoesRoundTheTargetOnlyPastASideWithoutGuns() {
		Skirmish(new[] { At(ShipType.Heavy, 100, -250, 90), At(ShipType.Medium, 100, -100, 90), At(ShipType.Light, 100, -400, 90) },
			At(ShipType.RemnantFrigate, 400, -250, 270));
		ShipInfo heavy = Ship("Heavy0000"), medium = Ship("Medium0001"), light = Ship("Light0002");
		Probe probe = Ship("RemnantFrigate0003").gameObject.AddComponent<Probe>();
		// Each call names a start and an end side. The way round counts only when every side it
		// passes has no guns.
		Assert.True(probe.Flankable(medium, Quadrant.Fore, Quadrant.Port));
		Assert.True(probe.Flankable(light, Quadrant.Fore, Quadrant.Aft));
		Assert.True(probe.Flankable(heavy, Quadrant.Port, Quadrant.Starboard));
		Assert.False(probe.Flankable(heavy, Quadrant.Fore, Quadrant.Aft));
		Assert.False(probe.Flankable(medium, Quadrant.Port, Quadrant.Starboard));
	}

	[Fact]
	public void AShipHitHardEscapesOutOfReachOfTheEnemyGuns() {
		// The frigate starts 160 from the Heavy, well within the fight.
		Skirmish(new[] { At(ShipType.Heavy, 100, -250, 90) }, At(ShipType.RemnantFrigate, 260, -250, 270));
		ShipInfo heavy = Ship("Heavy0000"), frigate = Ship("RemnantFrigate0001");
		AIOverlord overlord = Overlord(2);
		Vector3 safe = overlord.FindSafeLocation(frigate.Brain);
		// The safe place is taken before the hit; it lies clear of 170 plus the frigate's own
		// collision radius from the Heavy.
		Assert.True(Vector3.Distance(safe, heavy.transform.position) > 170 + frigate.CollisionExclusionZoneRadius);
		// hit for a tenth of its life, the frigate turns away from the fight towards that place
		frigate.Damage(14, 14, frigate.transform.position, heavy);
		Think(overlord);
		Vector3 end = frigate.MovementAgent.Path.EndPoint;
		// The planned path ends at least 50 nearer the safe place than the frigate is now.
		Assert.True(Vector3.Distance(end, safe) < Vector3.Distance(frigate.transform.position, safe) - 50);
		// A ship escaping drops its target.
		Assert.Null(frigate.Brain.AssignedTarget);
	}

	[Fact]
	public void AWeakNautilidSeeksItsHealerAndIsHealed() {
		BattleManager battle = Skirmish(new[] { At(ShipType.Light, 100, -450, 90) }, At(ShipType.BioNautilidBoss, 400, -250, 270),
			At(ShipType.NautilidScout, 350, -210, 270), At(ShipType.NautilidScout, 400, -150, 270), At(ShipType.NautilidScout, 400, -350, 270));
		ShipInfo boss = Ship("BioNautilidBoss0001"), scout = Ship("NautilidScout0002");
		// At 15 life points the scout counts as weak enough to seek the healer.
		scout.SetLifePoints(15);
		Think(Overlord(1));
		float before = Vector3.Distance(scout.transform.position, boss.transform.position);
		EndTurn(battle);
		// In one turn the scout covers more than half the way to the boss and gains life points.
		Assert.True(Vector3.Distance(scout.transform.position, boss.transform.position) < before / 2);
		Assert.True(scout.LifePoints > 15);
		Assert.Null(scout.Brain.AssignedTarget);
	}

	[Fact]
	public void WithNoEnemyGunsAboutTheHeatMapStillFindsASafePlace() {
		Skirmish(new[] { At(ShipType.Heavy, 100, -250, 90) }, At(ShipType.RemnantFrigate, 260, -250, 270));
		ShipInfo frigate = Ship("RemnantFrigate0001");
		AIOverlord overlord = Overlord(2);
		// the Heavy's guns are the only hot zone, gone as when it is destroyed
		overlord.HeatMap.RemoveHeatRegion(Ship("Heavy0000").transform);
		// The search runs on its own task so that a search which never ends fails after 5 s
		// instead of hanging the run.
		Task<Vector3> search = Task.Run(() => overlord.FindSafeLocation(frigate.Brain));
		Assert.True(search.Wait(5000), "the search does not end");
		// With nothing hot, the place found is two collision radii from the frigate, to within 2.
		Assert.Equal(2 * frigate.CollisionExclusionZoneRadius, Vector3.Distance(search.Result, frigate.transform.position), 2);
	}

	[Fact]
	public void MissilesRegrowOnlyWithinTheHealersReach() {
		BattleManager battle = Skirmish(new[] { At(ShipType.Light, 100, -450, 90) }, At(ShipType.BioNautilidBoss, 400, -250, 270));
		// The regenerator goes on the prototype's prefab, so only scouts created from now on carry
		// it.
		ShipFactory.Instance.prototype.First(p => p.shipType == ShipType.NautilidScout).prefab.AddComponent<MissileRegenerator>();
		// a scout that grows missiles, 200 from the healer (its reach 40)
		ShipInfo scout = ShipFactory.Instance.CreateShip(ShipType.NautilidScout, new Vector3(400, 20, -50), new Vector3(0, 180, 0), true).GetComponent<ShipInfo>();
		scout.MaxMissiles = 2;
		EndTurn(battle);
		// No missile grew during the turn, since the scout sits outside the healer's reach.
		Assert.Equal(0, scout.Missiles);
	}
}
