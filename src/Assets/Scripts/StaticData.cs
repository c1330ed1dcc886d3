/*
 * Declares serializable records edited in the Inspector: character prototypes, traits,
 * relationships, ship info and weapon icons. It also declares the StaticData component that holds
 * arrays of them and publishes itself through a static Instance in Awake. Its lookup methods scan
 * the arrays with LINQ and take the first match by character ID or ship type. On a miss they
 * either fall back to a default value or assume the entry exists.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Traits are added to a character, and adds some bonus to stat rolls
/// </summary>
[Serializable]
public class TraitAffect {
	public TraitAffectType traitType; 
	public float traitQuantity;
}

[Serializable]
public class Trait {
	public string name;
	public int traitNameTextId;
	public TraitAffect[] defensiveTraitAffect;
	public TraitAffect[] offensiveTraitAffect;
}

[Serializable]
public class CharacterPortraits {
	public string portraitSpriteName;
	public Texture2D portrait;
	public Texture2D crewSelectIcon;
}

[Serializable]
public class CharacterPrototype {
	public string characterId;
	public int nameTextId;
	public CharacterPortraits portrait;
	public int roleTextId;
	public int positiveMoodTextId;
	public int negativeMoodTextId;
	public Trait[] traits;
	public Personality personality;
}

[Serializable]
public class PairRelationship {
	public string characterId1;
	public string characterId2;
	public bool same;
}

[Serializable]
public class ShipStaticInfo {
	public ShipType shipType;	
	public int value;
	/// <summary>
	/// Used as an index into StaticData.RankDescriptionId and RankAbbreviationDescriptionId, so it
	/// must be within both arrays.
	/// </summary>
	public int rank;
	public int crewSeats;
	public int shipTypeTextId;
	public int[] nameTextId;
	/// <summary>
	/// XP thresholds read by GetFleetShipRank.
	/// </summary>
	public int[] XPPerLevel;
	public Texture2D shipIconTexture;
	public CrewLoadoutShipStats crewLoadoutShipStats;
}

[Serializable]
public class CrewLoadoutShipStats {
	public float Speed;
	public float TurningSpeed;
	public float Shields;
	public float HullStrength;
	public float Weapons;
}

[Serializable]
public class ShipWeaponIconInfo {
	public WeaponType Weapon;
	public Texture2D[] Icons;
	public Texture2D InfoImage;
}

/// <summary>
/// Contains all the static types that are not contained in ScriptableObject assets.
/// </summary>
public class StaticData : MonoBehaviour {
	public const string MISSION_TEXT_REPO_FILENAME = "data/hubstrings.txt";
	public const string OBJECTIVE_TEXT_REPO_FILENAME = "data/objectivestrings.txt";
	/// <summary>
	/// Set in Awake, so it is null before then and refers to the last instance to awake if there
	/// are several.
	/// </summary>
	public static StaticData Instance;

	public int MaxTier;

	public CharacterPrototype[] characterPrototype;

	public int[] MoodPointsPerTier;

	public PairRelationship[] PairRelationships;

	public int[] RankDescriptionId;

	public int[] RankAbbreviationDescriptionId;

	public ShipStaticInfo[] ShipData;

	public ShipWeaponIconInfo[] WeaponIcons;

	// Max ship size by tier
	public ShipType[] ReinforcementByTier;

	// WARSCALE
	public float[] WarscaleModifier;

	// Max WARSCALE -- used to test/limit ship availability
	public float[] WarscaleLimitByTier;

	public int[] DevelopmentLevelThreshold;

	public int[] CommandPointsByHub;

	public int[] TierByHub;

	public Texture2D noPortrait;

	void Awake() {
		Instance = this;
	}

	public CharacterPrototype GetCharacterPrototype(string characterId) {
		// The match ignores case, so "ab" and "AB" find the same prototype; with no match a
		// warning is logged and null is returned.
		var character = characterPrototype.Where(x => String.Compare(x.characterId, characterId, true) == 0).FirstOrDefault();
		
		if(character == null) {
			Debug.LogWarning("No prototype found for character : " + characterId);
		}
		return character;
	}

	public Texture2D GetCharacterPortrait(string characterId) {
		CharacterPrototype prototype = characterPrototype.Where( x => String.Compare(x.characterId, characterId, true) == 0).FirstOrDefault();
		if(prototype == null ) {
			Debug.LogWarning ("Character portrait not found : " + characterId);
			// Unknown IDs get the noPortrait texture instead of null.
			return noPortrait;
		}
		return prototype.portrait.portrait;
	}

	public int GetRankTextId(ShipType shipType) {
		ShipStaticInfo prototype = ShipData.Where( x => x.shipType == shipType).FirstOrDefault();
		if(prototype == null) {
			// -1 marks a ship type absent from ShipData.
			return -1;
		}
		return RankDescriptionId[prototype.rank];
	}

	public int GetRankAbbreviationTextId(ShipType shipType) {
		ShipStaticInfo prototype = ShipData.Where( x => x.shipType == shipType).FirstOrDefault();
		if(prototype == null) {
			// Unknown types fall back to the first abbreviation instead of a marker value.
			return RankAbbreviationDescriptionId[0];
		}
		return RankAbbreviationDescriptionId[prototype.rank];
	}
	
	public int GetShipName(ShipType shipType) {
		ShipStaticInfo info = ShipData.Where( x => x.shipType == shipType).FirstOrDefault();
		// Assumes shipType is present in ShipData; with no match info is null and this access
		// throws. Only the first name text ID is returned.
		return info.nameTextId[0];
	}

	public Texture2D GetShipIcon(ShipType shipType) {
		ShipStaticInfo prototype = ShipData.Where( x => x.shipType == shipType).FirstOrDefault();
		if(prototype != null)
			return prototype.shipIconTexture;
		return null;
	}

	public int GetShipDescription(ShipType shipType) {
		ShipStaticInfo info = ShipData.Where( x => x.shipType == shipType).FirstOrDefault();
		// Same precondition as GetShipName.
		return info.shipTypeTextId;
	}

	public int GetFleetShipRank(ShipType shipType, int XP) {
		ShipStaticInfo prototype = ShipData.Where( x => x.shipType == shipType).FirstOrDefault();
		if(prototype == null) {
			return 0;
		}
		int rankValue = 0;
		// Every threshold the XP strictly exceeds sets the rank to its index plus one, and the
		// loop never breaks, so the last such index wins. With XPPerLevel {100, 250, 500} and XP
		// 300 the rank is 2; XP of exactly 100 gives 0.
		for(int i  = 0; i < prototype.XPPerLevel.Length; ++i) {
			if(XP > prototype.XPPerLevel[i]) {
				rankValue = i + 1;	
			}
		}
		return rankValue;
	}

	public int GetShipValue (ShipType shipType) {
		ShipStaticInfo prototype = ShipData.Where( x => x.shipType == shipType).FirstOrDefault();	
		if(prototype == null) {
			// Unknown types are worth 0.
			return 0;	
		}
		return prototype.value;
	}
	
}
