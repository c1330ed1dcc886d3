/*
 * Fills one entry of the available crew list from a CharacterInstance. It finds the prototype in
 * static data by characterId, then shows the portrait, localized name and development level. It
 * also hands the id to the drag component, so that a drop can assign this character.
 */
using System.Linq;
using UnityEngine;

public class AvailableCrewWidget : MonoBehaviour
{
    public UITexture faceTexture;
    public UILabel nameLabel;
    public UILabel levelLabel;
    public AvailableCrewDragDrop dragDropComponent;

    public void Configure( CharacterInstance character )
    {
        CharacterPrototype proto = StaticData.Instance.characterPrototype.Where( x => x.characterId == character.characterId ).FirstOrDefault();

        if( proto == null )
        {
            Debug.Log( "Character not found : " + character.characterId );
            // A missing prototype leaves every field, including the drag id, unchanged.
            return;
        }

        faceTexture.mainTexture = proto.portrait.crewSelectIcon;

        TextRepository charStrings = RepositoryManager<TextRepository>.Instance.GetRepository( "CharacterStrings" );
        TextRepository generalStrings = RepositoryManager<TextRepository>.Instance.GetRepository( "generalStrings" );

        nameLabel.text = charStrings.GetString( proto.nameTextId );
        levelLabel.text = generalStrings.GetStringFormatted( GeneralString.CHAR_LEVEL, character.DevelopmentLevel );

        dragDropComponent.characterId = character.characterId;
    }
}
