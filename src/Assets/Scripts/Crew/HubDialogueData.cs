/// <summary>
/// A crew conversation of the hub, played once when two active crew members' relationship becomes
/// newRelationshipStatus (from tier minTier on; 0 for any). Read from data/hub_dialogue.dat (JSON).
/// </summary>
public class HubDialogueData
{
	/// <summary>
	/// Conversation ids come from the data file. The other fields set when and between whom it
	/// plays.
	/// </summary>
	public int hubDialogueId;
	public string characterId1;
	public string characterId2;
	public RelationshipStatus newRelationshipStatus;
	public int minTier;
	public Conversation conversation;
}
