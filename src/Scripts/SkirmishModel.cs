using System;
using UnityEngine;

/// <summary>
/// A ship class offered on the skirmish set-up screen: its type, the smallest group it is placed in (and paid
/// for) and the model shown while positioning it. Set in the inspector of SkirmishUI.
/// </summary>
[Serializable]
public class SkirmishModel
{
	public ShipType shipType;
	/// <summary>
	/// Defaults to 1, a single ship.
	/// </summary>
	public int minimumQty = 1;
	public GameObject model;
}
