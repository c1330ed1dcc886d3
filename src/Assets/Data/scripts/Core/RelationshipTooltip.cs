/*
 * Shows or hides the shared tooltip for the relationship between seats fromIdx and toIdx. It takes
 * the tooltip text from the CrewSkillsUI found among its parents at Start.
 */
using UnityEngine;

public class RelationshipTooltip : MonoBehaviour {
	
	public int fromIdx = 0;
	public int toIdx = 0;
	
	private CrewSkillsUI ui;
	
	void Start () {
		ui = GetComponentInParent<CrewSkillsUI>();
	}
	
	public void OnTooltip(bool show)
	{
		if(!show)
		{
			UITooltip.Show(null);
		}
		else
		{
			UITooltip.Show(ui.RelationshipDescriptionText(fromIdx, toIdx));
		}
	}
	
	
}
