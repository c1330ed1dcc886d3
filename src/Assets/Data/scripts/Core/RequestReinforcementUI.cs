/*
 * Switches every UIPanel found beneath it at Awake on or off. It keeps the GameObject itself
 * active and records the flag returned by Visible.
 */
using UnityEngine;

public class RequestReinforcementUI : MonoBehaviour
{
	private UIPanel[] panels;
	private bool visible = false;

	void Awake()
	{
		panels = GetComponentsInChildren<UIPanel>();
	}
	
	public bool Visible {
		get { return visible;}
		set
		{
			Debug.Log("Set RequestReinforcementUI.Visible to " + value);
			visible = value;
			foreach(UIPanel panel in panels)
			{
				panel.enabled = value;
			}
		}
	}
}
