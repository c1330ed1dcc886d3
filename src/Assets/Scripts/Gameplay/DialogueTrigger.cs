/// <summary>
/// What starts a scenario's conversation (MissionEvents); Conversation.triggerInfo gives the round, objective,
/// count or ship id that the trigger needs.
/// </summary>
public enum DialogueTrigger
{
    SCENARIO_STARTING,      // the opening cinematic is over
    TEAM_UPDATES,           // planning of round triggerInfo starts
    DICTIONARY_UPDATE,      // objective triggerInfo starts
    FAILED_OBJECTIVE,       // objective triggerInfo failed
    SHIP_DESTROYED,         // the enemy ship with id -triggerInfo is destroyed
    SHIP_DESTROYED_NUM,     // the triggerInfo-th enemy ship is destroyed
    FLAGSHIP_DESTROYED_NUM, // the flagship destroys its triggerInfo-th enemy
    ESCORT_DESTROYED,       // the triggerInfo-th escort (NPC) is lost
    SCENARIO_ENDING			// the player has won the campaign mission
}
