using System.Collections.Generic;

/// <summary>
/// A crew member of the campaign: level, chosen trait bias per level, mood and relationships.
/// </summary>
public class CharacterInstance
{
    public const int MAX_LEVEL = 4;

    public string characterId;
    public int DevelopmentLevel = 1;
    public int XP;
    public TraitBias[] TraitBiasActive = new TraitBias[MAX_LEVEL];
    public int MoodScore;
    public int TraitAffectScore;
    public List<Relationship> Relationships = new List<Relationship>();

    public CharacterInstance()
    {
    }

    public CharacterInstance(string characterId)
    {
        this.characterId = characterId;
    }
}
