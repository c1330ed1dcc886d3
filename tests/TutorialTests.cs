using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static BattleTests;

public class TutorialTests : Game {
	static GlobalData Data { get { return Manager<GlobalData>.Instance; } }

	// a new campaign as MainMenu.InitialiseCampaign sets it up, with the general strings that StartUp loads
	internal static CampaignData NewCampaign() {
		LoadGeneralStrings();
		Data.LoadConfig();
		CampaignData campaign = new CampaignData { CurrentHub = 1, HubTier = 1 };
		campaign.PlayerFleet = FleetUtils.CreateStartingFleet(campaign);
		campaign.CharacterList.Add(new CharacterInstance("valeron"));
		campaign.CharacterList.Add(new CharacterInstance("haven"));
		campaign.ActiveCrew[0] = "valeron";
		campaign.StrikeGroup.AddRange(new[] { new StrikeGroupInfo(0, true, new Vector3(50f, 20f, -50f)),
			new StrikeGroupInfo(1, false, new Vector3(40f, 20f, -60f)), new StrikeGroupInfo(2, false, new Vector3(60f, 20f, -60f)) });
		Data.ActiveCampaign = campaign;
		return campaign;
	}

	// the campaign's mission as the hub starts it
	static BattleManager Battle(string scenario) {
		// A fixed seed, so the battle plays out the same on every run.
		Random.InitState(8);
		Data.State.GameType = GameType.Campaign;
		Data.State.CampaignScenarioId = scenario;
		Engine.LoadScene("battle");
		return BattleManager.Instance;
	}

	// the heading of the hint window when one shows within the seconds given, else null
	static string Hint(float seconds = 10) {
		// Heading is checked before each frame, so a hint already showing returns without a frame
		// passing.
		for (int i = 0; i < seconds / Engine.FrameTime && Heading() == null; i++) Engine.Frame();
		return Heading();
	}

	static string Heading() {
		// Eight is the length of "window: ".
		return GUI.LastFrame.Where(l => l.StartsWith("window: ")).Select(l => l.Substring(8)).FirstOrDefault();
	}

	// the hint read to its last page and closed
	static string Read() {
		string heading = Hint(30);   // a hint waits while the comms panel plays a conversation
		Assert.NotNull(heading);
		while (!Shows("button: Close")) Press("Next");
		Press("Close");
		Engine.Frame();
		return heading;
	}

	// the hints of the first battle's sections, as the first battle leaves them saved
	static void Completed(params string[] sections) {
		Data.TutorialStatus.Completed.AddRange(sections);
		Data.SaveTutorialState();
		// Saved first, so the sections outlast the reset.
		Engine.Reset();
	}

	[Fact]
	public void TheFirstBattlesHintsComeInOrderEachWaitingToBeReadThenMarkedComplete() {
		NewCampaign();
		BattleManager battle = Battle("H1M1");
		Assert.Equal("Rounds", Hint(20));
		// Two seconds on, the hint is still up and input still blocked.
		Engine.Run(2);
		Assert.Equal("Rounds", Heading());   // it waits for the player
		Assert.False(InputManager.AllowInput);
		Press("Next");
		Assert.True(Shows("button: Back"));
		Press("Close");
		Engine.Frame();
		// A hint counts as complete only once closed, before the next one shows.
		Assert.Equal(new[] { "rounds" }, Data.TutorialStatus.Completed);
		List<string> read = new List<string> { "Rounds", Read() };
		for (int round = 1; round <= 4; round++) {   // the enemy is gone in round 5, before its replay hint
			EndTurn(battle);
			while (Hint(1.5f) != null) read.Add(Read());
		}
		Assert.Equal(new[] { "Rounds", "Movement", "Camera", "Selecting ships", "Command buttons", "Power", "Shields" }, read);
		Assert.True(InputManager.AllowInput);
		// After the reset the list reflects only what was saved.
		Engine.Reset();
		Assert.Equal(new[] { "rounds", "movement", "camera", "selecting_ships", "command_buttons", "power", "shield_rebalance" },
			Data.TutorialStatus.Completed);   // as saved
	}

	[Fact]
	public void InTheSecondBattleCompletedHintsStayAwayAndOnlyItsOwnShows() {
		Completed("rounds", "movement", "camera", "selecting_ships", "command_buttons", "power", "shield_rebalance");
		NewCampaign().CompletedScenarios.Add("H1M1");
		BattleManager battle = Battle("H1M2");
		// Planning has to be open before checking, so any hint due at the start has had time to
		// show.
		RunUntil(() => battle.Phase == BattlePhase.Planning && battle.CanEndPlanning, 20);
		Assert.Null(Hint(3));
		EndTurn(battle);
		Assert.Equal("Missiles", Read());
		Assert.Contains("missiles", Data.TutorialStatus.Completed);
	}

	[Fact]
	public void TheHubItsCrewScreenAndTheLoadoutHintOnceEach() {
		CampaignData campaign = NewCampaign();
		campaign.CurrentHub = campaign.HubTier = 2;
		campaign.CompletedScenarios.Add("H1M1");
		campaign.AvailableScenarios.Add("H2M1");
		// ResumeCampaign loads this autosave into the hub.
		Data.AutoSaveCampaign();
		Data.HubStartAction = new HubStartActionInfo(HubStartAction.ResumeCampaign);
		Engine.LoadScene("hub");
		Assert.Equal("The hub", Read());
		Assert.Equal("Warscale", Read());
		RunUntil(() => Data.State.CurrentHubScope == HubScope.MissionSelect);   // the camera at the hub
		Press("Crew");
		Assert.Equal("Crew", Read());
		Click("CrewCloseButton");

		HubTests.ClickAt(-16, 0);   // H2M1 on the map
		Click("AcceptMissionButton");
		RunUntil(() => Engine.LoadedScene == "fleet_loadout");
		Assert.Equal("Fleet loadout", Read());
		Click("BackButton");
		RunUntil(() => Engine.LoadedScene == "hub");
		// Back at the hub, none of its hints show a second time.
		Assert.Null(Hint(2));
		Assert.Equal(new[] { "hub", "warscale", "crew_skills", "fleet_loadout" }, Data.TutorialStatus.Completed);
	}
}
