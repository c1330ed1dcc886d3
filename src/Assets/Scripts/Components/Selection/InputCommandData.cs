using UnityEngine;

/// <summary>
/// This is a struct, so it is copied on assignment; calling Reset on a copy leaves the original's
/// targets set.
/// </summary>
public struct InputCommandData
{
	/// <summary>
	/// The kind of input.
	/// </summary>
	public InputCommand Command;

	/// <summary>
	/// The button's position
	/// </summary>
	public Vector2 Position;
	
	/// <summary>
	/// How far the mouse has moved to initiate the command.
	/// </summary>
	public Vector2 PositionDelta;

	/// <summary>
	/// The target ship info.
	/// </summary>
	public ShipInfo Ship;

	/// <summary>
	/// The target ship ghost.
	/// </summary>
	public ShipGhost Ghost;

	/// <summary>
	/// The target area o effect marker.
	/// </summary>
	public AreaOfEffectMarker AreaOfEffectMarker;

	/// <summary>
	/// Resets the command data. Except for the Command, Position and PositionDelta
	/// </summary>
	public void Reset()
	{
		this.Ship = null;
		this.Ghost = null;
		this.AreaOfEffectMarker = null;
	}

	public override string ToString()
	{
		// The target references are left out of this text.
		return string.Format("[InputCommandData] {0} {1} {2}", this.Command, this.Position, this.PositionDelta);
	}
}
