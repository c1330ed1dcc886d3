/*
 * Shows mission dialogue in response to gameplay events published on PubSub. Each handler picks
 * the first conversation in the conversations array whose trigger matches the event. For most
 * triggers, its triggerInfo must also equal an objective id, a round number or a running kill
 * count. The match goes to ShowConversation, which forwards it to missionDialogueUI unless it was
 * shown before. Subscriptions are made in Start and removed in OnDestroy, but only if the PubSub
 * manager still exists.
 */
using FullSerializer;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

[fsObject(MemberSerialization = fsMemberSerialization.OptIn)]
public class MissionEvents : EventReceiverBehaviour 
{
	public MissionDialogueUI missionDialogueUI;

	/// <summary>
	/// Set from outside through the Conversations setter. While it is null, every trigger handler
	/// does nothing except the flagship counter, which still increments.
	/// </summary>
	Conversation[] conversations;
	PubSub pubSub;

	/// <summary>
	/// The three counters are opt-in serialized, so they carry over a save. The used list is not
	/// marked, so it starts empty again on Awake.
	/// </summary>
	[fsProperty]
	int enemiesDestroyed = 0;

	[fsProperty]
	int escortsDown = 0;

	[fsProperty]
	int enemiesDestroyedByFlagship = 0;

	/// <summary>
	/// Conversations already shown. ShowConversation checks this list, so each conversation is
	/// shown at most once per instance.
	/// </summary>
	List<Conversation> used;

	void Awake()
	{
		used = new List<Conversation>();
	}

	void Start()
	{
		pubSub = Manager<PubSub>.Instance;
		pubSub.Subscribe(GameEvent.OnOpeningCinematicComplete, this);
		pubSub.Subscribe(GameEvent.OnScenarioEnded, this);
		pubSub.Subscribe(GameEvent.OnShipDestroyed, this);
		pubSub.Subscribe(GameEvent.OnShipDestroyedByFlagship, this);
		pubSub.Subscribe(GameEvent.OnNewObjective, this);
		pubSub.Subscribe(GameEvent.OnStartTeamUpdates, this);
		pubSub.Subscribe(GameEvent.OnFailedObjective, this);
	}

	void OnDestroy()
	{
        if (Manager<PubSub>.Exists)
        {
            pubSub.Unsubscribe(this);
        }
    }

	public Conversation[] Conversations
	{
		set
		{
			conversations = value;
		}
	}

	public void RepopulateDialogue()
	{
		missionDialogueUI.Populate(Manager<GlobalData>.Instance.ActiveCampaign.Dialogue);
	}

    public override void OnStartTeamUpdates(int round)
    {
		if (conversations != null)
		{
			// Only the first match is considered. If it was already used, no other matching
			// conversation is tried.
			Conversation convo = conversations.Where(x => x.trigger == DialogueTrigger.TEAM_UPDATES && x.triggerInfo == round).FirstOrDefault();
			if (convo != null)
			{
				ShowConversation(convo);
			}
		}
    }

    public override void OnNewObjective(int objectiveId)
    {
		if (conversations != null)
		{
			Conversation convo = conversations.Where(x => x.trigger == DialogueTrigger.DICTIONARY_UPDATE && x.triggerInfo == objectiveId).FirstOrDefault();
			if (convo != null)
			{
				ShowConversation(convo);
			}
		}
    }

    public override void OnFailedObjective(int objectiveIndex)
    {
		if (conversations != null)
		{
			Conversation convo = conversations.Where(x => x.trigger == DialogueTrigger.FAILED_OBJECTIVE && x.triggerInfo == objectiveIndex).FirstOrDefault();
			if (convo != null)
			{
				ShowConversation(convo);
			}
		}
	}

	public override void OnOpeningCinematicComplete()
	{
        Debug.Log("MissionEvents::OnScenarioStarting");
		if (conversations != null)
		{
			Conversation convo = conversations.Where(x => x.trigger == DialogueTrigger.SCENARIO_STARTING).FirstOrDefault();
			if (convo != null)
			{
				ShowConversation(convo);
			}
		}
	}

	public override void OnScenarioEnded(ScenarioEndedEventArgs args)
	{
		// Only a player win in a campaign game shows the ending conversation.
		if (conversations != null && args.GameType == GameType.Campaign && args.Winner == Faction.Player)
		{
			Conversation convo = conversations.Where(x => x.trigger == DialogueTrigger.SCENARIO_ENDING).FirstOrDefault();
			if (convo != null)
			{
				ShowConversation(convo);
			}
		}
    }

    public override void OnShipDestroyed(ShipDestroyedEventArgs e)
    {
        Conversation convo = null;
        // Returning here also skips both counters, so kills before conversations is set are not
        // counted.
        if (conversations == null)
            return;

        ShipInfo victim = e.Victim;
        if (victim.Faction != Faction.Player) // destroyed enemy ship
		{
			enemiesDestroyed++;

			// Count-based triggers fire on the Nth enemy kill, e.g. triggerInfo 3 on the third.
			// When one is shown the method returns, so a ship-specific conversation for the same
			// kill is skipped.
			convo = conversations.Where(x => x.trigger == DialogueTrigger.SHIP_DESTROYED_NUM && x.triggerInfo == enemiesDestroyed).FirstOrDefault();
			if (convo != null)
			{
				ShowConversation(convo);
				return;
			}

			// Ship-specific conversations store the negated ship id, so a ship with id 7 matches
			// triggerInfo -7.
			convo = conversations.Where(x => x.trigger == DialogueTrigger.SHIP_DESTROYED && x.triggerInfo == -victim.ShipId).FirstOrDefault();
			if (convo != null)
			{
				ShowConversation(convo);
			}
		}
		else if (victim.IsNPC) // destroyed friendly/escort ship
		{
			escortsDown++;

			convo = conversations.Where(x => x.trigger == DialogueTrigger.ESCORT_DESTROYED && this.escortsDown == x.triggerInfo).FirstOrDefault();
			if (convo != null)
			{
				ShowConversation(convo);
			}
		}
	}

	public override void OnShipDestroyedByFlagship(ShipInfo ship)
	{
		// Unlike OnShipDestroyed, this counter increments even while conversations is null.
		enemiesDestroyedByFlagship++;
		if (conversations != null)
		{
			Conversation convo = conversations.Where(x => x.trigger == DialogueTrigger.FLAGSHIP_DESTROYED_NUM && x.triggerInfo == enemiesDestroyedByFlagship).FirstOrDefault();
			if (convo != null)
			{
				ShowConversation(convo);
			}
		}
    }

	private void ShowConversation(Conversation conv)
	{
		if (conv == null)
		{
			return;
		}

		if (used.Contains(conv))
		{
			return;
		}

		missionDialogueUI.Show(conv);
		used.Add(conv);
	}
}
