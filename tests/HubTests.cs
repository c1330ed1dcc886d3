/*
 * Drives the hub scene end to end. Each scene test builds a hub-1 campaign with Campaign or
 * AfterTheFirstMission, then hands it to OpenHub, which autosaves it, sets the start action the
 * previous scene would leave, loads the hub and waits until that action is consumed. Interaction
 * goes through world points projected to the screen (MouseAt, ClickAt), NGUI clicks and drags by
 * object name, and IMGUI presses from Game. Results are read from the hub's labels, from the
 * active campaign, or from the save reloaded by slot. The last few tests call HubLoader,
 * HubScenarioManagement and HubReinforcements directly, most of them after only a plain resume.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class HubTests : Game {
	/// <summary>
	/// Both properties look the manager up on every read, so they see whichever campaign the hub
	/// has made active, not one captured at test start.
	/// </summary>
	static GlobalData Data { get { return Manager<GlobalData>.Instance; } }
	static CampaignData Active { get { return Data.ActiveCampaign; } }

	// a campaign as a new one is set up (MainMenu.InitialiseCampaign), in hub 1 with the given scenarios open
	static CampaignData Campaign(params string[] available) {
		CampaignData campaign = new CampaignData();
		campaign.PlayerFleet = FleetUtils.CreateStartingFleet(campaign);
		campaign.CharacterList.Add(new CharacterInstance("valeron"));
		campaign.CharacterList.Add(new CharacterInstance("haven"));
		// Only seat 0 is filled here; the crew tests fill or replace the other seats themselves.
		campaign.ActiveCrew[0] = "valeron";
		campaign.StrikeGroup.Add(new StrikeGroupInfo(0, true, Vector3.zero));
		campaign.AvailableScenarios.AddRange(available);
		return campaign;
	}

	// tier one after its first mission: H1M2, H1M3 and the event H1E1 open
	static CampaignData AfterTheFirstMission() {
		CampaignData campaign = Campaign("H1M2", "H1M3", "H1E1");
		// With H1M1 done, the open list matches what the scenario logic yields for H1M1, as the
		// completed-scenario test shows.
		campaign.CompletedScenarios.Add("H1M1");
		return campaign;
	}

	// the hub opened on the campaign (autosaved: the hub loads it) with the start action that the last scene left
	static HubUI OpenHub(CampaignData campaign, HubStartAction action, string lastScenario = null, float warscale = 0) {
		LoadGeneralStrings();
		Data.ActiveCampaign = campaign;
		Data.AutoSaveCampaign();
		// LastScenario and Warscale report the previous battle; a plain resume leaves them null
		// and 0.
		Data.HubStartAction = new HubStartActionInfo(action) { LastScenario = lastScenario, Warscale = warscale };
		Data.State.CurrentHubScope = HubScope.MissionSelect;   // as the hub left it when the mission was chosen
		Engine.LoadScene("hub");
		// Also stops once the hub has loaded another scene, such as battle or endgame, so tests of
		// scene changes can still open the hub through here. RunUntil fails after its default ten
		// seconds.
		RunUntil(() => Data.HubStartAction == null && Data.State.CurrentHubScope != HubScope.None || Engine.LoadedScene != "hub");
		// This is null when the hub has already handed over to another scene.
		return Object.FindObjectOfType<HubUI>();
	}

	static HubUI Resume(CampaignData campaign) {
		return OpenHub(campaign, HubStartAction.ResumeCampaign);
	}

	// the mouse on a point of the map (every hub camera looks at it from (0, 0, -100)), and a click there
	static void MouseAt(float x, float y) {
		// The z of the projected point is dropped so the mouse gets a plain screen position.
		Vector3 point = Camera.main.WorldToScreenPoint(new Vector3(x, y, 0));
		Input.MoveMouse(new Vector3(point.x, point.y, 0));
		// This frame lets hover handling see the position before any press, which the hover-only
		// checks rely on.
		Engine.Frame();
	}

	internal static void ClickAt(float x, float y) {
		MouseAt(x, y);
		// Down and up land in separate frames, so the UI sees a full click, and the extra frame
		// lets what the click opened update before the test asserts.
		Input.SetMouseButton(0, true);
		Engine.Frame();
		Input.SetMouseButton(0, false);
		Engine.Frame();
		Engine.Frame();
	}

	static string Tooltip(string link) {
		// Hovering the named link fills the shared tooltip text, which is read straight back.
		UICamera.Hover(GameObject.Find(link));
		return UITooltip.Text;
	}

	[Fact]
	public void AfterAHubsLastMissionTheMapOffersTheNextTiersHubsThatTheWarscaleReaches() {
		// Last scenario H1M2 with warscale +8 opens tier-two hubs 2, 3 and 4, and the crew-unlock
		// panel shows the new member.
		HubUI hub = OpenHub(AfterTheFirstMission(), HubStartAction.UpdateAvailableMissions, "H1M2", 8);
		Assert.Equal(new[] { 2, 3, 4 }, Active.AvailableHubs);
		Assert.Equal("Marcy", hub.crewMemberUnlockUI.nameLabel.text);

		// The hub under (16, 0) shows a defensive warscale condition. With the warscale at +8,
		// clicking it opens no description.
		MouseAt(16, 0);
		Assert.Contains(GUI.LastFrame, line => line.Contains("MERROW DEEP") && line.Contains("Defensive warscale / 5"));
		ClickAt(16, 0);
		Assert.False(hub.hubDescriptionUI.Visible);
		ClickAt(0, 0);
		Assert.Equal("Ostrow Yards", hub.hubDescriptionUI.hubNameLabel.text);
		ClickAt(-16, 0);   // an open hub's place, under the open description
		Assert.Equal("Ostrow Yards", hub.hubDescriptionUI.hubNameLabel.text);
		// Accepting switches the hub to mission select, and the open scenarios become only H3M1,
		// the accepted hub's.
		Click("AcceptHubButton");
		RunUntil(() => Data.State.CurrentHubScope == HubScope.MissionSelect);
		Assert.True(Shows("texture: hubMission"));
		Assert.Equal(new[] { "H3M1" }, Active.AvailableScenarios);
	}

	[Fact]
	public void ChoosingAMissionShowsItsDescriptionAndAnEventItsNews() {
		HubUI hub = Resume(AfterTheFirstMission());
		// (0, 16) is H1M2's place, since accepting there later binds H1M2. (16, 0) is the event
		// H1E1's place.
		ClickAt(0, 16);
		Assert.Equal("The Relay Station", hub.missionDescriptionUI.missionNameLabel.text);
		Click("MissionBackButton");
		Assert.False(hub.missionDescriptionUI.Visible);

		ClickAt(16, 0);
		Assert.Equal("Miners' Convoy", hub.hubEventUI.headingLabel.text);
		Click("EventOkButton");
		Assert.False(hub.hubEventUI.Visible);
	}

	[Fact]
	public void AClickOnTheMapUnderAnOpenBriefingChoosesNoOtherMission() {
		HubUI hub = Resume(AfterTheFirstMission());
		ClickAt(0, 16);
		ClickAt(16, 0);   // the event's place, under the open briefing
		Assert.False(hub.hubEventUI.Visible);
		Click("AcceptMissionButton");
		// The accept binds the briefing's mission, not the event that lay under the click.
		Assert.Equal("H1M2", Data.State.CampaignScenarioId);
	}

	[Fact]
	public void ANewCampaignOpensOnItsFirstMissionWhichLeadsStraightToBattle() {
		Engine.RegisterScene("battle", () => { });   // only that it loads counts here (Game re-registers the real one)
		// No scenario is open, and StartCampaign makes the hub open the first mission's briefing
		// itself.
		HubUI hub = OpenHub(Campaign(), HubStartAction.StartCampaign);
		RunUntil(() => hub.missionDescriptionUI.Visible);
		Assert.Equal("First Contact", hub.missionDescriptionUI.missionNameLabel.text);
		// The first briefing has no back button and no Crew button, so Accept is the only way on.
		Assert.Null(GameObject.Find("MissionBackButton"));
		Assert.False(Shows("button: Crew"));
		Click("AcceptMissionButton");
		RunUntil(() => Engine.LoadedScene == "battle");
	}

	[Fact]
	public void ACrewMemberPlacedInASeatJoinsTheCrewsBiasBonus() {
		Resume(Campaign("H1M1"));
		Press("Crew");
		CrewBonusWidget bonus = Object.FindObjectOfType<CrewBonusWidget>();
		Assert.Equal("Offensive bonus: +0", bonus.bonusLabel.text);
		AvailableCrewDragDrop haven = Object.FindObjectOfType<AvailableCrewDragDrop>();
		UICamera.DragDrop(haven.gameObject, GameObject.Find("Crew1"));
		// Seating the second member turns the label from Offensive +0 to Balanced +10. The save
		// below records Balanced as TraitBias.Neutral.
		Assert.Equal("Balanced bonus: +10", bonus.bonusLabel.text);
		Assert.Equal("Acquainted", Tooltip("Link01"));

		Click("CrewCloseButton");
		// Closing the crew screen autosaves, so slot 0 holds the new seating.
		CampaignData saved = Data.LoadCampaign(0);
		Assert.Equal(new[] { "valeron", "haven" }, saved.ActiveCrew.Take(2));
		Assert.Equal(TraitBias.Neutral, saved.FlagshipCrewBias);
	}

	[Fact]
	public void AMemberPlacedInTheChosenSeatShowsTheirBonusesAndIsSavedFromAShortCrewList() {
		CampaignData campaign = Campaign("H1M1");
		campaign.CharacterList.Add(new CharacterInstance("marcy"));
		campaign.ActiveCrew = new[] { "valeron", "haven" };   // a crew list shorter than the four seats
		Resume(campaign);
		Press("Crew");
		// Clicking a seat makes it the chosen one. SkillBonus0 then shows that seat's first bonus
		// and changes when another member is dropped in.
		Click("Crew1");
		UILabel bonus = GameObject.Find("SkillBonus0").GetComponent<UILabel>();
		Assert.Equal("Flagship speed +5%", bonus.text);
		// The save below shows that this card is the one that ends in seat 1.
		UICamera.DragDrop(Object.FindObjectOfType<AvailableCrewDragDrop>().gameObject, GameObject.Find("Crew1"));
		Assert.Equal("Missile and mine damage +5%", bonus.text);

		Click("CrewCloseButton");
		Assert.Equal(new[] { "valeron", "marcy" }, Data.LoadCampaign(0).ActiveCrew.Take(2));
	}

	[Fact]
	public void ARelationshipChangedOnTheCrewScreenPlaysTheirHubConversation() {
		CampaignData campaign = Campaign("H1M1");
		// Seat 1 is filled before the hub opens, so the crew screen starts with a pair already
		// seated.
		campaign.ActiveCrew[1] = "haven";
		Resume(campaign);
		Press("Crew");
		Click("Crew0");
		// With seat 0 chosen, Offensive1 changes the pair's link to Strangers.
		Click("Offensive1");
		Assert.Equal("Strangers", Tooltip("Link01"));

		Click("CrewCloseButton");
		// On close, hub conversation 2 is marked played and its lines are queued. The last line
		// has an empty speaker id.
		Assert.Equal(new[] { 2 }, Active.HubDialoguePlayed);
		Assert.Equal(new[] { "haven", "valeron", "" }, Active.Dialogue.Select(line => line.CharacterId));
		Assert.StartsWith("You fight closer", Active.Dialogue[0].Dialogue);
	}

	[Fact]
	public void AnOrderedReinforcementArrivesAfterAMissionAndIsListed() {
		CampaignData campaign = Campaign("H1M1");
		// as the fleet loadout orders it: 17 rounds for a medium escort at hub 1 (see the costs test)
		campaign.ReinforcementsOrdered.Add(new ReinforcementOrderInfo { ShipType = ShipType.Medium, TotalOrderType = 17, RoundsUntilFulfilment = 17 });
		// Returning from H1M1 fulfils the order: the order list empties and the ship is appended
		// to the fleet.
		OpenHub(campaign, HubStartAction.UpdateAvailableMissions, "H1M1", -4);
		RunUntil(() => Object.FindObjectOfType<ReinforcementWidget>() != null);
		ReinforcementWidget arrived = Object.FindObjectOfType<ReinforcementWidget>();
		Assert.Equal("Medium escort", arrived.shipTypeLabel.text);
		// The captain's name varies, so only its prefix is checked.
		Assert.StartsWith("Captain ", arrived.captainNameLabel.text);
		Assert.Empty(Active.ReinforcementsOrdered);
		Assert.Equal(ShipType.Medium, Active.PlayerFleet.Last().shipType);
		Click("DismissButton");
		Assert.Null(Object.FindObjectOfType<ReinforcementWidget>());
	}

	[Fact]
	public void SavingFromTheHubWritesTheChosenSlot() {
		Resume(Campaign("H1M1"));
		Press("SAVE CAMPAIGN");
		RunUntil(() => GameObject.Find("SaveSlot4") != null);
		Click("SaveSlot4");
		Click("LoadSaveButton");
		// The object named SaveSlot4 is read back at index 3 of GetAllCampaignSaves.
		Assert.Equal(new[] { "H1M1" }, Data.GetAllCampaignSaves()[3].AvailableScenarios);
	}

	[Fact]
	public void AcceptingAMissionLoadsTheFleetLoadout() {
		Resume(Campaign("H1M1"));
		// With only H1M1 open, (-16, 0) is its place on the map.
		ClickAt(-16, 0);
		Click("AcceptMissionButton");
		RunUntil(() => Engine.LoadedScene == "fleet_loadout");
		Assert.Equal("H1M1", Data.State.CampaignScenarioId);
	}

	[Fact]
	public void ACompletedScenarioClosesItsRivalsAndOpensItsFollowersButNeverItself() {
		HubInfo hub = new HubLoader().Load(1);
		HubScenarioManagement scenarios = new HubScenarioManagement();
		CampaignData campaign = new CampaignData();
		// Completing H1M1 opens its three followers. Completing H1M2 then closes its rival H1M3
		// and itself, leaving H1E1.
		Assert.Equal(new[] { "H1M2", "H1M3", "H1E1" }, scenarios.UpdateAvailableScenarios(campaign, hub, "H1M1").Select(s => s.scenarioId));
		Assert.Equal(new[] { "H1E1" }, scenarios.UpdateAvailableScenarios(campaign, hub, "H1M2").Select(s => s.scenarioId));
		// The campaign's own list still counts 0 after both calls, so the results are only
		// returned, not written into the campaign.
		Assert.Equal(0, scenarios.CountScenarios(campaign.AvailableScenarios));
	}

	[Fact]
	public void TheLastTiersHubCompletedEndsTheCampaign() {
		CampaignData campaign = Campaign("H4M1");
		campaign.CurrentHub = 4;
		campaign.HubTier = 2;
		// Hub 4 at tier 2, with its one open scenario reported done, sends the hub to the endgame
		// and autosaves hub 4 as completed.
		OpenHub(campaign, HubStartAction.UpdateAvailableMissions, "H4M1", -6);
		RunUntil(() => Engine.LoadedScene == "endgame");
		Assert.Equal(new[] { 4 }, Data.LoadCampaign(0).CompletedHubs);
	}

	[Fact]
	public void HubConditionsShowTheSceneryOfTheTierAndWarscale() {
		CampaignData campaign = Campaign("H2M1");
		campaign.CurrentHub = 2;
		campaign.HubTier = 2;
		// Tier 2 with a defensive warscale of -6 shows the frontier and defence-line scenery, but
		// not the strike-fleet one.
		campaign.Warscale = -6;
		Resume(campaign);
		Assert.NotNull(GameObject.Find("FrontierBeaconsBeacon"));
		Assert.NotNull(GameObject.Find("DefenceLineBeacon"));
		Assert.Null(GameObject.Find("StrikeFleetBeacon"));
	}

	[Fact]
	public void ReinforcementCostsFollowTheTierTheWarscaleAndTheHubsDistance() {
		Resume(Campaign("H1M1"));
		CampaignData campaign = Active;
		HubReinforcements costs = HubReinforcements.Instance;
		Assert.Equal(40, costs.CalculateReinforcementPoints(campaign));   // 200 at tier 1, less the fleet's 80 + 40 + 40
		Assert.Equal(17, costs.CalculateOrderTime(ShipType.Medium, campaign));
		campaign.HubTier = 2;
		campaign.CurrentHub = 3;
		// At tier 2 in hub 3, 140 are left after the same 160 fleet cost, so the pool is 300. A
		// medium's order time rises from 17 to 31.
		Assert.Equal(140, costs.CalculateReinforcementPoints(campaign));
		Assert.Equal(31, costs.CalculateOrderTime(ShipType.Medium, campaign));
		campaign.Warscale = -10;
		campaign.ReinforcementsOrdered.Add(new ReinforcementOrderInfo { ShipType = ShipType.Heavy });
		// 300 × (1 + 0.004 × 10) = 312.
		Assert.Equal(312, costs.CalculateReinforcementMaxPoints(campaign));   // defensive warscale adds 0.4% a point
		// 312 less the fleet's 160 leaves 152, and the pending heavy order takes 40 of that (a
		// heavy's cost in the fleet sum above), giving 112.
		Assert.Equal(112, costs.CalculateReinforcementPoints(campaign));
	}
}
