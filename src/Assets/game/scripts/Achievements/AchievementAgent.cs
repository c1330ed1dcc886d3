/*
 * Turns game events and direct calls into Steam achievement unlocks. Start subscribes this
 * component to ship, hub, crew and countermeasure events on the shared PubSub, and the matching
 * overrides decide which achievements apply. Game code also calls the public Mark methods
 * directly. Running totals for campaign-only achievements are kept on the active CampaignData,
 * while the initial-deployment ship count lives on this component. Every path ends in Unlock,
 * which sets the achievement and then stores stats through Steamworks.
 */
using UnityEngine;
using Steamworks;

public class AchievementAgent : EventReceiverBehaviour 
{
	/// <summary>
	/// Counters are compared with ==, so each count-based achievement is unlocked once, at the
	/// exact increment that reaches the threshold, not on later increments.
	/// </summary>
	const int ACH_JUNKYARD_REMNANT_COUNT = 25;
	const int ACH_SQUID_HUNTER_NAUTILID_COUNT = 100;
	const float ACH_CREW_FRIENDLY_LEVEL = 17.5f;
	const int ACH_COUNTERMEASURES_COUNT = 30;
	const int ACH_MAX_PLAYER_SHIPS = 8;

	/// <summary>
	/// Counts ships that pass the initial-deployment test in OnShipCreated; nothing in this class
	/// resets it.
	/// </summary>
	int friendlyShips = 0;

	// Use this for initialization
	void Start () 
	{
		PubSub pubsub = Manager<PubSub>.Instance;

		pubsub.Subscribe(GameEvent.OnShipDestroyed, this);
		pubsub.Subscribe(GameEvent.OnShipDamaged, this);
		pubsub.Subscribe(GameEvent.OnCompleteHub, this);
		pubsub.Subscribe(GameEvent.OnUnlockCrewMember, this);
		pubsub.Subscribe(GameEvent.OnShipCreated, this);
		pubsub.Subscribe(GameEvent.OnCountermeasureLaunched, this);
	}

	public void MarkCampaignComplete(CampaignData campaignData)
	{
		// Completion is always unlocked; the escort achievement is added only when three or fewer
		// escorts were lost.
		Unlock("ACH_COMPLETE_CAMPAIGN");
		if(campaignData.LostEscorts <= 3)
		{
			Unlock ("ACH_ESCORT_NO_LOSE");
		}
	}

	public void MarkSkirmishWin()
	{
		Unlock ("ACH_SKIRMISH_WIN");
	}

	public void MarkCrewBiasPotency(float potency)
	{
		if(potency >= ACH_CREW_FRIENDLY_LEVEL)
			Unlock ("ACH_CREW_FRIENDLY");
	}

	public override void OnShipCreated (GameObject shipObject)
	{
		GameType gameType = Manager<GlobalData>.Instance.State.GameType;
		if(gameType == GameType.Campaign)
		{
			ShipInfo shipInfo = shipObject.GetComponent<ShipInfo>();
			if(shipInfo != null)
			{
				// Only ships created while no rounds have elapsed count, and only those that are
				// not NPC, proxy or child objects; the eighth such ship unlocks the achievement.
				if(BattleManager.Instance.Rounds == 0 && ! shipInfo.IsNPC && ! shipInfo.IsProxy && ! shipInfo.IsChild)
				{
					friendlyShips++;
					if(friendlyShips == ACH_MAX_PLAYER_SHIPS)
						Unlock("ACH_DEPLOY_MAX_SHIPS");
				}

				// A faction-0 ship of the same kind created after round 3 counts as a mid-battle
				// reinforcement.
				if(BattleManager.Instance.Rounds > 3 && shipInfo.Faction == 0 && ! shipInfo.IsNPC && ! shipInfo.IsProxy && ! shipInfo.IsChild)
					Unlock("ACH_MIDBATTLE_REINFORCEMENT");
			}
		}
	}

	public override void OnShipDestroyed (ShipDestroyedEventArgs e)
	{
		GameType gameType = Manager<GlobalData>.Instance.State.GameType;
		
		// The first-kill achievement unlocks in any game mode, but the kill total is kept only in
		// campaign mode, on the active CampaignData.
		if(e.Victim.Faction == (int)SHIP_FACTION.REMNANT)
		{
			Unlock ("ACH_DESTROY_REMNANT");			
			if(gameType == GameType.Campaign)
			{
				CampaignData campaignData = Manager<GlobalData>.Instance.ActiveCampaign;
				campaignData.RemnantKilled++;
				if(campaignData.RemnantKilled == ACH_JUNKYARD_REMNANT_COUNT)
				{
					Unlock("ACH_KILL_25_REMNANT");
				}
			}
		}
		
		if(e.Victim.Faction == (int)SHIP_FACTION.NAUTILID)
		{
			Unlock ("ACH_DESTROY_NAUTILID");

			if(gameType == GameType.Campaign)
			{
				CampaignData campaignData = Manager<GlobalData>.Instance.ActiveCampaign;
				campaignData.NautilidsKilled++;
				if(campaignData.NautilidsKilled == ACH_SQUID_HUNTER_NAUTILID_COUNT)
				{
					Unlock("ACH_KILL_100_NAUTILIDS");
				}
			}
		}
		
		// For any victim whose faction is not 0, the inflictor's runtime type is checked: a
		// Missile unlocks one achievement, and a WeaponInfo with a laser mount unlocks another,
		// plus a third if the victim was stunned.
		if(e.Victim.Faction != 0)
		{
			if(e.Inflictor is Missile)
			{
				Unlock ("ACH_MISSILES_AWAY");
			}
			
			WeaponInfo weaponInfo = e.Inflictor as WeaponInfo;
			if(weaponInfo != null && weaponInfo.MountPoint.weaponType == WeaponType.Laser)
			{
				Unlock ("ACH_LASER");

				if(e.Victim.IsStunned)
				{
					Unlock("ACH_KILL_STUNNED_WITH_LASER");
				}
			}
		}
	}

	public override void OnShipDamaged (ShipDamagedEventArgs args)
	{
		// Only a stunning hit on a non-player ship counts; damage without a stun is ignored.
		if(args.Ship.Faction != (int)SHIP_FACTION.PLAYER && args.IsStunned)
		{
			Unlock("ACH_STUN");
		}
	}

	public override void OnCompleteHub (int hubNo)
	{
		// Only hubs 4, 5, 9 and 10 have achievements; any other number falls through and does
		// nothing.
		switch(hubNo)
		{
		case 4:
			Unlock("ACH_COMPLETE_HUB4");
			break;
		case 5:
			Unlock("ACH_COMPLETE_HUB5");
			break;
		case 9:
			Unlock("ACH_COMPLETE_HUB9");
			break;
		case 10:
			Unlock("ACH_COMPLETE_HUB10");
			break;
		}
	}

	public override void OnUnlockCrewMember (string characterId)
	{
		// Ids are compared exactly and case-sensitively; an id that matches none of these unlocks
		// nothing.
		if(characterId == "marcy")
		{
			Unlock ("ACH_RECRUIT_MARCY");
		}
		if(characterId == "ludo")
		{
			Unlock ("ACH_RECRUIT_LUDO");
		}
		if(characterId == "tyler")
		{
			Unlock ("ACH_RECRUIT_TYLER");
		}
		if(characterId == "wayfreid")
		{
			Unlock ("ACH_RECRUIT_WAYFREID");
		}
		if(characterId == "ak")
		{
			Unlock ("ACH_RECRUIT_AK");
		}
	}

	public override void OnCountermeasuresLaunched (Countermeasures c)
	{
		// Outside campaign mode, launches are not counted at all.
		GameType gameType = Manager<GlobalData>.Instance.State.GameType;
		if(gameType == GameType.Campaign)
		{
			CampaignData campaignData = Manager<GlobalData>.Instance.ActiveCampaign;
			campaignData.CountermeasuresLaunched++;			
			if(campaignData.CountermeasuresLaunched == ACH_COUNTERMEASURES_COUNT)
			{
				Unlock("ACH_DEPLOY_30_COUNTERMEASURES");
			}
		}
	}

	private void Unlock(string achievementId)
	{
		Debug.Log("Unlock Steam achievement : " + achievementId);

		// SetAchievement only marks the achievement in the local Steam client; StoreStats uploads
		// it, and it is skipped when setting reports failure.
		bool result = SteamUserStats.SetAchievement(achievementId);

		Debug.Log("SetAchievment : " + result);

		if(result)
		{
			result =  SteamUserStats.StoreStats();
			Debug.Log("Store Stats:" + result);

		}
	}
}
