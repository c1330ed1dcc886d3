using System;
using UnityEngine;

/// <summary>
/// A skirmish battlefield: the scenario file that holds its grid size and props, the centre of the player's
/// starting pad, and the name shown on the location list. Set in the inspector of SkirmishUI.
/// </summary>
[Serializable]
public class SkirmishLocation
{
	public string name;
	public string scenarioId;
	public Vector3 startLocation;
}
