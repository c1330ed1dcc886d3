/*
 * Draws a crew seat layout with coloured links between seats. Seats shows the first N seat
 * textures and their links and hides the rest. ActiveCrew and UpdateRelationships then work only
 * over those N seats. Seats must therefore be set first, or the other two loop over zero seats.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class RelationshipMatrixWidget : MonoBehaviour
{
	public UITexture[] seatTexture;
	public RelationshipLinks[] relationshipLinks;
	public UIToggle[] slotToggle;
	public Texture2D emptySlotTexture;
	
	/// <summary>
	/// Holds the count from the last Seats assignment and bounds every later per-seat loop.
	/// </summary>
	private int seats = 0;

	public Color[] relationshipColor;
	
	public int Seats
	{
		set
		{ 
			UpdateVisibleWidgets(value);
		}
	}
	
	public string[] ActiveCrew
	{
		set
		{ 
			UpdateActiveCrew(value);
		}
	}
	
	private void UpdateVisibleWidgets(int seats)
	{
		this.seats = seats;
		
		Debug.Log("Configure seats : " + seats);
		
		// Walks all CREW_SLOTS entries, so each array needs at least that many. With 3 seats and 5
		// slots, entries 0 to 2 are shown and 3 to 4 are hidden.
		for(int i=0; i<CampaignData.CREW_SLOTS; i++)
		{
			bool visible = (i < seats);
			
			seatTexture[i].gameObject.SetActive(visible);
			
			for(int j=0; j<relationshipLinks[i].link.Length; j++)
			{
				relationshipLinks[i].link[j].enabled = visible;
			}
		}
	}
	
	// Set the active crew to be displayed.
	private void UpdateActiveCrew(string[] activeCrew)
	{
		for(int i=0; i<seats; i++)
		{	
			// An empty seat id shows the placeholder texture and turns its toggle off and disables
			// it.
			if(string.IsNullOrEmpty(activeCrew[i]))
			{
				seatTexture[i].mainTexture = emptySlotTexture;
				slotToggle[i].value = false;
				slotToggle[i].enabled = false;
			}
			else
			{
				CharacterPrototype characterPrototype = StaticData.Instance.GetCharacterPrototype(activeCrew[i]);
				seatTexture[i].mainTexture = characterPrototype.portrait.crewSelectIcon;
				slotToggle[i].enabled = true;
			}
		}		
	}

	public void UpdateRelationships(string[] activeCrew, List <CharacterInstance> characters)
	{
		for(int i=0; i<seats; i++)
		{
			// Seats with no links are skipped without looking up their character.
			if (relationshipLinks[i].link.Length > 0)
			{
				CharacterInstance fromCharacter = characters.Where(x => x.characterId == activeCrew[i]).FirstOrDefault();
				
				if(fromCharacter != null)
				{			
					for(int j=0; j<relationshipLinks[i].toIndex.Length; j++)
					{
						// toIndex[j] names the seat at the other end of link[j], so the two arrays
						// must be the same length and in the same order.
						CharacterInstance toCharacter = characters.Where(x => x.characterId == activeCrew[relationshipLinks[i].toIndex[j]]).FirstOrDefault();
						
						if(toCharacter != null)
						{
							Relationship relationship = fromCharacter.Relationships.Where(x => x.characterId == toCharacter.characterId).FirstOrDefault();
							
							// The status value indexes relationshipColor directly, so that array
							// needs an entry for every status value.
							int colorIdx = (int)relationship.relationshipStatus;
							
							Color linkColor = relationshipColor[colorIdx];
							
							relationshipLinks[i].link[j].color = linkColor;
						}
					}
				}
			}
		}
	}
	
	[System.Serializable]
	public class RelationshipLinks
	{
		public int[] toIndex;
		public UISprite[] link;
	}
}
