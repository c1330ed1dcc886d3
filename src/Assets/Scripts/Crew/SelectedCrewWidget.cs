/*
 * Fills the crew screen's detail panel from a character and its prototype, and hides the panel for
 * null. A skill row shows only once the character's development level reaches the row's level; it
 * then takes that level's chosen bias and trait name. Visible rows then lay out their lines. The
 * mood text is chosen by the sign of the score.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// The crew member selected on the crew screen: portrait, name, role, level, mood and a trait row per level
/// (the rows above the member's level are hidden).
/// </summary>
public class SelectedCrewWidget : MonoBehaviour
{
	public UITexture portrait;
	public UILabel nameLabel;
	public UILabel roleLabel;
	public UILabel levelLabel;
	public UILabel moodLabel;
	public CrewSkillRowWidget[] skillRows;

	private CharacterPrototype prototype;

	public void ShowCharacter(CharacterInstance character)
	{
		if (character == null)
		{
			gameObject.SetActive(false);
			return;
		}
		gameObject.SetActive(true);
		TextRepository characterStrings = RepositoryManager<TextRepository>.Instance.GetRepository("CharacterStrings");
		TextRepository generalStrings = RepositoryManager<TextRepository>.Instance.GetRepository("generalStrings");
		prototype = StaticData.Instance.GetCharacterPrototype(character.characterId);
		portrait.mainTexture = StaticData.Instance.GetCharacterPortrait(character.characterId);
		// Without a prototype, the name and role labels keep their previous text.
		if (prototype != null)
		{
			nameLabel.text = characterStrings.GetString(prototype.nameTextId);
			roleLabel.text = characterStrings.GetString(prototype.roleTextId);
		}
		levelLabel.text = generalStrings.GetStringFormatted(GeneralString.CHAR_LEVEL, character.DevelopmentLevel);
		foreach (CrewSkillRowWidget row in skillRows)
		{
			bool reached = row.Level <= character.DevelopmentLevel;
			row.gameObject.SetActive(reached);
			if (reached)
			{
				// Row levels start at 1, so level n reads index n - 1; for example, a level 2
				// character shows rows 1 and 2 with TraitBiasActive[0] and [1].
				row.Bias = character.TraitBiasActive[row.Level - 1];
				if (prototype != null)
				{
					row.descriptionLabel.text = characterStrings.GetString(prototype.traits[row.Level - 1].traitNameTextId);
				}
			}
		}
		foreach (CrewSkillRowWidget row in skillRows.Where(x => x.gameObject.activeSelf))
		{
			row.ConfigureLines();
		}
		UpdateMood(character.MoodScore);
	}

	public void UpdateMood(int moodScore)
	{
		// Uses the prototype stored by the last ShowCharacter; a score of zero counts as positive.
		if (prototype != null)
		{
			TextRepository characterStrings = RepositoryManager<TextRepository>.Instance.GetRepository("CharacterStrings");
			moodLabel.text = characterStrings.GetString(moodScore >= 0 ? prototype.positiveMoodTextId : prototype.negativeMoodTextId);
		}
	}
}
