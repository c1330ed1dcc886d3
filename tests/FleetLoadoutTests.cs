/*
 * Drives the fleet loadout scene the way a player uses it: choosing the strike group, placing
 * ships on the grid and between its planes, dismissing ships and ordering reinforcements. Open
 * sets up a fresh campaign with the starting fleet, can add a ship to it and place ships, then
 * loads the scene. Click, MouseOn and Drag feed clicks and mouse input and step a frame after
 * each, so the scene has acted on one before the next is given. The tests read back the labels and
 * buttons, the ships' transforms and the campaign data.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class FleetLoadoutTests : Game {
	/// <summary>
	/// Read again at each use, so the asserts see the campaign as the scene has changed it.
	/// </summary>
	static CampaignData Active { get { return Manager<GlobalData>.Instance.ActiveCampaign; } }
	static UIButton Proceed { get { return GameObject.Find("ProceedButton").GetComponent<UIButton>(); } }

	// a new campaign (MainMenu.InitialiseCampaign: the flagship and two heavy escorts, placed as it places them) at the
	// hub given, its first mission chosen in the hub; the loadout opened on it
	static void Open(int hub = 1, bool placed = true, ShipType? joined = null) {
		LoadGeneralStrings();
		CampaignData campaign = new CampaignData { CurrentHub = hub, HubTier = 1 };
		campaign.PlayerFleet = FleetUtils.CreateStartingFleet(campaign);
		// The added ship takes id 3, after the three of the starting fleet.
		if (joined != null) FleetUtils.AddNewShip(campaign, joined.Value);
		// Ids 0 to 2, at the positions the main menu gives a new campaign; only the flagship's
		// entry is built with true.
		if (placed) campaign.StrikeGroup.AddRange(new[] { new StrikeGroupInfo(0, true, new Vector3(50f, 20f, -50f)),
			new StrikeGroupInfo(1, false, new Vector3(40f, 20f, -60f)), new StrikeGroupInfo(2, false, new Vector3(60f, 20f, -60f)) });
		Manager<GlobalData>.Instance.ActiveCampaign = campaign;
		Manager<GlobalData>.Instance.State.CampaignScenarioId = "H1M1";
		Engine.LoadScene("fleet_loadout");
		// One frame lets the scene set itself up before the test looks for its objects.
		Engine.Frame();
	}

	// the ships on the grid, in strike group order, and the fleet list's entry for a ship
	static GameObject[] Ships() { return Object.FindObjectsOfType<MeshCollider>().Select(c => c.gameObject).ToArray(); }
	/// <summary>
	/// Single fails if no entry, or more than one, has that id.
	/// </summary>
	static GameObject Entry(int shipId) { return Object.FindObjectsOfType<SelectableShipWidget>().Single(w => w.ShipId == shipId).gameObject; }

	static void At(Vector3 expected, Vector3 position) {
		Assert.True(Vector3.Distance(expected, position) < 0.01f, "at " + position);
	}

	static void Click(GameObject go) {
		// The frame lets the click's handlers run before the next step.
		UICamera.Click(go);
		Engine.Frame();
	}

	static void MouseOn(Vector3 point) {
		// The point is turned into screen coordinates, so the mouse lies over it as the game's
		// camera sees it.
		Input.MoveMouse(Camera.main.WorldToScreenPoint(point));
		Engine.Frame();
	}

	// the mouse pressed on a ship and dragged to a point of its plane
	static void Drag(GameObject ship, Vector3 to) {
		// The press has to be seen over the ship in a frame of its own before the mouse moves, or
		// nothing is picked up to drag.
		MouseOn(ship.transform.position);
		Input.SetMouseButton(0, true);
		Engine.Frame();
		MouseOn(to);
		Input.SetMouseButton(0, false);
		Engine.Frame();
	}

	[Fact]
	public void TheStrikeGroupIsChosenPlacedAndReinforcedThenLedIntoBattle() {
		Engine.RegisterScene("hub", () => { });   // only that they load counts here (Game re-registers the real ones)
		Engine.RegisterScene("battle", () => { });
		Open();
		Assert.Equal(new[] { "Resolute 1", "Lantern 1", "Far Reach 2" }, Object.FindObjectsOfType<SelectableShipWidget>().Select(w => w.nameLabel.text));
		// Clicking an entry takes a ship out of the strike group or puts it back; with both
		// escorts out, hub 1 has 2 command points left, one per escort.
		Click(Entry(2));
		Click(Entry(1));
		Assert.Equal("Command points: 2", GameObject.Find("commandPointsLabel").GetComponent<UILabel>().text);

		Click(Entry(1));   // back in, placed clear of the flagship
		Assert.True(Proceed.isEnabled);
		GameObject lantern = Ships()[1];
		// This drags the ship next to the flagship at (50, 20, -50); while the two overlap,
		// Proceed is disabled.
		Drag(lantern, new Vector3(45, 20, -45));
		Assert.False(Proceed.isEnabled);
		// Moving it one plane up, to 30, clears the overlap.
		Click(GameObject.Find("UpButton"));
		Assert.True(Proceed.isEnabled);

		Click(Entry(2));
		Click(GameObject.Find("DismissButton"));
		// Dismissing takes the ship out of the fleet itself, not just the strike group, and its
		// entry is gone.
		Press("Yes");
		Assert.Equal(new[] { ShipType.Victory, ShipType.Heavy }, Active.PlayerFleet.Select(s => s.shipType));
		Assert.Equal(2, Object.FindObjectsOfType<SelectableShipWidget>().Length);

		Click(GameObject.Find("OrderReinforcementsButton"));
		Click(GameObject.Find("NextShipTypeButton"));
		Click(GameObject.Find("RequestButton"));
		Click(GameObject.Find("PreviousShipTypeButton"));
		Click(GameObject.Find("RequestButton"));
		Click(GameObject.Find("CloseOrderButton"));
		// Both orders have been counted against the fleet points.
		Assert.Equal("Fleet points left\n50/200", GameObject.Find("fleetPointsLabel").GetComponent<UILabel>().text);
		Click(GameObject.Find("CancelOrderButton"));
		// The Heavy order is the one cancelled, so the Light order is all that is left.
		Press("Yes");
		Assert.Equal(new[] { ShipType.Light }, Active.ReinforcementsOrdered.Select(o => o.ShipType));

		Click(GameObject.Find("BackButton"));
		RunUntil(() => Engine.LoadedScene == "hub");
		// Going back sends the hub to retry the mission, which leads to the loadout again.
		Assert.Equal(HubStartAction.RetryMission, Manager<GlobalData>.Instance.HubStartAction.Action);
		Engine.LoadScene("fleet_loadout");
		Engine.Frame();
		Click(GameObject.Find("ProceedButton"));
		RunUntil(() => Engine.LoadedScene == "battle");
		CampaignData saved = Manager<GlobalData>.Instance.LoadCampaign(0);
		// Proceeding saves the strike group to slot 0, with the escort at the height it was raised
		// to.
		Assert.Equal(new[] { 0, 1 }, saved.StrikeGroup.Select(s => s.shipId));
		At(new Vector3(45, 30, -45), saved.StrikeGroup[1].startPosition);
	}

	// as the main menu starts a new campaign (MainMenu.InitialiseCampaign), its strike group is clear to proceed
	[Fact]
	public void ANewCampaignsStrikeGroupStartsClearOfOneAnother() {
		Engine.LoadScene("main_menu");
		RunUntil(() => Shows("button: New Campaign"));
		Press("New Campaign");
		RunUntil(() => Shows("button: Normal"));
		Press("Normal");
		RunUntil(() => Engine.LoadedScene == "intro");
		Manager<GlobalData>.Instance.State.CampaignScenarioId = "H1M2";
		Engine.LoadScene("fleet_loadout");
		Engine.Frame();
		Assert.True(Proceed.isEnabled);
	}

	[Fact]
	public void ShipsMoveOnlyWithinTheGridAndBetweenItsPlanesFromTenToFifty() {
		Open();
		GameObject flagship = Ships()[0];
		Click(GameObject.Find("DownButton"));
		Click(GameObject.Find("DownButton"));
		// One step down goes from 20 to 10; the second does nothing, as 10 is the lowest plane.
		Assert.Equal(10, flagship.transform.position.y);
		for (int i = 0; i < 5; i++) Click(GameObject.Find("UpButton"));
		// Planes are 10 apart, so four of the five steps up reach 50 and the last is refused.
		Assert.Equal(50, flagship.transform.position.y);
		Drag(flagship, new Vector3(20, 50, -30));
		At(new Vector3(20, 50, -30), flagship.transform.position);
		Drag(flagship, new Vector3(20, 50, 10));
		// A drag to z = 10 leaves the grid, so the ship stays where it was.
		At(new Vector3(20, 50, -30), flagship.transform.position);
	}

	[Fact]
	public void AShipJoiningIsPlacedBesideTheCentreWhereItOverlapsNothing() {
		Open(placed: false);
		At(new Vector3(25, 20, -25), Ships()[0].transform.position);   // the flagship, never placed, at the centre
		Click(Entry(1));
		// The first place clear of the flagship is 10 along x from the centre.
		At(new Vector3(35, 20, -25), Ships()[1].transform.position);
		Assert.True(Proceed.isEnabled);
	}

	[Fact]
	public void TheHubsCommandPointsLimitTheEscortsBesideTheFlagshipWhichAlwaysGoes() {
		Open(1, false, ShipType.Light);
		Click(Entry(1));
		Click(Entry(2));
		// At hub 1 the two escorts use up both command points, so the third is refused.
		Assert.Equal("Command points: 0", GameObject.Find("commandPointsLabel").GetComponent<UILabel>().text);
		Click(Entry(3));
		Assert.Equal(new[] { 0, 1, 2 }, Active.StrikeGroup.Select(s => s.shipId));
		// The flagship's entry is disabled, so it cannot be taken out.
		Assert.False(Entry(0).GetComponent<UIButton>().isEnabled);

		Open(2, false, ShipType.Light);
		Click(Entry(1));
		Click(Entry(2));
		Click(Entry(3));
		// Hub 2 gives enough command points for all three escorts.
		Assert.Equal(new[] { 0, 1, 2, 3 }, Active.StrikeGroup.Select(s => s.shipId));
	}

	[Fact]
	public void ReinforcementsOnOfferRunFromLightToHeavyWithinTheFleetPoints() {
		Open();
		Click(GameObject.Find("OrderReinforcementsButton"));
		OrderReinforcementsUI order = Object.FindObjectOfType<OrderReinforcementsUI>();
		Assert.Equal("40", order.pointsLabel.text);   // 200 at tier 1 less the fleet's 160
		Click(GameObject.Find("PreviousShipTypeButton"));
		// Stepping back from the first type shown brings up the Heavy escort.
		Assert.Equal("Heavy escort", order.shipTypeLabel.text);
		Click(GameObject.Find("RequestButton"));
		Assert.Equal("0", order.pointsLabel.text);
		// The Heavy's cost uses up the 40 points, so no further order can be made.
		Assert.False(order.requestButton.isEnabled);
		Click(GameObject.Find("NextShipTypeButton"));
		Assert.Equal("Light escort", order.shipTypeLabel.text);
		Assert.Equal(new[] { ShipType.Heavy }, Active.ReinforcementsOrdered.Select(o => o.ShipType));
	}
}
