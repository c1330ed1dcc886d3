using System.Collections.Generic;

/// <summary>
/// The tutorial sections that the player has completed.
/// </summary>
public class TutorialStatus
{
    public List<string> Completed = new List<string>();

    public bool IsComplete(string section)
    {
        return Completed.Contains(section);
    }

    public void Reset()
    {
        Completed.Clear();
    }
}
