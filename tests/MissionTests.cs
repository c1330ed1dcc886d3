/*
 * Plays campaign missions in the battle scene and checks what they leave in the campaign, the
 * autosave and the achievement lists. Campaign builds a new campaign with the first hints marked
 * read, autosaves it and clears the achievement lists. Battle then sets the game type and
 * scenario, loads the battle with a fixed random seed and waits for the first planning phase,
 * after which turns are ended through BattleTests.EndTurn. The last two tests build the static
 * data object and a SkillsAgent, then call them and WarscaleUtils directly to check the XP and
 * warscale arithmetic with worked numbers.
 */
using System.Linq;
using Steamworks;
using UnityEngine;
using Xunit;

public class MissionTests : Game {
	static GlobalData Data { get { return Manager<GlobalData>.Instance; } }
	static CampaignData Active { get { return Data.ActiveCampaign; } }
	/// <summary>
	/// This is the dialogue label's current text, so tests poll it with RunUntil for each expected
	/// line in turn.
	/// </summary>
	static string Comms { get { return MissionDialogueUI.Instance.dialogueLabel.text; } }

	// a new campaign (MainMenu.InitialiseCampaign) in hub 1 with the given missions open, autosaved as the hub leaves it
	// when a mission is chosen, the hints of the first battle and the hub read; the general strings as StartUp loads them
	internal static CampaignData Campaign(params string[] available) {
		CampaignData campaign = TutorialTests.NewCampaign();
		Data.TutorialStatus.Completed.AddRange("rounds movement camera command_buttons power replay hub".Split(' '));
		campaign.AvailableScenarios.AddRange(available);
		Data.AutoSaveCampaign();
		Data.State.CurrentHubScope = HubScope.MissionSelect;
		// Achievement lists live outside the campaign, so they are cleared to keep one test from
		// seeing another's.
		SteamUserStats.Achievements.Clear();
		SteamUserStats.Stored.Clear();
		return campaign;
	}

	// the mission as the hub starts it, until its first planning phase
	internal static BattleManager Battle(string scenario) {
		// A fixed seed makes the battle's random rolls repeat, and the kill, damage and XP checks
		// depend on that.
		Random.InitState(8);
		Data.State.GameType = GameType.Campaign;
		Data.State.CampaignScenarioId = scenario;
		Engine.LoadScene("battle");
		RunUntil(() => BattleManager.Instance.Phase == BattlePhase.Planning && BattleManager.Instance.CanEndPlanning, 20);
		return BattleManager.Instance;
	}

	[Fact]
	public void AMissionWonPlaysItsDialogueShowsTheDebriefAndTheHubOpensTheNextMissions() {
		Campaign("H1M1");
		BattleManager battle = Battle("H1M1");
		Assert.True(battle.objectiveUI.Visible);
		Assert.Equal("Destroy all enemy ships.", battle.objectiveUI.objectiveLabel.text);
		RunUntil(() => Comms.StartsWith("All ships, this is the flagship."), 5);
		// Waiting for the second line only after the first checks that the lines arrive in order.
		RunUntil(() => Comms.StartsWith("Helm here."), 20);
		RunUntil(() => GameObject.Find("OpenLog") != null, 20);   // the comms log keeps the lines delivered
		Click("OpenLog");
		Assert.Equal(2, MissionDialogueUI.Instance.dialogueTable.GetComponentsInChildren<UILabel>().Count(l => l.text.StartsWith("All ships") || l.text.StartsWith("Helm")));
		Click("CloseLog");

		// This allows at most 12 turns and stops as soon as the battle ends. A longer fight fails
		// the debrief checks instead of looping.
		for (int round = 0; round < 12 && battle.Phase != BattlePhase.GameOver; round++) BattleTests.EndTurn(battle);
		CalriVik.StarHammerVP.PostBattleUI debrief = battle.postBattleUI;
		ShipInfo flagship = BattleTests.Ship("Victory0000");
		Assert.Equal(new[] { "Mission Complete", "FIRST CONTACT", flagship.KillsCount.ToString(), "+" + debrief.CrewXP + " XP", "Offensive warscale" },
			new[] { debrief.missionCompleteLabel.text, debrief.missionNameLabel.text, debrief.enemyKillsThisBattleLabel.text, debrief.XPGainLabel.text, debrief.warscaleTypeLabel.text });
		Assert.Equal(debrief.Warscale.ToString("0.0"), debrief.warscaleValueLabel.text);
		// Campaign fleet order matches the ships Victory0000, Heavy0001 and Heavy0002. The
		// flagship's captain gets the crew XP and each escort's captain the fleet XP.
		Assert.Equal(new[] { "Victory0000", "Heavy0001", "Heavy0002" }.Select(s => BattleTests.Ship(s).KillsCount), Active.PlayerFleet.Select(s => s.kills));
		Assert.Equal(new[] { debrief.CrewXP, debrief.FleetXP, debrief.FleetXP }, Active.PlayerFleet.Select(s => s.captainXp));
		Assert.Equal(debrief.CrewXP, Active.CharacterList[0].XP);
		Assert.Contains("ACH_DESTROY_NAUTILID", SteamUserStats.Stored);
		RunUntil(() => Comms.StartsWith("Last contact gone."), 5);

		Click("NextButton");
		// The hub has consumed the start action once HubStartAction is null again.
		RunUntil(() => Engine.LoadedScene == "hub" && Data.HubStartAction == null, 20);
		Assert.Equal(new[] { "H1M2", "H1M3", "H1E1" }, Active.AvailableScenarios);
		Assert.Equal(new[] { "H1M1" }, Active.CompletedScenarios);
		CampaignData saved = Data.LoadCampaign(0);
		Assert.Equal(new[] { "H1M2", "H1M3", "H1E1" }, saved.AvailableScenarios);
		Assert.Equal(debrief.Warscale, saved.Warscale);
		Assert.Equal(debrief.CrewXP, saved.PlayerFleet[0].captainXp);
	}

	[Fact]
	public void LosingTheFlagshipFailsTheMissionAndTheHubOffersItAgain() {
		Campaign("H1M2", "H1M3");
		BattleManager battle = Battle("H1M2");
		ShipInfo flagship = BattleTests.Ship("Victory0000");
		// The damage destroys the flagship, but the game over only comes when the turn is ended.
		flagship.Damage(10000, 0, flagship.transform.position, null);
		BattleTests.EndTurn(battle);
		Assert.Equal(BattlePhase.GameOver, battle.Phase);
		Assert.False(battle.postBattleUI.Succeeded);
		Click("ContinueButton");
		RunUntil(() => Engine.LoadedScene == "hub" && Data.HubStartAction == null, 20);
		RunUntil(() => GameObject.Find("MissionName") != null, 5);
		Assert.Equal("The Relay Station", GameObject.Find("MissionName").GetComponent<UILabel>().text);
		// A failure leaves the open and completed scenarios as they were, and the hub shows H1M2's
		// briefing again.
		Assert.Equal(new[] { "H1M2", "H1M3" }, Active.AvailableScenarios);
		Assert.Empty(Active.CompletedScenarios);
	}

	[Fact]
	public void WinningTheLastHubPlaysTheEndgamePicturesThenTheCreditsThenTheMainMenu() {
		CampaignData campaign = Campaign("H4M1");
		campaign.CurrentHub = 4;
		campaign.HubTier = 2;
		campaign.CompletedHubs.Add(1);
		Data.AutoSaveCampaign();
		// Hub 1 is already completed. ProceedFromWin after H4M1 adds hub 4, giving { 1, 4 }, and
		// stores both the hub and the campaign achievements.
		Data.HubStartAction = new HubStartActionInfo(HubStartAction.ProceedFromWin) { LastScenario = "H4M1", LastScenarioSuccess = true, Warscale = -4 };
		Engine.LoadScene("hub");
		RunUntil(() => Engine.LoadedScene == "endgame");
		Assert.Equal(new[] { 1, 4 }, Active.CompletedHubs);
		Assert.Contains("ACH_COMPLETE_HUB4", SteamUserStats.Stored);
		Assert.Contains("ACH_COMPLETE_CAMPAIGN", SteamUserStats.Stored);

		foreach (string text in new[] { "The Corvane Belt was", "The moons of Merrow Deep held.", "The swarm has withdrawn" }) {
			// Each endgame picture waits for its Proceed button, checks its text, and waits for
			// the button to go before the next picture.
			RunUntil(() => GameObject.Find("ProceedButton") != null, 5);
			Assert.Contains(Object.FindObjectsOfType<UILabel>(), l => l.text.StartsWith(text));
			Click("ProceedButton");
			RunUntil(() => GameObject.Find("ProceedButton") == null);
		}
		RunUntil(() => Engine.LoadedScene == "creditroll", 5);
		// By the credits the active campaign is cleared and resuming is off.
		Assert.Null(Data.ActiveCampaign);
		Assert.False(Data.CanCampaignResume);
		Engine.Run(5);
		Assert.True(Shows("label: CREDITS") && Shows("label: Battle design by CalriVik") && Shows("label: Thank you for playing."));
		Click("DoneButton");
		RunUntil(() => Engine.LoadedScene == "main_menu");
	}

	// the ice field: the flagship enters the zone in round 1 on its first orders, and must hold it for two rounds
	[Fact]
	public void HoldingTheZoneForItsRoundsCompletesTheObjectiveAndWinsTheMission() {
		Campaign("H1M3");
		BattleManager battle = Battle("H1M3");
		Assert.Equal("Hold the flagship inside the marked zone until the scans are done.", battle.objectiveUI.objectiveLabel.text);
		RunUntil(() => Comms.StartsWith("The ice hides their nest."), 5);
		BattleTests.EndTurn(battle);
		// After the first turn in the zone, one round remains; the second turn ends the battle as
		// a win.
		Assert.True(Shows("label: Rounds remaining: 1"));
		BattleTests.EndTurn(battle);
		Assert.Equal(BattlePhase.GameOver, battle.Phase);
		Assert.True(battle.postBattleUI.Succeeded);
		Assert.Empty(Active.FailedObjectives);
	}

	[Fact]
	public void LeavingTheZoneEarlyFailsTheObjectiveAndItsFallbackFollows() {
		Campaign("H1M3");
		BattleManager battle = Battle("H1M3");
		BattleTests.EndTurn(battle);
		ShipInfo flagship = BattleTests.Ship("Victory0000");
		// A destination 60 ahead of the flagship's facing moves it out of the zone on the second
		// turn; true means the destination was accepted.
		Assert.True(flagship.DestinationSelector.SetDestination(flagship.transform.position + flagship.transform.forward * 60));
		BattleTests.EndTurn(battle);
		BattleTests.EndTurn(battle);
		// Objective 0 is recorded as failed under the scenario id, and the fallback objective
		// replaces the label.
		Assert.Equal(new[] { 0 }, Active.FailedObjectives["H1M3"]);
		Assert.Equal("The zone is lost. Destroy the swarm.", battle.objectiveUI.objectiveLabel.text);
		RunUntil(() => Comms.StartsWith("We have been pushed out of the zone!"), 5);
	}

	// crew XP: a base of 10 and the warscale's size, times the tier's modifier; escorts' captains half of it; levels at
	// StaticData's DevelopmentLevelThreshold (0, 50, 120, 220), four at most
	[Fact]
	public void CrewAndCaptainsGainXPByWarscaleAndRiseALevelAtEachThreshold() {
		CampaignData campaign = Campaign();
		Data.State.GameType = GameType.Campaign;
		Scenes.StaticDataObject();
		SkillsAgent skills = new GameObject("SkillsAgent").AddComponent<SkillsAgent>();
		// Crew XP: 10 + 5.3 = 15.3, giving 15 at modifier 1, and 22.95, giving 23 at 1.5. Fleet XP
		// is half of those whole numbers: 15 / 2 = 7 and 23 / 2 = 11.
		Assert.Equal(new[] { 15, 23, 7, 11 }, new[] { skills.CalculateCrewXP(-5.3f, 1), skills.CalculateCrewXP(5.3f, 1.5f),
			skills.CalculateFleetXP(5.3f, 1), skills.CalculateFleetXP(-5.3f, 1.5f) });

		campaign.PlayerFleet[0].captainXp = 40;
		campaign.CharacterList[0].XP = 210;
		skills.AddCrewXP(campaign, 15);
		skills.AddFleetXP(campaign, 15, 7);
		// The flagship captain goes 40 + 15 = 55, past 50, to level 2. The escorts get 7 each and
		// stay at level 1.
		Assert.Equal(new[] { 55, 7, 7 }, campaign.PlayerFleet.Select(s => s.captainXp));
		Assert.Equal(new[] { 2, 1, 1 }, campaign.PlayerFleet.Select(s => s.captainLevel));
		// The first character goes 210 + 15 = 225, past 220, to level 4, the cap. The second
		// character gains nothing.
		Assert.Equal(new[] { 225, 0 }, campaign.CharacterList.Select(c => c.XP));
		Assert.Equal(new[] { 4, 1 }, campaign.CharacterList.Select(c => c.DevelopmentLevel));
		// Level 2 spans 50 to 120, so 85 gives 35 / 70 = 0.5. Level 1 spans 0 to 50, so 5 gives
		// 0.1. Level 4 is the top, giving 1.
		Assert.Equal(new[] { 0.5f, 0.1f, 1f }, new[] { skills.GetLevelProgressPC(2, 85), skills.GetLevelProgressPC(1, 5), skills.GetLevelProgressPC(4, 400) });
	}

	// warscale: offensive (weapons energy x 10, + twice the turret share of damage above 85%) against defensive (shields
	// energy x 10, + 8 x the missile share above 20%, - 1.35 a ship or ally lost), each raised by the crew's warscale traits
	[Fact]
	public void WarscaleIsTheStrongerOfTheOffensiveAndDefensiveScores() {
		CampaignData campaign = Campaign();
		Data.State.GameType = GameType.Campaign;
		Scenes.StaticDataObject();
		new GameObject("SkillsAgent").AddComponent<SkillsAgent>();
		EnergyLevels guns = new EnergyLevels { Weapons = 0.5f, Shields = 0.3f, Propulsion = 0.2f };
		EnergyLevels shields = new EnergyLevels { Weapons = 0.3f, Shields = 0.5f, Propulsion = 0.2f };
		// Offensive is 0.5 × 10 = 5, plus 2 × 1.0 turret share = 7. With 50/50 damage, defensive
		// is 0.3 × 10 + 8 × 0.5 = 7, which beats offensive 5 and comes out negative.
		Assert.Equal(7, WarscaleUtils.CalculateWarscale(guns, 100, 0, 0, 0));
		Assert.Equal(-7, WarscaleUtils.CalculateWarscale(guns, 50, 50, 0, 0), 3);
		// Defensive is 5 + 4 − 1.35 × 2 = 6.3, against offensive 3.
		Assert.Equal(-6.3f, WarscaleUtils.CalculateWarscale(shields, 50, 50, 1, 1), 3);

		campaign.CharacterList[0].DevelopmentLevel = 3;   // valeron's third trait: +10% offensive or defensive warscale
		campaign.CharacterList[0].TraitBiasActive[2] = TraitBias.Offensive;
		// The offensive 7 raised by 10% gives 7.7.
		Assert.Equal(7.7f, WarscaleUtils.CalculateWarscale(guns, 100, 0, 0, 0), 3);
	}
}
