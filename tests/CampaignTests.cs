/*
 * Checks that a campaign survives saving and loading, and the main menu's resume, load and intro
 * flows. Campaign builds CampaignData with a non-default value in each part the tests read back:
 * fleet, strike group, crew, traits, relationships, scenarios, reinforcements and dialogue. The
 * tests save it to a slot, load it back or go through the menu's load dialog, and compare field by
 * field.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class CampaignTests : Game {
	static CampaignData Campaign() {
		// Each value differs from its default, so getting it back after a load shows that it was
		// saved.
		CampaignData campaign = new CampaignData { CurrentHub = 2, HubTier = 2, Warscale = -3.5f, NextShipId = 3 };
		campaign.PlayerFleet = FleetUtils.CreateStartingFleet(campaign);
		campaign.PlayerFleet[1].kills = 4;
		campaign.StrikeGroup.Add(new StrikeGroupInfo(0, true, new Vector3(50f, 20f, -50f)));
		CharacterInstance valeron = new CharacterInstance("valeron") { DevelopmentLevel = 2 };
		valeron.TraitBiasActive[1] = TraitBias.Offensive;
		valeron.Relationships.Add(new Relationship { characterId = "haven", relationshipStatus = RelationshipStatus.Friend });
		campaign.CharacterList.Add(valeron);
		campaign.ActiveCrew[0] = "valeron";
		campaign.CompletedScenarios.Add("H1M1");
		campaign.AvailableScenarios.Add("H2M1");
		campaign.ReinforcementsOrdered.Add(new ReinforcementOrderInfo { ShipType = ShipType.Medium, TotalOrderType = 5, RoundsUntilFulfilment = 3 });
		campaign.AddConversationLine("haven", "Contact.");
		return campaign;
	}

	[Fact]
	public void ASavedCampaignLoadsWithItsFleetCrewAndProgress() {
		Manager<GlobalData>.Instance.ActiveCampaign = Campaign();
		Manager<GlobalData>.Instance.SaveCampaign(3);
		// The reset lies between the save and the load, so the check is made on a fresh load and
		// not on the ActiveCampaign object just set.
		Engine.Reset();

		CampaignData loaded = Manager<GlobalData>.Instance.LoadCampaign(3);
		Assert.Equal(new[] { ShipType.Victory, ShipType.Heavy, ShipType.Heavy }, loaded.PlayerFleet.Select(s => s.shipType));
		Assert.Equal(4, loaded.PlayerFleet[1].kills);
		Assert.Equal(new Vector3(50f, 20f, -50f), loaded.StrikeGroup[0].startPosition);
		CharacterInstance valeron = loaded.CharacterList.Single();
		Assert.Equal(TraitBias.Offensive, valeron.TraitBiasActive[1]);
		Assert.Equal(RelationshipStatus.Friend, valeron.Relationships.Single().relationshipStatus);
		// The boxed values must match in type as well: ints for hub, tier and rounds, a float for
		// Warscale.
		Assert.Equal(new object[] { 2, 2, -3.5f, "H1M1", "H2M1", 3, "Contact." },
			new object[] { loaded.CurrentHub, loaded.HubTier, loaded.Warscale, loaded.CompletedScenarios[0], loaded.AvailableScenarios[0],
				loaded.ReinforcementsOrdered[0].RoundsUntilFulfilment, loaded.Dialogue[0].Dialogue });
		List<CampaignData> saves = Manager<GlobalData>.Instance.GetAllCampaignSaves();
		// The list's first entry is slot 1, hence slot - 1; only slot 3 holds a save.
		Assert.Equal(new[] { 3 }, Enumerable.Range(1, saves.Count).Where(slot => saves[slot - 1] != null));
	}

	[Fact]
	public void WithNoSaveResumeAndLoadAreRefused() {
		Engine.LoadScene("main_menu");
		RunUntil(() => Shows("button: New Campaign"));
		Assert.True(Shows("button: Resume Campaign (disabled)"));
		Assert.True(Shows("button: Load Campaign (disabled)"));
	}

	[Fact]
	public void ALoadedSlotResumesTheCampaignInTheHub() {
		Manager<GlobalData>.Instance.ActiveCampaign = Campaign();
		Manager<GlobalData>.Instance.SaveCampaign(2);
		// ActiveCampaign is cleared, so the hub can only get the campaign from the slot chosen in
		// the dialog.
		Manager<GlobalData>.Instance.ActiveCampaign = null;
		Engine.LoadScene("main_menu");
		RunUntil(() => Shows("button: Load Campaign"));
		Press("Load Campaign");
		Click("CancelButton");   // the dialog opened again asks once
		Press("Load Campaign");
		int requests = 0;
		// The handler is added after the dialog is opened the second time, so it counts only this
		// load.
		Object.FindObjectOfType<SaveGameUI>().OnLoadRequest += slot => requests++;
		Assert.Equal("Hub 2  Tier 2", GameObject.Find("SaveSlot2").GetComponent<SaveSlotWidget>().descriptionLabel.text);
		Click("SaveSlot2");
		Click("LoadSaveButton");
		Assert.Equal(1, requests);
		RunUntil(() => Engine.LoadedScene == "hub");
		// Slot 0 now holds the loaded campaign, whose tier is 2.
		Assert.Equal(2, Manager<GlobalData>.Instance.LoadCampaign(0).HubTier);
		Assert.Equal(HubStartAction.ResumeCampaign, Manager<GlobalData>.Instance.HubStartAction.Action);
	}

	[Fact]
	public void TheIntroPlaysItsThreePicturesThenLoadsTheHub() {
		Engine.LoadScene("intro");
		Engine.Frame();
		for (int picture = 1; picture <= 3; picture++) {
			RunUntil(() => GameObject.Find("ProceedButton") != null);
			// Each picture shows its text, Text1 to Text3, before it can be passed.
			Assert.NotEmpty(GameObject.Find("Text" + picture).GetComponent<UILabel>().text);
			Click("ProceedButton");
		}
		RunUntil(() => Engine.LoadedScene == "hub");
	}
}
