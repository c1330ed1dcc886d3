/*
 * Controls one row of a crew skill tree, where the player picks a defensive or offensive trait for
 * a level. Rows are linked through prev and next. Choosing a side reports it to the parent
 * CrewSkillsUI and refreshes the connector sprites drawn between this row and the next.
 */
using UnityEngine;

public class CrewSkillRowWidget : MonoBehaviour
{
    public int Level;

    public UILabel descriptionLabel;
    public UIToggle defensiveToggle;
    public UIToggle offensiveToggle;

    public UISprite defDefTexture;
    public UISprite defOffTexture;
    public UISprite offDefTexture;
    public UISprite offOffTexture;

    public CrewSkillRowWidget prev;
    public CrewSkillRowWidget next;

    CrewSkillsUI crewSkillsUI;

    void Awake()
    {
        // Both toggles share a group unique to this row's Level, so selecting one clears the
        // other; Level must be set before Awake runs.
        defensiveToggle.group = 100 + Level;
        offensiveToggle.group = 100 + Level;
        crewSkillsUI = GetComponentInParent<CrewSkillsUI>();
    }

    public TraitBias Bias
    {
        get
        {
            // Any state without the offensive toggle on reads as Defensive.
            return offensiveToggle.value ? TraitBias.Offensive : TraitBias.Defensive;
        }

        set
        {
            offensiveToggle.value = value == TraitBias.Offensive;
            defensiveToggle.value = value == TraitBias.Defensive;
        }
    }

    public void OnDefenseChanged()
    {
        if( defensiveToggle.value )
        {
            ConfigureLines();
            // Level is 1-based here, while the trait index passed on is 0-based.
            crewSkillsUI.ChangeCharacterTrait( Level - 1, TraitBias.Defensive );
        }
    }

    public void OnOffensiveChanged()
    {
        if( offensiveToggle.value )
        {
            ConfigureLines();
            crewSkillsUI.ChangeCharacterTrait( Level - 1, TraitBias.Offensive );
        }
    }

    public void ConfigureLines()
    {
        // Recursing to prev first updates the earlier row's connector into this row, and that call
        // chains back to the first row.
        if (prev != null)
            prev.ConfigureLines();

        defDefTexture.enabled = false;
        defOffTexture.enabled = false;
        offDefTexture.enabled = false;
        offOffTexture.enabled = false;
        
        // With no active next row, all four connectors stay hidden.
        if (next == null || !next.gameObject.activeSelf)
            return;

        if (offensiveToggle.value)
        {
            if (next.offensiveToggle.value)
                offOffTexture.enabled = true;
            else
                offDefTexture.enabled = true;
        }
        else
        {
            if (next.offensiveToggle.value)
                defOffTexture.enabled = true;
            else
                defDefTexture.enabled = true;
        }
    }
}
