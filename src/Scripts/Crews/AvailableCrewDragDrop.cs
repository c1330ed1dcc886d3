/*
 * Handles dropping an available crew member onto a crew slot by passing this item's characterId to
 * the CrewSkillsUI above the drop target.
 */
using UnityEngine;

public class AvailableCrewDragDrop : UIDragDropItem
{
    public string characterId;

    protected override void OnDragDropRelease( GameObject surface )
    {
        base.OnDragDropRelease( surface );
        Debug.Log( "Release " + characterId );

        if (surface != null)
        {
            Debug.Log( surface.name );

            if( surface.name.StartsWith( "Crew" ) )
            {
                int crewIndex = -1;

                // The slot index comes from the name after "Crew", so "Crew3" gives 3, while a
                // name like "CrewPanel" fails to parse and is ignored.
                if( !int.TryParse(surface.name.Substring( 4 ), out crewIndex) )
                {
                    crewIndex = -1;
                }

                if( crewIndex != -1 )
                {
                    CrewSkillsUI crewSkills = surface.GetComponentInParent<CrewSkillsUI>();

                    if( crewSkills != null )
                    {
                        crewSkills.UpdateCrewSlot( crewIndex, characterId );
                    }
                }
            }
        }
    }
}
