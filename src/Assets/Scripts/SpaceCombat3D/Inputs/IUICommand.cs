using UnityEngine;

/// <summary>
/// A command component on a ship that the player can give from the battle UI or with its shortcut key.
/// </summary>
public interface IUICommand {
	/// <summary>
	/// The key that gives the command (KeyCode.None for none).
	/// </summary>
	KeyCode Shortcut { get; }

	/// <summary>
	/// Gives the command; returns whether it was taken.
	/// </summary>
	bool DoCommand();
}
