/// <summary>
/// A line of the comms log: who said it and what.
/// </summary>
public class DialogueData
{
    public string CharacterId;
    public string Dialogue;

    /// <summary>
    /// Leaves both fields null.
    /// </summary>
    public DialogueData()
    {
    }

    public DialogueData(string characterId, string dialogue)
    {
        CharacterId = characterId;
        Dialogue = dialogue;
    }
}
