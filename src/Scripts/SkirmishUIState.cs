/// <summary>
/// The steps of the skirmish set-up screen (SkirmishUI): choose the game type, then either a location and the two
/// fleets (skirmish), a completed campaign mission and the strike group (mission simulator), or a quick battle.
/// </summary>
public enum SkirmishUIState
{
	/// <summary>
	/// Values run from 0 to 5 in the order listed, so inserting a member renumbers those after it.
	/// </summary>
	SelectGameType,
	SelectBattle,
	SelectTerrain,
	ConfigEnemy,
	ConfigStrikeGroup,
	QuickBattle
}
