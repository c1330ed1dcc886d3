using System;

/// <summary>
/// A conversation of a scenario, shown by MissionDialogueUI when its trigger fires (MissionEvents). Its lines
/// start at index 0; each line names the text (in data/dialogue.txt), the speaking character and the lines
/// that may follow: the first of them whose character is in the crew, none or -1 to end.
/// </summary>
[Serializable]
public class Conversation
{
    public DialogueTrigger trigger;
    public int triggerInfo;
    public Line[] dialogue;

    /// <summary>
    /// One line of a conversation.
    /// </summary>
    [Serializable]
    public class Line
    {
        public int dialogueId;
        public string characterId;
        public int[] nextLine = new int[0];
    }
}
