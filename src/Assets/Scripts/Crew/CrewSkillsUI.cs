/*
 * Runs the crew management screen for the flagship. Showing the panel sets up shared state once:
 * campaign, crew array, character list, text repositories and dialogue data. Every later edit goes
 * through UpdateRelationships, which rescores every character pair and then recomputes the crew
 * bias. Each time the panel is shown it snapshots the active crew's pairwise relationships. On
 * close, SearchForDialogue compares the current pairs with that snapshot and may start one hub
 * conversation. The crew bias is then saved to the campaign.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using System.Linq;

public class CrewSkillsUI : MonoBehaviour
{
	private const string HUB_DIALOGUE_TEXT_REPO_PATH	= "data/hub_dialogue.txt";
    private const string HUB_DIALOGUE_DATA_PATH       = "data/hub_dialogue.dat";
    
	public UIPanel				panel;
	public UIGrid				availableCharactersGrid;
	public RelationshipMatrixWidget	relationshipMatrixWidget;
	public SelectedCrewWidget	selectedCrewWidget;
	public UIGrid				skillBonusGrid;
	public CrewBonusWidget		crewBonusWidget;
	public GameObject			availableCrewPrefab;
	public UILabel				shipnameLabel;

    public MissionDialogueUI    dialogueUI;

	/// <summary>
	/// Hub scope captured when the panel is shown, and put back when it is hidden.
	/// </summary>
	private HubScope	oldScope;
	
	private GlobalData	globalData;
	private List<CharacterInstance>	characterList;
	private List<CharacterPrototype> characterPrototype;

	private string[]	activeCrew;
	
	private TextRepository	generalStrings;
	private TextRepository	characterStrings;
	private TextRepository	shipNameStrings;

	private Texture2D		dragIcon;
	private string			flagshipName;

	/// <summary>
	/// Character shown in the detail widget. Trait changes from ChangeCharacterTrait are written to
	/// this character, so it must be non-null when that method runs.
	/// </summary>
	private CharacterInstance	selectedActiveCrew;

	/// <summary>
	/// Written by CalculateBias on every relationship update and copied into the campaign in
	/// OnClickClose.
	/// </summary>
	private TraitBias		crewBias;
	private float			crewBiasPotency;

	private Vector2 mousePos;

	[System.Serializable]
	public class RelationshipMouseoverInfo
	{
		public Rect area;
		public int  indexA;
		public int  indexB;
	}
		
	[System.Serializable]
	public struct TraitAffectDescriptionMapping
	{
		public TraitAffectType traitAffect;
		public int			   descriptionId;
	}
	/// <summary>
	/// Looked up in UpdateSkillAffects to turn each affect type into a characterStrings format id.
	/// Every affect type a trait can produce needs an entry here.
	/// </summary>
	public TraitAffectDescriptionMapping[] traitLabelDescriptionMapping;

    public bool Visible
    {
        get { return visible; }
        // Showing the panel runs Initialise before reading the scope, so globalData is set on
        // first use. Hiding restores the scope only after an Initialise has run, because
        // globalData is null until then.
        set
        {
            visible = value;

            if (visible) {
                gameObject.SetActive(true);
                Initialise();
                oldScope =globalData.State.CurrentHubScope ;
                Debug.Log("Previous scope : " + oldScope);
            } else {
                if (initialised) {
                    globalData.State.CurrentHubScope = oldScope;
                    Debug.Log("Scope set to " + globalData.State.CurrentHubScope);
                }
                // Only the panel is deactivated when hiding; the component's own GameObject stays
                // active.
                panel.gameObject.SetActive(false);
            }
        }
    }
    private bool visible;
    
	private Vector2 windowPos;

    private FleetShipInfo flagshipInfo;
	private GameObject flagshipGameObject;
	
	/// <summary>
	/// Pairwise snapshot of the active crew, retaken on every show. SearchForDialogue diffs against
	/// it.
	/// </summary>
	private List<RelationshipInfo> storedRelationships;
	private TextRepository  hubDialogueRepository;

	private List<HubDialogueData> hubDialogue;

    private bool initialised = false;

	/// <summary>
	/// Used when no ship data matches the flagship type; otherwise replaced by that ship's
	/// crewSeats.
	/// </summary>
	int crewSeats = 1;
	
	/// <summary>
	/// Heavy setup runs only on the first show. The relationship snapshot and the start event
	/// happen on every show, so each visit diffs against the crew as it was when opened.
	/// </summary>
	private void Initialise()
	{
		if (initialised == false)
		{
		    globalData = Manager<GlobalData>.Instance;
		    Debug.Log(globalData);

			LoadTextRepos();
			
			InputManager.AllowInput = true;
			
			// Get flagship nickname
			NameGenerator nameGenerator = FindObjectOfType<NameGenerator>();

			// The first fleet entry is treated as the flagship for both its name and its seat
			// count.
			flagshipInfo = globalData.ActiveCampaign.PlayerFleet[0];
			flagshipName = nameGenerator.GetShipName(flagshipInfo.shipType, flagshipInfo.shipNicknameId, flagshipInfo.shipNameNumber).ToUpper();
			shipnameLabel.text = flagshipName;   

			Debug.Log("flagshiptype is " + flagshipInfo.shipType);

			ShipStaticInfo shipInfo = StaticData.Instance.ShipData.Where(x => x.shipType == flagshipInfo.shipType).FirstOrDefault();
			
			if (shipInfo != null)
			{
				crewSeats = shipInfo.crewSeats;
			}
			
			relationshipMatrixWidget.Seats = crewSeats;
			
			characterList = globalData.ActiveCampaign.CharacterList;
			
			activeCrew = globalData.ActiveCampaign.ActiveCrew;
			
			// Array.Resize allocates a new array, so the campaign must be pointed at it, or later
			// slot edits would not reach saved data.
			if (activeCrew.Length != CampaignData.CREW_SLOTS)
			{
				System.Array.Resize(ref activeCrew, CampaignData.CREW_SLOTS);
				globalData.ActiveCampaign.ActiveCrew = activeCrew;
			}
			
			// Slots from crewSeats up to CREW_SLOTS are cleared. A ship with 3 seats keeps slots 0
			// to 2 and empties the rest.
			for (int i=crewSeats; i<CampaignData.CREW_SLOTS; i++)
			{
				activeCrew[i] = string.Empty;
			}
			
			FillAvailableCharacterGrid();
			
			relationshipMatrixWidget.ActiveCrew = activeCrew;

			selectedActiveCrew = null;
			if (activeCrew.Length > 0 && string.IsNullOrEmpty(activeCrew[0]) == false)
			{
				SelectCrewSlot(0);
			}
			else
			{
				selectedCrewWidget.ShowCharacter(null);
				UpdateSkillAffects(null);
			}
			
			// Relationship lists are reset before moods are computed, so UpdateRelationships
			// rebuilds every entry from scratch.
			characterPrototype = new List<CharacterPrototype>(); 
			for (int i=0; i<characterList.Count; i++)
			{
				characterPrototype.Add(StaticData.Instance.GetCharacterPrototype(characterList[i].characterId));
				characterList[i].Relationships = new List<Relationship>();
				UpdateCharacterMood(characterList[i]);
			}

			UpdateRelationships();
			
			LoadConversations();
		}
		
		storedRelationships = CalculateCharacterRelationships(characterList);
		initialised = true;
        Manager<PubSub>.Instance.Publish(GameEvent.OnStartCrewSkills, null);

		Debug.Log("CrewSkills:Initialise()");
	}

	private void SelectCrewSlot(int i)
	{
		// Leaves selectedActiveCrew null when the slot's id matches no character, and skip the
		// skill refresh in that case.
		selectedActiveCrew = characterList.Where(x => x.characterId == activeCrew[i]).FirstOrDefault();
		if (selectedActiveCrew != null)
		{
			UpdateSkillAffects(selectedActiveCrew);
		}
	}

	private void LoadTextRepos()
	{
		if (characterStrings == null)
		{
			characterStrings 	= RepositoryManager<TextRepository>.Instance.GetRepository("CharacterStrings");
		}
		
		if (generalStrings == null)
		{
			generalStrings 	= RepositoryManager<TextRepository>.Instance.GetRepository("generalStrings");
		}

		if (shipNameStrings == null)
		{
			shipNameStrings = RepositoryManager<TextRepository>.Instance.GetRepository("ShipNames");
		}
	}
	
	/// <summary>
	/// Changes the bias chosen at one development level. The whole relationship matrix and bias are
	/// then rescored, because every pair involving this character can change.
	/// </summary>
	public void ChangeCharacterTrait(int level, TraitBias bias)
	{
		selectedActiveCrew.TraitBiasActive[level] = bias;
		
		UpdateRelationships();
		selectedCrewWidget.UpdateMood(selectedActiveCrew.MoodScore);

		UpdateSkillAffects(selectedActiveCrew);
	}

	public void OnChangeActiveSlot(UIToggle slot)
	{
		if (slot.value)
		{
			Debug.Log("Active slot is " + slot.name);
			if (slot.name.StartsWith("Crew"))
			{
				int idx = -1;
				// Slot toggles are named "Crew" plus the slot index. For example, "Crew2" gives
				// idx 2.
				int.TryParse(slot.name.Substring(4), out idx);
				
				if (idx != -1)
				{
					string id = activeCrew[idx];
					
					CharacterInstance character = characterList.Where(x => x.characterId == id).FirstOrDefault();
					
					if (character != null)
					{
						selectedCrewWidget.ShowCharacter(character);
						SelectCrewSlot(idx);

						Manager<PubSub>.Instance.Publish(GameEvent.OnSelectCrewMember, null);
					    AudioManager.Instance.Play(AudioEffectType.BattleCommand);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Assigning a character to a slot changes who is available, so the grid and the matrix are
	/// rebuilt.
	/// </summary>
	public void UpdateCrewSlot(int slot, string newCharacterId)
	{
		activeCrew[slot] = newCharacterId;
		UpdateRelationships();

		FillAvailableCharacterGrid();
		relationshipMatrixWidget.ActiveCrew = activeCrew;

		// If the slot's toggle is already on, the detail widgets are refreshed here. Otherwise the
		// toggle is switched on instead of updating them directly.
		if (relationshipMatrixWidget.slotToggle[slot].value)
		{
			CharacterInstance character = characterList.Where(x => x.characterId == newCharacterId).FirstOrDefault();
			selectedActiveCrew = character;
			selectedCrewWidget.ShowCharacter(character);
			UpdateSkillAffects(character);
		}
		else
		{
			relationshipMatrixWidget.slotToggle[slot].value = true;
		}
	}
	
	/// <summary>
	/// Adds up trait quantities per affect type over each development level below both
	/// DevelopmentLevel and MAX_LEVEL. Defensive levels use the defensive list; Offensive and
	/// Neutral levels use the offensive list. For example, level 0 gives {A:5} and level 1 gives
	/// {A:3, B:2}, so the labels show A 8 and B 2. A null character gives no affects and disables
	/// every label.
	/// </summary>
	public void UpdateSkillAffects(CharacterInstance character)
	{
		Dictionary<TraitAffectType, float> activeAffects = new Dictionary<TraitAffectType, float>();
		
		if (character != null)
		{
			CharacterPrototype characterProto = StaticData.Instance.GetCharacterPrototype(character.characterId);
			
			for (int i=0; i<character.DevelopmentLevel; i++)
			{
				if (i < CharacterInstance.MAX_LEVEL)
				{
					if (character.TraitBiasActive[i] == TraitBias.Defensive)
					{
						foreach (TraitAffect affect in characterProto.traits[i].defensiveTraitAffect)
						{
							if (activeAffects.ContainsKey(affect.traitType))
							{
								activeAffects[affect.traitType] += affect.traitQuantity;
							}
							else
							{
								activeAffects.Add(affect.traitType, affect.traitQuantity);
							}
						}
					}
					else
					{
						foreach (TraitAffect affect in characterProto.traits[i].offensiveTraitAffect)
						{
							if (activeAffects.ContainsKey(affect.traitType))
							{
								activeAffects[affect.traitType] += affect.traitQuantity;
							}
							else
							{
								activeAffects.Add(affect.traitType, affect.traitQuantity);
							}
						}
					}
				}
			}
		}
		
		List<Transform> labelChildren = skillBonusGrid.GetChildList();

		if (labelChildren != null && labelChildren.Count > 0)
		{
			int idx = 0;
		
			// Labels are filled in dictionary key order, one per affect type. The grid needs at
			// least as many label children as there are distinct affect types.
			foreach (TraitAffectType affect in activeAffects.Keys)
			{
				TraitAffectType curAffect = affect;
				TraitAffectDescriptionMapping descriptionMapping = traitLabelDescriptionMapping.Where(x => x.traitAffect == curAffect).First();
				
				// Only the magnitude is shown, so a negative total displays as positive.
				string affectText = characterStrings.GetStringFormatted(descriptionMapping.descriptionId, Mathf.Abs(activeAffects[curAffect]));
			
				UILabel label = labelChildren[idx].GetComponent<UILabel>();
				label.enabled = true;
				label.text = affectText;
				idx++;
			}
			
			for (int i=idx; i<labelChildren.Count; i++)
			{
				UILabel label = labelChildren[i].GetComponent<UILabel>();
				label.enabled = false;
			}
		}
	}
	
	public void OnClickClose()
	{
		Debug.Log("OnClickClose " + globalData.ToString());
		// Bias is stored and the dialogue search runs before the autosave, so the saved campaign
		// includes the bias and any newly played dialogue id.
		globalData.ActiveCampaign.SetCrewBias(crewBias, crewBiasPotency);

        SearchForDialogue();

		globalData.AutoSaveCampaign();

		AchievementAgent aa = FindObjectOfType<AchievementAgent>();
		if (aa != null)
		{
			aa.MarkCrewBiasPotency(crewBiasPotency);
		}
	
	    AudioManager.Instance.Play(AudioEffectType.MenuSelectOption);
		Visible = false;
	}

	/// <summary>
	/// Stores offensive minus defensive mood points summed over the unlocked levels.
	/// CalculateRelationship later overwrites MoodScore for any character it scores.
	/// </summary>
	private void UpdateCharacterMood(CharacterInstance character)
	{
		int offensiveMoodScore = 0;
		int defensiveMoodScore = 0;
		
		for (int level=0; level<character.DevelopmentLevel; level++)
		{
			if (character.TraitBiasActive[level] == TraitBias.Defensive)
			{
				defensiveMoodScore += StaticData.Instance.MoodPointsPerTier[level];
			}
			
			if (character.TraitBiasActive[level] == TraitBias.Offensive)
			{
				offensiveMoodScore += StaticData.Instance.MoodPointsPerTier[level];
			}
		}
		
		// Offensive mood will be +ve / Defensive will be -ve
		character.MoodScore = (offensiveMoodScore - defensiveMoodScore);
	}
	
	/// <summary>
	/// Scores every ordered pair of distinct characters, creating Relationship entries on first
	/// sight. Each call also rewrites both characters' TraitAffectScore and MoodScore.
	/// CalculateBias therefore runs last so it reads the fresh scores.
	/// </summary>
	private void UpdateRelationships()
	{
		for (int i=0; i<characterList.Count; i++)
		{
			string id1 = characterList[i].characterId;
			for (int j=0; j<characterList.Count; j++)
			{
				RelationshipStatus status = RelationshipStatus.Disaster;
				string id2 = characterList[j].characterId;
				if (id1 != id2)
				{
					status = CalculateRelationship(characterList[i], characterList[j]);
					
					Relationship relationship = characterList[i].Relationships.Where(x => x.characterId == id2).FirstOrDefault();
					if (relationship == null)
					{
						relationship = new Relationship();
						relationship.characterId = id2;
						characterList[i].Relationships.Add(relationship);
					}
					relationship.relationshipStatus = status;
				}
			}
		}
		
		CalculateBias();
		relationshipMatrixWidget.UpdateRelationships(activeCrew, characterList);
	}
	
	/// <summary>
	/// Rebuilds each character's TraitAffectScore from unlocked levels: Offensive adds that tier's
	/// points, Defensive subtracts them, Neutral adds nothing. MoodScore is that score, negated
	/// unless the prototype's personality is Positive.
	/// </summary>
	private static RelationshipStatus CalculateRelationship(CharacterInstance charA, CharacterInstance charB)
	{
		// Mood score A
		charA.TraitAffectScore = 0;
		for (int i=0; i<charA.DevelopmentLevel; i++)
		{
			if (charA.TraitBiasActive[i] == TraitBias.Defensive)
			{
				charA.TraitAffectScore -= StaticData.Instance.MoodPointsPerTier[i];
			}
			else if (charA.TraitBiasActive[i] == TraitBias.Offensive)
			{
				charA.TraitAffectScore += StaticData.Instance.MoodPointsPerTier[i];
			}
		}
		
		CharacterPrototype charAProto = StaticData.Instance.characterPrototype.Where(x => x.characterId == charA.characterId).First();
		
		charA.MoodScore = charA.TraitAffectScore * ((charAProto.personality == Personality.Positive) ? 1 : -1);
		
		// Mood score B
		charB.TraitAffectScore = 0;
		for (int i=0; i<charB.DevelopmentLevel; i++)
		{
			if (charB.TraitBiasActive[i] == TraitBias.Defensive)
			{
				charB.TraitAffectScore -= StaticData.Instance.MoodPointsPerTier[i];
			}
			else if (charB.TraitBiasActive[i] == TraitBias.Offensive)
			{
				charB.TraitAffectScore += StaticData.Instance.MoodPointsPerTier[i];
			}
		}
		
		CharacterPrototype charBProto = StaticData.Instance.characterPrototype.Where(x => x.characterId == charB.characterId).First();
		
		charB.MoodScore = charB.TraitAffectScore * ((charBProto.personality == Personality.Positive) ? 1 : -1);
		
		// Calculate relationship from mood scores
		int relationScore = 10 - (charA.DevelopmentLevel + charB.DevelopmentLevel);
		int familarity = Mathf.Abs(charA.MoodScore - charB.MoodScore) + relationScore;

		RelationshipStatus status = RelationshipStatus.Disaster;
		if (familarity <= 2)
		{
			status = RelationshipStatus.PerfectMatch;
		}
		else if (familarity <= 6)
		{
			status = RelationshipStatus.Friend;
		}
		else if (familarity <= 11)
		{
			status = RelationshipStatus.Acquaintance;
		}
		else if (familarity <= 19)
		{
			status = RelationshipStatus.Stranger;
		}
		else if (familarity <= 28)
		{
			status = RelationshipStatus.Frosty;
		}
		else
		{
			status = RelationshipStatus.Disaster;
		}
	
		Manager<DebugConsole>.Instance.Log(string.Format("{0} moodscore is {1}. {2} moodscore is {3}. Familarity is {4}. Relationship status is {5} ({6})", 
	                                charA.characterId, charA.MoodScore,
	                                charB.characterId, charB.MoodScore,
	                                relationScore,
		                            status, familarity));
		
		return status;
	}
	
	/// <summary>
	/// Only seats below crewSeats count. shipMood sums TraitAffectScore, which ignores personality,
	/// while pair spread uses MoodScore differences.
	/// </summary>
	private void CalculateBias()
	{
		DebugConsole d = Manager<DebugConsole>.Instance;
		
		float relationshipMood = 0;
		float shipMood = 0;
		int relationshipCount = 0;
		
		for (int i=0; i<crewSeats; i++)
		{
			if (string.IsNullOrEmpty(activeCrew[i]) == false)
			{
				CharacterInstance character = characterList.Where(x => x.characterId == activeCrew[i]).FirstOrDefault();
				
				if (character != null)
				{
					shipMood += character.TraitAffectScore;
					
					for (int j=i+1; j<crewSeats; j++)
					{
						if (string.IsNullOrEmpty(activeCrew[j]) == false)
						{
							CharacterInstance character2 = characterList.Where(x => x.characterId == activeCrew[j]).FirstOrDefault();
							
							if (character2 != null)
							{
								float relMood = Mathf.Abs(character.MoodScore - character2.MoodScore);
								
								relationshipMood += relMood;
								relationshipCount++;
								
								d.Log(string.Format("{0}({1}) and {2}({3}) = {4}", activeCrew[i], character.MoodScore, activeCrew[j], character2.MoodScore, relMood));
							}
						}
					}
				}
			}
		}
		
		
		d.Log("ship mood : " + shipMood, LogType.Log);
		// With fewer than two filled seats there are no pairs. The result is Offensive with
		// potency 0, which also avoids dividing by zero.
		if (relationshipCount == 0)
		{
			crewBias = TraitBias.Offensive;
			crewBiasPotency = 0.0f;
		}
		else
		{
			// Crew bias - Offensive / Neutral / Defensive
			if (shipMood < -20)
			{
				crewBias = TraitBias.Defensive;
			}
			else if (shipMood > 20)
			{
				crewBias = TraitBias.Offensive;
			}
			else
			{
				crewBias = TraitBias.Neutral;
			}
			
			// Crew Bias amount
			float averageRelationScores = relationshipMood / relationshipCount;
			
			int squadSize = activeCrew.Where(x => string.IsNullOrEmpty(x) == false).Count();
			squadSize = Mathf.Min(squadSize, crewSeats);
			d.Log("active crew seats = " + squadSize);
			
			// Potency falls as the average pair spread rises, with a floor of 1. For example, 3
			// crew with an average spread of 6 give (27 - 6) * 0.555 = 11.655.
			crewBiasPotency = ((squadSize * 9) - averageRelationScores) * 0.555f;
			if (crewBiasPotency < 1)
			{
				crewBiasPotency = 1;
			}
			
			d.Log(string.Format("All relationships {0} Avg. relations {1} Bonus {2} Bonus amt. {3}", 
			                         relationshipMood, averageRelationScores, crewBias, crewBiasPotency));
		}
		
		crewBonusWidget.UpdateBonus(crewBias, crewBiasPotency);
	}

	/// <summary>
	/// Looks for a pair entry whose first id is either character and whose second id is either
	/// character, ignoring case. It returns false when none is found.
	/// </summary>
	private bool IsSamePersonality(string characterId1, string characterId2)
	{
		List<PairRelationship> pr = StaticData.Instance.PairRelationships
			.Where(x => string.Compare(x.characterId1, characterId1, System.StringComparison.InvariantCultureIgnoreCase) == 0 || string.Compare(x.characterId1, characterId2, System.StringComparison.InvariantCultureIgnoreCase) == 0).ToList();
		PairRelationship ppr = pr.Where(x => string.Compare(x.characterId2, characterId1, System.StringComparison.InvariantCultureIgnoreCase) == 0 || string.Compare(x.characterId2, characterId2, System.StringComparison.InvariantCultureIgnoreCase) == 0).FirstOrDefault();
		
		if (ppr == null)
		{
			return false;
		}
		
		return ppr.same;
	}
	
	/// <summary>
	/// Rotates the transform about its up axis at 15 degrees per second, once per frame, until the
	/// coroutine is stopped.
	/// </summary>
	private IEnumerator _Spin(Transform t)
	{
		while (true)
		{
			t.Rotate(Vector3.up, Time.deltaTime * 15.0f);
			yield return new WaitForEndOfFrame();
		}
	}

	private struct RelationshipInfo
	{
		public string character1;
		public string character2;
		public RelationshipStatus status;
		/// <summary>
		/// In SearchForDialogue, -1 marks a pair that did not exist in the snapshot.
		/// </summary>
		public int deltaMood;
		public int updatedDeltaMood;
	}
		
	/// <summary>
	/// Builds one entry per unordered pair of filled crew slots, in slot order.
	/// CalculateRelationship rewrites the pair's mood scores while each pair is processed.
	/// </summary>
	private List<RelationshipInfo> CalculateCharacterRelationships(List<CharacterInstance> crewList)
	{
		List<RelationshipInfo> results = new List<RelationshipInfo>();
		if (activeCrew != null)
		{
			List<string> usedCrewSlots = activeCrew.Where(x => string.IsNullOrEmpty(x) == false).ToList();
			if (usedCrewSlots.Count > 1)
			{
				for (int i=0; i<usedCrewSlots.Count-1; i++)
				{
					CharacterInstance char1 = crewList.Where(x => x.characterId == usedCrewSlots[i]).FirstOrDefault();
					int mood1 = char1.MoodScore;
					for (int j=i+1; j<usedCrewSlots.Count; j++)
					{
						CharacterInstance char2 = crewList.Where(x => x.characterId == usedCrewSlots[j]).FirstOrDefault();
						int mood2 = char2.MoodScore;
						
						int delta = Mathf.Abs(mood1 - mood2);
						RelationshipStatus status = CalculateRelationship(char1, char2); 

						RelationshipInfo info = new RelationshipInfo();
						info.character1 = char1.characterId;
						info.character2 = char2.characterId;
						info.status = status;
						info.deltaMood = delta;
						results.Add(info);
					}
				}
			}
		}
		
		return results;
	}
	
	private void SearchForDialogue()
	{
		Debug.Log("-- Searching for conversations --");
				
		// Work out the relationships NOW
		List<RelationshipInfo> tmpRelationships = CalculateCharacterRelationships(characterList);
				
		List<RelationshipInfo> changedRelationships = new List<RelationshipInfo>();
				
		foreach (RelationshipInfo curRelationship in tmpRelationships)
		{
			RelationshipInfo old = storedRelationships.Where(x => (string.Compare(x.character1, curRelationship.character1, System.StringComparison.InvariantCultureIgnoreCase) == 0 && 
			                                                       string.Compare(x.character2, curRelationship.character2, System.StringComparison.InvariantCultureIgnoreCase) == 0) 
			                                   ||
			                                  (string.Compare(x.character1, curRelationship.character2, System.StringComparison.InvariantCultureIgnoreCase) == 0 && 
			                                   string.Compare(x.character2, curRelationship.character1, System.StringComparison.InvariantCultureIgnoreCase) == 0))
				.FirstOrDefault();
							
			// If old is empty it was a new relationship
			if (string.IsNullOrEmpty(old.character1))
			{
				// New pairs keep their current spread in updatedDeltaMood and get -1 in deltaMood,
				// which the sorter uses to rank them.
				RelationshipInfo newI = curRelationship;
				newI.updatedDeltaMood = newI.deltaMood;
				newI.deltaMood = -1;
	
				changedRelationships.Add(newI);
				Debug.Log("Adding new relationship " + newI.character1 + "<->" + newI.character2);
			}
			else
			{
				// A changed pair keeps the old spread and records the new spread and status. Pairs
				// whose spread is unchanged are ignored, even if their status differs.
				if (old.deltaMood != curRelationship.deltaMood) 
				{
					RelationshipInfo change = old;
					change.updatedDeltaMood = curRelationship.deltaMood;
					change.status = curRelationship.status;
								
					changedRelationships.Add(change);
					Debug.Log("Changed relationship " + change.character1 + "<->" + change.character2);
				}
			}
		}
		
		Debug.Log("Changes relationship count : " + changedRelationships.Count);
		if (changedRelationships.Count == 0)
		{
			return;
		}
		
		changedRelationships.Sort(RelationshipChangesSorter);
	
		// Search for dialogue we have not played yet!
		for (int i=0; i<changedRelationships.Count; i++)
		{
			RelationshipInfo info = changedRelationships[i];

			Debug.Log("Checking : " + info.character1 + " and " + info.character2 + " status is " + info.status);

			// Check Status and characters involved
			HubDialogueData data = hubDialogue.Where(x => (int)info.status == (int)x.newRelationshipStatus && 
			                                              ((x.characterId1 == info.character1 && x.characterId2 == info.character2) 
			                                          ||
			                                          (x.characterId1 == info.character2 && x.characterId2 == info.character1))).FirstOrDefault();

			if (data != null)
			{
				Debug.Log("Found dialogue :" + data.hubDialogueId);
				if (activeCrew.Contains(data.characterId1) == false || activeCrew.Contains(data.characterId2) == false)
				{
					// Not active crew...get next
					Debug.Log("Not active crew..try next");
					continue;
				}

				// Check player progression
				if (data.minTier != 0)
				{
					if (globalData.ActiveCampaign.HubTier < data.minTier)
					{
						Debug.Log("Tier to low");
						continue;
					}
				}

				List<int> played = globalData.ActiveCampaign.HubDialoguePlayed;
				if (played.Contains(data.hubDialogueId))
				{
					Debug.Log("already played...next!");
					continue;
				}
				
				// The id is recorded before showing, so the conversation will not be offered
				// again. At most one conversation plays per close because of the break.
				played.Add(data.hubDialogueId);
				
				dialogueUI.Show(data.conversation);
				
				Debug.Log("Playing!");

				break;
			}

			Debug.Log("No dialogue found");
		}

		Debug.Log("Done with showing dialogue");
		// Reached after any search where at least one relationship changed, whether or not a
		// conversation was shown.
		dialogueUI.ShowCommsButton = true;
	}

	/// <summary>
	/// Pairs involving the hard-coded character id sort first. When both pairs involve it, new
	/// pairs (deltaMood -1) come first. Otherwise pairs sort ascending by how much their spread
	/// changed.
	/// </summary>
	private int RelationshipChangesSorter(RelationshipInfo r1, RelationshipInfo r2)
	{
		int r1delta = Mathf.Abs(r1.updatedDeltaMood - r1.deltaMood);
			
		int r2delta = Mathf.Abs(r2.updatedDeltaMood - r2.deltaMood);
					
		if (r1.character1 == "valeron" || r1.character2 == "valeron")
		{
			if (r2.character1 != "valeron" && r2.character2 != "valeron")
			{
				// Always Valeron for FIRST
				return -1;
			}
			else
			{
				if (r2.deltaMood == -1 && r1.deltaMood != -1)
				{
					return -1;
				}
				else if (r1.deltaMood == -1 && r2.deltaMood != -1)
				{
					return 1;
				}
				else
				{
					return r1delta.CompareTo(r2delta);
				}
			}
		}
		else if (r2.character1 == "valeron" || r2.character2 == "valeron")
		{
			if (r1.character1 != "valeron" && r1.character2 != "valeron")
			{
				// Always Valeron for FIRST
				return 1;
			}
			else
			{
				if (r1.deltaMood == -1)
				{
					return 1;
				}
				else if (r2.deltaMood == -1)
				{
					return -1;
				}
				else
				{
					return r1delta.CompareTo(r2delta);
				}
			}
		}
		else
		{
			return r1delta.CompareTo(r2delta);
		}
	}
	
    private void LoadConversations()
    {
		// Reuses an already registered hub dialogue repository. Otherwise it loads the text file
		// and registers it for later screens.
		hubDialogueRepository = RepositoryManager<TextRepository>.Instance.GetRepository("hub_dialogue");
		if (hubDialogueRepository == null)
		{
			hubDialogueRepository = new TextRepository();
			hubDialogueRepository.LoadFromFile(HUB_DIALOGUE_TEXT_REPO_PATH);
			RepositoryManager<TextRepository>.Instance.RegisterRepository("hub_dialogue", hubDialogueRepository);
		}
		
		dialogueUI.TextRepo = hubDialogueRepository;
		
        // The path is relative, so File.ReadAllText resolves it against the process working
        // directory.
        string fileContents     = File.ReadAllText(HUB_DIALOGUE_DATA_PATH);
        hubDialogue = JsonConvert.DeserializeObject<List<HubDialogueData>>(fileContents);
    } 
	
	public string RelationshipDescriptionText(int fromIdx, int toIdx)
	{
		string sim = string.Empty;
		
		// Seats beyond the ship's capacity have no description and yield an empty string.
		if (fromIdx < crewSeats && toIdx < crewSeats)
		{
			CharacterInstance fromChar = characterList.Where(x => x.characterId == activeCrew[fromIdx]).FirstOrDefault();
			if (fromChar != null)
			{
				Relationship relationship = fromChar.Relationships.Where(x => x.characterId == activeCrew[toIdx]).FirstOrDefault();
				if (relationship != null)
				{
					// The string id is a base offset plus the relationship status's enum value.
					sim = characterStrings.GetString(76 + (int)relationship.relationshipStatus);
				}
			}
		}
		
		return sim;
	}

	/// <summary>
	/// Rebuilds the grid from scratch with one widget per character not seated. Unity's Destroy
	/// removes old children only at the end of the frame.
	/// </summary>
	private void FillAvailableCharacterGrid()
	{
		List<Transform> activeChildren = availableCharactersGrid.GetChildList();
		if (activeChildren != null)
		{
			foreach (Transform t in activeChildren)
			{
				Destroy(t.gameObject);
			}
		}
		
		foreach (CharacterInstance ci in characterList)
		{
			if (activeCrew.Contains(ci.characterId) == false)
			{
				GameObject go = NGUITools.AddChild(availableCharactersGrid.gameObject, availableCrewPrefab);
				AvailableCrewWidget av = go.GetComponent<AvailableCrewWidget>();
				av.Configure(ci);
			}
		}

		availableCharactersGrid.repositionNow = true;
	}
}
