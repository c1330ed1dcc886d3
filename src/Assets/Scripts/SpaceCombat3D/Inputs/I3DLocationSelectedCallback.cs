using UnityEngine;

/// <summary>
/// Told about a 3D location being chosen with the 3D cursor (InputManager.SelectTargetLocation /
/// InputStateChoose3DLocation).
/// </summary>
public interface I3DLocationSelectedCallback
{
    /// <summary>
    /// The cursor moved to target; returns whether that location is a valid choice.
    /// </summary>
    bool LocationChanged(Vector3 target);

    /// <summary>
    /// The player confirmed target.
    /// </summary>
    void LocationSelected(Vector3 target);
}
